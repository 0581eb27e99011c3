/*
 * Edits and distributes a pull-down accounting configuration made of three name/password lists,
 * six prompt flags and a master password. These are stored in a password-protected zip named
 * Accounting.dat next to an INI file that holds the three prompt captions. Form1_Load checks the
 * password, reads both files into the grids and optionally keeps the existing entries.
 * btnImport_Click merges entries fetched by GetAcct, from another Accounting.dat or from a CSV
 * file; btnSave_Click writes the grids back; btnExport_Click hands the saved files to an external
 * uploader through SendAcct. The Dirty flag, the shared cell and sectionGrid fields and Globals
 * connect these steps, and in automatic mode load, import, save, export and close run as one
 * chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace IPS_UAT
{
    /// <summary>
    /// Single window holding all state. Form1_Load creates the grid rows in a fixed order, and
    /// btnSave_Click, the import paths and Update_Felica then reach them by row and column index,
    /// so those positions must stay in step.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Set when a grid cell changes or an import adds rows, and cleared after loading and after
        /// a successful save. Closing asks for confirmation while it is true, and exporting is
        /// refused.
        /// </summary>
        private bool Dirty;

        /// <summary>
        /// Lines fetched by GetAcct. The field is static because GetAcct is static, and only the
        /// address branch of btnImport_Click reads it.
        /// </summary>
        static List<string> ImportFileList;

        public short intCharset = 0;
        /// <summary>
        /// Scratch cell reference shared by export, import and save. Each use assigns it before
        /// reading, so no value carries over between methods.
        /// </summary>
        DataGridViewCell cell;
        /// <summary>
        /// Read once when the type is initialised, so a change to the mode setting only takes
        /// effect after the restart in btnAPPMode_Click. It picks the data folder and INI name in
        /// Form1_Load and SendAcct.
        /// </summary>
        private static bool isIPSPrint = IPS_UAT.Properties.Settings.Default.isIPSPrint;
        /// <summary>
        /// Marks that the current import comes from an address rather than a file; reset at the
        /// start of each btnImport_Click.
        /// </summary>
        private static bool KAWImported = false;

        System.IO.StreamReader datReader;
        /// <summary>
        /// Grid the parser is filling while it walks the lines of an accounting file. Section
        /// header lines switch it, and dgvPromptSetup serves only as the marker for the [FelicaID]
        /// section; that grid is never filled from it.
        /// </summary>
        DataGridView sectionGrid;
        /// <summary>
        /// Six '0'/'1' characters taken from the end of the MP= line. Form1_Load turns them into
        /// the Prompt Setup check boxes, and btnSave_Click writes them back in the same positions.
        /// </summary>
        char[] promptFlags;

        string dataDir = "";
        string iniFile = "";
        /// <summary>
        /// Value of the TMP environment variable. Decrypted copies and copies waiting to be
        /// encrypted of Accounting.dat are placed here and deleted after use.
        /// </summary>
        string tmpDir = "";
        /// <summary>
        /// Path given by -f or picked in the open dialog; cleared at the end of a file import so
        /// the next import asks again.
        /// </summary>
        string ImportFile = "";
        public string strFont = "";
        string fileText = "";
        /// <summary>
        /// Target address from -i, the import prompt or the export prompt. btnExport_Click clears
        /// it afterwards, so a later export asks for it again.
        /// </summary>
        private string IPAddress = "";

        /// <summary>
        /// Zip component used in both directions by EncryptFile and DecryptFile. Both methods set
        /// its properties on each call, so the calls must not overlap.
        /// </summary>
        private POLARZIPLIGHTLib.ZIPLight pzip = new POLARZIPLIGHTLib.ZIPLightClass();
        /// <summary>
        /// Lines of the most recently read accounting or CSV file. They are split on '\n', so each
        /// line keeps any trailing '\r' until it is trimmed or parsed.
        /// </summary>
        private string[] WholeFile;

        /// <summary>
        /// appendGiven records that -a carried yes or no and Append holds which one; without -a,
        /// Form1_Load asks the user instead.
        /// </summary>
        bool appendGiven = false;
        bool Append = false;

        private string CardReaderID = "";
        private bool CardReaderStartupError = false;

        IContainer components;
        Button btnImport;
        Button btnSave;
        Button btnExit;
        Label lbl;
        ProgressBar prgBar;
        TabControl TabCtrl;
        TabPage tabPage1;
        TabPage tabPage2;
        DataGridView dgvTwo;
        TabPage tabPage3;
        DataGridView dgvThree;
        TabPage tabPage4;
        DataGridView dgvPromptSetup;
        TabPage tabPage5;
        DataGridView dgvAdvanced;
        OpenFileDialog DLG;
        DataGridViewTextBoxColumn Column1;
        DataGridViewTextBoxColumn Column2;
        DataGridViewTextBoxColumn Column3;
        DataGridViewTextBoxColumn Column4;
        DataGridViewTextBoxColumn one;
        Button btnExport;
        DataGridViewTextBoxColumn Data;
        DataGridViewTextBoxColumn Value;
        SaveFileDialog SFDLG;
        Button btn_Export;
        DataGridView dgvOne;
        ToolTip toolTip1;
        Button btnReaderOn;
        DataGridViewTextBoxColumn Entry;
        DataGridViewTextBoxColumn Password;
        DataGridViewTextBoxColumn FID;
        System.ComponentModel.BackgroundWorker bwImport;
        Button btnReaderOff;
        Label lblReaderStatus;
        TabPage tabOptions;
        CheckBox cbCardReader;
        GroupBox gbCardReader;
        Label lblCardReaderPort;
        ComboBox combSerialPorts;
        GroupBox gbLDAP;
        Button btnLDAP;
        Label lblResults;
        CheckBox cbLDAPSupport;
        ListBox lbLDAPUserNames;
        Button btnLDAPAdd;
        GroupBox gbAPPMode;
        RadioButton radIPSRequest;
        RadioButton radIPSPrint;
        Button btnAPPMode;
        GroupBox gbPushINI;
        CheckBox cbPushINI;
        GroupBox gbPWO;
        TextBox tbPWO;
        Button btnPWOSave;
        CheckBox cbPWO;

        /// <summary>
        /// Results of the last successful directory query. The two lists are filled independently,
        /// so an entry without a mail value shifts positions, and index i in one list need not
        /// match index i in the other.
        /// </summary>
        static List<string> LDAPUserNames = new List<string>();
        static List<string> LDAPEMailAddr = new List<string>();

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Startup sequence: restore settings, parse the command line, authenticate, resolve the
        /// data folder and INI, load Accounting.dat with or without its entries, build the Prompt
        /// Setup and Advanced rows, then start the automatic chain if requested. An exception after
        /// authentication is reported and leaves the form open in whatever state it had reached.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // When CallUpgrade is set, earlier user settings are pulled in through Upgrade and the
            // flag is cleared so the copy happens once.
            if (IPS_UAT.Properties.Settings.Default.CallUpgrade)
            {
                IPS_UAT.Properties.Settings.Default.Upgrade();
                IPS_UAT.Properties.Settings.Default.CallUpgrade = false;
            }
            if (IPS_UAT.Properties.Settings.Default.PushINI)
                cbPushINI.CheckState = CheckState.Checked;
            else
                cbPushINI.CheckState = CheckState.Unchecked;

            string Prompt = "";
            string RequesterPrompt = "";
            string DescriptionPrompt = "";

            // Makes the window visible before the slow work below, so the progress bar, the label
            // and any message boxes appear over it while loading runs inside the Load event.
            this.Show();

            string[] cmds = Environment.GetCommandLineArgs();
            int j;

#region Commandline parsing
            if (cmds.Length > 1)
            {
                // Walks every argument after the program path. A switch's value is read from the
                // next argument but is not skipped, so the loop visits that value again and it
                // falls to default unless it spells a switch itself. For example, '-p -A' sets the
                // password to "-A" and also turns on automatic mode.
                for (j = 1; j <= cmds.Length - 1; j++)
                {
                    // Value of the following argument, or an empty string when the switch is the
                    // last argument.
                    string next = j < cmds.Length - 1 ? cmds[j + 1] : "";
                    switch (cmds[j])
                    {
                        case "-f":
                            ImportFile = next;
                            continue;
                        case "-i":
                            IPAddress = next;
                            continue;
                        case "-A":
                            Globals.AutoMode = true;
                            continue;
                        // Only yes or no, in any letter case, counts as given. Any other value, or
                        // none, clears appendGiven so Form1_Load will ask.
                        case "-a":
                            if (next.ToLower() == "yes")
                            {
                                appendGiven = true;
                                Append = true;
                                continue;
                            }
                            else if (next.ToLower() == "no")
                            {
                                appendGiven = true;
                                Append = false;
                                continue;
                            }
                            else
                            {
                                appendGiven = false;
                                continue;
                            }
                        case "-p":
                            Globals.Password = next;
                            continue;
                        case "-?":
                            MessageBox.Show("Help:\r\n" +
                                " -f File to import\r\n" +
                                " -i IPAddress to export to\r\n" +
                                " -p Password\r\n" +
                                " -A Automatic mode (-f, -i, and -p required)\r\n" +
                                " -a (yes or no) Append");
                            this.Dirty = false;
                            this.Close();
                            return;
                        default:
                            continue;
                    }
                }
            }

            // The | operators bind tighter than &&, so this reads as automatic mode together with
            // any one of password, address or file being empty.
            if (Globals.AutoMode && Globals.Password == "" | IPAddress == "" | ImportFile == "")
            {
                MessageBox.Show("All data must be set to use Auto mode!\r\nPlease specify -f,-i and -p");
                this.Dirty = false;
                this.Close();
                return;
            }
#endregion

            // Writing cbPWO.Checked raises cbPWO_CheckedChanged when the value changes, which
            // persists UsePWO and enables or disables the override box before its text is filled
            // in here.
            if (IPS_UAT.Properties.Settings.Default.UsePWO)
            {
                cbPWO.Checked = true;
                tbPWO.Text = IPS_UAT.Properties.Settings.Default.pwOverride;
            }
            else
            {
                cbPWO.Checked = false;
                tbPWO.Text = null;
            }


            if (IPS_UAT.Properties.Settings.Default.isIPSPrint)
                radIPSPrint.Checked = true;
            else
                radIPSRequest.Checked = true;


            Globals.SetThreadLocale(System.Globalization.CultureInfo.CurrentCulture.LCID);
            this.Dirty = false;
            this.Cursor = Cursors.WaitCursor;
            this.prgBar.Visible = true;
            this.lbl.Visible = true;

            // Without -p the login dialog is shown modally, and the check below reads
            // Globals.Password after it closes.
            if (Globals.Password == "")
            {
                LoginForm login = new LoginForm();
                login.ShowDialog();
            }


            // Access is granted when the MasterPasswords setting contains the entered value, or
            // when the override is enabled and the entry equals the saved override. With the
            // override enabled and saved empty, an empty entry passes.
            if (IPS_UAT.Properties.Settings.Default.MasterPasswords.Contains(Globals.Password) | (IPS_UAT.Properties.Settings.Default.UsePWO && Globals.Password == IPS_UAT.Properties.Settings.Default.pwOverride))
            {
                try
                {
                    // Data folder under the common application data path, chosen by the mode read
                    // at startup. Every later file path is built by appending a name to it, which
                    // is why it keeps its trailing slash.
                    if (isIPSPrint)
                        dataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"/IPS/IPSPrint/";
                    else
                        dataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"/IPS/Request/";

                    if (dataDir == null)
                    {
                        this.Cursor = Cursors.Default;
                        MessageBox.Show("Path not found! ");
                        return;
                    }

                    tmpDir = Environment.GetEnvironmentVariable("TMP");

                    if (isIPSPrint)
                        iniFile = dataDir + "IPSPrint.ini";
                    else
                        iniFile = dataDir + "WinReq.ini";

                    // The three captions come from the General section of the INI. When the file
                    // is missing, fixed English captions are used, and btnSave_Click later skips
                    // writing them back.
                    if (File.Exists(iniFile))
                    {
                        Prompt = INIFileInterop.INIWrapper.GetINIValue(iniFile, "General", "Prompt");
                        RequesterPrompt = INIFileInterop.INIWrapper.GetINIValue(iniFile, "General", "RequesterPrompt");
                        DescriptionPrompt = INIFileInterop.INIWrapper.GetINIValue(iniFile, "General", "DescriptionPrompt");
                    }
                    else
                    {
                        MessageBox.Show("ini not found!\r\nUsing default settings.");
                        Prompt = "User Name";
                        RequesterPrompt = "Requester";
                        DescriptionPrompt = "Description";
                        this.Dirty = true;
                    }

                    // dgvOne holds the Requester list, dgvTwo the distribution list and dgvThree
                    // the Description list; their tab captions are set from the three prompts.
                    this.tabPage1.Text = RequesterPrompt;
                    this.tabPage2.Text = Prompt;
                    this.tabPage3.Text = DescriptionPrompt;
                    this.tabPage4.Text = "Prompt Setup";
                    this.tabPage5.Text = "Advanced";
                    this.Refresh();

                    // An existing Accounting.dat always supplies the master password and flags.
                    // Its list entries are loaded only when appending is chosen by -a yes or by
                    // the user's answer.
                    if (File.Exists(dataDir + "Accounting.dat"))
                    {
                        DialogResult dResult;
                        // Automatic mode always answers No, so the imported file replaces the
                        // lists. Otherwise -a decides, and the user is asked only when -a is
                        // absent.
                        if (Globals.AutoMode)
                            dResult = DialogResult.No;
                        else if (appendGiven)
                        {
                            if (Append)
                                dResult = DialogResult.Yes;
                            else
                                dResult = DialogResult.No;
                        }
                        else
                            dResult = MessageBox.Show("Do you wish to append the current accounting data?", "?", MessageBoxButtons.YesNo);

                        // Extracts the zipped Accounting.dat into the temp folder, overwriting any
                        // copy there, then reads it whole with the system default encoding.
                        DecryptFile(dataDir + "Accounting.dat", tmpDir);
                        datReader = new StreamReader(tmpDir + "\\Accounting.dat", Encoding.Default);
                        fileText = datReader.ReadToEnd();
                        datReader.Close();
                        this.WholeFile = fileText.Split('\n');
                        // Ten extra steps of headroom keep Value below Maximum while every line
                        // adds one.
                        prgBar.Maximum = WholeFile.Length + 10;

                        //Both read from the .DAT....
                        //This section reads the accounting.dat file picking out the master password
                        //and the list names for the pulldown boxes
                        string textTochk;
                        string data;
                        // Append path: the file's entries go into the grids alongside the master
                        // password.
                        if (dResult == System.Windows.Forms.DialogResult.Yes)
                        {
                            //Begin loading all names into temp List<Lists>
                            //to disable sorting should they have values imported
                            List<ListEntry> list1 = new List<ListEntry>();
                            List<ListEntry> list2 = new List<ListEntry>();
                            List<ListEntry> list3 = new List<ListEntry>();

                            // Each section body is a sequence of line pairs, a name line followed
                            // by its password line; the loop index is moved past the second line
                            // of each pair.
                            for (int i = 0; i <= WholeFile.Length - 1; i++)
                            {
                                string line = WholeFile[i];
                                prgBar.Value = prgBar.Value + 1;

                                textTochk = line.Trim();
                                // The MP= line ends in six flag digits after the master password.
                                // For "MP=abc101001", the last six characters "101001" become
                                // promptFlags, and the text between the prefix and them, "abc",
                                // fills the Master Password row. That row becomes row 0 of
                                // dgvAdvanced because nothing is added there earlier.
                                if (textTochk.Contains("MP="))
                                {
                                    string flags = textTochk.Substring(textTochk.Length - 6, 6);
                                    string strNewData = textTochk.Remove(0, 3);
                                    strNewData = strNewData.Remove(strNewData.Length - 6, 6);
                                    dgvAdvanced.Rows.Add("Master Password", strNewData);
                                    promptFlags = flags.ToCharArray();
                                    continue;
                                }

                                ListEntry litem = new ListEntry();
                                // Section header lines only retarget sectionGrid and update the
                                // label. Lines before the first header, other than MP=, are
                                // ignored because sectionGrid is still null.
                                switch (textTochk)
                                {
                                    case "[PullDownDistribution]":
                                        sectionGrid = dgvTwo;
                                        lbl.Text = "Importing " + Prompt + " Fields";
                                        continue;
                                    case "[PullDownRequester]":
                                        sectionGrid = dgvOne;
                                        lbl.Text = "Importing " + RequesterPrompt + " Fields";
                                        continue;
                                    case "[PullDownDescription]":
                                        sectionGrid = dgvThree;
                                        lbl.Text = "Importing " + DescriptionPrompt + " Fields";
                                        continue;
                                }

                                // Blank name lines are skipped so they do not break the pairing,
                                // but a blank line right after a name is still consumed as that
                                // name's empty password. The dgvPromptSetup alternative cannot
                                // match here because this method has no [FelicaID] case.
                                if (textTochk != "" | sectionGrid == dgvPromptSetup)
                                {
                                    // Every name line must be followed by its password line, since
                                    // WholeFile[i + 1] is read unconditionally and i++ then skips
                                    // it.
                                    if (sectionGrid == dgvOne)
                                    {
                                        data = WholeFile[i + 1];
                                        i++;
                                        litem.UserName = textTochk.Trim();
                                        litem.Password = data.Trim();
                                        list1.Add(litem);
                                    }
                                    if (sectionGrid == dgvTwo)
                                    {
                                        data = WholeFile[i + 1];
                                        i++;
                                        litem.UserName = textTochk.Trim();
                                        litem.Password = data.Trim();
                                        list2.Add(litem);
                                    }
                                    if (sectionGrid == dgvThree)
                                    {
                                        data = WholeFile[i + 1];
                                        i++;
                                        litem.UserName = textTochk.Trim();
                                        litem.Password = data.Trim();
                                        list3.Add(litem);
                                    }
                                    // Lets the window repaint and the progress bar move during a
                                    // long file; other UI events, including button clicks, can
                                    // also run here.
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }

                            //Begin adding to actual pulldown grids
                            lbl.Text = "Importing " + RequesterPrompt + " Fields";
                            System.Windows.Forms.Application.DoEvents();
                            // Requester rows reach dgvOne only while Globals.UseFelica is false at
                            // this point. It is switched on further down, after the grids are
                            // filled.
                            foreach (ListEntry itm in list1)
                            {
                                if (!Globals.UseFelica) //no id with Felica ID set
                                {
                                    dgvOne.Rows.Add(itm.UserName, itm.Password);
                                }
                            }
                            lbl.Text = "Importing " + DescriptionPrompt + " Fields";
                            System.Windows.Forms.Application.DoEvents();
                            foreach (ListEntry itm in list3)
                            {
                                dgvThree.Rows.Add(itm.UserName, itm.Password);
                            }
                            lbl.Text = "Importing " + Prompt + " Fields";
                            System.Windows.Forms.Application.DoEvents();
                            foreach (ListEntry itm in list2)
                            {
                                dgvTwo.Rows.Add(itm.UserName, itm.Password);
                            }

                        }
                        else
                        {
                            // Non-append path: only the MP= line is taken, the list entries are
                            // discarded and dgvOne gets the default admin row.
                            this.Dirty = true;
                            for (int i = 0; i <= WholeFile.Length - 1; i++)
                            {
                                string line = WholeFile[i];
                                prgBar.Value = prgBar.Value + 1;

                                textTochk = line.Trim();
                                if (textTochk.Contains("MP="))
                                {
                                    string flags = textTochk.Substring(textTochk.Length - 6, 6);
                                    string strNewData = textTochk.Remove(0, 3);
                                    strNewData = strNewData.Remove(strNewData.Length - 6, 6);
                                    dgvAdvanced.Rows.Add("Master Password", strNewData);
                                    promptFlags = flags.ToCharArray();
                                }
                            }
                            dgvOne.Rows.Add("admin", "ips");
                        }

                        // The plain-text extract is removed as soon as it has been read.
                        if (File.Exists(tmpDir + "\\Accounting.dat"))
                            File.Delete(tmpDir + "\\Accounting.dat");
                    }
                    else
                    {
                        // Without Accounting.dat a default set is built: a master password, an
                        // admin requester, one empty row in each other list and all six flags off.
                        MessageBox.Show("Accounting.dat not found. Using default settings.");
                        dgvAdvanced.Rows.Add("Master Password", "ips");
                        dgvOne.Rows.Add("admin", "ips");
                        dgvThree.Rows.Add("", "");
                        dgvTwo.Rows.Add("", "");
                        promptFlags = "000000".ToCharArray();
                        this.Dirty = true;
                    }

                    //Set up newly formatted checkbox columns
                    DataGridViewCheckBoxColumn chk;
                    bool val;

                    // The check box column is inserted at index 1 at runtime, after the read-only
                    // caption column, so btnSave_Click reads each flag from Cells[1].
                    chk = new DataGridViewCheckBoxColumn();
                    chk.ValueType = typeof(bool);
                    dgvPromptSetup.Columns.Insert(1, chk);
                    // Rows are added in display order, but they take their flags from different
                    // positions: row 0 uses promptFlags[2], row 1 [0], row 2 [3], row 3 [1], row 4
                    // [5] and row 5 [4]. With flags "101001", rows 0, 1 and 4 are ticked, meaning
                    // Requester pulldown, Requester required and Description pulldown.
                    if (promptFlags[2].ToString() == "1")
                        val = true;
                    else
                        val = false;
                    dgvPromptSetup.Rows.Add(RequesterPrompt + " is a pulldown", val);
                    if (promptFlags[0].ToString() == "1")
                        val = true;
                    else
                        val = false;
                    dgvPromptSetup.Rows.Add(RequesterPrompt + " is required", val);
                    if (promptFlags[3].ToString() == "1")
                        val = true;
                    else
                        val = false;
                    dgvPromptSetup.Rows.Add(Prompt + " is a pulldown", val);
                    if (promptFlags[1].ToString() == "1")
                        val = true;
                    else
                        val = false;
                    dgvPromptSetup.Rows.Add(Prompt + " is required", val);
                    if (promptFlags[5].ToString() == "1")
                        val = true;
                    else
                        val = false;
                    dgvPromptSetup.Rows.Add(DescriptionPrompt + " is a pulldown", val);
                    if (promptFlags[4].ToString() == "1")
                        val = true;
                    else
                        val = false;
                    dgvPromptSetup.Rows.Add(DescriptionPrompt + " is required", val);
                    // Felica support is switched on for the rest of the session once the grids are
                    // filled. The Felica ID column of dgvOne stays hidden, because only
                    // Update_Felica changes its visibility.
                    Globals.UseFelica = true;

                    // Rows 1 to 3 of dgvAdvanced hold the three captions. btnSave_Click writes row
                    // 2 to Prompt, row 1 to RequesterPrompt and row 3 to DescriptionPrompt, so
                    // these positions must not change.
                    dgvAdvanced.Rows.Add("First Pulldown:", RequesterPrompt);
                    dgvAdvanced.Rows.Add("Second Pulldown:", Prompt);
                    dgvAdvanced.Rows.Add("Third Pulldown:", DescriptionPrompt);
                    prgBar.Value = 0;
                    prgBar.Visible = false;
                    lbl.Visible = false;
                    // Cleared after loading, which also overrides the Dirty = true set above for a
                    // missing INI, a missing file or a dropped list.
                    this.Dirty = false;
                    this.Cursor = Cursors.Default;

                    // Automatic mode goes straight on to the import, which in turn saves and
                    // exports.
                    if (Globals.AutoMode)
                        btnImport_Click("Command Line", EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("error: " + ex.Message + "\r\n The program might be in a bad state, it is recomended to restart the program");
                }
            }
            else
            {
                // A failed check closes the form. The message is skipped in automatic mode and
                // when Globals.Password holds "Cancel".
                if (!Globals.AutoMode)
                    if (Globals.Password != "Cancel")
                        MessageBox.Show("Bad Password");
                this.Close();
            }


        }

        /// <summary>
        /// Zips the file named Accounting.dat from the Inputfile folder into the archive path
        /// OutputFile, under the archive password set here. Inputfile is a folder, not a file.
        /// </summary>
        public void EncryptFile(string Inputfile, string OutputFile)
        {
            this.pzip.FilesToProcess = "Accounting.dat";
            this.pzip.SourceDirectory = Inputfile;
            this.pzip.ZipFileName = OutputFile;
            this.pzip.Password = "ZIP_PASSWORD_PLACEHOLDER";

            this.pzip.RecurseSubDirectories = false;
            this.pzip.Add();
        }

        /// <summary>
        /// Extracts only the Accounting.dat entry from the archive Inputfile into the folder
        /// OutputFile, overwriting an existing copy and using the same password as EncryptFile.
        /// </summary>
        public void DecryptFile(string Inputfile, string OutputFile)
        {
            this.pzip.ExtractDirectory = OutputFile;
            this.pzip.FilesToProcess = "Accounting.dat";
            this.pzip.ZipFileName = Inputfile;
            this.pzip.RecurseSubDirectories = false;
            this.pzip.Password = "ZIP_PASSWORD_PLACEHOLDER";
            this.pzip.Overwrite = true;
            this.pzip.Extract();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Writes the three lists in the layout the CSV branch of btnImport_Click reads. Each line
        /// holds the list number 1, 2 or 3, the quoted name and password, and for list 1 the quoted
        /// Felica ID when Globals.UseFelica is set. Rows without a name are skipped, e.g. name
        /// user1 with password pw gives 1,"user1","pw". A cancelled dialog writes nothing.
        /// </summary>
        private void Export_To_CSV()
        {
            Globals.SetThreadLocale(System.Globalization.CultureInfo.CurrentCulture.LCID);
            this.Cursor = Cursors.WaitCursor;
            if (SFDLG.ShowDialog() != DialogResult.Cancel)
            {
                try
                {
                    StreamWriter str;
                    int k;
                    // The target is deleted first and the writer opens with append off, so the
                    // file holds only this export.
                    if (File.Exists(SFDLG.FileName))
                        File.Delete(SFDLG.FileName);
                    str = new StreamWriter(SFDLG.FileName, false, Encoding.Default);
                    for (k = 0; k <= dgvOne.Rows.Count - 1; k++)
                    {
                        // The name cell of each row decides whether the row is written, which also
                        // skips the grid's empty new-row line.
                        cell = dgvOne.Rows[k].Cells[0];
                        if (cell.Value != null)
                        {
                            str.Write("1,");
                            str.Write("\"" + cell.Value.ToString().Trim() + "\",");
                            cell = dgvOne.Rows[k].Cells[1];
                            if (cell.Value != null)
                            {
                                // With Felica off, the password ends the line. With it on, a third
                                // field follows, or the line ends after the trailing comma when
                                // the ID cell is empty.
                                if (!Globals.UseFelica)
                                {
                                    str.Write("\"" + cell.Value.ToString().Trim() + "\"\r\n");
                                }
                                else
                                {
                                    str.Write("\"" + cell.Value.ToString().Trim() + "\",");

                                    cell = dgvOne.Rows[k].Cells[2];

                                    if (cell.Value != null)
                                    {
                                        str.Write("\"" + cell.Value.ToString().Trim() + "\"\r\n");
                                    }
                                    else
                                    {
                                        str.Write("\r\n");
                                    }
                                }
                            }
                            else
                            {
                                str.Write("\r\n");
                            }
                        }
                        str.Flush();
                    }

                    // Lists 2 and 3 are written as name and password only, with no Felica field.
                    for (k = 0; k <= dgvTwo.Rows.Count - 1; k++)
                    {
                        cell = dgvTwo.Rows[k].Cells[0];
                        if (cell.Value != null)
                        {
                            str.Write("2,");
                            str.Write("\"" + cell.Value.ToString().Trim() + "\",");
                            cell = dgvTwo.Rows[k].Cells[1];
                            if (cell.Value != null)
                            {
                                str.Write("\"" + cell.Value.ToString().Trim() + "\"\r\n");
                            }
                            else
                            {
                                str.Write("\r\n");
                            }
                        }
                        str.Flush();
                    }
                    for (k = 0; k <= dgvThree.Rows.Count - 1; k++)
                    {
                        cell = dgvThree.Rows[k].Cells[0];
                        if (cell.Value != null)
                        {
                            str.Write("3,");
                            str.Write("\"" + cell.Value.ToString().Trim() + "\",");
                            cell = dgvThree.Rows[k].Cells[1];
                            if (cell.Value != null)
                            {
                                str.Write("\"" + cell.Value.ToString().Trim() + "\"\r\n");
                            }
                            else
                            {
                                str.Write("\r\n");
                            }
                        }
                        str.Flush();
                    }
                    str.Close();
                    MessageBox.Show("Done");
                    this.Cursor = Cursors.Default;
                }
                catch (Exception ex)
                {
                    this.Cursor = Cursors.Default;
                    MessageBox.Show("error: " + ex.Message + "\r\nThe program might be in a bad state, it is recomended to restart the program");
                }
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Asks before closing with unsaved edits, and answering No cancels the close. The temp
        /// cleanup below runs either way.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.Dirty)
            {
                DialogResult result = MessageBox.Show("Changes not saved!\r\nAre you sure you want to quit?", "", MessageBoxButtons.YesNo);
                if (result == DialogResult.No)
                    e.Cancel = true;
            }
            // Removes the plain-text Accounting.dat from the temp folder, then empties and deletes
            // the ips_tmp folder used by the legacy import; failures are only reported.
            try
            {
                if (File.Exists(tmpDir + "\\Accounting.dat"))
                    File.Delete(tmpDir + "\\Accounting.dat");
                if (System.IO.Directory.Exists(tmpDir + "/ips_tmp"))
                {
                    foreach (string filePath in System.IO.Directory.GetFiles(tmpDir + "/ips_tmp"))
                    {
                        System.IO.File.Delete(filePath);
                    }
                    System.IO.Directory.Delete(tmpDir + "/ips_tmp");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("error: " + ex.Message);
            }

        }

        /// <summary>
        /// Merges entries into the grids from one of three sources: lines fetched by GetAcct,
        /// another zipped Accounting.dat, or a CSV file in the Export_To_CSV layout. Existing rows
        /// are kept, and requester names from the first two sources are added only when not already
        /// present. In automatic mode the address question is skipped and the file given by -f is
        /// used.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            StreamReader sr;
            string CurrentField;
            int recordcount = 0;
            // sectionGrid is cleared so a section left over from an earlier parse does not receive
            // lines that come before the first header in this source.
            sectionGrid = null;
            KAWImported = false;
            string data, textTochk, flags;
            DialogResult msgBoxResult;

            if (Globals.AutoMode)
                msgBoxResult = DialogResult.No;
            else
                msgBoxResult = MessageBox.Show("Would you like to receive the Accounting information from a Printer?",
                    "Accounting File Location", MessageBoxButtons.YesNo);

            if (msgBoxResult == DialogResult.Yes)
            {
                // An empty or cancelled address leaves KAWImported false, so control falls to the
                // file branch, which does nothing when ImportFile is empty.
                IPAddress = InputBox.Show("IP Address", "Unified Accounting Tool", "", (this.Width / 2), (this.Height / 2));
                if (!string.IsNullOrEmpty(IPAddress))
                {
                    // A failed fetch ends the import before the progress bar is shown.
                    if (!GetAcct(IPAddress))
                        return;
                    KAWImported = true;
                }
            }
            else
            if (ImportFile == "")
            {
                // The open dialog appears only when -f did not supply a file. The name is cleared
                // first, so on cancel ImportFile is left empty.
                DLG.FileName = "";
                DLG.Filter = "Dat Files(*.Dat) | *.dat|All Files (*.*)|*.*";
                DialogResult lResult = DLG.ShowDialog();
                ImportFile = DLG.FileName;
                if (lResult == DialogResult.Cancel)
                    return;
            }

            prgBar.Minimum = 0;
            prgBar.Visible = true;
            lbl.Visible = true;

            // Address branch: the same section rules as the legacy file branch below, reading from
            // ImportFileList, but [FelicaID] lines are not kept and the progress bar does not
            // advance.
            if (KAWImported)
            {
                if (ImportFileList.Count > 0)
                {
                    try
                    {
                        List<ListEntry> list1 = new List<ListEntry>();
                        List<ListEntry> list2 = new List<ListEntry>();
                        List<ListEntry> list3 = new List<ListEntry>();
                        // cnt counts pairs added to the temporary lists, including requester names
                        // that addRows later drops as duplicates.
                        int cnt = 0;
                        for (int i = 0; i < ImportFileList.Count; i++)
                        {
                            string line = ImportFileList[i];
                            textTochk = line.Trim();

                            // Unlike Form1_Load, an imported MP= line overwrites the existing
                            // Master Password in row 0 of dgvAdvanced instead of adding a row, and
                            // it replaces promptFlags.
                            if (textTochk.Contains("MP="))
                            {
                                flags = textTochk.Substring(textTochk.Length - 6, 6);
                                data = textTochk.Remove(0, 3);
                                data = data.Remove(data.Length - 6, 6);
                                cell = dgvAdvanced.Rows[0].Cells[1];
                                cell.Value = data;
                                promptFlags = flags.ToCharArray();
                                continue;
                            }

                            ListEntry litem = new ListEntry();
                            switch (textTochk)
                            {
                                case "[PullDownDistribution]":
                                    sectionGrid = dgvTwo;
                                    lbl.Text = "Importing " + this.tabPage2.Text + " Fields";
                                    continue;
                                case "[PullDownRequester]":
                                    sectionGrid = dgvOne;
                                    lbl.Text = "Importing " + this.tabPage1.Text + " Fields";
                                    continue;
                                case "[PullDownDescription]":
                                    sectionGrid = dgvThree;
                                    lbl.Text = "Importing " + this.tabPage3.Text + " Fields";
                                    continue;
                                // A [FelicaID] header turns Felica support on through
                                // Update_Felica, which also shows the Felica ID column. It points
                                // sectionGrid at the marker grid so the lines that follow are not
                                // paired as names.
                                case "[FelicaID]":
                                    sectionGrid = dgvPromptSetup;
                                    lbl.Text = "Importing Felica ID's";
                                    Update_Felica(true);
                                    continue;
                            }

                            // & binds tighter than |, so a line is processed when it is non-empty,
                            // or when it is empty inside the [FelicaID] section; empty lines
                            // elsewhere are skipped.
                            if (sectionGrid == dgvPromptSetup & textTochk == "" | textTochk != "")
                            {
                                if (sectionGrid == dgvOne)
                                {
                                    data = ImportFileList[i + 1];
                                    i++;

                                    litem.UserName = textTochk.Trim();
                                    litem.Password = data.Trim();
                                    list1.Add(litem);
                                    cnt += 1;
                                }
                                if (sectionGrid == dgvTwo)
                                {
                                    data = ImportFileList[i + 1];
                                    i++;

                                    litem.UserName = textTochk.Trim();
                                    litem.Password = data.Trim();
                                    list2.Add(litem);
                                    cnt += 1;
                                }
                                if (sectionGrid == dgvThree)
                                {
                                    data = ImportFileList[i + 1];
                                    i++;

                                    litem.UserName = textTochk.Trim();
                                    litem.Password = data.Trim();
                                    list3.Add(litem);
                                    cnt += 1;
                                }
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }

                        lbl.Text = "Importing " + this.tabPage1.Text + " Fields";
                        System.Windows.Forms.Application.DoEvents();
                        // Requester pairs go through addRows(name, password), which skips a name
                        // already present in dgvOne; the other two lists are appended without a
                        // duplicate check.
                        foreach (ListEntry itm in list1)
                        {
                            addRows(itm.UserName, itm.Password);
                        }
                        lbl.Text = "Importing " + this.tabPage3.Text + " Fields";
                        System.Windows.Forms.Application.DoEvents();
                        foreach (ListEntry itm in list3)
                        {
                            dgvThree.Rows.Add(itm.UserName, itm.Password);
                        }
                        lbl.Text = "Importing " + this.tabPage3.Text + " Fields";
                        System.Windows.Forms.Application.DoEvents();
                        foreach (ListEntry itm in list2)
                        {
                            dgvTwo.Rows.Add(itm.UserName, itm.Password);
                        }
                        // Marks the merged data as unsaved, so it has to be saved before
                        // btnExport_Click will upload it.
                        this.Dirty = true;
                        prgBar.Value = 0;
                        prgBar.Visible = false;
                        lbl.Visible = false;
                        System.Windows.Forms.Application.DoEvents();

                        if (!Globals.AutoMode)
                            MessageBox.Show(cnt.ToString() + " Records Imported.");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("EXCEPTION");
                    }
                }
            }
            else
            {


                try
                {
                    // File branch: a path containing accounting.dat, in any letter case, is
                    // treated as a zipped settings file, and anything else as CSV.
                    if (!string.IsNullOrEmpty(ImportFile))
                    {
                        if (ImportFile.ToLower().Contains("accounting.dat"))
                        {
                            #region Legacy Import
                            // The ips_tmp subfolder of the temp folder is created, or emptied of
                            // earlier files, so only this import's extract is there.
                            if (!System.IO.Directory.Exists(tmpDir + "/ips_tmp"))
                            {
                                System.IO.Directory.CreateDirectory(tmpDir + "/ips_tmp");
                            }
                            else
                            {
                                string[] files = System.IO.Directory.GetFiles(tmpDir + "/ips_tmp");
                                foreach (string file in files)
                                {
                                    if (File.Exists(file))
                                        File.Delete(file);
                                }
                            }

                            string importDir = tmpDir + "/ips_tmp";

                            DecryptFile(ImportFile, importDir);
                            sr = new StreamReader(importDir + "\\Accounting.dat", Encoding.Default);
                            fileText = sr.ReadToEnd();
                            sr.Close();
                            this.WholeFile = fileText.Split('\n');
                            prgBar.Maximum = WholeFile.Length + 10;
                            //Begin loading all names into temp List<Lists>
                            //to disable sorting should they have values imported
                            List<ListEntry> list1 = new List<ListEntry>();
                            List<ListEntry> list2 = new List<ListEntry>();
                            List<ListEntry> list3 = new List<ListEntry>();
                            List<String> feclist = new List<String>();
                            int cnt = 0;
                            for (int i = 0; i <= WholeFile.Length - 1; i++)
                            {
                                string line = WholeFile[i];
                                prgBar.Value = prgBar.Value + 1;
                                textTochk = line.Trim();

                                if (textTochk.Contains("MP="))
                                {
                                    flags = textTochk.Substring(textTochk.Length - 6, 6);
                                    data = textTochk.Remove(0, 3);
                                    data = data.Remove(data.Length - 6, 6);
                                    cell = dgvAdvanced.Rows[0].Cells[1];
                                    cell.Value = data;
                                    promptFlags = flags.ToCharArray();
                                    continue;
                                }

                                ListEntry litem = new ListEntry();
                                switch (textTochk)
                                {
                                    case "[PullDownDistribution]":
                                        sectionGrid = dgvTwo;
                                        lbl.Text = "Importing " + this.tabPage2.Text + " Fields";
                                        continue;
                                    case "[PullDownRequester]":
                                        sectionGrid = dgvOne;
                                        lbl.Text = "Importing " + this.tabPage1.Text + " Fields";
                                        continue;
                                    case "[PullDownDescription]":
                                        sectionGrid = dgvThree;
                                        lbl.Text = "Importing " + this.tabPage3.Text + " Fields";
                                        continue;
                                    case "[FelicaID]":
                                        sectionGrid = dgvPromptSetup;
                                        lbl.Text = "Importing Felica ID's";
                                        Update_Felica(true);
                                        continue;
                                }

                                if (sectionGrid == dgvPromptSetup & textTochk == "" | textTochk != "")
                                {
                                    if (sectionGrid == dgvOne)
                                    {
                                        data = WholeFile[i + 1];
                                        i++;

                                        litem.UserName = textTochk.Trim();
                                        litem.Password = data.Trim();
                                        list1.Add(litem);
                                        cnt += 1;
                                    }
                                    if (sectionGrid == dgvTwo)
                                    {
                                        data = WholeFile[i + 1];
                                        i++;

                                        litem.UserName = textTochk.Trim();
                                        litem.Password = data.Trim();
                                        list2.Add(litem);
                                        cnt += 1;
                                    }
                                    if (sectionGrid == dgvThree)
                                    {
                                        data = WholeFile[i + 1];
                                        i++;

                                        litem.UserName = textTochk.Trim();
                                        litem.Password = data.Trim();
                                        list3.Add(litem);
                                        cnt += 1;
                                    }
                                    // Lines of the [FelicaID] section, including empty ones, are
                                    // collected into feclist.
                                    if (sectionGrid == dgvPromptSetup)
                                    {
                                        feclist.Add(textTochk.Trim());
                                    }
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }

                            lbl.Text = "Importing " + this.tabPage1.Text + " Fields";
                            System.Windows.Forms.Application.DoEvents();
                            foreach (ListEntry itm in list1)
                            {
                                addRows(itm.UserName, itm.Password);
                            }
                            lbl.Text = "Importing " + this.tabPage3.Text + " Fields";
                            System.Windows.Forms.Application.DoEvents();
                            foreach (ListEntry itm in list3)
                            {
                                dgvThree.Rows.Add(itm.UserName, itm.Password);
                            }
                            lbl.Text = "Importing " + this.tabPage3.Text + " Fields";
                            System.Windows.Forms.Application.DoEvents();
                            foreach (ListEntry itm in list2)
                            {
                                dgvTwo.Rows.Add(itm.UserName, itm.Password);
                            }
                            // The extracted plain copy is deleted after parsing; the folder itself
                            // is removed when the form closes.
                            if (File.Exists(importDir + "\\Accounting.dat"))
                                File.Delete(importDir + "\\Accounting.dat");
                            this.Dirty = true;
                            prgBar.Value = 0;
                            prgBar.Visible = false;
                            lbl.Visible = false;
                            System.Windows.Forms.Application.DoEvents();

                            if (!Globals.AutoMode)
                                MessageBox.Show(cnt.ToString() + " Records Imported.");
                            #endregion
                        }
                        else
                        {
                            // CSV branch: the file is split into lines and each non-empty line is
                            // parsed on its own, so a quoted field cannot span lines. A '\r' left
                            // at a line's end is read by the parser as the row end.
                            sr = new StreamReader(ImportFile);
                            fileText = sr.ReadToEnd();
                            sr.Close();
                            this.WholeFile = fileText.Split('\n');
                            // One step of headroom, since each piece of the split, including an
                            // empty last piece after a final newline, advances the bar once.
                            prgBar.Maximum = WholeFile.Length + 1;

                            //Begin loading all names into temp List<Lists>
                            foreach (string line in WholeFile)
                            {
                                this.Cursor = Cursors.WaitCursor;
                                System.Windows.Forms.Application.DoEvents();
                                prgBar.Value = prgBar.Value + 1;
                                if (line != "")
                                {
                                    // Each line gives a table whose columns are strings named
                                    // Column1, Column2 and so on, one column per field.
                                    DataTable table = CsvParser.Parse(line, false);
                                    foreach (DataRow rw in table.Rows)
                                    {
                                        CurrentField = rw[0].ToString();
                                        // continue inside the switch moves to the next row of the
                                        // foreach, so the bad-field label is set only when the
                                        // first field is not 1, 2 or 3. For example,
                                        // 1,"user1","pw" adds (user1, pw) to dgvOne and counts one
                                        // record.
                                        switch (CurrentField)
                                        {
                                            case "1":
                                                recordcount++;
                                                // A four-field list-1 line carries a Felica ID, so
                                                // Felica support is switched on and the ID goes into
                                                // the third column of dgvOne.
                                                if (rw.Table.Columns.Count == 4)
                                                {
                                                    Update_Felica(true);
                                                    dgvOne.Rows.Add(rw[1], rw[2], rw[3]);
                                                    lbl.Text = "Found " + this.tabPage1.Text + " Field";
                                                    continue;
                                                }
                                                dgvOne.Rows.Add(rw[1], rw[2]);
                                                lbl.Text = "Found " + this.tabPage1.Text + " Field";
                                                continue;
                                            case "2":
                                                recordcount++;
                                                dgvTwo.Rows.Add(rw[1], rw[2]);
                                                lbl.Text = "Found " + this.tabPage2.Text + " Field";
                                                continue;
                                            case "3":
                                                recordcount++;
                                                dgvThree.Rows.Add(rw[1], rw[2]);
                                                lbl.Text = "Found " + this.tabPage3.Text + " Field";
                                                continue;
                                        }
                                        lbl.Text = "Found a bad field";
                                    }
                                }
                            }

                            this.Dirty = true;
                            System.Windows.Forms.Application.DoEvents();

                            if (!Globals.AutoMode)
                                MessageBox.Show(recordcount + " Records Found.");

                            // In automatic mode the CSV import goes on to save, which then exports
                            // and closes; the legacy Accounting.dat branch does not continue the
                            // chain.
                            if (Globals.AutoMode)
                                btnSave_Click("Command Line", EventArgs.Empty);

                            lbl.Visible = false;
                            prgBar.Value = 0;
                            prgBar.Visible = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The count shown is the progress bar position minus one, which tracks lines
                    // read before the failure rather than records.
                    MessageBox.Show(ex.Message + System.Environment.NewLine + (prgBar.Value - 1).ToString() + " Records Added.");
                }
                prgBar.Value = 0;
                prgBar.Visible = false;
                lbl.Visible = false;

                // Cleared so a later import asks for a new file instead of reusing the -f path.
                ImportFile = "";
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Builds the plain-text Accounting.dat in the temp folder, zips it into the data folder,
        /// writes the captions to the INI, deletes the temp copy and clears Dirty. The layout
        /// matches what Form1_Load reads: the MP= line, a blank line, then the distribution,
        /// requester and description sections, each a header followed by name/password line pairs.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            bool userIsPresent = false;
            Globals.SetThreadLocale(System.Globalization.CultureInfo.CurrentCulture.LCID);
            StreamWriter sw;
            int[] chk = new int[6];
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // chk is filled in the file's flag order rather than grid order: chk[0] comes from
                // row 1, chk[1] from row 3, chk[2] from row 0, chk[3] from row 2, chk[4] from row
                // 5 and chk[5] from row 4. This is the inverse of the mapping in Form1_Load.
                cell = dgvPromptSetup.Rows[1].Cells[1];
                if (cell.FormattedValue.ToString().ToLower() == "true")
                    chk[0] = 1;
                else
                    chk[0] = 0;

                cell = dgvPromptSetup.Rows[3].Cells[1];
                if (cell.FormattedValue.ToString().ToLower() == "true")
                    chk[1] = 1;
                else
                    chk[1] = 0;

                cell = dgvPromptSetup.Rows[0].Cells[1];
                if (cell.FormattedValue.ToString().ToLower() == "true")
                    chk[2] = 1;
                else
                    chk[2] = 0;
                cell = dgvPromptSetup.Rows[2].Cells[1];
                if (cell.FormattedValue.ToString().ToLower() == "true")
                    chk[3] = 1;
                else
                    chk[3] = 0;
                cell = dgvPromptSetup.Rows[5].Cells[1];
                if (cell.FormattedValue.ToString().ToLower() == "true")
                    chk[4] = 1;
                else
                    chk[4] = 0;
                cell = dgvPromptSetup.Rows[4].Cells[1];
                if (cell.FormattedValue.ToString().ToLower() == "true")
                    chk[5] = 1;
                else
                    chk[5] = 0;

                // Any earlier temp copy is removed and the writer opens with append off, so the
                // archive receives only this save.
                if (File.Exists(tmpDir + "\\Accounting.dat"))
                    File.Delete(tmpDir + "\\Accounting.dat");
                sw = new StreamWriter(tmpDir + "\\Accounting.dat", false, Encoding.Default);

                cell = dgvAdvanced.Rows[0].Cells[1];
                // The master password is followed directly by the six flag digits, e.g. password
                // abc with rows 0, 1 and 4 ticked gives MP=abc101001, which Form1_Load splits back
                // the same way. An empty password cell gives MP= followed directly by the digits.
                sw.WriteLine("MP=" + cell.Value + chk[0].ToString() + chk[1].ToString() + chk[2].ToString() + chk[3].ToString() + chk[4].ToString() + chk[5].ToString());
                sw.WriteLine();
                sw.WriteLine("[PullDownDistribution]");
                for (int k = 0; k <= dgvTwo.Rows.Count - 1; k++)
                {
                    cell = dgvTwo.Rows[k].Cells[0];
                    if (cell.Value != null)
                    {
                        string entry = cell.Value.ToString().Trim();
                        // Only this list skips names that are empty after trimming; the requester
                        // and description lists write any non-null name.
                        if (entry != "")
                        {
                            sw.WriteLine(cell.Value.ToString().Trim());
                            cell = dgvTwo.Rows[k].Cells[1];
                            if (cell.Value != null)
                            {
                                sw.WriteLine(cell.Value.ToString().Trim());
                            }
                            else
                            {
                                sw.WriteLine();
                            }
                        }
                    }
                }

                sw.WriteLine();
                sw.WriteLine("[PullDownRequester]");
                for (int k = 0; k <= dgvOne.Rows.Count - 1; k++)
                {
                    cell = dgvOne.Rows[k].Cells[0];
                    if (cell.Value != null)
                    {
                        // The admin check compares the untrimmed name without regard to case. When
                        // no such row exists, an Admin/ips pair is appended, so the requester
                        // section always has one.
                        if (cell.Value.ToString().ToLower() == "admin")
                        {
                            userIsPresent = true;
                        }
                        sw.WriteLine(cell.Value.ToString().Trim());
                        cell = dgvOne.Rows[k].Cells[1];
                        if (cell.Value != null)
                        {
                            sw.WriteLine(cell.Value.ToString().Trim());
                        }
                        else
                        {
                            sw.WriteLine();
                        }
                    }
                }
                if (!userIsPresent)
                {
                    sw.WriteLine("Admin");
                    sw.WriteLine("ips");
                }
                sw.WriteLine();
                sw.WriteLine("[PullDownDescription]");
                for (int k = 0; k <= dgvThree.Rows.Count - 1; k++)
                {
                    cell = dgvThree.Rows[k].Cells[0];
                    if (cell.Value != null)
                    {
                        sw.WriteLine(cell.Value.ToString().Trim());
                        cell = dgvThree.Rows[k].Cells[1];
                        if (cell.Value != null)
                        {
                            sw.WriteLine(cell.Value.ToString().Trim());
                        }
                        else
                        {
                            sw.WriteLine();
                        }
                    }
                }
                // The writer must be closed before zipping so that the archived file is complete.
                sw.Close();

                // Zips tmpDir\Accounting.dat into the Accounting.dat archive in the data folder,
                // the file Form1_Load reads.
                EncryptFile(tmpDir, (dataDir + "Accounting.dat"));

                // Captions are written from dgvAdvanced rows 2, 1 and 3 to Prompt, RequesterPrompt
                // and DescriptionPrompt. Empty cells are set to "" first so that ToString has a
                // value. Without an INI the captions are not saved, and the message appears only
                // outside automatic mode.
                if (File.Exists(iniFile))
                {
                    cell = dgvAdvanced.Rows[2].Cells[1];
                    if (cell.Value == null)
                        cell.Value = "";

                    INIFileInterop.INIWrapper.WriteINIValue(iniFile, "General", "Prompt", cell.Value.ToString());
                    cell = dgvAdvanced.Rows[1].Cells[1];
                    if (cell.Value == null)
                        cell.Value = "";
                    INIFileInterop.INIWrapper.WriteINIValue(iniFile, "General", "RequesterPrompt", cell.Value.ToString());
                    cell = dgvAdvanced.Rows[3].Cells[1];
                    if (cell.Value == null)
                        cell.Value = "";
                    INIFileInterop.INIWrapper.WriteINIValue(iniFile, "General", "DescriptionPrompt", cell.Value.ToString());
                }
                else
                if (!Globals.AutoMode)
                    MessageBox.Show("WinReq.ini file not found!\r\nDid not save pulldown names.");

                // The plain-text copy is removed once the archive has been written.
                if (File.Exists(tmpDir + "\\Accounting.dat"))
                    File.Delete(tmpDir + "\\Accounting.dat");
                this.Dirty = false;

                // In automatic mode the save leads straight into the export; Dirty was cleared
                // just before, so btnExport_Click accepts it.
                if (Globals.AutoMode)
                    btnExport_Click("Command Line", EventArgs.Empty);
                else
                    MessageBox.Show("Settings saved");
                this.Cursor = Cursors.Default;

            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                // COM errors are shown in upper case; other failures get the generic restart
                // advice.
                MessageBox.Show("ERROR: " + ce.Message.ToUpper());
            }
            catch (Exception ex)
            {
                MessageBox.Show("error: " + ex.Message + "\r\nThe program might be in a bad state, it is recomended to restart the program");
            }
        }

        /// <summary>
        /// Refuses to export unsaved edits, and otherwise sends the saved files to IPAddress
        /// through SendAcct, asking for the address when none is set. A result of "1" means success
        /// and "Cancel" is passed over silently; any other text is the error to display.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            if (this.Dirty)
                MessageBox.Show("Changes must be saved before exporting.");
            else
            {
                if (IPAddress == "")
                {
                    IPAddress = InputBox.Show("IP Address", "Unified Accounting Tool", "", (this.Width / 2), (this.Height / 2));
                }
                this.Cursor = Cursors.WaitCursor;
                string ret = SendAcct(IPAddress);
                if (ret == "1")
                {
                    if (!Globals.AutoMode)
                        MessageBox.Show("Success");
                }
                else
                if (ret != "Cancel")
                    MessageBox.Show(ret);

                this.Cursor = Cursors.Default;

                // In automatic mode the chain ends by closing the form, and Dirty is false here so
                // no prompt appears.
                if (Globals.AutoMode)
                    this.Close();
            }
            // The address is cleared on every path, so each later export or import starts without
            // one.
            IPAddress = "";
        }

        /// <summary>
        /// Fetches accounting lines for an IP address through KAW. Unless the first line is one of
        /// the two failure markers, it stores the list in ImportFileList and returns true. An
        /// address that does not parse, a failure marker, or any exception returns false.
        /// </summary>
        private static Boolean GetAcct(string IPAddress)
        {
            try
            {
                if (!string.IsNullOrEmpty(IPAddress))
                {
                    System.Net.IPAddress ipAdd;
                    if (System.Net.IPAddress.TryParse(IPAddress, out ipAdd))
                    {
                        KAW kaw = new KAW();
                        List<string> lstRet = kaw.get(ipAdd, 3);
                        if (lstRet[0] != "Cannot Connect" && lstRet[0] != "Not Found")
                        {
                            ImportFileList = lstRet;
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Reached only when the address is null or empty; btnImport_Click never calls it with
            // such a value.
            return true;
        }

        /// <summary>
        /// Uploads the saved Accounting.dat, and also the INI when PushINI is set, by running
        /// Kawpdft.exe once per file with a hidden window; each run is judged by whether its
        /// standard output contains "Success". Returns "1" when every required upload succeeded and
        /// "Cancel" when there is no address or no executable. An address with a space, tab or
        /// quote gives "Invalid IP Address"; otherwise it returns a message built from the tool
        /// output or the exception.
        /// </summary>
        public static string SendAcct(string IPAddress)
        {
            string sKawPDFT;
            string appPath;

            if (isIPSPrint)
                appPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"/IPS/IPSPrint/";
            else
                appPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"/IPS/Request/";

            // The executable is looked up in the IPS/EXE folder under the common program files
            // path.
            string sEXEDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"/IPS/EXE/";

            if (string.IsNullOrEmpty(sEXEDir))
                sKawPDFT = Application.StartupPath + "/Kawpdft.exe";
            else
                sKawPDFT = sEXEDir + "Kawpdft.exe";

            if (IPAddress != "" && File.Exists(sKawPDFT))
            {
                // Rejecting spaces, tabs and double quotes keeps the address a single token in the
                // argument string built below.
                if (IPAddress != null && IPAddress.IndexOfAny(new char[] { ' ', '\t', '"' }) >= 0)
                    return "Invalid IP Address";

                try
                {
                    Boolean bRequest = false;
                    string strRequestResult = null;
                    Boolean bPush = false;
                    string strPushResult = null;

                    System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                    info.FileName = sKawPDFT;
                    // The upload reads the saved archive from the data folder, so the file must
                    // have been saved first, which btnExport_Click enforces through Dirty.
                    info.Arguments = "-R -w -c \"Accounting.dat\" -u \"" + appPath + "Accounting.dat\" -i " + IPAddress;
                    info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    info.CreateNoWindow = true;
                    info.RedirectStandardOutput = true;
                    info.UseShellExecute = false;
                    System.Diagnostics.Process proc = System.Diagnostics.Process.Start(info);
                    System.IO.TextReader tr = proc.StandardOutput;
                    // Standard output is read to the end before WaitForExit, so the child cannot
                    // block on a full output pipe while this thread waits for it to exit.
                    string result = tr.ReadToEnd();
                    proc.WaitForExit();
                    // Any output without "Success" counts as a failure, and the tool's own text is
                    // kept for the message.
                    if (result.Contains("Success"))
                    {
                        bRequest = true;
                        strRequestResult = "1";
                    }

                    if (!result.Contains("Success"))
                    {
                        bRequest = false;
                        strRequestResult = result + "\r\nYour version of Kawpdft.exe or IPSserve.exe might be out of date.";
                    }

                    // The INI upload runs after the archive upload whatever its result, using the
                    // INI file name that matches the current mode.
                    if (IPS_UAT.Properties.Settings.Default.PushINI)
                    {
                        System.Diagnostics.ProcessStartInfo info1 = new System.Diagnostics.ProcessStartInfo();
                        info1.FileName = sKawPDFT;

                        if (isIPSPrint)
                            info1.Arguments = "-w -c \"Push\\Ini\\IPSPrint.ini\" -u \"" + appPath + "IPSPrint.ini\" -i " + IPAddress;
                        else
                            info1.Arguments = "-w -c \"Push\\Ini\\WinReq.ini\" -u \"" + appPath + "WinReq.ini\" -i " + IPAddress;


                        info1.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        info1.CreateNoWindow = true;
                        info1.RedirectStandardOutput = true;
                        info1.UseShellExecute = false;
                        System.Diagnostics.Process proc1 = System.Diagnostics.Process.Start(info1);
                        System.IO.TextReader tr1 = proc1.StandardOutput;
                        string result1 = tr1.ReadToEnd();
                        proc1.WaitForExit();
                        if (result1.Contains("Success"))
                        {
                            bPush = true;
                            strPushResult = "1";
                        }
                        else
                        {
                            bPush = false;
                            strPushResult = result1 + "\r\nYour version of Kawpdft.exe or IPSserve.exe might be out of date.";
                        }
                    }

                    // Success needs the archive upload plus either a successful INI upload or INI
                    // pushing turned off. With PushINI on, archive success and INI failure, the
                    // expression is true & (false | false), so the combined message with both
                    // outputs is returned.
                    if ((bRequest & (bPush | !IPS_UAT.Properties.Settings.Default.PushINI)))
                        return "1";
                    else
                        return "Accounting.dat: " + Environment.NewLine + strRequestResult + Environment.NewLine + "ini: " + Environment.NewLine + strPushResult;
                }
                catch (Exception ex)
                {
                    // The full exception text goes to the Windows event log, and only its message
                    // is returned.
                    EventWriter(ex.ToString());
                    return ex.Message;
                }
            }
            else
                return "Cancel";
        }

        /// <summary>
        /// Writes an error entry under the source "Unified Accounting Tool" with event id 1 and
        /// category 2. Writing needs that source to be registered, or rights to create it.
        /// </summary>
        private static void EventWriter(string LogText)
        {
            System.Diagnostics.EventLog LogW = new System.Diagnostics.EventLog();
            LogW.Source = "Unified Accounting Tool";
            LogW.WriteEntry(LogText, System.Diagnostics.EventLogEntryType.Error, 1, 2);
        }

        /// <summary>
        /// Any edit in the list grids marks the data as unsaved.
        /// </summary>
        private void dgvThree_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            this.Dirty = true;
        }

        private void dgvOne_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            this.Dirty = true;
        }

        private void dgvTwo_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            this.Dirty = true;
        }

        /// <summary>
        /// Row 6, column 1 of the Prompt Setup grid is treated as the Felica switch; the new state
        /// is read from the grid's current cell and applied through Update_Felica. Every change
        /// also marks the data as unsaved.
        /// </summary>
        private void dgvPromptSetup_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if ((e.ColumnIndex == 1 & e.RowIndex == 6))
            {
                DataGridView lgrid = (DataGridView)sender;
                Update_Felica((bool)lgrid.CurrentCell.Value);
            }

            this.Dirty = true;
        }

        private void dgvAdvanced_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            this.Dirty = true;
        }

        /// <summary>
        /// Sets Globals.UseFelica and shows or hides the Felica ID column (index 2) of dgvOne. It
        /// also mirrors the state into row 6 of Prompt Setup when that row exists; Form1_Load adds
        /// only rows 0 to 5.
        /// </summary>
        private void Update_Felica(bool Use_Felica)
        {
            Globals.UseFelica = Use_Felica;
            if (Globals.UseFelica)
            {
                if (this.dgvPromptSetup.Rows.Count > 6)
                    this.dgvPromptSetup.Rows[6].Cells[1].Value = true;
                this.dgvOne.Columns[2].Visible = true;
            }
            else
            {
                this.dgvOne.Columns[2].Visible = false;
                if (this.dgvPromptSetup.Rows.Count > 6)
                    this.dgvPromptSetup.Rows[6].Cells[1].Value = false;
            }
        }

        private void btn_Export_Click(object sender, EventArgs e)
        {
            Export_To_CSV();
        }

        /// <summary>
        /// Delete clears the current cell to an empty string instead of removing the row, so the
        /// row still has a non-null value for btnSave_Click and Export_To_CSV.
        /// </summary>
        private void dgvOne_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                cell = this.dgvOne.CurrentCell;
                cell.Value = "";
            }
        }
        /// <summary>
        /// Points the card reader library at Globals.ComPort, defaulting to COM5 and storing that
        /// when no port is set. Enabling registers getResults as the read callback and opens the
        /// reader only if it is not already open; disabling switches it off. The status label
        /// follows IsOpen, and exceptions are shown in full.
        /// </summary>
        public void InitCardReader(bool bEnable)
        {
            try
            {
                if (!string.IsNullOrEmpty(Globals.ComPort))
                    IPSCardRead.Read_Card.SetPort(Globals.ComPort);
                else
                {
                    IPSCardRead.Read_Card.SetPort("COM5");
                    Globals.ComPort = "COM5";
                }

                // The callback is assigned before the reader is switched on, so reads that arrive
                // right away reach getResults.
                if (bEnable && !IPSCardRead.Read_Card.IsOpen)
                {
                    IPSCardRead.Read_Card.FC_CallBack = new IPSCardRead.Felica_Card(getResults);
                    IPSCardRead.Read_Card.SetPort(Globals.ComPort);
                    CardReaderStartupError = IPSCardRead.Read_Card.readerON();
                    if (!IPSCardRead.Read_Card.IsOpen)
                        this.lblReaderStatus.Text = "Off";
                    else
                        this.lblReaderStatus.Text = "On";
                }
                else
                if (!bEnable)
                {

                    IPSCardRead.Read_Card.readerOFF();
                    lblReaderStatus.Text = "Off";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// When the error number is 0, shows the reader's serial number, which is upper-cased and
        /// kept in CardReaderID. Otherwise it shows the error number and the error message in two
        /// boxes.
        /// </summary>
        public void CardReaderStateChange(IPSCardRead.CL_Vars outValue)
        {
            if (outValue._errNum == 0)
            {
                CardReaderID = outValue._SerialNumber.ToUpper();
                MessageBox.Show("Enabled CardReaderID=" + CardReaderID);
            }
            else
            {
                MessageBox.Show("Cardreader error: " + outValue._errNum.ToString());
                MessageBox.Show("Cardreader error: " + outValue._errMsg);
            }
        }

        private void btnReaderOn_Click(object sender, EventArgs e)
        {
            InitCardReader(true);
        }

        private void btnReaderOff_Click(object sender, EventArgs e)
        {
            InitCardReader(false);
        }

        /// <summary>
        /// Card read callback that appends ":IDM:" and the card serial number to the requester name
        /// in the current cell of dgvOne. Nothing happens unless the current cell is in the name
        /// column, a serial number is present and _On is 1. An empty name cell gets a prompt
        /// instead, and for example cell "user1" with serial "ABCD" becomes "user1:IDM:ABCD".
        /// </summary>
        private void getResults(IPSCardRead.CL_Vars outValue)
        {
            if (dgvOne.CurrentCell.ColumnIndex == 0)
            {
                if (outValue._SerialNumber != "") //card is actually loaded get out of here if it isn't
                {
                    if (outValue._On == 1) //reader is only concerned with new reads
                    {
                        if (dgvOne.CurrentCell.Value != null)
                        {
                            // A name that already carries the marker is left unchanged, which
                            // keeps one card per name.
                            if (dgvOne.CurrentCell.Value.ToString().Contains(":IDM:"))
                            {
                                MessageBox.Show("Cell contains existing card ID");
                                return;
                            }

                            if (dgvOne.CurrentCell.Value == null)
                            {
                                if (dgvOne.CurrentCell.IsInEditMode)
                                    MessageBox.Show("Please finish editing before appending with card ID");
                                return;
                            }
                            else
                            {
                                dgvOne.CurrentCell.Value = dgvOne.CurrentCell.Value + ":IDM:" + outValue._SerialNumber;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Please enter Requester name");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tab index 5 is the Options page, whose port list is rebuilt from the serial ports
        /// present. Index 0 is the Requester list, the only page that shows the card reader buttons
        /// and the LDAP add button, each gated by its check box.
        /// </summary>
        private void TabCtrl_Selected(object sender, TabControlEventArgs e)
        {
            try
            {
                if (e.TabPageIndex == 5)
                {
                    string[] ports = System.IO.Ports.SerialPort.GetPortNames();
                    this.combSerialPorts.Items.Clear();
                    foreach (string port in ports)
                    {
                        if (!string.IsNullOrEmpty(port))
                            combSerialPorts.Items.Add(port.ToUpper());
                    }
                    // Selecting the first port raises combSerialPorts_SelectedIndexChanged, which
                    // stores that port in Globals.ComPort.
                    if (this.combSerialPorts.Items.Count > 0)
                        this.combSerialPorts.SelectedIndex = 0;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show("Error Getting Port List");
            }

            if (e.TabPageIndex == 0)
            {
                if (this.cbCardReader.Checked)
                {
                    this.btnReaderOn.Visible = true;
                    this.btnReaderOff.Visible = true;
                    this.lblReaderStatus.Visible = true;
                }
                else
                {
                    btnReaderOn.Visible = false;
                    btnReaderOff.Visible = false;
                    lblReaderStatus.Visible = false;
                }
                if (this.cbLDAPSupport.Checked)
                    this.btnLDAPAdd.Visible = true;
                else
                    this.btnLDAPAdd.Visible = false;
            }
            else
            {
                this.btnReaderOn.Visible = false;
                this.btnReaderOff.Visible = false;
                this.lblReaderStatus.Visible = false;
                this.btnLDAPAdd.Visible = false;
            }
        }

        /// <summary>
        /// The port list can be edited only while card reader support is ticked; the same tick
        /// decides in TabCtrl_Selected whether the reader buttons appear.
        /// </summary>
        private void cbCardReader_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cbCardReader.Checked)
            {
                combSerialPorts.Enabled = true;
            }
            else
            {
                combSerialPorts.Enabled = false;
            }
        }

        /// <summary>
        /// Only a non-empty selection replaces Globals.ComPort, which InitCardReader uses the next
        /// time the reader is switched on.
        /// </summary>
        private void combSerialPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(combSerialPorts.Text))
                Globals.ComPort = combSerialPorts.Text;
        }

        /// <summary>
        /// Runs the directory query and appends the user names to the list box without clearing it,
        /// so repeated runs list the names again. The small result label turns green when names
        /// were found, red when the query returned none, and is left as it was on failure.
        /// </summary>
        private void btnLDAP_Click(object sender, EventArgs e)
        {
            bool bResult = LoadADSIDetails("");
            if (bResult)
            {
                if (LDAPUserNames.Count > 0)
                {
                    foreach (string i in LDAPUserNames)
                    {
                        lbLDAPUserNames.Items.Add(i);
                    }
                    this.lblResults.BackColor = Color.LimeGreen;
                }
                else
                    this.lblResults.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Queries the directory for user objects, excluding those that match the
        /// userAccountControl bit test in the filter, and collects each result's first
        /// samaccountname and mail values. A non-empty Query is added as one more clause inside the
        /// AND. On success the static lists are replaced; on an exception a message is shown, false
        /// is returned and the lists keep their old contents. The searcher is disposed in every
        /// case.
        /// </summary>
        private static Boolean LoadADSIDetails(string Query)
        {
            System.DirectoryServices.DirectorySearcher mSearcher = new System.DirectoryServices.DirectorySearcher(new System.DirectoryServices.DirectoryEntry());
            List<string> un = new List<string>();
            List<string> em = new List<string>();

            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                if (Query.Length == 0)
                {
                    mSearcher.Filter = "(&(!(userAccountControl:1.2.840.113556.1.4.803:=2))(objectCategory=user))";
                }
                else
                {
                    mSearcher.Filter = "(&(!(userAccountControl:1.2.840.113556.1.4.803:=2))" +
                     "(objectCategory=user)(" + Query + "))";
                }

                using (System.DirectoryServices.SearchResultCollection results = mSearcher.FindAll())
                foreach (System.DirectoryServices.SearchResult resEnt in results) // For looping through results
                {
                    mSearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                    if (resEnt != null)
                    {
                        System.DirectoryServices.ResultPropertyCollection allProps = resEnt.Properties;
                        foreach (string prop in allProps.PropertyNames)
                        {
                            switch (prop)
                            {
                                case "samaccountname":
                                    try
                                    {
                                        // A property without a first value is skipped by the empty
                                        // catch.
                                        un.Add(allProps[prop][0].ToString());
                                    }
                                    catch (Exception)
                                    { }
                                    break; //usernames
                                case "mail":
                                    try
                                    {
                                        em.Add(allProps[prop][0].ToString());
                                    }
                                    catch (Exception)
                                    { }
                                    break;
                            }
                        }
                    }
                }
                LDAPUserNames = un;
                LDAPEMailAddr = em;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                mSearcher.Dispose();
            }
        }

        /// <summary>
        /// Shows the name list beside dgvOne and narrows the grid to fit, taking the list width
        /// plus 24 pixels of margin off the tab width, e.g. 770 - (150 + 24) = 596. Without the
        /// list, the grid fills the tab less 12 pixels.
        /// </summary>
        private void cbLDAPSupport_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cbLDAPSupport.Checked)
            {
                this.btnLDAP.Enabled = true;
                this.lbLDAPUserNames.Visible = true;
                this.dgvOne.Width = (this.tabPage1.Width - (this.lbLDAPUserNames.Width + 24));
            }
            else
            {
                this.btnLDAP.Enabled = false;
                this.lbLDAPUserNames.Visible = false;
                this.dgvOne.Width = this.tabPage1.Width - 12;
            }
        }

        /// <summary>
        /// Repeats the width rule of cbLDAPSupport_CheckedChanged, because dgvOne is not anchored
        /// on the right and would not follow the window otherwise.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (this.cbLDAPSupport.Checked)
                this.dgvOne.Width = (this.tabPage1.Width - (this.lbLDAPUserNames.Width + 24));
            else
                this.dgvOne.Width = this.tabPage1.Width - 12;
        }

        /// <summary>
        /// Adds each selected directory name to dgvOne as a name-only row, but only when the
        /// current cell is in the name column.
        /// </summary>
        private void btnLDAPAdd_Click(object sender, EventArgs e)
        {
            try
            {
                if (dgvOne.CurrentCell.ColumnIndex == 0)
                {
                    foreach (string itm in lbLDAPUserNames.SelectedItems)
                    {
                        addRows(itm);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Manual add: the current cell must be in column 0, and a null current cell throws and is
        /// reported. The name is then added unless an identical name, compared exactly and
        /// untrimmed, is already in dgvOne.
        /// </summary>
        private void addRows(string UserName) //insert to Imported & manual add 
        {
            try
            {
                if (dgvOne.CurrentCell.ColumnIndex == 0)
                {
                    bool found = false;
                    for (int i = 0; i <= dgvOne.Rows.Count - 1; i++)
                    {
                        if (dgvOne.Rows[i].Cells[0].Value != null)
                        {
                            if (dgvOne.Rows[i].Cells[0].Value.ToString() == UserName)
                            {
                                found = true;
                                break;
                            }
                            else
                                found = false;
                        }
                    }
                    if (!found)
                    {
                        dgvOne.Rows.Add(UserName);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Import add: the same exact-match duplicate check but without the current-cell condition.
        /// A new row gets both name and password, and a duplicate keeps its existing password.
        /// </summary>
        private void addRows(string UserName, string Password) //only used in import
        {
            try
            {
                bool found = false;
                for (int i = 0; i <= dgvOne.Rows.Count - 1; i++)
                {
                    if (dgvOne.Rows[i].Cells[0].Value != null)
                    {
                        if (dgvOne.Rows[i].Cells[0].Value.ToString() == UserName)
                        {
                            found = true;
                            break;
                        }
                        else
                            found = false;
                    }
                }
                if (!found)
                {
                    dgvOne.Rows.Add(UserName, Password);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the chosen mode and restarts the application, since isIPSPrint and the folder and
        /// INI names derived from it stay fixed for the life of the process.
        /// </summary>
        private void btnAPPMode_Click(object sender, EventArgs e)
        {
            if (radIPSPrint.Checked)
                IPS_UAT.Properties.Settings.Default.isIPSPrint = true;
            else
                IPS_UAT.Properties.Settings.Default.isIPSPrint = false;
            IPS_UAT.Properties.Settings.Default.Save();
            Application.Restart();
        }

        /// <summary>
        /// Persists the INI push choice immediately, and SendAcct reads the setting on each export.
        /// </summary>
        private void cbPushINI_CheckedChanged(object sender, EventArgs e)
        {
            if (cbPushINI.Checked)
                IPS_UAT.Properties.Settings.Default.PushINI = true;
            else
                IPS_UAT.Properties.Settings.Default.PushINI = false;
            IPS_UAT.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Saves the override text whatever its value, including empty, after telling the user
        /// which case applies.
        /// </summary>
        private void btnPWOSave_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(tbPWO.Text))
                MessageBox.Show("Settings Saved");
            else
                MessageBox.Show("Settings Saved" + Environment.NewLine + "Empty password will be accepted");
            IPS_UAT.Properties.Settings.Default.pwOverride = tbPWO.Text;
            IPS_UAT.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Persists UsePWO on every change. Turning it off also clears and disables the text box
        /// and the Save button, but the stored pwOverride is not touched here.
        /// </summary>
        private void cbPWO_CheckedChanged(object sender, EventArgs e)
        {
            if (cbPWO.Checked)
            {
                IPS_UAT.Properties.Settings.Default.UsePWO = true;
                this.tbPWO.Enabled = true;
                this.btnPWOSave.Enabled = true;
            }
            else
            {
                IPS_UAT.Properties.Settings.Default.UsePWO = false;
                this.tbPWO.Enabled = false;
                this.tbPWO.Text = null;
                this.btnPWOSave.Enabled = false;
            }
            IPS_UAT.Properties.Settings.Default.Save();
        }

        protected override void Dispose(bool disposing)
        {
            if ((disposing) && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Tab pages are added in the order tabPage1 to tabPage5 and then
        /// tabOptions, which gives the indexes TabCtrl_Selected tests. dgvOne has the columns
        /// Entry, Password and a hidden Felica ID. Prompt Setup and Advanced do not let the user
        /// add or delete rows, so the row indexes used by btnSave_Click stay as Form1_Load created
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IPS_UAT.Form1));
            this.btnImport = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.lbl = new System.Windows.Forms.Label();
            this.prgBar = new System.Windows.Forms.ProgressBar();
            this.TabCtrl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.lbLDAPUserNames = new System.Windows.Forms.ListBox();
            this.dgvOne = new System.Windows.Forms.DataGridView();
            this.Entry = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Password = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dgvTwo = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.dgvThree = new System.Windows.Forms.DataGridView();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.dgvPromptSetup = new System.Windows.Forms.DataGridView();
            this.one = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.dgvAdvanced = new System.Windows.Forms.DataGridView();
            this.Data = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabOptions = new System.Windows.Forms.TabPage();
            this.gbPushINI = new System.Windows.Forms.GroupBox();
            this.cbPushINI = new System.Windows.Forms.CheckBox();
            this.gbAPPMode = new System.Windows.Forms.GroupBox();
            this.btnAPPMode = new System.Windows.Forms.Button();
            this.radIPSRequest = new System.Windows.Forms.RadioButton();
            this.radIPSPrint = new System.Windows.Forms.RadioButton();
            this.gbLDAP = new System.Windows.Forms.GroupBox();
            this.cbLDAPSupport = new System.Windows.Forms.CheckBox();
            this.lblResults = new System.Windows.Forms.Label();
            this.btnLDAP = new System.Windows.Forms.Button();
            this.gbCardReader = new System.Windows.Forms.GroupBox();
            this.lblCardReaderPort = new System.Windows.Forms.Label();
            this.combSerialPorts = new System.Windows.Forms.ComboBox();
            this.cbCardReader = new System.Windows.Forms.CheckBox();
            this.DLG = new System.Windows.Forms.OpenFileDialog();
            this.btnExport = new System.Windows.Forms.Button();
            this.SFDLG = new System.Windows.Forms.SaveFileDialog();
            this.btn_Export = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnReaderOn = new System.Windows.Forms.Button();
            this.bwImport = new System.ComponentModel.BackgroundWorker();
            this.btnReaderOff = new System.Windows.Forms.Button();
            this.lblReaderStatus = new System.Windows.Forms.Label();
            this.btnLDAPAdd = new System.Windows.Forms.Button();
            this.gbPWO = new System.Windows.Forms.GroupBox();
            this.btnPWOSave = new System.Windows.Forms.Button();
            this.tbPWO = new System.Windows.Forms.TextBox();
            this.cbPWO = new System.Windows.Forms.CheckBox();
            this.TabCtrl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOne)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTwo)).BeginInit();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvThree)).BeginInit();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPromptSetup)).BeginInit();
            this.tabPage5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAdvanced)).BeginInit();
            this.tabOptions.SuspendLayout();
            this.gbPushINI.SuspendLayout();
            this.gbAPPMode.SuspendLayout();
            this.gbLDAP.SuspendLayout();
            this.gbCardReader.SuspendLayout();
            this.gbPWO.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnImport.Image = ((System.Drawing.Image)(resources.GetObject("btnImport.Image")));
            this.btnImport.Location = new System.Drawing.Point(545, 522);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(70, 50);
            this.btnImport.TabIndex = 5;
            this.toolTip1.SetToolTip(this.btnImport, "Import from file");
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.Location = new System.Drawing.Point(632, 522);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(70, 50);
            this.btnSave.TabIndex = 6;
            this.toolTip1.SetToolTip(this.btnSave, "Save current changes");
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnExit
            // 
            this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnExit.Image = ((System.Drawing.Image)(resources.GetObject("btnExit.Image")));
            this.btnExit.Location = new System.Drawing.Point(719, 522);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(70, 50);
            this.btnExit.TabIndex = 7;
            this.toolTip1.SetToolTip(this.btnExit, "Exit the program");
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // lbl
            // 
            this.lbl.AutoSize = true;
            this.lbl.Location = new System.Drawing.Point(16, 530);
            this.lbl.Name = "lbl";
            this.lbl.Size = new System.Drawing.Size(0, 13);
            this.lbl.TabIndex = 3;
            // 
            // prgBar
            // 
            this.prgBar.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.prgBar.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.prgBar.Location = new System.Drawing.Point(19, 547);
            this.prgBar.Name = "prgBar";
            this.prgBar.Size = new System.Drawing.Size(346, 22);
            this.prgBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgBar.TabIndex = 0;
            // 
            // TabCtrl
            // 
            this.TabCtrl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TabCtrl.Controls.Add(this.tabPage1);
            this.TabCtrl.Controls.Add(this.tabPage2);
            this.TabCtrl.Controls.Add(this.tabPage3);
            this.TabCtrl.Controls.Add(this.tabPage4);
            this.TabCtrl.Controls.Add(this.tabPage5);
            this.TabCtrl.Controls.Add(this.tabOptions);
            this.TabCtrl.Location = new System.Drawing.Point(12, 12);
            this.TabCtrl.Name = "TabCtrl";
            this.TabCtrl.SelectedIndex = 0;
            this.TabCtrl.Size = new System.Drawing.Size(778, 486);
            this.TabCtrl.TabIndex = 1;
            this.TabCtrl.Selected += new System.Windows.Forms.TabControlEventHandler(this.TabCtrl_Selected);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.FromArgb(205, 205, 205);
            this.tabPage1.Controls.Add(this.lbLDAPUserNames);
            this.tabPage1.Controls.Add(this.dgvOne);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(770, 460);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // lbLDAPUserNames
            // 
            this.lbLDAPUserNames.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.lbLDAPUserNames.FormattingEnabled = true;
            this.lbLDAPUserNames.Location = new System.Drawing.Point(614, 8);
            this.lbLDAPUserNames.Name = "lbLDAPUserNames";
            this.lbLDAPUserNames.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbLDAPUserNames.Size = new System.Drawing.Size(150, 446);
            this.lbLDAPUserNames.TabIndex = 4;
            this.lbLDAPUserNames.Visible = false;
            // 
            // dgvOne
            // 
            this.dgvOne.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left);
            this.dgvOne.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvOne.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Entry,
            this.Password,
            this.FID});
            this.dgvOne.Location = new System.Drawing.Point(6, 6);
            this.dgvOne.Name = "dgvOne";
            this.dgvOne.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvOne.Size = new System.Drawing.Size(758, 448);
            this.dgvOne.TabIndex = 0;
            this.dgvOne.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvOne_CellValueChanged);
            this.dgvOne.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvOne_KeyDown);
            // 
            // Entry
            // 
            this.Entry.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Entry.HeaderText = "Entry";
            this.Entry.MaxInputLength = 200;
            this.Entry.Name = "Entry";
            // 
            // Password
            // 
            this.Password.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Password.HeaderText = "Password";
            this.Password.MaxInputLength = 200;
            this.Password.Name = "Password";
            // 
            // FID
            // 
            this.FID.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.FID.HeaderText = "Felica ID";
            this.FID.Name = "FID";
            this.FID.Visible = false;
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.FromArgb(205, 205, 205);
            this.tabPage2.Controls.Add(this.dgvTwo);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(770, 460);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // dgvTwo
            // 
            this.dgvTwo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dgvTwo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTwo.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2});
            this.dgvTwo.Location = new System.Drawing.Point(6, 6);
            this.dgvTwo.Name = "dgvTwo";
            this.dgvTwo.Size = new System.Drawing.Size(758, 448);
            this.dgvTwo.TabIndex = 0;
            this.dgvTwo.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvTwo_CellValueChanged);
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column1.HeaderText = "Entry";
            this.Column1.MaxInputLength = 200;
            this.Column1.Name = "Column1";
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column2.HeaderText = "Password";
            this.Column2.MaxInputLength = 200;
            this.Column2.Name = "Column2";
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.Color.FromArgb(205, 205, 205);
            this.tabPage3.Controls.Add(this.dgvThree);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(770, 460);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // dgvThree
            // 
            this.dgvThree.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dgvThree.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvThree.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column3,
            this.Column4});
            this.dgvThree.Location = new System.Drawing.Point(6, 6);
            this.dgvThree.Name = "dgvThree";
            this.dgvThree.Size = new System.Drawing.Size(758, 448);
            this.dgvThree.TabIndex = 0;
            this.dgvThree.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvThree_CellValueChanged);
            // 
            // Column3
            // 
            this.Column3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column3.HeaderText = "Entry";
            this.Column3.MaxInputLength = 200;
            this.Column3.Name = "Column3";
            // 
            // Column4
            // 
            this.Column4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column4.HeaderText = "Password";
            this.Column4.MaxInputLength = 200;
            this.Column4.Name = "Column4";
            // 
            // tabPage4
            // 
            this.tabPage4.BackColor = System.Drawing.Color.FromArgb(205, 205, 205);
            this.tabPage4.Controls.Add(this.dgvPromptSetup);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(770, 460);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Prompt Setup";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // dgvPromptSetup
            // 
            this.dgvPromptSetup.AllowUserToAddRows = false;
            this.dgvPromptSetup.AllowUserToDeleteRows = false;
            this.dgvPromptSetup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dgvPromptSetup.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPromptSetup.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.one});
            this.dgvPromptSetup.Location = new System.Drawing.Point(6, 6);
            this.dgvPromptSetup.Name = "dgvPromptSetup";
            this.dgvPromptSetup.Size = new System.Drawing.Size(758, 448);
            this.dgvPromptSetup.TabIndex = 0;
            this.dgvPromptSetup.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvPromptSetup_CellValueChanged);
            // 
            // one
            // 
            this.one.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.one.HeaderText = "";
            this.one.Name = "one";
            this.one.ReadOnly = true;
            // 
            // tabPage5
            // 
            this.tabPage5.BackColor = System.Drawing.Color.FromArgb(205, 205, 205);
            this.tabPage5.Controls.Add(this.dgvAdvanced);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(770, 460);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Advanced";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // dgvAdvanced
            // 
            this.dgvAdvanced.AllowUserToAddRows = false;
            this.dgvAdvanced.AllowUserToDeleteRows = false;
            this.dgvAdvanced.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dgvAdvanced.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAdvanced.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Data,
            this.Value});
            this.dgvAdvanced.Location = new System.Drawing.Point(6, 6);
            this.dgvAdvanced.Name = "dgvAdvanced";
            this.dgvAdvanced.Size = new System.Drawing.Size(758, 448);
            this.dgvAdvanced.TabIndex = 0;
            this.dgvAdvanced.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAdvanced_CellValueChanged);
            // 
            // Data
            // 
            this.Data.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Data.HeaderText = "Data";
            this.Data.MaxInputLength = 200;
            this.Data.Name = "Data";
            this.Data.ReadOnly = true;
            // 
            // Value
            // 
            this.Value.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Value.HeaderText = "Value";
            this.Value.MaxInputLength = 200;
            this.Value.Name = "Value";
            // 
            // tabOptions
            // 
            this.tabOptions.Controls.Add(this.gbPWO);
            this.tabOptions.Controls.Add(this.gbPushINI);
            this.tabOptions.Controls.Add(this.gbAPPMode);
            this.tabOptions.Controls.Add(this.gbLDAP);
            this.tabOptions.Controls.Add(this.gbCardReader);
            this.tabOptions.Location = new System.Drawing.Point(4, 22);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.Padding = new System.Windows.Forms.Padding(3);
            this.tabOptions.Size = new System.Drawing.Size(770, 460);
            this.tabOptions.TabIndex = 5;
            this.tabOptions.Text = "Options";
            this.tabOptions.UseVisualStyleBackColor = true;
            // 
            // gbPushINI
            // 
            this.gbPushINI.Controls.Add(this.cbPushINI);
            this.gbPushINI.Location = new System.Drawing.Point(7, 325);
            this.gbPushINI.Name = "gbPushINI";
            this.gbPushINI.Size = new System.Drawing.Size(200, 100);
            this.gbPushINI.TabIndex = 4;
            this.gbPushINI.TabStop = false;
            this.gbPushINI.Text = "Upload Configuration File";
            // 
            // cbPushINI
            // 
            this.cbPushINI.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbPushINI.Checked = true;
            this.cbPushINI.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPushINI.Location = new System.Drawing.Point(7, 19);
            this.cbPushINI.Name = "cbPushINI";
            this.cbPushINI.Size = new System.Drawing.Size(164, 50);
            this.cbPushINI.TabIndex = 3;
            this.cbPushINI.Text = "Send Configuration file to IPS when Uploading Settings";
            this.cbPushINI.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbPushINI.UseVisualStyleBackColor = true;
            this.cbPushINI.CheckedChanged += new System.EventHandler(this.cbPushINI_CheckedChanged);
            // 
            // gbAPPMode
            // 
            this.gbAPPMode.Controls.Add(this.btnAPPMode);
            this.gbAPPMode.Controls.Add(this.radIPSRequest);
            this.gbAPPMode.Controls.Add(this.radIPSPrint);
            this.gbAPPMode.Location = new System.Drawing.Point(7, 219);
            this.gbAPPMode.Name = "gbAPPMode";
            this.gbAPPMode.Size = new System.Drawing.Size(200, 100);
            this.gbAPPMode.TabIndex = 3;
            this.gbAPPMode.TabStop = false;
            this.gbAPPMode.Text = "Application Mode";
            // 
            // btnAPPMode
            // 
            this.btnAPPMode.Location = new System.Drawing.Point(7, 66);
            this.btnAPPMode.Name = "btnAPPMode";
            this.btnAPPMode.Size = new System.Drawing.Size(75, 23);
            this.btnAPPMode.TabIndex = 2;
            this.btnAPPMode.Text = "Apply";
            this.btnAPPMode.UseVisualStyleBackColor = true;
            this.btnAPPMode.Click += new System.EventHandler(this.btnAPPMode_Click);
            // 
            // radIPSRequest
            // 
            this.radIPSRequest.AutoSize = true;
            this.radIPSRequest.Location = new System.Drawing.Point(6, 19);
            this.radIPSRequest.Name = "radIPSRequest";
            this.radIPSRequest.Size = new System.Drawing.Size(65, 17);
            this.radIPSRequest.TabIndex = 1;
            this.radIPSRequest.TabStop = true;
            this.radIPSRequest.Text = "Request";
            this.radIPSRequest.UseVisualStyleBackColor = true;
            // 
            // radIPSPrint
            // 
            this.radIPSPrint.AutoSize = true;
            this.radIPSPrint.Location = new System.Drawing.Point(6, 43);
            this.radIPSPrint.Name = "radIPSPrint";
            this.radIPSPrint.Size = new System.Drawing.Size(46, 17);
            this.radIPSPrint.TabIndex = 0;
            this.radIPSPrint.TabStop = true;
            this.radIPSPrint.Text = "Print";
            this.radIPSPrint.UseVisualStyleBackColor = true;
            // 
            // gbLDAP
            // 
            this.gbLDAP.Controls.Add(this.cbLDAPSupport);
            this.gbLDAP.Controls.Add(this.lblResults);
            this.gbLDAP.Controls.Add(this.btnLDAP);
            this.gbLDAP.Location = new System.Drawing.Point(6, 112);
            this.gbLDAP.Name = "gbLDAP";
            this.gbLDAP.Size = new System.Drawing.Size(200, 100);
            this.gbLDAP.TabIndex = 2;
            this.gbLDAP.TabStop = false;
            this.gbLDAP.Text = "LDAP";
            // 
            // cbLDAPSupport
            // 
            this.cbLDAPSupport.AutoSize = true;
            this.cbLDAPSupport.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbLDAPSupport.Location = new System.Drawing.Point(7, 19);
            this.cbLDAPSupport.Name = "cbLDAPSupport";
            this.cbLDAPSupport.Size = new System.Drawing.Size(136, 17);
            this.cbLDAPSupport.TabIndex = 2;
            this.cbLDAPSupport.Text = "Enable LDAP Importing";
            this.cbLDAPSupport.UseVisualStyleBackColor = true;
            this.cbLDAPSupport.CheckedChanged += new System.EventHandler(this.cbLDAPSupport_CheckedChanged);
            // 
            // lblResults
            // 
            this.lblResults.BackColor = System.Drawing.SystemColors.Control;
            this.lblResults.Location = new System.Drawing.Point(89, 54);
            this.lblResults.Name = "lblResults";
            this.lblResults.Size = new System.Drawing.Size(10, 10);
            this.lblResults.TabIndex = 1;
            // 
            // btnLDAP
            // 
            this.btnLDAP.Enabled = false;
            this.btnLDAP.Location = new System.Drawing.Point(7, 48);
            this.btnLDAP.Name = "btnLDAP";
            this.btnLDAP.Size = new System.Drawing.Size(75, 23);
            this.btnLDAP.TabIndex = 0;
            this.btnLDAP.Text = "Import";
            this.btnLDAP.UseVisualStyleBackColor = true;
            this.btnLDAP.Click += new System.EventHandler(this.btnLDAP_Click);
            // 
            // gbCardReader
            // 
            this.gbCardReader.Controls.Add(this.lblCardReaderPort);
            this.gbCardReader.Controls.Add(this.combSerialPorts);
            this.gbCardReader.Controls.Add(this.cbCardReader);
            this.gbCardReader.Location = new System.Drawing.Point(6, 6);
            this.gbCardReader.Name = "gbCardReader";
            this.gbCardReader.Size = new System.Drawing.Size(200, 100);
            this.gbCardReader.TabIndex = 1;
            this.gbCardReader.TabStop = false;
            this.gbCardReader.Text = "Card Reader";
            // 
            // lblCardReaderPort
            // 
            this.lblCardReaderPort.AutoSize = true;
            this.lblCardReaderPort.Location = new System.Drawing.Point(7, 43);
            this.lblCardReaderPort.Name = "lblCardReaderPort";
            this.lblCardReaderPort.Size = new System.Drawing.Size(118, 13);
            this.lblCardReaderPort.TabIndex = 2;
            this.lblCardReaderPort.Text = "Serial Card Reader Port";
            // 
            // combSerialPorts
            // 
            this.combSerialPorts.Enabled = false;
            this.combSerialPorts.FormattingEnabled = true;
            this.combSerialPorts.Location = new System.Drawing.Point(131, 40);
            this.combSerialPorts.Name = "combSerialPorts";
            this.combSerialPorts.Size = new System.Drawing.Size(63, 21);
            this.combSerialPorts.TabIndex = 1;
            this.combSerialPorts.SelectedIndexChanged += new System.EventHandler(this.combSerialPorts_SelectedIndexChanged);
            // 
            // cbCardReader
            // 
            this.cbCardReader.AutoSize = true;
            this.cbCardReader.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbCardReader.Location = new System.Drawing.Point(7, 19);
            this.cbCardReader.Name = "cbCardReader";
            this.cbCardReader.Size = new System.Drawing.Size(122, 17);
            this.cbCardReader.TabIndex = 0;
            this.cbCardReader.Text = "Enable Card Reader";
            this.cbCardReader.UseVisualStyleBackColor = true;
            this.cbCardReader.CheckedChanged += new System.EventHandler(this.cbCardReader_CheckedChanged);
            // 
            // DLG
            // 
            this.DLG.FileName = "openFileDialog1";
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnExport.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnExport.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnExport.Image = ((System.Drawing.Image)(resources.GetObject("btnExport.Image")));
            this.btnExport.Location = new System.Drawing.Point(459, 522);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(70, 50);
            this.btnExport.TabIndex = 4;
            this.toolTip1.SetToolTip(this.btnExport, "Upload to printer");
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btn_Export
            // 
            this.btn_Export.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btn_Export.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btn_Export.Image = ((System.Drawing.Image)(resources.GetObject("btn_Export.Image")));
            this.btn_Export.Location = new System.Drawing.Point(371, 522);
            this.btn_Export.Name = "btn_Export";
            this.btn_Export.Size = new System.Drawing.Size(70, 50);
            this.btn_Export.TabIndex = 3;
            this.toolTip1.SetToolTip(this.btn_Export, "Export to file");
            this.btn_Export.UseVisualStyleBackColor = true;
            this.btn_Export.Click += new System.EventHandler(this.btn_Export_Click);
            // 
            // btnReaderOn
            // 
            this.btnReaderOn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnReaderOn.Location = new System.Drawing.Point(16, 502);
            this.btnReaderOn.Name = "btnReaderOn";
            this.btnReaderOn.Size = new System.Drawing.Size(75, 23);
            this.btnReaderOn.TabIndex = 1;
            this.btnReaderOn.Text = "Read Card";
            this.btnReaderOn.UseVisualStyleBackColor = true;
            this.btnReaderOn.Visible = false;
            this.btnReaderOn.Click += new System.EventHandler(this.btnReaderOn_Click);
            // 
            // btnReaderOff
            // 
            this.btnReaderOff.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnReaderOff.Location = new System.Drawing.Point(97, 502);
            this.btnReaderOff.Name = "btnReaderOff";
            this.btnReaderOff.Size = new System.Drawing.Size(75, 23);
            this.btnReaderOff.TabIndex = 2;
            this.btnReaderOff.Text = "Stop Read";
            this.btnReaderOff.UseVisualStyleBackColor = true;
            this.btnReaderOff.Visible = false;
            this.btnReaderOff.Click += new System.EventHandler(this.btnReaderOff_Click);
            // 
            // lblReaderStatus
            // 
            this.lblReaderStatus.AutoSize = true;
            this.lblReaderStatus.Location = new System.Drawing.Point(178, 507);
            this.lblReaderStatus.Name = "lblReaderStatus";
            this.lblReaderStatus.Size = new System.Drawing.Size(16, 13);
            this.lblReaderStatus.TabIndex = 8;
            this.lblReaderStatus.Text = "---";
            this.lblReaderStatus.Visible = false;
            // 
            // btnLDAPAdd
            // 
            this.btnLDAPAdd.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnLDAPAdd.Location = new System.Drawing.Point(248, 502);
            this.btnLDAPAdd.Name = "btnLDAPAdd";
            this.btnLDAPAdd.Size = new System.Drawing.Size(75, 23);
            this.btnLDAPAdd.TabIndex = 9;
            this.btnLDAPAdd.Text = "LDAP Add";
            this.btnLDAPAdd.UseVisualStyleBackColor = true;
            this.btnLDAPAdd.Visible = false;
            this.btnLDAPAdd.Click += new System.EventHandler(this.btnLDAPAdd_Click);
            // 
            // gbPWO
            // 
            this.gbPWO.Controls.Add(this.cbPWO);
            this.gbPWO.Controls.Add(this.tbPWO);
            this.gbPWO.Controls.Add(this.btnPWOSave);
            this.gbPWO.Location = new System.Drawing.Point(212, 6);
            this.gbPWO.Name = "gbPWO";
            this.gbPWO.Size = new System.Drawing.Size(200, 100);
            this.gbPWO.TabIndex = 5;
            this.gbPWO.TabStop = false;
            this.gbPWO.Text = "Custom Password";
            // 
            // btnPWOSave
            // 
            this.btnPWOSave.Enabled = false;
            this.btnPWOSave.Location = new System.Drawing.Point(7, 66);
            this.btnPWOSave.Name = "btnPWOSave";
            this.btnPWOSave.Size = new System.Drawing.Size(75, 23);
            this.btnPWOSave.TabIndex = 2;
            this.btnPWOSave.Text = "Save";
            this.btnPWOSave.UseVisualStyleBackColor = true;
            this.btnPWOSave.Click += new System.EventHandler(this.btnPWOSave_Click);
            // 
            // tbPWO
            // 
            this.tbPWO.Enabled = false;
            this.tbPWO.Location = new System.Drawing.Point(6, 40);
            this.tbPWO.Name = "tbPWO";
            this.tbPWO.PasswordChar = '*';
            this.tbPWO.Size = new System.Drawing.Size(188, 20);
            this.tbPWO.TabIndex = 3;
            // 
            // cbPWO
            // 
            this.cbPWO.AutoSize = true;
            this.cbPWO.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbPWO.Location = new System.Drawing.Point(5, 19);
            this.cbPWO.Name = "cbPWO";
            this.cbPWO.Size = new System.Drawing.Size(132, 17);
            this.cbPWO.TabIndex = 4;
            this.cbPWO.Text = "Use Custom Password";
            this.cbPWO.UseVisualStyleBackColor = true;
            this.cbPWO.CheckedChanged += new System.EventHandler(this.cbPWO_CheckedChanged);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(160, 154, 143);
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(802, 584);
            this.Controls.Add(this.btnLDAPAdd);
            this.Controls.Add(this.lblReaderStatus);
            this.Controls.Add(this.btnReaderOff);
            this.Controls.Add(this.btnReaderOn);
            this.Controls.Add(this.btn_Export);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.TabCtrl);
            this.Controls.Add(this.prgBar);
            this.Controls.Add(this.lbl);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnImport);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(810, 611);
            this.Name = "Form1";
            this.Text = "Track System Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.TabCtrl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvOne)).EndInit();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTwo)).EndInit();
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvThree)).EndInit();
            this.tabPage4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvPromptSetup)).EndInit();
            this.tabPage5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAdvanced)).EndInit();
            this.tabOptions.ResumeLayout(false);
            this.gbPushINI.ResumeLayout(false);
            this.gbAPPMode.ResumeLayout(false);
            this.gbAPPMode.PerformLayout();
            this.gbLDAP.ResumeLayout(false);
            this.gbLDAP.PerformLayout();
            this.gbCardReader.ResumeLayout(false);
            this.gbCardReader.PerformLayout();
            this.gbPWO.ResumeLayout(false);
            this.gbPWO.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Small CSV reader that turns text into a DataTable of string columns; btnImport_Click
        /// feeds it one line at a time.
        /// </summary>
        private class CsvParser
        {
            /// <summary>
            /// Wraps the string in a StringReader. The overloads without a headers argument treat
            /// the first row as data.
            /// </summary>
            public static DataTable Parse(string data, bool headers)
            {
                return Parse(new StringReader(data), headers);
            }

            public static DataTable Parse(string data)
            {
                return Parse(new StringReader(data));
            }

            public static DataTable Parse(TextReader stream)
            {
                return Parse(stream, false);
            }

            /// <summary>
            /// Reads rows until the stream ends. With headers, the first row names the columns, and
            /// an empty or repeated name gets a generated one instead. Columns are added whenever a
            /// row is wider than the table, so rows of different lengths fit, and shorter rows
            /// leave the extra columns unset.
            /// </summary>
            public static DataTable Parse(TextReader stream, bool headers)
            {
                DataTable table = new DataTable();
                CsvStream csv = new CsvStream(stream);
                string[] row = csv.GetNextRow();

                // Input with no fields, such as an empty string or only spaces, returns null
                // rather than an empty table.
                if (row == null)
                    return null;

                if (headers)
                {
                    foreach (string col in row)
                    {
                        if (col != null && col.Length > 0 && !table.Columns.Contains(col))
                        {
                            table.Columns.Add(col, typeof(string));
                        }
                        else
                        {
                            table.Columns.Add(GetNextColumnHeader(table), typeof(string));
                        }
                    }

                    row = csv.GetNextRow();
                }

                while (row != null)
                {
                    while (row.Length > table.Columns.Count)
                    {
                        table.Columns.Add(GetNextColumnHeader(table), typeof(string));
                    }

                    table.Rows.Add(row);
                    row = csv.GetNextRow();
                }

                return table;
            }

            /// <summary>
            /// Returns the first of Column1, Column2 and so on that the table does not already use;
            /// for a table holding Column1 and Column3 it returns Column2.
            /// </summary>
            private static string GetNextColumnHeader(DataTable table)
            {
                int i = 1;
                string res;

                do
                {
                    res = "Column" + (i++);
                } while (table.Columns.Contains(res));

                return res;
            }

            /// <summary>
            /// Character-level reader over a TextReader with a 4096-character buffer. GetNextChar
            /// refills the buffer, GetNextItem splits out fields and GetNextRow gathers fields into
            /// rows.
            /// </summary>
            private class CsvStream
            {
                private TextReader stream;
                private char[] buffer = new char[4096];
                /// <summary>
                /// EOS is set once the reader returns no more characters. EOL is set after a line
                /// break ends a field, so the next GetNextItem call returns null and closes the
                /// row.
                /// </summary>
                private bool EOS, EOL;
                private int pos, length;

                public CsvStream(TextReader s)
                {
                    this.stream = s;
                }

                /// <summary>
                /// Collects fields until GetNextItem returns null, which happens at a line break or
                /// at the end of input, and returns null only when no field was read. For example,
                /// "a,b\r\n" gives {"a","b"}.
                /// </summary>
                public string[] GetNextRow()
                {
                    ArrayList res = new ArrayList();

                    while (true)
                    {
                        string s = GetNextItem();

                        if (s == null)
                        {
                            if (res.Count != 0)
                            {
                                return (string[])res.ToArray(typeof(string));
                            }
                            else
                            {
                                return null;
                            }
                        }

                        res.Add(s);
                    }
                }

                /// <summary>
                /// Returns one field. q marks a quoted field, f means no non-space character has
                /// been read yet, and eq means the closing quote has been seen. For example,
                /// "x""y",z yields x"y and then z.
                /// </summary>
                private string GetNextItem()
                {
                    if (EOL)
                    {
                        EOL = false;
                        return null;
                    }

                    bool q = false, f = true, eq = false;
                    StringBuilder res = new StringBuilder();

                    while (true)
                    {
                        char c = GetNextChar(true);

                        if (this.EOS)
                        {
                            if (res.Length > 0)
                            {
                                return res.ToString();
                            }
                            else
                            {
                                return null;
                            }
                        }

                        // A comma ends the field unless it falls inside an open quote.
                        if ((eq || !q) && (c == ','))
                        {
                            return res.ToString();
                        }
                        else if ((f || eq || !q) && ((c == '\r') || (c == '\n')))
                        {
                            // A line break ends both the field and the row unless it falls inside
                            // an open quote, where it is kept as data; \r\n counts as a single
                            // break.
                            this.EOL = true;

                            if (c == '\r' && GetNextChar(false) == '\n')
                            {
                                GetNextChar(true);
                            }

                            return res.ToString();
                        }
                        else if (f && (c == ' '))
                        {
                            // Spaces before the first character are dropped, while spaces later in
                            // the field are kept.
                            continue;
                        }
                        else if (f && (c == '"'))
                        {
                            // A quote as the first non-space character opens a quoted field and is
                            // not stored.
                            q = true;
                            f = false;
                        }
                        else if (f)
                        {
                            f = false;
                            res.Append(c);
                        }
                        else if ((c == '"' && q != false))
                        {
                            // Inside quotes, a doubled quote stores one quote character, while a
                            // single one closes the quotes. Any text after the closing quote, up
                            // to the next comma or line break, is still appended.
                            if (GetNextChar(false) == '"')
                            {
                                res.Append(GetNextChar(true));
                            }
                            else
                            {
                                eq = true;
                            }
                        }
                        else
                        {
                            res.Append(c);
                        }
                    }
                }

                /// <summary>
                /// Returns the next character, refilling the buffer when it is used up, and only
                /// peeks when eat is false. At the end of input it sets EOS and returns '\0', which
                /// callers check EOS for rather than treating it as data.
                /// </summary>
                private char GetNextChar(bool eat)
                {
                    if (pos >= length)
                    {
                        length = stream.ReadBlock(buffer, 0, buffer.Length);

                        if (length == 0)
                        {
                            EOS = true;
                            return '\0';
                        }

                        pos = 0;
                    }

                    if (eat)
                    {
                        return buffer[pos++];
                    }
                    else
                    {
                        return buffer[pos];
                    }
                }
            }
        }

        /// <summary>
        /// One name/password pair held while a file is parsed, before it is added to a grid.
        /// </summary>
        private class ListEntry
        {
            public string UserName;
            public string Password;
        }
    }
}
