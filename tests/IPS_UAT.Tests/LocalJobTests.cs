/*
 * Each [Fact] starts with Fresh and prepares files under Request, Print or Home. It then calls Run
 * with the name of a paired static script and the program's command-line arguments, and finally
 * checks the files left behind. The scripts answer each expected message in order and work the
 * main form's controls by name. Several facts run the program more than once, so that what one run
 * saves is checked by the next.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static IPS_UAT.Tests.Script;

namespace IPS_UAT.Tests
{
    // The jobs the program does on this machine alone.
    public class LocalJobTests
    {
        [Fact]
        public void FirstStartGivesDefaultsAndSavesWithoutIni()
        {
            Fresh();
            Run("LocalJobTests.FirstStart", "-p", Password);
            // Saving without a WinReq.ini still writes Accounting.dat, but does not create the
            // ini.
            Assert.True(File.Exists(Request + "Accounting.dat"));
            Assert.False(File.Exists(Request + "WinReq.ini"));
        }

        public static void FirstStart()
        {
            // With neither file present, every start shows these two messages first; scripts that
            // start with an ini in place expect only the second.
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                // First-start defaults: one admin row with password ips, master password ips, and
                // the three pulldown captions.
                Assert.Equal(new[] { "admin|ips" }, Rows(f, "dgvOne"));
                Assert.Equal(new[] { "Master Password|ips", "First Pulldown:|Requester", "Second Pulldown:|User Name", "Third Pulldown:|Description" }, Rows(f, "dgvAdvanced"));
                Assert.Equal(6, Rows(f, "dgvPromptSetup").Length);
                Click(f, "btnSave");
            });
            // A save without an ini warns about it first, then confirms the save.
            Answer("WinReq.ini file not found!", "OK");
            Answer("Settings saved", "OK");
            Do(Close);
        }

        [Fact]
        public void LoginTakesTheTypedPasswordRefusesAWrongOneAndCancels()
        {
            Fresh();
            // Without -p, each run opens the Login dialog first.
            Run("LocalJobTests.TypedPassword");
            Run("LocalJobTests.WrongPassword");
            Run("LocalJobTests.CancelLogin");
        }

        public static void TypedPassword()
        {
            Dialog("Login", d => { Get<TextBox>(d, "tbPassword").Text = Password; Press(d, "OK"); });
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(Close);
        }

        public static void WrongPassword()
        {
            Dialog("Login", d => { Get<TextBox>(d, "tbPassword").Text = "1234"; Press(d, "OK"); });
            // The script expects no main form after a wrong password.
            Answer("Bad Password", "OK");
        }

        public static void CancelLogin()
        {
            // After Cancel, the script expects no further message.
            Dialog("Login", d => Press(d, "Cancel"));
        }

        [Fact]
        public void HelpAndIncompleteAutoModeShowTheirMessageAndClose()
        {
            Fresh();
            // -? is expected to show the usage text, one line of which lists what -A needs.
            Run("LocalJobTests.Help", "-?");
            // -A with only -p lacks -f and -i, so the run is expected to stop at the Auto-mode
            // message.
            Run("LocalJobTests.IncompleteAutoMode", "-A", "-p", Password);
        }

        public static void Help()
        {
            Answer("-A Automatic mode (-f, -i, and -p required)", "OK");
        }

        public static void IncompleteAutoMode()
        {
            Answer("All data must be set to use Auto mode!", "OK");
        }

        [Fact]
        public void SavedListsAndNamesComeBackOnTheNextStart()
        {
            Fresh();
            // Because an ini already exists, SaveLists expects only the Accounting.dat message at
            // start.
            File.WriteAllText(Request + "WinReq.ini", "[General]\r\nPrompt=User Name\r\nRequesterPrompt=Requester\r\nDescriptionPrompt=Description\r\n");
            Run("LocalJobTests.SaveLists", "-p", Password);
            // The edited first pulldown caption is stored as RequesterPrompt.
            Assert.Contains("RequesterPrompt=Person\r\n", File.ReadAllText(Request + "WinReq.ini"));
            // With -a yes the saved lists are expected to load without asking. The run after it,
            // without -a, asks, and "No" leaves only admin and the saved master password.
            Run("LocalJobTests.AppendSaved", "-p", Password, "-a", "yes");
            Run("LocalJobTests.KeepOnlyMasterPassword", "-p", Password);
        }

        public static void SaveLists()
        {
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                // Edit takes row then column: row 1, column 0 of dgvOne is a new name cell, as
                // AppendSaved's "bob|b1" shows.
                Edit(f, "dgvOne", 1, 0, "bob");
                Edit(f, "dgvOne", 1, 1, "b1");
                Edit(f, "dgvTwo", 0, 0, "u1");
                Edit(f, "dgvTwo", 0, 1, "p1");
                Edit(f, "dgvThree", 0, 0, "d1");
                Edit(f, "dgvAdvanced", 0, 1, "master");
                Edit(f, "dgvAdvanced", 1, 1, "Person");
                Edit(f, "dgvAdvanced", 2, 1, "Account");
                Edit(f, "dgvAdvanced", 3, 1, "Job");
                // Sets the first prompt's "is a pulldown" flag, which reads back as True on the
                // next start.
                Edit(f, "dgvPromptSetup", 0, 1, true);
                Click(f, "btnSave");
            });
            Answer("Settings saved", "OK");
            Do(Close);
        }

        public static void AppendSaved()
        {
            Do(f =>
            {
                Assert.Equal(new[] { "admin|ips", "bob|b1" }, Rows(f, "dgvOne"));
                Assert.Equal(new[] { "u1|p1" }, Rows(f, "dgvTwo"));
                Assert.Equal(new[] { "d1|" }, Rows(f, "dgvThree"));
                Assert.Equal(new[] { "Master Password|master", "First Pulldown:|Person", "Second Pulldown:|Account", "Third Pulldown:|Job" }, Rows(f, "dgvAdvanced"));
                // dgvPromptSetup holds two flags per prompt; only the first prompt's pair is
                // compared.
                Assert.Equal(new[] { "Person is a pulldown|True", "Person is required|False" }, Rows(f, "dgvPromptSetup").Take(2));
                Close(f);
            });
        }

        public static void KeepOnlyMasterPassword()
        {
            Answer("Do you wish to append the current accounting data?", "No");
            Do(f =>
            {
                Assert.Equal(new[] { "admin|ips" }, Rows(f, "dgvOne"));
                Assert.Empty(Rows(f, "dgvTwo"));
                Assert.Equal("Master Password|master", Rows(f, "dgvAdvanced")[0]);
                Close(f);
            });
        }

        [Fact]
        public void ImportsCsvRecordsAndShowsTheFelicaColumn()
        {
            Fresh();
            string csv = Path.Combine(Home, "lists.csv");
            // Each line starts with its list number, 1, 2 or 3, for dgvOne, dgvTwo and dgvThree. A
            // fourth field on a list-1 line is a card ID, which is expected to bring in the third
            // dgvOne column.
            File.WriteAllText(csv, "1,\"carol\",\"c1\"\r\n1,\"dave\",\"d1\",\"FE01\"\r\n2,\"u2\",\"p2\"\r\n3,\"d3\",\"p3\"\r\n");
            Run("LocalJobTests.ImportCsv", "-p", Password, "-f", csv);
        }

        public static void ImportCsv()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f => Click(f, "btnImport"));
            // "No" takes the file named by -f instead of asking a printer.
            Answer("receive the Accounting information from a Printer?", "No");
            Answer("Records Found.", "OK");
            Do(f =>
            {
                Assert.Equal(new[] { "admin|ips|", "carol|c1|", "dave|d1|FE01" }, Rows(f, "dgvOne"));
                // dgvTwo and dgvThree are expected to keep an empty row ahead of the imported
                // record.
                Assert.Equal(new[] { "|", "u2|p2" }, Rows(f, "dgvTwo"));
                Assert.Equal(new[] { "|", "d3|p3" }, Rows(f, "dgvThree"));
                Close(f);
            });
            Answer("Changes not saved!", "Yes");
        }

        [Fact]
        public void ImportsAnAccountingDatAsTheProgramSavesIt()
        {
            Fresh();
            File.WriteAllText(Request + "WinReq.ini", "[General]\r\n");
            // Produces an Accounting.dat with SaveLists, moves it under Home and removes both
            // program files, so the next run starts as a first start and imports that file through
            // -f.
            Run("LocalJobTests.SaveLists", "-p", Password);
            string old = Path.Combine(Home, "accounting.dat");
            File.Move(Request + "Accounting.dat", old);
            File.Delete(Request + "WinReq.ini");
            Run("LocalJobTests.ImportSaved", "-p", Password, "-f", old);
        }

        public static void ImportSaved()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f => Click(f, "btnImport"));
            Answer("receive the Accounting information from a Printer?", "No");
            Answer("4 Records Imported.", "OK");
            Do(f =>
            {
                Assert.Equal(new[] { "admin|ips", "bob|b1" }, Rows(f, "dgvOne"));
                Assert.Equal(new[] { "|", "u1|p1" }, Rows(f, "dgvTwo"));
                Assert.Equal("Master Password|master", Rows(f, "dgvAdvanced")[0]);
                Close(f);
            });
            Answer("Changes not saved!", "Yes");
        }

        [Fact]
        public void ExportsTheListsAsCsvRecords()
        {
            Fresh();
            Run("LocalJobTests.ExportCsv", "-p", Password);
            // Each row is expected as its list number followed by quoted fields. The admin row
            // carries its card ID as a fourth field, and the untouched third list still gives one
            // empty record.
            Assert.Equal("1,\"admin\",\"ips\",\"FE01\"\r\n2,\"u1\",\"p1\"\r\n3,\"\",\"\"\r\n", File.ReadAllText(Path.Combine(Home, "out.csv")));
        }

        public static void ExportCsv()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                Edit(f, "dgvTwo", 0, 0, "u1");
                Edit(f, "dgvTwo", 0, 1, "p1");
                Edit(f, "dgvOne", 0, 2, "FE01");
                Click(f, "btn_Export");
            });
            Dialog("Save As", d =>
            {
                // Types the path into the dialog's editable file-name box; the exact type check
                // skips controls derived from ComboBox.
                All<ComboBox>(d).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(Home, "out.csv");
                Press(d, "Save");
            });
            Answer("Done", "OK");
            Do(Close);
            Answer("Changes not saved!", "Yes");
        }

        [Fact]
        public void ACustomPasswordIsAcceptedOnTheNextStart()
        {
            Fresh();
            Run("LocalJobTests.SetCustomPassword", "-p", Password);
            // The second run logs in with the password saved in the first, so the new password
            // must be accepted through -p.
            Run("LocalJobTests.UseCustomPassword", "-p", "secret");
        }

        public static void SetCustomPassword()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                Get<TabControl>(f, "TabCtrl").SelectedIndex = 5;
                Get<CheckBox>(f, "cbPWO").Checked = true;
                Get<TextBox>(f, "tbPWO").Text = "secret";
                Click(f, "btnPWOSave");
            });
            Answer("Settings Saved", "OK");
            Do(Close);
        }

        public static void UseCustomPassword()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                Assert.Equal("secret", Get<TextBox>(f, "tbPWO").Text);
                Close(f);
            });
        }

        [Fact]
        public void ApplyingPrintModeRestartsOnItsFolderAndIni()
        {
            Fresh();
            File.WriteAllText(Print + "IPSPrint.ini", "[General]\r\nRequesterPrompt=Printer User\r\n");
            // Applying the mode is expected to start the program again within the same Run, so the
            // script runs twice and must print PASS both times.
            string output = Run("LocalJobTests.SwitchMode", "-p", Password);
            Assert.Equal(2, output.Split('\n').Count(l => l.Trim() == "PASS"));
        }

        public static void SwitchMode()
        {
            // A marker file tells the two runs apart: it is absent on the first and written just
            // before the mode is applied.
            string restarted = Path.Combine(Home, "restarted");
            if (!File.Exists(restarted))
            {
                Answer("ini not found!", "OK");
                Answer("Accounting.dat not found.", "OK");
                Do(f =>
                {
                    File.WriteAllText(restarted, "");
                    Get<TabControl>(f, "TabCtrl").SelectedIndex = 5;
                    Get<RadioButton>(f, "radIPSPrint").Checked = true;
                    Click(f, "btnAPPMode");
                });
                return;
            }
            // The restarted run finds IPSPrint.ini in Print, so only the Accounting.dat message
            // appears, and that ini's RequesterPrompt is expected as the first tab's title.
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                Assert.True(Get<RadioButton>(f, "radIPSPrint").Checked);
                Assert.Equal("Printer User", Get<TabPage>(f, "tabPage1").Text);
                Click(f, "btnSave");
            });
            Answer("Settings saved", "OK");
            Do(f =>
            {
                Assert.True(File.Exists(Print + "Accounting.dat"));
                Close(f);
            });
        }

        [Fact]
        public void ExitWithUnsavedChangesAsksAndRemovesTheTemporaryFiles()
        {
            Fresh();
            Run("LocalJobTests.ExitAsks", "-p", Password);
            // Home/tmp must be left empty after the program exits.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Home, "tmp")));
        }

        public static void ExitAsks()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                // Temporary files the program is expected to remove on exit.
                File.WriteAllText(Path.Combine(Home, "tmp/Accounting.dat"), "");
                Directory.CreateDirectory(Path.Combine(Home, "tmp/ips_tmp"));
                File.WriteAllText(Path.Combine(Home, "tmp/ips_tmp/accounting.dat"), "");
                Edit(f, "dgvOne", 0, 1, "changed");
                Click(f, "btnExit");
            });
            // "No" keeps the program open; the second exit, answered "Yes", closes it.
            Answer("Changes not saved!", "No");
            Do(f => Click(f, "btnExit"));
            Answer("Changes not saved!", "Yes");
        }
    }
}
