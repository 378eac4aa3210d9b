// Stand-in for the CRM client's COM interop (namespace GoldMine), holding only the members that
// GMTray calls. Each object attaches to the client stand-in (stubs/GMClient) over loopback, on the
// port in the GM_STUB_PORT environment variable (default 47110), and throws when none answers.
// Commands travel as length-prefixed strings; events come on a connection of their own and are
// raised on a background thread.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace GoldMine
{
    public delegate void RecordObjectHasChangedHandler(string sCurrentRecord);
    public delegate void RecordFieldHasUpdatedHandler(string sField, string sLabel, int ContactTableID);
    public delegate void GoldMineShutDownHandler();

    public abstract class ClientConnection
    {
        public static int Port
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("GM_STUB_PORT");
                return string.IsNullOrEmpty(s) ? 47110 : int.Parse(s);
            }
        }

        private readonly BinaryReader reader;
        private readonly BinaryWriter writer;

        protected ClientConnection(string sRole)
        {
            TcpClient tcp = new TcpClient("127.0.0.1", Port);
            reader = new BinaryReader(tcp.GetStream());
            writer = new BinaryWriter(tcp.GetStream());
            writer.Write(sRole);
            writer.Flush();

            if (sRole == "events")
            {
                Thread thd = new Thread(ReadEvents);
                thd.IsBackground = true;
                thd.Start();
            }
        }

        protected string Call(string sXml)
        {
            lock (this)
            {
                writer.Write(sXml);
                writer.Flush();
                return reader.ReadString();
            }
        }

        private void ReadEvents()
        {
            try
            {
                while (true)
                {
                    OnEvent(reader.ReadString().Split('\n'));
                }
            }
            catch (IOException) { }
        }

        protected virtual void OnEvent(string[] parts) { }
    }

    public class GoldMineDataClass : ClientConnection
    {
        public GoldMineDataClass() : base("commands") { }

        public string ExecuteCommand(string sXml) { return Call(sXml); }
    }

    public class UIClass : ClientConnection
    {
        public UIClass() : base("commands") { }

        public string ExecuteCommand(string sXml) { return Call(sXml); }
    }

    public class GMSystemEventsClass : ClientConnection
    {
        public GMSystemEventsClass() : base("events") { }

        public event GoldMineShutDownHandler GoldMineShutDown;

        protected override void OnEvent(string[] parts)
        {
            if (parts[0] == "GoldMineShutDown" && GoldMineShutDown != null) GoldMineShutDown();
        }
    }

    public class RecObjClass : ClientConnection
    {
        public RecObjClass() : base("events") { }

        public event RecordObjectHasChangedHandler RecordObjectHasChanged;
        public event RecordFieldHasUpdatedHandler RecordFieldHasUpdated;

        protected override void OnEvent(string[] parts)
        {
            if (parts[0] == "RecordObjectHasChanged" && RecordObjectHasChanged != null)
                RecordObjectHasChanged(parts[1]);
            else if (parts[0] == "RecordFieldHasUpdated" && RecordFieldHasUpdated != null)
                RecordFieldHasUpdated(parts[1], parts[2], int.Parse(parts[3]));
        }
    }
}
