/*
 * Each [Fact] first starts an outside process: socat linking two pseudo-terminals, or a shell
 * script that starts the directory. It then calls Run with the name of a paired static script and
 * the program's arguments. The scripts drive the program through the Script helpers: they answer
 * each expected message box in order and act on controls found by name.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static IPS_UAT.Tests.Script;

namespace IPS_UAT.Tests
{
    // The card reader (a socat pty pair stands for its cable) and the LDAP directory (slapd, tests/ldap).
    public class DeviceTests
    {
        /// <summary>
        /// The program's end of the pty pair; the test picks it upper-cased from the serial-port
        /// list.
        /// </summary>
        const string Port = "/dev/ttyS42";

        static string CardEnd
        {
            get { return Path.Combine(Home, "cardend"); }
        }

        /// <summary>
        /// Writes one serial number and a newline into the other end of the pair, where the program
        /// reads it as one card.
        /// </summary>
        static void Card(string serialNumber)
        {
            using (FileStream cable = new FileStream(CardEnd, FileMode.Open, FileAccess.Write))
            {
                byte[] line = Encoding.ASCII.GetBytes(serialNumber + "\n");
                cable.Write(line, 0, line.Length);
            }
        }

        [Fact]
        public void ReadCardAppendsTheSerialNumberToTheRequester()
        {
            Fresh();
            // Removes a leftover link so the wait below only ends once this socat has made fresh
            // links.
            File.Delete(Port);
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + CardEnd);
            try
            {
                // Polls up to 50 times at 100 ms, about five seconds, for both links; if they
                // never appear, the run goes ahead anyway.
                for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(CardEnd)); i++)
                    Thread.Sleep(100);
                Run("DeviceTests.ReadCard", "-p", Password);
            }
            finally
            {
                // socat runs until it is killed, so finally stops it even when the scripted run
                // fails.
                socat.Kill();
            }
        }

        public static void ReadCard()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                TabControl tabs = Get<TabControl>(f, "TabCtrl");
                // The reader's check box and port list are set on the sixth tab; the grid work is
                // done back on the first.
                tabs.SelectedIndex = 5;
                Get<CheckBox>(f, "cbCardReader").Checked = true;
                Get<ComboBox>(f, "combSerialPorts").SelectedItem = Port.ToUpper();
                tabs.SelectedIndex = 0;
                // DataGridView's indexer takes column then row, so this is the admin row's name
                // cell; a card read while it is current is expected to append to it.
                Grid(f, "dgvOne").CurrentCell = Grid(f, "dgvOne")[0, 0];
                Click(f, "btnReaderOn");
                Assert.Equal("On", Get<Label>(f, "lblReaderStatus").Text);
                Card("0123ABCD");
            });
            // The second lambda waits until the first card shows as "admin:IDM:0123ABCD". A second
            // card on that same cell is then expected to raise the existing-card message.
            Do(f => Card("FFFF0000"), f => "admin:IDM:0123ABCD".Equals(Grid(f, "dgvOne")[0, 0].Value));
            Answer("Cell contains existing card ID", "OK");
            Do(f =>
            {
                // Column 0 of row 1, the empty row, where a card is expected to ask for a
                // requester name first.
                Grid(f, "dgvOne").CurrentCell = Grid(f, "dgvOne")[0, 1];
                Card("FFFF0000");
            });
            Answer("Please enter Requester name", "OK");
            Do(f =>
            {
                Click(f, "btnReaderOff");
                Assert.Equal("Off", Get<Label>(f, "lblReaderStatus").Text);
                Close(f);
            });
            Answer("Changes not saved!", "Yes");
        }

        [Fact]
        public void LdapImportListsEnabledUsersAndAddsTheSelected()
        {
            Fresh();
            Process directory = Process.Start("bash", Root + "/tests/ldap/start.sh");
            directory.WaitForExit();
            // A failing start script fails the test before the program is launched.
            Assert.Equal(0, directory.ExitCode);
            Run("DeviceTests.LdapImport", "-p", Password);
        }

        public static void LdapImport()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                TabControl tabs = Get<TabControl>(f, "TabCtrl");
                tabs.SelectedIndex = 5;
                Get<CheckBox>(f, "cbLDAPSupport").Checked = true;
                Click(f, "btnLDAP");
                ListBox names = Get<ListBox>(f, "lbLDAPUserNames");
                // Sorted before comparing, so the order in which the directory returns entries
                // does not matter.
                Assert.Equal(new[] { "alice", "bob" }, names.Items.Cast<string>().OrderBy(n => n));
                Assert.Equal(System.Drawing.Color.LimeGreen, Get<Label>(f, "lblResults").BackColor);
                tabs.SelectedIndex = 0;
                Grid(f, "dgvOne").CurrentCell = Grid(f, "dgvOne")[0, 0];
                names.SetSelected(0, true);
                names.SetSelected(1, true);
                // Two clicks with both names selected are expected to add each name only once.
                Click(f, "btnLDAPAdd");
                Click(f, "btnLDAPAdd");
                // Rows gives each grid row as its cell values joined by '|', so the imported users
                // have empty passwords.
                Assert.Equal(new[] { "admin|ips", "alice|", "bob|" }, Rows(f, "dgvOne").OrderBy(r => r));
                Close(f);
            });
            Answer("Changes not saved!", "Yes");
        }
    }
}
