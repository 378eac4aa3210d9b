/*
 * Runs the program as separate processes to check that only one instance runs at a time, and
 * drives the settings window to check that adding and removing a watched field rewrites
 * Settings.xml. Each started process gets this test's own TMPDIR, so the atom folder it registers
 * in belongs to this test alone. The window test saves the settings text first and writes it back
 * in a finally block, whatever the assertions do.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace GMTray.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void SecondStartExitsWithOneUntilTheFirstCloses()
        {
            // The global atoms live in a folder of this test's own.
            string sTemp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string sAtoms = Path.Combine(sTemp, "gmtray-atoms");
            // All three processes share the same TMPDIR, so they register in, and are blocked by,
            // the same atom folder.
            Func<Process> start = () =>
            {
                Process p = Client.Mono("GMTray.exe");
                p.StartInfo.EnvironmentVariables["TMPDIR"] = sTemp;
                p.Start();
                return p;
            };
            Directory.CreateDirectory(sTemp);

            Process first = start();
            // The first instance counts as running once exactly one atom file exists; starting the
            // second earlier could let both run.
            Client.WaitFor(() => Directory.Exists(sAtoms) && Directory.GetFiles(sAtoms).Length == 1);
            Process second = start();
            Assert.True(second.WaitForExit(30000));
            Assert.Equal(1, second.ExitCode);

            // Closing the first window must end that process with code 0 and remove its atom, so
            // the third start below can register and run normally.
            Client.WaitFor(() => X.Close("GMTray"));
            Assert.True(first.WaitForExit(30000));
            Assert.Equal(0, first.ExitCode);
            Assert.Empty(Directory.GetFiles(sAtoms));

            Process third = start();
            Client.WaitFor(() => Directory.GetFiles(sAtoms).Length == 1);
            Client.WaitFor(() => X.Close("GMTray"));
            Assert.True(third.WaitForExit(30000));
            Assert.Equal(0, third.ExitCode);
        }

        [Fact]
        public void FieldAddedInTheWindowIsInTheSettingsFile()
        {
            // The form writes to Settings.xml in the base directory, so its text is read here to
            // be restored afterwards.
            string sSettings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml");
            string sOriginal = File.ReadAllText(sSettings);
            try
            {
                using (Form1 form = new Form1())
                {
                    form.Show();
                    // Controls are looked up by their names, so renaming one on the form breaks
                    // this test.
                    ListBox list = (ListBox)form.Controls["lstFields"];
                    // A name of only a space must add no field.
                    form.Controls["txtField"].Text = " ";
                    ((Button)form.Controls["btnAdd"]).PerformClick();
                    Assert.Empty(list.Items);

                    // Format index 2 is stored as type "2" on the Field element and listed as
                    // Social Security Number, the same number FormatTests uses for the SSN layout.
                    form.Controls["txtField"].Text = "PHONE1";
                    ((ComboBox)form.Controls["cboFormat"]).SelectedIndex = 2;
                    ((Button)form.Controls["btnAdd"]).PerformClick();

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(sSettings);
                    Assert.Equal("2", xDoc.SelectSingleNode("Settings/FieldWatchList/Field[@name='PHONE1']/@type").Value);
                    Assert.Equal("PHONE1 - Social Security Number", list.Items[0]);

                    // Removing the selected entry must drop its Field element from the file as
                    // well as the item from the list.
                    list.SelectedIndex = 0;
                    ((Button)form.Controls["btnRemove"]).PerformClick();
                    xDoc.Load(sSettings);
                    Assert.Null(xDoc.SelectSingleNode("Settings/FieldWatchList/Field"));
                    Assert.Empty(list.Items);
                }
                // Lets the window go from the display before another test looks for "GMTray".
                Application.DoEvents();
            }
            finally
            {
                File.WriteAllText(sSettings, sOriginal);
            }
        }
    }
}
