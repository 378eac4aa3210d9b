// Stand-in for the desktop CRM client that GMTray watches. It shows a top-level X window whose
// WM_CLASS class is "GMFrame" (what GMTray's FindWindowA looks for), holds the contact records of
// contacts.xml, takes its user's commands on standard input, answers the API calls that the
// interop stand-in (stubs/GoldMine) sends over loopback and raises the client's events to every
// attached event object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace GMClient
{
    static class Program
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string sName);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint border, UIntPtr borderColor, UIntPtr background);
        [DllImport("libX11.so.6")] static extern int XSetClassHint(IntPtr display, IntPtr window, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] nameAndClass);
        [DllImport("libX11.so.6")] static extern int XStoreName(IntPtr display, IntPtr window, string sTitle);
        [DllImport("libX11.so.6")] static extern int XMapWindow(IntPtr display, IntPtr window);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XDestroyWindow(IntPtr display, IntPtr window);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

        static readonly XmlDocument data = new XmlDocument();
        static readonly List<BinaryWriter> listeners = new List<BinaryWriter>();
        static XmlElement current;

        static int Main()
        {
            data.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "contacts.xml"));
            current = (XmlElement)data.SelectSingleNode("Contacts/Record");

            IntPtr display = XOpenDisplay(null);
            if (display == IntPtr.Zero)
            {
                Console.Error.WriteLine("GMClient: no X display; GMTray finds the client by its window.");
                return 1;
            }
            IntPtr window = XCreateSimpleWindow(display, XDefaultRootWindow(display), 0, 0, 320, 80, 1, UIntPtr.Zero, UIntPtr.Zero);
            XSetClassHint(display, window, new string[] { "gmclient", "GMFrame" });
            XStoreName(display, window, "CRM client stand-in");
            XMapWindow(display, window);
            XFlush(display);

            TcpListener server = new TcpListener(IPAddress.Loopback, GoldMine.ClientConnection.Port);
            server.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient tcp = server.AcceptTcpClient();
                    Thread thd = new Thread(() => Serve(tcp));
                    thd.IsBackground = true;
                    thd.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();

            Console.WriteLine("Commands: show | next | goto ACCOUNTNO | set FIELD VALUE | quit");
            Show();
            string sLine;
            while ((sLine = Console.ReadLine()) != null && sLine.Trim() != "quit")
            {
                string[] w = sLine.Trim().Split(new char[] { ' ' }, 3);
                lock (data)
                {
                    if (w[0] == "show")
                        Show();
                    else if (w[0] == "next")
                    {
                        XmlNodeList records = data.SelectNodes("Contacts/Record");
                        int i = 0;
                        while (records[i] != current) i++;
                        MoveTo((XmlElement)records[(i + 1) % records.Count]);
                    }
                    else if (w[0] == "goto" && w.Length > 1)
                        MoveTo(FindRecord("ACCOUNTNO", w[1]));
                    else if (w[0] == "set" && w.Length > 1)
                        SetField(current, w[1], w.Length > 2 ? w[2] : string.Empty, true);
                    else
                        Console.WriteLine("?");
                }
            }

            lock (data) Raise("GoldMineShutDown");
            XDestroyWindow(display, window);
            XCloseDisplay(display);
            return 0;
        }

        static void Show()
        {
            Console.WriteLine("Current record:");
            foreach (XmlElement table in current.ChildNodes)
                foreach (XmlAttribute field in table.Attributes)
                    Console.WriteLine("  {0,-10} {1}", field.Name, field.Value);
        }

        /// <summary>The record whose contact1 field (ACCOUNTNO or RECID) has this value, or null.</summary>
        static XmlElement FindRecord(string sField, string sValue)
        {
            foreach (XmlElement rec in data.SelectNodes("Contacts/Record"))
                if (rec["contact1"].GetAttribute(sField) == sValue) return rec;
            return null;
        }

        static void MoveTo(XmlElement rec)
        {
            if (rec == null)
            {
                Console.WriteLine("No such record.");
                return;
            }
            current = rec;
            Show();
            Raise("RecordObjectHasChanged\n" + rec["contact1"].GetAttribute("ACCOUNTNO"));
        }

        /// <summary>The field of contact1 or contact2 with this name, or null.</summary>
        static XmlAttribute Field(XmlElement rec, string sName, out int nTable)
        {
            nTable = rec["contact1"].HasAttribute(sName.ToUpper()) ? 1 : 2;
            return rec["contact" + nTable].Attributes[sName.ToUpper()];
        }

        /// <summary>Sets a field and raises RecordFieldHasUpdated; from the API only when the value changes.</summary>
        static bool SetField(XmlElement rec, string sName, string sValue, bool bTyped)
        {
            int nTable;
            XmlAttribute field = Field(rec, sName, out nTable);
            if (field == null)
            {
                Console.WriteLine("No such field: " + sName);
                return false;
            }
            if (bTyped || field.Value != sValue)
            {
                field.Value = sValue;
                Raise("RecordFieldHasUpdated\n" + field.Name + "\n" + field.Name + "\n" + nTable);
            }
            return true;
        }

        static void Raise(string sEvent)
        {
            foreach (BinaryWriter w in listeners.ToArray())
            {
                try
                {
                    w.Write(sEvent);
                    w.Flush();
                }
                catch (IOException)
                {
                    listeners.Remove(w);
                }
            }
        }

        /// <summary>One connection: an event object's, kept for Raise, or a command object's, answered call by call.</summary>
        static void Serve(TcpClient tcp)
        {
            BinaryReader reader = new BinaryReader(tcp.GetStream());
            BinaryWriter writer = new BinaryWriter(tcp.GetStream());
            try
            {
                if (reader.ReadString() == "events")
                {
                    lock (data) listeners.Add(writer);
                    return;
                }
                while (true)
                {
                    writer.Write(Execute(reader.ReadString()));
                    writer.Flush();
                }
            }
            catch (IOException) { }
        }

        static void AddData(XmlElement parent, string sName, string sValue)
        {
            XmlElement el = parent.OwnerDocument.CreateElement("data");
            el.SetAttribute("name", sName);
            el.InnerText = sValue;
            parent.AppendChild(el);
        }

        static string Arg(XmlDocument req, string sName)
        {
            foreach (XmlElement el in req.DocumentElement.SelectNodes("data"))
                if (el.GetAttribute("name") == sName) return el.InnerText;
            return null;
        }

        /// <summary>Answers one API call as &lt;GMAPI call="…"&gt;&lt;data name="Return" code="1|0"&gt;…&lt;/data&gt;&lt;/GMAPI&gt;.</summary>
        static string Execute(string sXml)
        {
            XmlDocument req = new XmlDocument();
            req.LoadXml(sXml);
            string sCall = req.DocumentElement.GetAttribute("call");

            XmlDocument reply = new XmlDocument();
            reply.LoadXml("<GMAPI/>");
            reply.DocumentElement.SetAttribute("call", sCall);
            XmlElement ret = reply.CreateElement("data");
            ret.SetAttribute("name", "Return");
            reply.DocumentElement.AppendChild(ret);

            bool bOk = false;
            lock (data)
            {
                if (sCall == "Macro")
                {
                    string sMacro = req.DocumentElement.InnerText;
                    string[] parts = sMacro.Split(new string[] { "->" }, StringSplitOptions.None);
                    XmlAttribute field = null;
                    if (sMacro.ToUpper() == "ACCOUNTNO")
                        field = current["contact1"].Attributes["ACCOUNTNO"];
                    else if (parts.Length == 2 && current[parts[0].ToLower()] != null)
                        field = current[parts[0].ToLower()].Attributes[parts[1].ToUpper()];
                    if (bOk = field != null) ret.InnerText = field.Value;
                }
                else if (sCall == "ReadContact")
                {
                    XmlElement rec = FindRecord("ACCOUNTNO", Arg(req, "AccountNo"));
                    if (bOk = rec != null)
                        foreach (XmlElement table in rec.ChildNodes)
                            foreach (XmlAttribute field in table.Attributes)
                                AddData(ret, field.Name, field.Value);
                }
                else if (sCall == "WriteContact")
                {
                    XmlElement rec = FindRecord("RECID", Arg(req, "recid"));
                    bOk = rec != null;
                    foreach (XmlElement el in req.DocumentElement.SelectNodes("data"))
                        if (bOk && el.GetAttribute("name") != "recid")
                            bOk = SetField(rec, el.GetAttribute("name"), el.InnerText, false);
                }
                else if (sCall == "RecordObj" && Arg(req, "command") == "Refresh")
                {
                    Show();
                    bOk = true;
                }
                else if (sCall == "Login")
                {
                    foreach (XmlElement user in data.SelectNodes("Contacts/Users/User"))
                        bOk |= user.GetAttribute("name") == Arg(req, "User") && user.GetAttribute("pass") == Arg(req, "Pass");
                    Console.WriteLine(bOk ? "Login: " + Arg(req, "User") : "Login refused");
                }
                else if (sCall == "EncryptString" || sCall == "DecryptString")
                {
                    bool bEncrypt = sCall == "EncryptString";
                    try
                    {
                        AddData(ret, bEncrypt ? "CRYPTTEXT" : "CLEARTEXT",
                            Crypt(Arg(req, "Key"), Arg(req, bEncrypt ? "ClearText" : "CryptText"), bEncrypt));
                        bOk = true;
                    }
                    catch (Exception) { }
                }
            }

            ret.SetAttribute("code", bOk ? "1" : "0");
            return reply.OuterXml;
        }

        /// <summary>AES keyed by the SHA-256 of the key; the cipher text is base64 of the IV and the encrypted bytes.</summary>
        static string Crypt(string sKey, string sText, bool bEncrypt)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(sKey));
                if (bEncrypt)
                {
                    byte[] clear = Encoding.UTF8.GetBytes(sText);
                    byte[] crypt = aes.CreateEncryptor().TransformFinalBlock(clear, 0, clear.Length);
                    byte[] all = new byte[aes.IV.Length + crypt.Length];
                    aes.IV.CopyTo(all, 0);
                    crypt.CopyTo(all, aes.IV.Length);
                    return Convert.ToBase64String(all);
                }
                byte[] input = Convert.FromBase64String(sText);
                byte[] iv = new byte[16];
                Array.Copy(input, iv, 16);
                aes.IV = iv;
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(input, 16, input.Length - 16));
            }
        }
    }
}
