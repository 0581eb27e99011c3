using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using static IPS_UAT.Tests.Script;

namespace IPS_UAT.Tests
{
    // Upload, import from a printer and the automatic mode, against the IPSserve stand-in on 127.0.0.1.
    public class PrinterTests
    {
        /// <summary>
        /// Lies under Home, which Fresh replaces, so each test gets a new, initially absent printer
        /// folder, and StartPrinter must follow Fresh.
        /// </summary>
        static string Printer
        {
            get { return Path.Combine(Home, "printer"); }
        }

        static Process StartPrinter()
        {
            // The server gets the address to serve and the folder it reads and writes as printer
            // storage.
            ProcessStartInfo info = new ProcessStartInfo("mono", Root + "/stubs/IPSserve/bin/Debug/net48/IPSserve.exe 127.0.0.1 " + Printer);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process server = Process.Start(info);
            // Blocks until the server prints its first line, so no scenario connects before it is
            // up; this line is not part of what later tests count.
            server.StandardOutput.ReadLine();
            return server;
        }

        static void Stop(Process server)
        {
            // After the kill and exit, the rest of the redirected output can still be read to the
            // end, as the upload test does.
            server.Kill();
            server.WaitForExit();
        }

        static void TypeAddress(string address)
        {
            // Queues a step for the address prompt, which the program shows as a dialog titled
            // with its own name.
            Dialog("Unified Accounting Tool", d => { Get<TextBox>(d, "tbInput").Text = address; Press(d, "OK"); });
        }

        [Fact]
        public void UploadSendsAccountingDatAndTheIniWhenChecked()
        {
            Fresh();
            // Gives the program an ini file to push, so the first export sends two files.
            File.WriteAllText(Request + "WinReq.ini", "[General]\r\n");
            Process server = StartPrinter();
            try
            {
                Run("PrinterTests.Upload", "-p", Password);
                Run("PrinterTests.IniCheckboxKept", "-p", Password);
            }
            finally
            {
                Stop(server);
            }
            Assert.Equal(3, server.StandardOutput.ReadToEnd().Split('\n').Count(l => l.StartsWith("Received")));
        }

        public static void Upload()
        {
            // Fresh emptied Request, so the program starts without Accounting.dat; the first save
            // creates it.
            Answer("Accounting.dat not found.", "OK");
            Do(f => Click(f, "btnSave"));
            Answer("Settings saved", "OK");
            Do(f => Click(f, "btnExport"));
            TypeAddress("127.0.0.1");
            Answer("Success", "OK");
            Do(f =>
            {
                Assert.Equal(File.ReadAllBytes(Request + "Accounting.dat"), File.ReadAllBytes(Path.Combine(Printer, "Accounting.dat")));
                Assert.Equal(File.ReadAllText(Request + "WinReq.ini"), File.ReadAllText(Path.Combine(Printer, "Push/Ini/WinReq.ini")));
                // Clears the printer folder so the next export is judged only on what it sends.
                Directory.Delete(Printer, true);
                Get<TabControl>(f, "TabCtrl").SelectedIndex = 5;
                Get<CheckBox>(f, "cbPushINI").Checked = false;
                Click(f, "btnExport");
            });
            TypeAddress("127.0.0.1");
            Answer("Success", "OK");
            Do(f =>
            {
                Assert.True(File.Exists(Path.Combine(Printer, "Accounting.dat")));
                Assert.False(Directory.Exists(Path.Combine(Printer, "Push")));
                // An unsaved grid edit makes the next export refuse with the save message.
                Edit(f, "dgvOne", 0, 1, "changed");
                Click(f, "btnExport");
            });
            Answer("Changes must be saved before exporting.", "OK");
            Do(f => Click(f, "btnSave"));
            Answer("Settings saved", "OK");
            Do(f => Click(f, "btnExport"));
            TypeAddress("127.0.0.2");
            Answer("Cannot connect to 127.0.0.2", "OK");
            Do(Close);
        }

        /// <summary>
        /// Second run with the same Home, so the user settings written by Upload are read back.
        /// </summary>
        public static void IniCheckboxKept()
        {
            // Accounting.dat now exists, so the program asks about appending; No leaves the grids
            // as loaded.
            Answer("append the current accounting data?", "No");
            Do(f =>
            {
                // The cleared checkbox from Upload survived the restart.
                Assert.False(Get<CheckBox>(f, "cbPushINI").Checked);
                Close(f);
            });
        }

        [Fact]
        public void ImportFromAPrinterFillsTheGrids()
        {
            Fresh();
            File.WriteAllText(Request + "WinReq.ini", "[General]\r\n");
            Run("LocalJobTests.SaveLists", "-p", Password);
            Directory.CreateDirectory(Printer);
            // Moving the saved file to the printer folder and deleting the ini makes the program
            // start with neither file, which matches the two "not found" answers in
            // ImportFromPrinter.
            File.Move(Request + "Accounting.dat", Path.Combine(Printer, "Accounting.dat"));
            File.Delete(Request + "WinReq.ini");
            Process server = StartPrinter();
            try
            {
                Run("PrinterTests.ImportFromPrinter", "-p", Password);
            }
            finally
            {
                Stop(server);
            }
        }

        public static void ImportFromPrinter()
        {
            Answer("ini not found!", "OK");
            Answer("Accounting.dat not found.", "OK");
            Do(f =>
            {
                // Puts the current cell at column 1 of row 0 of dgvOne before importing.
                Grid(f, "dgvOne").CurrentCell = Grid(f, "dgvOne")[1, 0];
                Click(f, "btnImport");
            });
            Answer("receive the Accounting information from a Printer?", "Yes");
            TypeAddress("127.0.0.1");
            // The four records are spread over the grids: two filled rows in dgvOne, one in
            // dgvTwo, one in dgvThree.
            Answer("4 Records Imported.", "OK");
            Do(f =>
            {
                Assert.Equal(new[] { "admin|ips", "bob|b1" }, Rows(f, "dgvOne"));
                // Rows shows a row with two empty cells as "|".
                Assert.Equal(new[] { "|", "u1|p1" }, Rows(f, "dgvTwo"));
                Assert.Equal(new[] { "|", "d1|" }, Rows(f, "dgvThree"));
                Assert.Equal("Master Password|master", Rows(f, "dgvAdvanced")[0]);
                Click(f, "btnImport");
            });
            Answer("receive the Accounting information from a Printer?", "Yes");
            TypeAddress("127.0.0.2");
            Do(f =>
            {
                Assert.Equal(new[] { "admin|ips", "bob|b1" }, Rows(f, "dgvOne"));
                Close(f);
            });
            // The import left changes unsaved, so closing asks; Yes lets the program close.
            Answer("Changes not saved!", "Yes");
        }

        [Fact]
        public void AutomaticModeImportsSavesUploadsAndCloses()
        {
            Fresh();
            File.WriteAllText(Request + "WinReq.ini", "[General]\r\n");
            Run("LocalJobTests.SaveLists", "-p", Password);
            string csv = Path.Combine(Home, "auto.csv");
            // Two CSV records: the one starting with 1 is expected under PullDownRequester, the
            // one starting with 2 under PullDownDistribution, per the asserts below.
            File.WriteAllText(csv, "1,\"carol\",\"c1\"\r\n2,\"u2\",\"p2\"\r\n");
            Process server = StartPrinter();
            try
            {
                // The Automatic scenario queues no steps, so the child passes only if the program,
                // given -A, the CSV and the address, finishes and closes by itself within the
                // 60-second watchdog and shows no dialog.
                Run("PrinterTests.Automatic", "-A", "-f", csv, "-i", "127.0.0.1", "-p", Password);
                // Reads back from the server what the program uploaded and joins the lines with
                // "\n" so whole sections can be matched.
                string held = string.Join("\n", new KAW().get(IPAddress.Loopback, 1));
                Assert.Contains("MP=master001000", held);
                Assert.Contains("[PullDownDistribution]\nu2\np2\n", held);
                // The imported requester carol follows the existing admin entry, showing the CSV
                // was appended to the saved lists.
                Assert.Contains("[PullDownRequester]\nadmin\nips\ncarol\nc1\n", held);
            }
            finally
            {
                Stop(server);
            }
        }

        public static void Automatic()
        {
        }

        [Fact]
        public void PrinterClientTellsNotFoundAndCannotConnect()
        {
            Fresh();
            Process server = StartPrinter();
            try
            {
                // Fresh gave a new Home, so the printer folder holds no data yet and the server
                // answers "Not Found".
                Assert.Equal("Not Found", new KAW().get(IPAddress.Loopback, 1)[0]);
            }
            finally
            {
                Stop(server);
            }
            // With the server stopped, the same call reports it cannot connect.
            Assert.Equal(new[] { "Cannot Connect" }, new KAW().get(IPAddress.Loopback, 2));
        }
    }
}
