/*
 * Runs each UAT scenario as a separate child process of this assembly: Run launches mono on it
 * with the program's arguments and a scenario name, and Main invokes that scenario to fill a queue
 * of steps before starting the program's own entry point. A 100 ms WinForms timer matches the head
 * step against the visible forms, acts on it, and fails the child on unexpected forms, exceptions,
 * a 60-second stall or leftover steps. Failures print "FAIL:" and exit 1, which Run turns into an
 * assertion carrying the child's output. Fresh must run before Run so Home points at a new
 * settings folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPS_UAT.Tests
{
    // A test starts the program in a child process (this assembly, run by mono with the
    // program's arguments); the child plays a scenario, a static method of a test class,
    // that answers the program's dialogs and works its controls, then starts the program
    // through its entry point, as a user starts it.
    public static class Script
    {
        public const string Password = "8675309";
        public const string Request = "/usr/share/IPS/Request/";
        public const string Print = "/usr/share/IPS/IPSPrint/";
        public static string Home;

        /// <summary>
        /// Walks up from the assembly folder until one holds IPS_UAT.slnx, so the tests must run
        /// from inside the solution tree.
        /// </summary>
        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "IPS_UAT.slnx")))
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        // Empty data folders and a new home (user settings) and TMP for the next runs.
        public static void Fresh()
        {
            // Only files directly in each folder are deleted; subfolders stay.
            foreach (string folder in new[] { Request, Print })
            {
                Directory.CreateDirectory(folder);
                foreach (string file in Directory.GetFiles(folder))
                    File.Delete(file);
            }
            Home = Path.Combine(Path.GetTempPath(), "uat" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "tmp"));
        }

        public static string Run(string scenario, params string[] args)
        {
            // The child is this same test assembly; each argument is wrapped in quotes so paths
            // with spaces stay one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "--debug \"" + new Uri(typeof(Script).Assembly.CodeBase).LocalPath + "\" " +
                string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["UAT_SCENARIO"] = scenario;
            // HOME and TMP under Home keep user settings and temporary files separate for each
            // test.
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["TMP"] = Path.Combine(Home, "tmp");
            // Lets Mono resolve Windows-style paths regardless of case and separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Removing these makes the per-user folders fall back to ones under HOME.
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process child = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot stall the
                // child.
                string output = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                Assert.True(child.ExitCode == 0, scenario + ":\n" + output);
                return output;
            }
        }

        [STAThread]
        static int Main()
        {
            // The scenario name is "Class.Method" inside this namespace; the method only queues
            // steps.
            string[] name = Environment.GetEnvironmentVariable("UAT_SCENARIO").Split('.');
            Home = Environment.GetEnvironmentVariable("HOME");
            typeof(Script).Assembly.GetType("IPS_UAT.Tests." + name[0]).GetMethod(name[1]).Invoke(null, null);
            // Background watchdog: if the program is still running after 60 seconds, it fails
            // naming the step still awaited.
            new System.Threading.Thread(delegate ()
            {
                System.Threading.Thread.Sleep(60000);
                Fail("timed out waiting for " + (steps.Count > 0 ? steps.Peek().What : "the program to close"));
            }) { IsBackground = true }.Start();
            // The timer only ticks once the program's entry point runs its message loop.
            Timer timer = Ticking();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            timer.Dispose();
            // The program has closed; any step left means it ended early.
            if (steps.Count > 0)
                Fail("the program closed before: " + steps.Peek().What);
            Console.WriteLine("PASS");
            return 0;
        }

        class Step
        {
            public string What;
            public Func<Form, bool> Fits;
            public Action<Form> Act;
        }

        /// <summary>
        /// Steps are consumed strictly in order; only the head is ever tried.
        /// </summary>
        static readonly Queue<Step> steps = new Queue<Step>();
        /// <summary>
        /// The last dialog acted on is ignored by later ticks and by the main-window check, so an
        /// answered box still visible is neither matched again nor reported as unexpected.
        /// </summary>
        static Form lastDialog;

        // Presses the button of the message box that shows this text.
        public static void Answer(string text, string button)
        {
            steps.Enqueue(new Step
            {
                What = "message \"" + text + "\"",
                Fits = f => MessageOf(f) != null && MessageOf(f).Contains(text),
                Act = f => Press(f, button)
            });
        }

        // Works the dialog whose title is this.
        public static void Dialog(string title, Action<Form> act)
        {
            steps.Enqueue(new Step { What = "dialog " + title, Fits = f => f.Text == title && !(f is Form1), Act = act });
        }

        // Works the main window once it waits for the user.
        public static void Do(Action<Form1> act, Func<Form1, bool> when = null)
        {
            steps.Enqueue(new Step
            {
                What = "the main window",
                Fits = f => f is Form1 && !Get<ProgressBar>(f, "prgBar").Visible && (when == null || when((Form1)f)) &&
                    Application.OpenForms.Cast<Form>().All(o => o == f || o == lastDialog || !o.Visible),
                Act = f => act((Form1)f)
            });
        }

        // A timer does not tick while its own tick runs: each step that may open a dialog gets a new one.
        static Timer Ticking()
        {
            Timer timer = new Timer();
            // Polls every 100 ms.
            timer.Interval = 100;
            timer.Tick += delegate { Tick(); };
            timer.Start();
            return timer;
        }

        static void Tick()
        {
            Form[] open = Application.OpenForms.Cast<Form>().Where(f => f.Visible && f != lastDialog).ToArray();
            Step step = steps.Count > 0 ? steps.Peek() : null;
            // Searches the newest open form first, so a box on top of the main window wins.
            Form target = step == null ? null : open.Reverse().FirstOrDefault(step.Fits);
            if (target == null)
            {
                // With nothing fitting, any visible non-main form fails the run, except while the
                // head step waits for a dialog.
                Form other = open.FirstOrDefault(f => !(f is Form1) && !(step != null && step.What.StartsWith("dialog")));
                if (other != null)
                    Fail("unexpected " + (MessageOf(other) ?? other.GetType().Name + " " + other.Text));
                return;
            }
            // Dequeued before acting, so ticks during a modal dialog opened by Act already see the
            // next step.
            steps.Dequeue();
            if (!(target is Form1))
                lastDialog = target;
            // Act may block inside a modal dialog's own loop; the new timer keeps steps running
            // there and is disposed once Act returns.
            Timer nested = Ticking();
            try
            {
                step.Act(target);
            }
            catch (Exception ex)
            {
                Fail(step.What + ": " + ex);
            }
            nested.Dispose();
        }

        static string MessageOf(Form f)
        {
            // Forms with no non-public instance field msgbox_text give null and are not treated as
            // message boxes.
            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text == null ? null : (string)text.GetValue(f);
        }

        static void Fail(string why)
        {
            Console.WriteLine("FAIL: " + why);
            Console.Out.Flush();
            // Exits the whole child from any thread, including the watchdog; Run then reports this
            // output.
            Environment.Exit(1);
        }

        public static T Get<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; a missing name throws on the empty result.
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static void Press(Control parent, string button)
        {
            // Ampersands are stripped so mnemonic captions such as "&OK" match "OK".
            All<Button>(parent).First(b => b.Text.Replace("&", "") == button).PerformClick();
        }

        public static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            // Depth-first: a control is yielded before its children.
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    yield return (T)c;
                foreach (T inner in All<T>(c))
                    yield return inner;
            }
        }

        public static void Click(Form1 f, string button)
        {
            Get<Button>(f, button).PerformClick();
        }

        public static DataGridView Grid(Form1 f, string name)
        {
            return Get<DataGridView>(f, name);
        }

        // The grid's cells as "a|b" a row, the new row left out.
        public static string[] Rows(Form1 f, string name)
        {
            return Grid(f, name).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Where(c => c.OwningColumn.Visible).Select(c => c.Value))).ToArray();
        }

        public static void Edit(Form1 f, string grid, int row, int column, object value)
        {
            DataGridView g = Grid(f, grid);
            // Adds rows until Rows.Count is at least row + 2, e.g. two rows for row 0.
            while (g.Rows.Count <= row + 1)
                g.Rows.Add();
            g.Rows[row].Cells[column].Value = value;
        }

        public static void Close(Form1 f)
        {
            // Closing the main window ends the program's message loop unless a prompt stops it, as
            // in ImportFromPrinter.
            f.Close();
        }
    }
}
