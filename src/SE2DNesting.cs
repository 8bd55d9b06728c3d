/*
 * A Windows Forms dialog that runs a bundled setup program silently into a folder the user picks,
 * then can store a chosen license file path in a machine-wide environment variable. Load fills the
 * labels with localized strings, proposes a folder under Program Files and warns users who are not
 * administrators. The Install click starts a BackgroundWorker that launches the setup elevated and
 * waits for it to exit, while the UI thread pumps messages until the worker is done. The
 * completion handler sets a static failure flag, which the click handler then reads to choose
 * between retry and Close; a second static flag blocks closing the form during setup.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Security.Principal;

namespace SE2DNestingInstaller
{
    public class SE2DNesting : Form
    {
        System.ComponentModel.IContainer components = null;
        /// <summary>
        /// True while btnFinish_Click waits for the worker; FormClosing cancels every close while
        /// it is set.
        /// </summary>
        static bool g_bInstallationInprogress = false;
        /// <summary>
        /// Cleared before each run, set by bk2DNestingInstall_RunWorkerCompleted, and read by
        /// btnFinish_Click once the wait loop ends.
        /// </summary>
        static bool g_bInstallationFailed = false;

        #region Initialization
        public SE2DNesting()
        {
            InitializeComponent();
        }

        private void SE2DNesting_Load(object sender, EventArgs e)
        {
            // Culture names and the executable's own folder go into static fields of
            // SE2DNestingConstants; the root folder is later the base of the media path in
            // btnFinish_Click.
            SE2DNestingConstants.SE_TWO_LETTER_LANGUAGE_CODE = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            SE2DNestingConstants.SE_LANGUAGE_CURRENT_CULTURE = Thread.CurrentThread.CurrentCulture.Name;
            SE2DNestingConstants.SE_2D_NESTING_INSTALL_ROOT_FOLDER = AppDomain.CurrentDomain.BaseDirectory;
            string strProgFiles = "";
            strProgFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            if (!strProgFiles.EndsWith("\\"))
                strProgFiles += "\\";
            // Example: ProgramFiles "C:\Program Files" gains a trailing backslash, giving
            // "C:\Program Files\Siemens\" followed by SE_2D_NESTING_INSTALL_FOLDER.
            SE2DNestingConstants.SE_2D_NESTING_DEFAULT_INSTALL_LOCATION = strProgFiles + "Siemens\\" + SE2DNestingConstants.SE_2D_NESTING_INSTALL_FOLDER;
            lblTitle.Text = L10NStrings.GetStringForResourceID("STR_INSTALLING_2D_NESTING");
            lblInstallLocation.Text = L10NStrings.GetStringForResourceID("STR_INSTALL_LOCATION");
            // Setting the text raises txtInstallLocation_TextChanged, which changes btnFinish from
            // its designer text to the localized Install text and enables it.
            txtInstallLocation.Text = SE2DNestingConstants.SE_2D_NESTING_DEFAULT_INSTALL_LOCATION;
            // Puts the caret at the end so the folder name at the end of the path is visible.
            txtInstallLocation.SelectionStart = txtInstallLocation.Text.Length;
            btnBrowse.Text = L10NStrings.GetStringForResourceID("STR_BROWSE");

            lblLicenseFile.Text = L10NStrings.GetStringForResourceID("STR_LICENSE_FILE");
            btnBrowseLicenseFile.Text = L10NStrings.GetStringForResourceID("STR_BROWSE2");



            string strInstallDir = AppDomain.CurrentDomain.BaseDirectory;
            if (!strInstallDir.EndsWith("\\"))
                strInstallDir += "\\";
            SE2DNestingLogger.WriteLogEntry("Installation Media Root: " + strInstallDir);
            SE2DNestingLogger.WriteLogEntry("2D Nesting Installation Folder: " + SE2DNestingConstants.SE_2D_NESTING_DEFAULT_INSTALL_LOCATION);
            // A user who is not an administrator is only warned; Install stays available.
            if (!IsAdministrator())
            {
                MessageBox.Show(L10NStrings.GetStringForResourceID("STR_NOT_AN_ADMIN"), L10NStrings.GetStringForResourceID("STR_APP_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                SE2DNestingLogger.WriteLogEntry("User doesn't have admin privileges.");
            }
        }

        /// <summary>
        /// Checks the process token for the Administrators role first. If that fails, it lists the
        /// members of the local Administrators group and returns true when the current user belongs
        /// to any member that is itself a group. Only group members are tested in that loop, and
        /// any exception there is logged and leaves the result false.
        /// </summary>
        static bool IsAdministrator()
        {
            bool isAdmin = false;
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            if (!isAdmin)
            {
                try
                {
                    // ContextType.Machine with a null name binds to the local computer's account
                    // store.
                    using (var context = new PrincipalContext(ContextType.Machine, null))
                    {
                        var currentUser = UserPrincipal.Current;
                        var members = GroupPrincipal.FindByIdentity(context, "Administrators").Members;
                        foreach (var member in members)
                        {
                            if (member.GetType() == typeof(GroupPrincipal))
                            {
                                GroupPrincipal group = (GroupPrincipal)member;
                                if (currentUser.IsMemberOf(group))
                                {
                                    isAdmin = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    SE2DNestingLogger.WriteLogEntry("IsAdministrator excepton:" + e1.ToString());
                }
            }
            return isAdmin;
        }

        #endregion

        #region Events
        private void btnFinish_Click(object sender, EventArgs e)
        {
            // One button serves as both Install and Close, and its current localized text decides
            // which action runs.
            if (btnFinish.Text == L10NStrings.GetStringForResourceID("STR_CLOSE"))
            {
                //close
                SE2DNestingLogger.WriteLogEntry("2D Nesting Installation complete");
                Application.Exit();
            }
            else if (btnFinish.Text == L10NStrings.GetStringForResourceID("STR_INSTALL"))
            {

                // Inputs stay locked while setup runs so the location and license path cannot
                // change under it.
                btnFinish.Enabled = false;
                txtInstallLocation.Enabled = false;
                txtLicenseFile.Enabled = false;
                btnBrowse.Enabled = false;
                btnBrowseLicenseFile.Enabled = false;
                SE2DNestingLogger.WriteLogEntry("SE 2D Nesting Installation start");

                string strLogFile = "";
                strLogFile = Path.GetTempPath();
                if (!strLogFile.EndsWith("\\"))
                    strLogFile += "\\";
                strLogFile += "SE2DNestingInstall.log";
                // Deleting the old log leaves only this run in the verbose log.
                if (File.Exists(strLogFile))
                    File.Delete(strLogFile);
                SE2DNestingLogger.WriteLogEntry("2D Nesting Installation log:" + strLogFile);
                string strSourceLocation = SE2DNestingConstants.SE_2D_NESTING_INSTALL_ROOT_FOLDER;
                if (!strSourceLocation.EndsWith("\\"))
                    strSourceLocation += "\\";
                // The setup media is expected in the SE2dNestingMedia subfolder next to this
                // executable.
                strSourceLocation += "SE2dNestingMedia\\";
                Cursor.Current = Cursors.WaitCursor;
                string strInstallerExe = strSourceLocation + SE2DNestingConstants.SE_2D_NESTING_INSTALL_EXE;
                // A missing file is only logged; starting it then fails in the worker and comes
                // back as e.Error, which marks the run as failed.
                if (!File.Exists(strInstallerExe))
                    SE2DNestingLogger.WriteLogEntry("2D Nesting Installation Media doesn't exist :" + strInstallerExe);
                string strArgs = "";
                // Double quotes are removed so the path cannot end the quoted APPDIR value early;
                // for example C:\A "B" becomes APPDIR="C:\A B". /qn and /l*v are Windows Installer
                // options for no user interface and a verbose log written to strLogFile.
                strArgs = "/exenoui APPDIR=\"" + txtInstallLocation.Text.Replace("\"", "") + "\"";
                strArgs = strArgs + " /qn /l*v \"" + strLogFile + "\"";
                SE2DNestingLogger.WriteLogEntry("SE 2D Nesting EXE:" + strInstallerExe);
                SE2DNestingLogger.WriteLogEntry("SE 2D Nesting args:" + strArgs);

                BackgroundWorker bk2DNestingInstall = new BackgroundWorker();
                bk2DNestingInstall.DoWork += new DoWorkEventHandler(bk2DNestingInstall_DoWork);
                bk2DNestingInstall.ProgressChanged += new ProgressChangedEventHandler(bk2DNestingInstall_ProgressChanged);
                bk2DNestingInstall.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bk2DNestingInstall_RunWorkerCompleted);
                bk2DNestingInstall.WorkerReportsProgress = true;
                g_bInstallationFailed = false;
                // Executable and arguments travel as one string joined by '|', which DoWork splits
                // at the first '|'.
                bk2DNestingInstall.RunWorkerAsync(strInstallerExe + "|" + strArgs);
                g_bInstallationInprogress = true;
                // BackgroundWorker posts completion to this thread, so IsBusy turns false only
                // inside a DoEvents call that also runs RunWorkerCompleted. The failure flag is
                // therefore final before it is read below.
                while (bk2DNestingInstall.IsBusy)
                {
                    Application.DoEvents();
                    g_bInstallationInprogress = true;
                }
                //Set environment variable 
                string strLicenseFile = txtLicenseFile.Text;
                // The machine-wide variable is written only for an existing file, after a setup that
                // succeeded. Writing it needs administrator rights, which is why Load warns users who
                // are not administrators; without them the failure is logged.
                if(!g_bInstallationFailed && File.Exists(strLicenseFile))
                {
                    try
                    {
                        Environment.SetEnvironmentVariable(SE2DNestingConstants.SE_2D_NESTING_ENV_VARIABLE, strLicenseFile, EnvironmentVariableTarget.Machine);
                    }
                    catch (Exception e1)
                    {
                        SE2DNestingLogger.WriteLogEntry("Set environment variable exception:" + e1.ToString());
                    }
                }
                
                Cursor.Current = Cursors.Default;
                g_bInstallationInprogress = false;

                // A failed setup leaves the form as it was before Install, so the user can try again.
                if (g_bInstallationFailed)
                {
                    txtInstallLocation.Enabled = true;
                    txtLicenseFile.Enabled = true;
                    btnBrowse.Enabled = true;
                    btnBrowseLicenseFile.Enabled = true;
                }
                else
                    btnFinish.Text = L10NStrings.GetStringForResourceID("STR_CLOSE");
                // After a failure the button still reads Install so the user can retry; after
                // success it reads Close.
                btnFinish.Enabled = true;
            }
        }

        private void txtInstallLocation_TextChanged(object sender, EventArgs e)
        {
            // Also handles txtLicenseFile.TextChanged, so editing either box switches the button
            // back to Install, but only the install location's length decides whether it is
            // enabled.
            if (txtInstallLocation.Text.Length > 0)
            {
                btnFinish.Text = L10NStrings.GetStringForResourceID("STR_INSTALL");
                btnFinish.Enabled = true;
            }
            else
                btnFinish.Enabled = false;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            dlgFolderBrowse.ShowNewFolderButton = true;
            // Example: choosing D:\Apps gives D:\Apps\ followed by SE_2D_NESTING_INSTALL_FOLDER,
            // so the product always gets its own subfolder.
            if (dlgFolderBrowse.ShowDialog() == DialogResult.OK && dlgFolderBrowse.SelectedPath.Length > 0)
            {
                string strFolder = dlgFolderBrowse.SelectedPath;
                if (!strFolder.EndsWith("\\"))
                    strFolder += "\\";
                strFolder += SE2DNestingConstants.SE_2D_NESTING_INSTALL_FOLDER;
                txtInstallLocation.Text = strFolder;
            }
        }

        #endregion

        /// <summary>
        /// Runs on the worker thread. It starts the setup, reports coarse progress by time, and
        /// returns only after the process exits, with its exit code as the result.
        /// </summary>
        private void bk2DNestingInstall_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            int i = 0;
            DateTime dtStart;
            string strArgs = e.Argument.ToString();
            // Everything before the first '|' is the executable path and everything after it is
            // the argument string.
            string strEXE = strArgs.Substring(0, strArgs.IndexOf("|"));
            string strArg = strArgs.Substring(strArgs.IndexOf("|") + 1);

            // Create the process start info
            ProcessStartInfo pInfo = new ProcessStartInfo();
            // Set the file name member of the process start info
            pInfo.FileName = strEXE;
            // Set the arguments member of the process start info
            pInfo.Arguments = strArg;
            pInfo.CreateNoWindow = true;
            pInfo.UseShellExecute = true;
            // The "runas" verb needs UseShellExecute and asks for elevation; if it is declined
            // Start throws, and BackgroundWorker passes the exception on as e.Error.
            pInfo.Verb = "runas";
            // Create the process
            Process p = new Process();
            p.StartInfo = pInfo;
            p.Start();
            dtStart = p.StartTime;
            uint uiOldSeconds = 0;
            uint uiCurSeconds = 0;
            while (p.HasExited == false)
            {
                // Elapsed time is measured from the process's own start time, rounded to whole
                // seconds by Convert.ToUInt32.
                uiCurSeconds = Convert.ToUInt32(DateTime.Now.Subtract(dtStart).TotalSeconds);
                // Report one step each time the whole seconds elapsed since process start reach a
                // new multiple of 4. uiOldSeconds stops repeats while the loop spins within the same
                // second. At 4 s the step is 1 and at 8 s it is 2, capped at 100, which is reached
                // after about 400 s.
                if (uiCurSeconds > 0 && uiOldSeconds != uiCurSeconds && uiCurSeconds % 4 == 0)
                {
                    if (i < 100)
                    {
                        worker.ReportProgress(i = i + 1);
                    }
                    uiOldSeconds = uiCurSeconds;
                }
            }
            Thread.Sleep(1000);
            // The exit code is boxed as an int and unboxed by the completion handler to judge
            // success.
            e.Result = p.ExitCode;
            p.Close();
            Thread.Sleep(500);
        }

        /// <summary>
        /// e.Error is tested first because reading e.Result after the worker threw raises an
        /// exception; the || skips that read.
        /// </summary>
        private void bk2DNestingInstall_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The setup failed when it could not start (no media, elevation declined) or ended with
            // a nonzero exit code.
            if (e.Error != null || (int)e.Result != 0)
            {
                SE2DNestingLogger.WriteLogEntry("2D Nesting Installation failed:" + (e.Error != null ? e.Error.ToString() : "exit code " + e.Result));
                g_bInstallationFailed = true;
            }
        }

        private void bk2DNestingInstall_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// While setup runs every close is cancelled. Otherwise a user close calls Application.Exit
        /// and cancels itself; Exit raises FormClosing again with a different CloseReason, and that
        /// pass lets the form close. CloseLog runs on every pass made outside an installation.
        /// </summary>
        private void SE2DNesting_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!g_bInstallationInprogress)
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    Application.Exit();
                    e.Cancel = true;
                }
                SE2DNestingLogger.CloseLog();
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void btnLicenseFile_Click(object sender, EventArgs e)
        {

            // Offers .lic, .dat and .txt files first, with all files as the second choice.
            dlgLicenseFile.Filter = "License files (*.lic;*.dat;*.txt)|*.lic;*.dat;*.txt|All files (*.*)|*.*";
            if (dlgLicenseFile.ShowDialog() == DialogResult.OK)
            {
                string strLicPath = dlgLicenseFile.FileName;
                if (strLicPath.Length > 0)
                {
                    // Only a path that exists replaces the text box value; cancelling or choosing
                    // nothing leaves it unchanged.
                    if (File.Exists(strLicPath))
                    {
                        txtLicenseFile.Text = strLicPath;
                    }
                }
            }

        }


        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the base class disposes the controls
            // added to Controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds and places the controls. The label texts and btnFinish's text are placeholders
        /// that Load replaces, and btnFinish starts disabled until the install location has text.
        /// Both text boxes share one TextChanged handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SE2DNesting));
            lblTitle = new Label();
            btnFinish = new Button();
            lblSeparator = new Label();
            lblInstallLocation = new Label();
            txtInstallLocation = new TextBox();
            btnBrowse = new Button();
            dlgFolderBrowse = new FolderBrowserDialog();
            lblLicenseFile = new Label();
            txtLicenseFile = new TextBox();
            btnBrowseLicenseFile = new Button();
            dlgLicenseFile = new OpenFileDialog();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.BackColor = System.Drawing.Color.Transparent;
            lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblTitle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            lblTitle.Location = new System.Drawing.Point(64, 41);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new System.Drawing.Size(93, 17);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Installing ...";
            // 
            // btnFinish
            // 
            btnFinish.Enabled = false;
            btnFinish.Location = new System.Drawing.Point(280, 348);
            btnFinish.Margin = new Padding(3, 2, 3, 2);
            btnFinish.Name = "btnFinish";
            btnFinish.Size = new System.Drawing.Size(132, 34);
            btnFinish.TabIndex = 7;
            btnFinish.Text = "&Installing...";
            btnFinish.UseVisualStyleBackColor = true;
            btnFinish.Click += new EventHandler(btnFinish_Click);
            // 
            // lblSeparator
            // 
            lblSeparator.BackColor = System.Drawing.SystemColors.Window;
            lblSeparator.BorderStyle = BorderStyle.Fixed3D;
            lblSeparator.Location = new System.Drawing.Point(64, 103);
            lblSeparator.Name = "lblSeparator";
            lblSeparator.Size = new System.Drawing.Size(565, 2);
            lblSeparator.TabIndex = 0;
            // 
            // lblInstallLocation
            // 
            lblInstallLocation.AutoSize = true;
            lblInstallLocation.BackColor = System.Drawing.Color.Transparent;
            lblInstallLocation.Location = new System.Drawing.Point(64, 128);
            lblInstallLocation.Name = "lblInstallLocation";
            lblInstallLocation.Size = new System.Drawing.Size(46, 17);
            lblInstallLocation.TabIndex = 1;
            lblInstallLocation.Text = "label4";
            // 
            // txtInstallLocation
            // 
            txtInstallLocation.Location = new System.Drawing.Point(64, 154);
            txtInstallLocation.Name = "txtInstallLocation";
            txtInstallLocation.Size = new System.Drawing.Size(565, 22);
            txtInstallLocation.TabIndex = 2;
            txtInstallLocation.TextChanged += new EventHandler(txtInstallLocation_TextChanged);
            // 
            // btnBrowse
            // 
            btnBrowse.Location = new System.Drawing.Point(476, 182);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new System.Drawing.Size(155, 32);
            btnBrowse.TabIndex = 3;
            btnBrowse.Text = "&Browse";
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            // 
            // lblLicenseFile
            // 
            lblLicenseFile.AutoSize = true;
            lblLicenseFile.BackColor = System.Drawing.Color.Transparent;
            lblLicenseFile.Location = new System.Drawing.Point(64, 225);
            lblLicenseFile.Name = "lblLicenseFile";
            lblLicenseFile.Size = new System.Drawing.Size(46, 17);
            lblLicenseFile.TabIndex = 4;
            lblLicenseFile.Text = "label4";
            // 
            // txtLicenseFile
            // 
            txtLicenseFile.Location = new System.Drawing.Point(64, 251);
            txtLicenseFile.Name = "txtLicenseFile";
            txtLicenseFile.Size = new System.Drawing.Size(565, 22);
            txtLicenseFile.TabIndex = 5;
            txtLicenseFile.TextChanged += new EventHandler(txtInstallLocation_TextChanged);
            // 
            // btnBrowseLicenseFile
            // 
            btnBrowseLicenseFile.Location = new System.Drawing.Point(476, 279);
            btnBrowseLicenseFile.Name = "btnBrowseLicenseFile";
            btnBrowseLicenseFile.Size = new System.Drawing.Size(155, 32);
            btnBrowseLicenseFile.TabIndex = 6;
            btnBrowseLicenseFile.Text = "Bro&wse";
            btnBrowseLicenseFile.UseVisualStyleBackColor = true;
            btnBrowseLicenseFile.Click += new EventHandler(btnLicenseFile_Click);
            // 
            // dlgLicenseFile
            // 
            dlgLicenseFile.Title = "Select License File";
            // 
            // SE2DNesting
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackgroundImage = Properties.Resources.IsDialog_Progress;
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            ClientSize = new System.Drawing.Size(691, 396);
            Controls.Add(btnBrowseLicenseFile);
            Controls.Add(btnBrowse);
            Controls.Add(txtLicenseFile);
            Controls.Add(lblLicenseFile);
            Controls.Add(txtInstallLocation);
            Controls.Add(lblInstallLocation);
            Controls.Add(btnFinish);
            Controls.Add(lblSeparator);
            Controls.Add(lblTitle);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            Margin = new Padding(3, 2, 3, 2);
            MaximizeBox = false;
            Name = "SE2DNesting";
            Text = "Solid Edge 2D Nesting";
            FormClosing += new FormClosingEventHandler(SE2DNesting_FormClosing);
            Load += new EventHandler(SE2DNesting_Load);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
        private Label lblTitle;
        /// <summary>
        /// Its text doubles as the mode flag read by btnFinish_Click: Install or Close.
        /// </summary>
        private Button btnFinish;
        private Label lblSeparator;
        private Label lblInstallLocation;
        private TextBox txtInstallLocation;
        private Button btnBrowse;
        private FolderBrowserDialog dlgFolderBrowse;
        private Label lblLicenseFile;
        private TextBox txtLicenseFile;
        private Button btnBrowseLicenseFile;
        private OpenFileDialog dlgLicenseFile;
    }
}
