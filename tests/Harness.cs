using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

// GMWatcher's state is static, as in the program: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GMTray.Tests
{
    /// <summary>The CRM client stand-in, started as its user starts it and typed to on its standard input.</summary>
    public sealed class Client : IDisposable
    {
        static Client()
        {
            // A port of this run's own, so that no other client stand-in answers.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Environment.SetEnvironmentVariable("GM_STUB_PORT", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
            free.Stop();
        }

        private readonly Process proc = Mono("GMClient.exe");
        private readonly StringBuilder output = new StringBuilder();

        public Client()
        {
            proc.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            proc.Start();
            proc.BeginOutputReadLine();
            WaitFor(() => Output.Contains("Current record:"));
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void Type(string sLine)
        {
            proc.StandardInput.WriteLine(sLine);
            proc.StandardInput.Flush();
        }

        public void Dispose()
        {
            // A write-back's own update starts one more change half a second later; it must find
            // the client still there (see clsFieldUpdate.PerformChange).
            Thread.Sleep(1000);
            Type("quit");
            Assert.True(proc.WaitForExit(10000));
            Thread.Sleep(300);
        }

        public static Process Mono(string sExe)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sExe));
            info.UseShellExecute = false;
            info.RedirectStandardInput = info.RedirectStandardOutput = true;
            return new Process { StartInfo = info };
        }

        public static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        /// <summary>A field of a record, as the client's ReadContact gives it.</summary>
        public static string Read(string sAccountNo, string sField)
        {
            XmlDocument reply = GMWatcher.ExecuteCommand("<GMAPI call=\"ReadContact\"><data name=\"AccountNo\">" + sAccountNo + "</data></GMAPI>");
            return reply.SelectSingleNode("GMAPI/data/data[@name='" + sField + "']").InnerText;
        }

        public static string Settings(string sFields)
        {
            string sPath = Path.GetTempFileName();
            File.WriteAllText(sPath, "<Settings><FieldWatchList>" + sFields + "</FieldWatchList></Settings>");
            return sPath;
        }
    }

    static class X
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string sName);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
        [DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string sName, bool bOnlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool bPropagate, IntPtr mask, long[] xevent);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

        /// <summary>Asks the top-level window with this title to close, as a window manager does.</summary>
        public static bool Close(string sTitle)
        {
            IntPtr display = XOpenDisplay(null), root, parent, children, name;
            uint count;
            bool bFound = false;

            XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
            for (int i = 0; i < count; i++)
            {
                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                if (XFetchName(display, window, out name) != 0 && Marshal.PtrToStringAnsi(name) == sTitle)
                {
                    // A ClientMessage: type, serial, send_event, display, window, message_type, format, data.
                    long[] xevent = new long[24];
                    xevent[0] = 33;
                    xevent[4] = (long)window;
                    xevent[5] = (long)XInternAtom(display, "WM_PROTOCOLS", false);
                    xevent[6] = 32;
                    xevent[7] = (long)XInternAtom(display, "WM_DELETE_WINDOW", false);
                    XSendEvent(display, window, false, IntPtr.Zero, xevent);
                    bFound = true;
                }
            }
            XCloseDisplay(display);
            return bFound;
        }
    }
}
