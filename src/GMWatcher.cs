/*
 * Keeps one shared set of GoldMine objects and passes XML command strings to them while a window
 * of class GMFrame exists. IsGMRunning is the gate every call goes through: it attaches the
 * objects when the window is present but a reference is null, and on its first success it fetches
 * the current account number by macro. The ExecuteCommand and UIExecuteCommand overloads send a
 * GMAPI request to the data object or the UI object and parse the reply into an XmlDocument,
 * returning null on any failure. Record events keep sAccNo current and start a clsFieldUpdate on a
 * new thread for fields listed in the settings file. The shutdown event clears every reference so
 * the next check attaches again.
 */
using System;
using System.Xml;

using GoldMine;

namespace GMTray
{
    sealed partial class GMWatcher
    {
        /// <summary>
        /// Win32 FindWindow in its ANSI form: returns the handle of a top-level window with the
        /// given class name, or zero when no such window exists.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32", EntryPoint = "FindWindowA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr FindWindowA(string lpClassName, string lpWindowName);

        /// <summary>
        /// Appends &lt;data name="sName"&gt;sValue&lt;/data&gt;, the argument shape every GMAPI
        /// request here uses; InnerText escapes markup, so a value containing &lt; or &amp; stays
        /// intact.
        /// </summary>
        private static void helpAddDataNode(XmlElement parent, string sName, string sValue)
        {
            XmlElement el = parent.OwnerDocument.CreateElement("data");

            el.SetAttribute("name", sName);
            el.InnerText = sValue;

            parent.AppendChild(el);
        }

        /// <summary>
        /// The four GoldMine references are shared by every static method and by the worker
        /// threads. They stay null until attached, and any null one makes IsGMRunning try to attach
        /// again.
        /// </summary>
        private static GoldMine.GoldMineDataClass m_GMData = null;
        private static GoldMine.UIClass m_UI = null;
        private static GoldMine.GMSystemEventsClass m_GMSE = null;
        private static GoldMine.RecObjClass m_RO = null;
        
        /// <summary>
        /// Account number of the current GoldMine record, set by macro in IsGMRunning or by the
        /// record-changed event; each queued field update takes its own copy.
        /// </summary>
        private static string sAccNo = string.Empty;

        /// <summary>
        /// Path of the XML settings file that is read on every field update; while it is empty or
        /// the file is missing, field updates are ignored.
        /// </summary>
        public static string sSettings = string.Empty;

        /// <summary>
        /// Display names for the format codes; each name's index is the nFormat value that
        /// clsFieldUpdate.PerformChange switches on, so the order must match there.
        /// </summary>
        public static string[] sTypes = new string[12];

        public static bool IsGMRunning()
        {
            bool bReturn = (FindWindowA("GMFrame", null).ToInt32() != 0);

            if ( bReturn && ( ( m_UI == null ) ||
                  ( m_GMSE == null ) ||
                  ( m_RO == null ) ||
                  ( m_GMData == null ) ) )
            {
                // GM is running.. but we haven't attached our objects yet
                InitGMObjects();
            }

            // isSettingAccNo is reset only when the objects are attached, so the account number is
            // fetched by macro once per attach. Later changes come from the record-changed event.
            if ( (bReturn && sAccNo == string.Empty) && !isSettingAccNo )
            {
                // The flag is raised before GetMacro runs because GetMacro itself calls
                // IsGMRunning; if the flag were set afterwards, the still-empty sAccNo would
                // re-enter this branch and recurse without end.
                isSettingAccNo = true;
                sAccNo = GetMacro("AccountNo");
            }

            return bReturn;
        }

        /// <summary>
        /// Sends a command through the UI object, the one this code uses for Macro, Login and
        /// RecordObj calls. It returns null when the GMFrame window is absent, when attaching
        /// fails, or when the call or the parsing of its reply throws; otherwise it returns the
        /// reply as a new document. The other three overloads work the same way and differ only in
        /// how they take the command text.
        /// </summary>
        public static XmlDocument UIExecuteCommand(XmlElement elCmd)
        {
            XmlDocument xDocu = null;

            if (IsGMRunning())
            {
                try
                {
                    bool bSuccess = true;

                    if (m_UI == null)
                    {
                        bSuccess = InitGMObjects();
                    }

                    if (bSuccess)
                    {
                        xDocu = new XmlDocument();
                        xDocu.LoadXml(m_UI.ExecuteCommand(elCmd.OuterXml));
                    }
                }
                catch
                {
                    xDocu = null;
                }
            }

            return xDocu;
        }

        public static XmlDocument UIExecuteCommand(string sCmd)
        {
            XmlDocument xDocu = null;

            if (IsGMRunning())
            {
                try
                {
                    bool bSuccess = true;

                    if (m_UI == null)
                    {
                        bSuccess = InitGMObjects();
                    }

                    if ( bSuccess )
                    {
                        xDocu = new XmlDocument();
                        xDocu.LoadXml(m_UI.ExecuteCommand(sCmd));
                    }
                }
                catch
                {
                    xDocu = null;
                }
            }

            return xDocu;
        }

        public static XmlDocument UIExecuteCommand(XmlDocument Cmd)
        {
            XmlDocument xDocu = null;

            if (IsGMRunning())
            {
                try
                {
                    bool bSuccess = true;

                    if (m_UI == null)
                    {
                        bSuccess = InitGMObjects();
                    }

                    if (bSuccess)
                    {
                        xDocu = new XmlDocument();
                        xDocu.LoadXml(m_UI.ExecuteCommand(Cmd.OuterXml));
                    }
                }
                catch
                {
                    xDocu = null;
                }
            }

            return xDocu;
        }

        public static XmlDocument UIExecuteCommand(XmlNode Cmd)
        {
            XmlDocument xDocu = null;

            if (IsGMRunning())
            {
                try
                {
                    bool bSuccess = true;

                    if (m_UI == null)
                    {
                        bSuccess = InitGMObjects();
                    }

                    if (bSuccess)
                    {
                        xDocu = new XmlDocument();
                        xDocu.LoadXml(m_UI.ExecuteCommand(Cmd.OuterXml));
                    }
                }
                catch
                {
                    xDocu = null;
                }
            }

            return xDocu;
        }

        /// <summary>
        /// Same flow as UIExecuteCommand, but the request goes to the data object, which this code
        /// uses for ReadContact, WriteContact, EncryptString and DecryptString. Every failure
        /// returns null instead of throwing, so callers must check for null.
        /// </summary>
        public static XmlDocument ExecuteCommand(XmlElement elCmd)
        {
            XmlDocument xDocu = null;

            if (IsGMRunning())
            {
                try
                {
                    bool bSuccess = true;

                    if (m_GMData == null)
                    {
                        bSuccess = InitGMObjects();
                    }

                    if (bSuccess)
                    {
                        xDocu = new XmlDocument();
                        xDocu.LoadXml(m_GMData.ExecuteCommand(elCmd.OuterXml));
                    }
                }
                catch
                {
                    xDocu = null;
                }
            }

            return xDocu;
        }

        public static XmlDocument ExecuteCommand(string sCmd)
        {
            XmlDocument xDocu = null;

            if (IsGMRunning())
            {
                try
                {
                    bool bSuccess = true;

                    if (m_GMData == null)
                    {
                        bSuccess = InitGMObjects();
                    }

                    if (bSuccess)
                    {
                        xDocu = new XmlDocument();
                        xDocu.LoadXml(m_GMData.ExecuteCommand(sCmd));
                    }
                }
                catch
                {
                    xDocu = null;
                }
            }

            return xDocu;
        }

        public static XmlDocument ExecuteCommand(XmlDocument Cmd)
        {
            XmlDocument xDocu = null;

            if (IsGMRunning())
            {
                try
                {
                    bool bSuccess = true;

                    if (m_GMData == null)
                    {
                        bSuccess = InitGMObjects();
                    }

                    if (bSuccess)
                    {
                        xDocu = new XmlDocument();
                        xDocu.LoadXml(m_GMData.ExecuteCommand(Cmd.OuterXml));
                    }
                }
                catch
                {
                    xDocu = null;
                }
            }

            return xDocu;
        }

        public static XmlDocument ExecuteCommand(XmlNode Cmd)
        {
            XmlDocument xDocu = null;

            if (IsGMRunning())
            {
                try
                {
                    bool bSuccess = true;

                    if (m_GMData == null)
                    {
                        bSuccess = InitGMObjects();
                    }

                    if (bSuccess)
                    {
                        xDocu = new XmlDocument();
                        xDocu.LoadXml(m_GMData.ExecuteCommand(Cmd.OuterXml));
                    }
                }
                catch
                {
                    xDocu = null;
                }
            }

            return xDocu;
        }

        /// <summary>
        /// Fills sTypes; its slots hold null until this runs.
        /// </summary>
        public static void InitList()
		{
			sTypes[0] = "Phone";
			sTypes[1] = "Time";
			sTypes[2] = "Social Security Number";
			sTypes[3] = "Currency";
			sTypes[4] = "Date and Time";
			sTypes[5] = "Short Date";
			sTypes[6] = "Long Date";
			sTypes[7] = "Full Date and Time";
			sTypes[8] = "RFC1123 date string";
			sTypes[9] = "Universal Date/Time - invariant";
			sTypes[10] = "Universal Date/Time";
			sTypes[11] = "Sortable Date/time";
		}

        private static bool InitGMObjects()
        {
            return InitGMObjects(false);
        }

        /// <summary>
        /// Reads a macro value such as AccountNo or contact1-&gt;PHONE1 by sending &lt;GMAPI
        /// call="Macro"&gt;name&lt;/GMAPI&gt; through the UI object. The reply replaces the request
        /// in the same document, and its root's first child holds a code attribute, where "1" means
        /// success, and the value as text. It returns an empty string if m_UI is null (this method
        /// never attaches), if GoldMine is not running, if the code is not "1", or if anything
        /// throws.
        /// </summary>
        public static string GetMacro(string sMacro)
        {
            string sReturn = string.Empty;

            if (m_UI != null)
            {
                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml("<GMAPI call=\"Macro\"/>");
                    xDoc.DocumentElement.InnerText = sMacro;

                    // When sAccNo is empty, this check can call GetMacro one level deeper;
                    // isSettingAccNo stops it from going further.
                    if (IsGMRunning())
                    {
                        xDoc.LoadXml(m_UI.ExecuteCommand(xDoc.OuterXml));

                        if (xDoc.DocumentElement.FirstChild.Attributes["code"].InnerText == "1")
                        {
                            sReturn = xDoc.DocumentElement.FirstChild.InnerText;
                        }
                    }
                }
                catch { }
            }
            return sReturn;
        }

        /// <summary>
        /// Encrypts sValue with the EncryptString call and returns CRYPTTEXT from the reply's
        /// Return node. If the data object is not attached or the code is not "1", the input comes
        /// back unchanged. There is no try/catch here, so a reply missing those nodes throws to the
        /// caller.
        /// </summary>
        public static string Encode(string sValue)
        {
            string sReturn = sValue;

            if (m_GMData != null)
            {
                XmlDocument xDoc = new XmlDocument();

                xDoc.LoadXml("<GMAPI call=\"EncryptString\"/>");

                XmlElement elNode = xDoc.DocumentElement;

                // Now build the tags we want

                helpAddDataNode(elNode, "Key", "{ENCRYPTION-KEY-PLACEHOLDER}");
                helpAddDataNode(elNode, "ClearText", sValue);
                helpAddDataNode(elNode, "HashKey", "1");

                xDoc.LoadXml(m_GMData.ExecuteCommand(xDoc.OuterXml));

                if (xDoc.DocumentElement.FirstChild.Attributes["code"].InnerText == "1")
                {
                    sReturn = xDoc.SelectSingleNode("GMAPI/data[@name='Return']/data[@name='CRYPTTEXT']").InnerText;
                }
            }

            return sReturn;
        }

        /// <summary>
        /// Built like Encode, but it sends CryptText instead of ClearText through DecryptString and
        /// reads CLEARTEXT from the reply; its fallbacks and throwing match Encode.
        /// </summary>
        public static string Decode(string sValue)
        {
            string sReturn = sValue;

            if (m_GMData != null)
            {
                XmlDocument xDoc = new XmlDocument();

                xDoc.LoadXml("<GMAPI call=\"DecryptString\"/>");

                XmlElement elNode = xDoc.DocumentElement;

                // Now build the tags we want

                helpAddDataNode(elNode, "Key", "{ENCRYPTION-KEY-PLACEHOLDER}");
                helpAddDataNode(elNode, "CryptText", sValue);
                helpAddDataNode(elNode, "HashKey", "1");

                xDoc.LoadXml(m_GMData.ExecuteCommand(xDoc.OuterXml));

                if (xDoc.DocumentElement.FirstChild.Attributes["code"].InnerText == "1")
                {
                    sReturn = xDoc.SelectSingleNode("GMAPI/data[@name='Return']/data[@name='CLEARTEXT']").InnerText;
                }
            }

            return sReturn;
        }

        /// <summary>
        /// Sends a Login request with the user and password through the UI object. The reply is
        /// discarded, so the caller gets no sign of success, and nothing is sent while m_UI is
        /// null.
        /// </summary>
        public static void LoginAttempt(string sUserName, string sPassword)
        {
            if (m_UI != null)
            {
                XmlDocument xDoc = new XmlDocument();

                xDoc.LoadXml("<GMAPI call=\"Login\"/>");
                XmlElement xel = xDoc.DocumentElement;

                helpAddDataNode(xel, "User", sUserName);
                helpAddDataNode(xel, "Pass", sPassword);

                m_UI.ExecuteCommand(xDoc.OuterXml);
            }
        }

        /// <summary>
        /// Stores the string from the record-changed event as sAccNo, which later field updates use
        /// to find the contact.
        /// </summary>
        private static void m_RO_RecordObjectHasChanged(string sCurrentRecord)
        {
            sAccNo = sCurrentRecord;
        }

        /// <summary>
        /// Reloads the settings file on every call and looks for a Settings/FieldWatchList/Field
        /// whose name attribute matches sField, ignoring case. The first match wins, and its type
        /// attribute becomes the format code. A Field without name or type, or with a non-numeric
        /// type, throws out of this handler.
        /// </summary>
        private static void m_RO_RecordFieldHasUpdated(string sField, string sLabel, int ContactTableID)
        {
            if (sSettings != string.Empty && System.IO.File.Exists(sSettings))
            {
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, loading the settings file pulls in no external DTDs or
                // entities.
                xDoc.XmlResolver = null;

                xDoc.Load(sSettings);

                XmlNodeList nList = xDoc.SelectNodes("Settings/FieldWatchList/Field");

                bool bFound = false;
                int nFormat = -1;

                if (nList != null && nList.Count > 0)
                {
                    foreach (XmlNode node in nList)
                    {
                        string sName = node.Attributes["name"].InnerText.ToUpper();

                        if (sName.Equals(sField.ToUpper()))
                        {
                            nFormat = Convert.ToInt32(node.Attributes["type"].InnerText);
                            bFound = true;
                            break;
                        }
                    }
                }

                // A field missing from the list, or with a type of -1 or lower, is left alone. For
                // example, <Field name="PHONE1" type="0"/> formats PHONE1 as a phone number.
                if (bFound && nFormat > -1)
                {
                    //
                    // HEY - Go ahead and format the value then write it back out to the db
                    //
                    // We do it in another thread to keep the application appearing more responsive
                    //

                    clsFieldUpdate obj = new clsFieldUpdate();

                    // These values are copied now, so the worker uses the account number that was
                    // current when the event fired, even if sAccNo changes while the worker
                    // sleeps.
                    obj.nFormat = nFormat;
                    obj.sField = sField;
                    obj.sAccNo = sAccNo;
                    obj.nTable = ContactTableID;

                    System.Threading.Thread thd = new System.Threading.Thread(new System.Threading.ThreadStart(obj.PerformChange));

                    thd.Start();

                    // I did it without relection as opposed to another GMWatcher method so that the thread wouldn't block when watching GM

                }
            }
        }

        /// <summary>
        /// Drops all four references together, so a later IsGMRunning that finds the GMFrame window
        /// attaches a fresh set.
        /// </summary>
        private static void m_GMSE_GoldMineShutDown()
        {
            m_RO = null;
            m_UI = null;
            m_GMSE = null;
            m_GMData = null;
        }

        private static bool m_UI_VetoWindow(string sWindowName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private static void m_UI_NotifyControlCommand(string sWindowName, int ControlID, int CmdID, int hWnd)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private static void m_UI_WindowUpDown(string sName, bool bUp, int hWnd)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private static bool isSettingAccNo = false;
    }
}
