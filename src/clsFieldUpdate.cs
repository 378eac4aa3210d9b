/*
 * Reformats one GoldMine contact field on a worker thread. GMWatcher fills the public fields and
 * starts PerformChange, which waits half a second and reads the field by macro. It then converts
 * the value with the format chosen by nFormat and, only if the text changed, finds the record id
 * with ReadContact, writes the new value with WriteContact and asks the UI to refresh the record.
 * A parse failure keeps the original text and so writes nothing.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using GoldMine;

namespace GMTray
{
    class clsFieldUpdate
    {
        /// <summary>
        /// Field name as the update event reported it; it is used in the read macro and as the data
        /// name in WriteContact.
        /// </summary>
        public string sField = string.Empty;
        /// <summary>
        /// 1 selects contact1 in the macro; any other value selects contact2.
        /// </summary>
        public int nTable = 1;
        /// <summary>
        /// Index into GMWatcher.sTypes; -1 makes PerformChange do nothing.
        /// </summary>
        public int nFormat = -1;
        /// <summary>
        /// Account number copied when the update was queued.
        /// </summary>
        public string sAccNo = string.Empty;

        private void helpAddDataNode(XmlElement parent, string sName, string sValue)
        {
            XmlElement el = parent.OwnerDocument.CreateElement("data");

            el.SetAttribute("name", sName);
            el.InnerText = sValue;

            parent.AppendChild(el);
        }

        public void PerformChange()
        {
            Thread.Sleep(500);

            if ((sField != string.Empty) && (nFormat != -1) && (sAccNo != string.Empty))
            {
                string sMacro = sField;

                // For example, sField PHONE1 with nTable 1 gives the macro contact1->PHONE1.
                if (nTable == 1)
                    sMacro = "contact1->" + sMacro;
                else
                    sMacro = "contact2->" + sMacro;

                // sOrig is kept so each case can fall back to it and the write step can tell
                // whether anything changed.
                string sOrig = GMWatcher.GetMacro(sMacro);
                string sValue = sOrig;

                #region switch

                // Cases follow the order of GMWatcher.sTypes; a code above 11 matches no case, so
                // sValue stays equal to sOrig and nothing is written.
                switch (nFormat)
                {
                    case 0:  // Phone
                        {
                            try
                            {
                                PhoneNumber pn = new PhoneNumber(sValue);
                                // {0:D} reaches PhoneNumber.ToString with code D, which gives its
                                // full digit layout.
                                sValue = string.Format("{0:D}", pn);
                            }
                            catch
                            {
                                sValue = sOrig;
                            }
                        } break;

                    case 1: // Time
                        {
                            try
                            {
                                // Convert.ToDateTime and these standard patterns follow the
                                // current culture, so both accepted input and written text depend
                                // on the machine's regional settings.
                                sValue = string.Format("{0:T}", Convert.ToDateTime(sValue));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }
                        } break;

                    case 2: // SSN
                        {
                            try
                            {
                                SSN social = new SSN(sValue);
                                // D gives the NNN-NN-NNNN layout.
                                sValue = string.Format("{0:D}", social);
                            }
                            catch
                            {
                                sValue = sOrig;
                            }
                        } break;

                    case 3: // Currency
                        {
                            try
                            {
                                // c writes the culture's currency form, for example 1234.5 as
                                // $1,234.50 under en-US.
                                sValue = string.Format("{0:c}", Convert.ToDouble(sValue));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }
                        } break;

                    case 4: // Date and Time
                        {
                            try
                            {
                                // g is short date plus short time.
                                sValue = string.Format("{0:g}", Convert.ToDateTime(sValue));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }

                        } break;

                    case 5: // Short Date
                        {
                            try
                            {
                                // d is the short date alone.
                                sValue = string.Format("{0:d}", Convert.ToDateTime(sValue));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }
                        } break;

                    case 6: // Long Date
                        {
                            try
                            {
                                // D is the long date alone.
                                sValue = string.Format("{0:D}", Convert.ToDateTime(sValue));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }

                        } break;

                    case 7: // Full Date and Time
                        {
                            try
                            {
                                // f is the long date plus short time.
                                sValue = string.Format("{0:f}", Convert.ToDateTime(sValue));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }
                        } break;

                    case 8: // RFC1123 Date
                        {
                            try
                            {
                                // Cases 8-10 read a time without a zone as UTC, and a time with one
                                // in UTC, so their own text reads back as the same time.
                                sValue = string.Format("{0:r}", DateTime.Parse(sValue, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
                            }
                            catch
                            {
                                // r writes the RFC1123 pattern, which ends in GMT.
                                sValue = sOrig;
                            }

                        } break;

                    case 9: // Universal invariant
                        {
                            try
                            {
                                // u writes yyyy-MM-dd HH:mm:ssZ.
                                sValue = string.Format("{0:u}", DateTime.Parse(sValue, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }
                        } break;

                    case 10: // Universal Date/Time
                        {
                            try
                            {
                                // "U" is the universal full pattern; case 9 has the sortable "u".
                                sValue = string.Format("{0:U}", DateTime.Parse(sValue, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }
                        } break;

                    case 11: // Sortable Date/Time
                        {
                            try
                            {
                                // s writes yyyy-MM-ddTHH:mm:ss with no zone marker; unlike cases
                                // 8-10, the parsed time is not shifted to UTC.
                                sValue = string.Format("{0:s}", Convert.ToDateTime(sValue));
                            }
                            catch
                            {
                                sValue = sOrig;
                            }

                        } break;
                }

                #endregion

                #region write

                // Formatting an already formatted value usually gives the same text back
                // (1-555-123-4567 stays as it is), so one change of a value leads to at most one
                // write.
                if (sValue != sOrig)
                {
                    XmlDocument xDoc = new XmlDocument();

                    //
                    // Next we have to figure out the take of sAccNo
                    //

                    xDoc.LoadXml("<GMAPI call=\"ReadContact\"/>");
                    // The contact is looked up by account number, and the nested RECID in the
                    // reply is what WriteContact needs.
                    helpAddDataNode(xDoc.DocumentElement, "AccountNo", sAccNo);
                    sAccNo = string.Empty;// set it back so we can remain checking

                    xDoc = GMWatcher.ExecuteCommand(xDoc.OuterXml);
                    string recId = string.Empty;

                    // A code of "1" on the first child means success, as in GMWatcher.GetMacro.
                    if (xDoc.DocumentElement.FirstChild.Attributes["code"].InnerText == "1")
                    {
                        recId = xDoc.SelectSingleNode("GMAPI/data/data[@name='RECID']").InnerText;
                    }

                    // Without a record id, nothing is written.
                    if (recId != string.Empty)
                    {
                        xDoc.LoadXml("<GMAPI call=\"WriteContact\"/>");
                        helpAddDataNode(xDoc.DocumentElement, "recid", recId);

                        // The new value goes in a data element named after the field, for example
                        // <data name="PHONE1">1-555-123-4567</data>.
                        helpAddDataNode(xDoc.DocumentElement, sField, sValue);

                        xDoc = GMWatcher.ExecuteCommand(xDoc.OuterXml);

                    }

                    
                    
                    // Sent whenever the value changed, whether or not the write was made; it asks
                    // the record object to refresh.
                    GMWatcher.UIExecuteCommand("<GMAPI call=\"RecordObj\"><data name=\"command\">Refresh</data></GMAPI>");
                }

                #endregion
            }
        }
    }
}
