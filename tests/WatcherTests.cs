/*
 * Checks GMWatcher with and without a running client from the Client helper. Without one, every
 * call falls back to an empty or null result or its input returned unchanged; with one, macros,
 * commands, encoding and logins reach it. The watched-field tests set GMWatcher.sSettings from
 * Client.Settings before starting a client, type commands into it, and poll with Client.WaitFor
 * until the formatted value appears. FormatTests shares one client through ClientFixture and calls
 * clsFieldUpdate.PerformChange directly for each format number.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace GMTray.Tests
{
    public class WatcherTests
    {
        [Fact]
        public void WithoutTheClientNothingIsAttached()
        {
            // With no client, IsGMRunning is false, GetMacro gives an empty string, both command
            // calls give null, and Encode and Decode return their input as is.
            Assert.False(GMWatcher.IsGMRunning());
            Assert.Equal("", GMWatcher.GetMacro("AccountNo"));
            Assert.Null(GMWatcher.ExecuteCommand("<GMAPI call=\"Macro\">AccountNo</GMAPI>"));
            Assert.Null(GMWatcher.UIExecuteCommand("<GMAPI call=\"Macro\">AccountNo</GMAPI>"));
            Assert.Equal("secret", GMWatcher.Encode("secret"));
            Assert.Equal("secret", GMWatcher.Decode("secret"));
        }

        [Fact]
        public void AttachesToTheRunningClient()
        {
            using (new Client())
            {
                Assert.True(GMWatcher.IsGMRunning());
                Assert.Equal("A2026121301", GMWatcher.GetMacro("AccountNo"));
            }
        }

        [Fact]
        public void WatchedFieldsAreFormattedOnceAndOthersStay()
        {
            // The watch list is set before the client starts, so PHONE1 is watched with type 0
            // (phone) and USERDEF01 with type 2 (SSN).
            GMWatcher.sSettings = Client.Settings("<Field name='PHONE1' type='0'/><Field name='USERDEF01' type='2'/>");
            using (Client client = new Client())
            {
                Assert.True(GMWatcher.IsGMRunning());
                client.Type("set PHONE2 5551234567");
                client.Type("set PHONE1 5551234567");
                client.Type("set USERDEF01 123456789");

                // Both watched fields are polled until their formatted values appear; the sleep
                // then leaves time for any extra write-back before the refresh count is checked.
                Client.WaitFor(() => GMWatcher.GetMacro("contact1->PHONE1") == "1-555-123-4567");
                Client.WaitFor(() => GMWatcher.GetMacro("contact2->USERDEF01") == "123-45-6789");
                Thread.Sleep(1000);
                // PHONE2 is not in the watch list, so it must keep the digits exactly as typed.
                Assert.Equal("5551234567", GMWatcher.GetMacro("contact1->PHONE2"));
                // The start shows the record once, and each write-back's refresh once more.
                Assert.Equal(3, Regex.Matches(client.Output, "Current record:").Count);
            }
        }

        [Fact]
        public void AnUpdateAfterARecordChangeIsWrittenToTheNewRecord()
        {
            GMWatcher.sSettings = Client.Settings("<Field name='PHONE1' type='0'/>");
            using (Client client = new Client())
            {
                Assert.True(GMWatcher.IsGMRunning());
                // The record changes before the write, so the formatted value must land on the
                // second record and leave the first one's PHONE1 empty.
                client.Type("next");
                client.Type("set PHONE1 5551234567");

                Client.WaitFor(() => Client.Read("A2026121302", "PHONE1") == "1-555-123-4567");
                Assert.Equal("", Client.Read("A2026121301", "PHONE1"));
            }
        }

        [Fact]
        public void ShutdownDropsTheObjectsAndANewClientIsAttachedAgain()
        {
            GMWatcher.sSettings = Client.Settings("<Field name='PHONE1' type='0'/>");
            using (Client first = new Client())
            {
                Assert.True(GMWatcher.IsGMRunning());
                first.Type("next");
            }
            // Once the client is disposed, IsGMRunning must report false.
            Assert.False(GMWatcher.IsGMRunning());
            // With the data object dropped, Encode gives its input back instead of calling the gone client.
            Assert.Equal("secret", GMWatcher.Encode("secret"));

            // The new client is on its first record again, and the update is written there.
            using (Client client = new Client())
            {
                Assert.True(GMWatcher.IsGMRunning());
                client.Type("set PHONE1 5551234567");
                Client.WaitFor(() => GMWatcher.GetMacro("contact1->PHONE1") == "1-555-123-4567");
            }
        }

        [Fact]
        public void TheApiCallsReachTheClient()
        {
            using (Client client = new Client())
            {
                Assert.True(GMWatcher.IsGMRunning());
                string sCmd = "<GMAPI call=\"Macro\">contact1->COMPANY</GMAPI>";
                XmlDocument cmd = new XmlDocument();
                cmd.LoadXml(sCmd);

                // The string, document, element and node overloads of both the plain and the UI
                // command call must each return a reply whose root's first child holds the company
                // name.
                foreach (XmlDocument reply in new XmlDocument[] {
                    GMWatcher.ExecuteCommand(sCmd), GMWatcher.ExecuteCommand(cmd),
                    GMWatcher.ExecuteCommand(cmd.DocumentElement), GMWatcher.ExecuteCommand((XmlNode)cmd),
                    GMWatcher.UIExecuteCommand(sCmd), GMWatcher.UIExecuteCommand(cmd),
                    GMWatcher.UIExecuteCommand(cmd.DocumentElement), GMWatcher.UIExecuteCommand((XmlNode)cmd) })
                {
                    Assert.Equal("Acme Supply", reply.DocumentElement.FirstChild.InnerText);
                }

                // With a client attached, Encode must change the text and Decode must give the
                // original back.
                string sCrypt = GMWatcher.Encode("secret");
                Assert.NotEqual("secret", sCrypt);
                Assert.Equal("secret", GMWatcher.Decode(sCrypt));

                // One login is accepted and one refused, and the client's output must show both.
                GMWatcher.LoginAttempt("MASTER", "academy");
                GMWatcher.LoginAttempt("MASTER", "wrong");
                Client.WaitFor(() => client.Output.Contains("Login: MASTER") && client.Output.Contains("Login refused"));
            }
        }
    }

    /// <summary>
    /// xUnit builds one instance for each class that uses IClassFixture and disposes it after that
    /// class's tests, so every FormatTests row shares this one client.
    /// </summary>
    public sealed class ClientFixture : System.IDisposable
    {
        public readonly Client Client = new Client();

        public void Dispose()
        {
            Client.Dispose();
        }
    }

    public class FormatTests : IClassFixture<ClientFixture>
    {
        /// <summary>
        /// The rows with already formatted text for 8 and 9 must come back unchanged, and text that
        /// can't be read as a number or date for 3 and 4 stays as it was.
        /// </summary>
        [Theory]
        [InlineData(0, "5551234567", "1-555-123-4567")]
        [InlineData(1, "12/13/2026 15:04", "3:04:00 PM")]
        [InlineData(2, "123456789", "123-45-6789")]
        [InlineData(3, "1234.5", "$1,234.50")]
        [InlineData(4, "12/13/2026 15:04", "12/13/2026 3:04 PM")]
        [InlineData(5, "12/13/2026 15:04", "12/13/2026")]
        [InlineData(6, "12/13/2026 15:04", "Sunday, December 13, 2026")]
        [InlineData(7, "12/13/2026 15:04", "Sunday, December 13, 2026 3:04 PM")]
        [InlineData(8, "12/13/2026 15:04", "Sun, 13 Dec 2026 15:04:00 GMT")]
        [InlineData(9, "12/13/2026 15:04", "2026-12-13 15:04:00Z")]
        [InlineData(10, "12/13/2026 15:04", "Sunday, December 13, 2026 3:04:00 PM")]
        [InlineData(11, "12/13/2026 15:04", "2026-12-13T15:04:00")]
        [InlineData(8, "Sun, 13 Dec 2026 15:04:00 GMT", "Sun, 13 Dec 2026 15:04:00 GMT")]
        [InlineData(9, "2026-12-13 15:04:00Z", "2026-12-13 15:04:00Z")]
        [InlineData(3, "twelve", "twelve")]
        [InlineData(4, "someday", "someday")]
        public void EachFormatGivesItsText(int nFormat, string sValue, string sExpected)
        {
            // Both the default and the current thread culture are set to en-US, so month names,
            // AM/PM marks and the currency sign match whatever machine runs the tests.
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // Nothing is watched: the test runs the change itself.
            GMWatcher.sSettings = string.Empty;
            Assert.True(GMWatcher.IsGMRunning());
            // The raw value goes straight into PHONE2 of record R0001 through a WriteContact
            // command, and PerformChange then rewrites it in the chosen format for that account.
            GMWatcher.ExecuteCommand("<GMAPI call=\"WriteContact\"><data name=\"recid\">R0001</data><data name=\"PHONE2\">" + sValue + "</data></GMAPI>");

            clsFieldUpdate change = new clsFieldUpdate();
            change.sField = "PHONE2";
            change.nFormat = nFormat;
            change.sAccNo = "A2026121301";
            change.PerformChange();

            Assert.Equal(sExpected, GMWatcher.GetMacro("contact1->PHONE2"));
        }
    }
}
