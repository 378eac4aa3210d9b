using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace GMTray
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            GMWatcher.sSettings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml");
            GMWatcher.InitList();

            cboFormat.Items.AddRange(GMWatcher.sTypes);
            cboFormat.SelectedIndex = 0;

            LoadList();
            timer1_Tick(this, EventArgs.Empty);
            timer1.Start();
        }

        private XmlDocument LoadSettings()
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.Load(GMWatcher.sSettings);
            return xDoc;
        }

        /// <summary>
        /// Shows each watched field with its format name; the "type" attribute indexes GMWatcher.sTypes.
        /// </summary>
        private void LoadList()
        {
            lstFields.Items.Clear();

            foreach (XmlNode node in LoadSettings().SelectNodes("Settings/FieldWatchList/Field"))
            {
                lstFields.Items.Add(node.Attributes["name"].InnerText + " - " +
                    GMWatcher.sTypes[Convert.ToInt32(node.Attributes["type"].InnerText)]);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (txtField.Text.Trim() == string.Empty)
                return;

            XmlDocument xDoc = LoadSettings();
            XmlElement el = xDoc.CreateElement("Field");

            el.SetAttribute("name", txtField.Text.Trim());
            el.SetAttribute("type", cboFormat.SelectedIndex.ToString());
            xDoc.SelectSingleNode("Settings/FieldWatchList").AppendChild(el);
            xDoc.Save(GMWatcher.sSettings);

            txtField.Clear();
            LoadList();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (lstFields.SelectedIndex < 0)
                return;

            XmlDocument xDoc = LoadSettings();
            XmlNode node = xDoc.SelectNodes("Settings/FieldWatchList/Field")[lstFields.SelectedIndex];

            node.ParentNode.RemoveChild(node);
            xDoc.Save(GMWatcher.sSettings);

            LoadList();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            string sStatus = GMWatcher.IsGMRunning() ? "CRM client running" : "CRM client not running";

            lblStatus.Text = sStatus;
            notifyIcon1.Text = "GMTray - " + sStatus;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
