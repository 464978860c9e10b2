/*
 * Runs a per-user tray agent: a small borderless, topmost banner that receives block notices over
 * a named pipe, turns them into permission prompts, and shows install-mode status. fmMain_Load
 * loads the ignored-item map and starts three endless background loops: CreateNamedPipe feeds
 * Program.BlockedItemsQueue, ReadQueue drains it into fmRequestPermission windows, and
 * ShowHideTrayIcon re-reads the settings JSON every minute. Separately, timer1 polls
 * installmode.lock each second to show or hide the banner. State shared across these paths lives
 * in Program (queue, BlockedItems, IgnoredItems) and in the static ComputerSettings and
 * EndLearningModeTime fields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PritaVio
{
    public class fmMain : Form
    {

        /// <summary>
        /// Shape of the JSON held in Program.ComputerSettings; Newtonsoft keeps these initializer
        /// values for any member the JSON omits, and only TrayIcon is read in this form.
        /// </summary>
        public class ComputerSettingV2
        {
            public bool MonitorMode;
            public int ApplicationControl = 2;
            public int StorageControl = 1;
            public List<string> ExcludeProcesses = new List<string>();
            public int PreventStop = 2;
            public bool ShouldRestart = false;
            public int PolicyVersion = 0;
            public int StoragePolicyVersion = 0;
            public bool UploadBaseFile = false;
            public string EvroRiaServiceHash = "";
            public string EvroRiaDriverHash = "";
            public string TorsaZaHash = "";
            public string UpdatePath = "";
            public InstallMode InstallModeSettings = new InstallMode();
            public string Logo = "";
            public string BrandName = "";
            public string TrayIcon = "";
            public bool ADSync = false;
            public OrganizationSetting OrganizationSetting = new OrganizationSetting();
            public bool MonitorLocalDrives = false;
            public DateTime CurrentUtcTime = DateTime.UtcNow;
            public int PolicyRefreshIntervalSeconds;
            public int CoreFileRefreshSeconds;
            public int CacheTime;
            public int LibraryCacheTime;
            public bool ShowLibrariesInTray;
            public bool LogCoreFiles;
            public bool DebugMode;
            public bool KillRunningProcess = false;
            public string Icon = "";
            public bool MonitorPowerShell = false;
        }
        public class OrganizationSetting
        {
            public int ApplicationControl = 2;
            public int StorageControl = 2;

            public int TrayNotificationMethodAC = 2;
            public int TrayNotificationMethodSC = 2;
            public List<string> ExcludedPath = new List<string>();
        }

        /// <summary>
        /// Shape of the JSON in the installmode.lock file read by timer1_Tick; installModeUsers
        /// empty means the mode applies to every user.
        /// </summary>
        public class InstallMode
        {
            public DateTime endDateTime;
            public string method = "Learning Mode";
            public string sha;
            public string appName;
            public string message = "";
            public bool permitEnd;
            public string creationMethod;
            public string securityLevel;
            public string installModeUsers;
        }

        /// <summary>
        /// Replaced wholesale every minute by ShowHideTrayIcon, so references taken earlier can go
        /// stale.
        /// </summary>
        public static ComputerSettingV2 ComputerSettings = new ComputerSettingV2();
        /// <summary>
        /// Starts a day in the past so timer1_Tick's one-minute suppression window is not active
        /// until btnEnd is pressed.
        /// </summary>
        public static DateTime EndLearningModeTime = DateTime.UtcNow.AddDays(-1);

        private NotifyIcon TrayIcon;
        private ContextMenuStrip TrayIconContextMenu;

        /// <summary>
        /// Press, move and release together drag the borderless form; lastLocation is the press
        /// point in client coordinates.
        /// </summary>
        private void fmMain_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            mouseDown = true;
            lastLocation = e.Location;
        }

        private void fmMain_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (mouseDown)
            {
                // Shifts the form by how far the cursor moved from the press point: pressed at
                // (20,10), now at (25,12), so the form moves by (5,2).
                this.Location = new Point(
                    (this.Location.X - lastLocation.X) + e.X, (this.Location.Y - lastLocation.Y) + e.Y);

                this.Update();
            }
        }

        private void fmMain_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            mouseDown = false;
        }

        private System.ComponentModel.IContainer components = null;
        private ToolStripMenuItem BlockedListMenuItem;
        private ToolStripMenuItem RapidCheckinMenuItem;
        private ToolStripMenuItem OverrideKeyMenuItem;
        private ToolStripMenuItem clearIgnoreHistoryToolStripMenuItem;
        private Label lblInstallationInProgress;
        private Button btnEnd;
        private ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;

        bool mouseDown;
        Point lastLocation;

        public fmMain()
        {
            InitializeComponent();
        }

        private void CreateNamedPipe()
        {
            while (true)
                try
                {
                    var pipeName = Environment.UserDomainName + "\\" + Environment.UserName;
                    var pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut);

                    // Wait for a client to connect
                    pipeServer.WaitForConnection();

                    StreamReader sr = new StreamReader(pipeServer);

                    string temp;
                    string final = "";
                    int count = 0;
                    // Only the first line is kept: the second read sets count to 2 and breaks.
                    // Because final starts empty, the result is a newline followed by that trimmed
                    // line, which the JSON parser in ReadQueue tolerates as whitespace.
                    while ((temp = sr.ReadLine()) != null)
                    {
                        count++;
                        if (count > 1)
                            break;

                        final = final.Trim() + Environment.NewLine + temp.Trim();

                    }

                    Program.BlockedItemsQueue.Enqueue(final);

                    pipeServer.Close();
                    pipeServer.Dispose();
                }
                catch (Exception ex)
                {
                    // Any failure, including during creation or connection, waits one second
                    // before the loop tries a new pipe, which keeps a persistent error from
                    // spinning the CPU.
                    Thread.Sleep(1000);
                }
        }


        /// <summary>
        /// Restores the ignore map saved by Program.SaveIgnoredBlocks; when the file is missing the
        /// existing Program.IgnoredItems is left untouched, and unreadable JSON falls back to an
        /// empty map.
        /// </summary>
        private void LoadBlockedFiles()
        {

            try
            {
                var filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EvroRia\IgnoredBlocks.json";

                if (File.Exists(filePath))
                {

                    var contents = File.ReadAllText(filePath);

                    Program.IgnoredItems = Newtonsoft.Json.JsonConvert.DeserializeObject<ConcurrentDictionary<string, bool>>(contents);


                }


            }
            catch (Exception ex)
            {


                Program.IgnoredItems = new ConcurrentDictionary<string, bool>();
            }
        }

        /// <summary>
        /// Builds a clip region with rounded top corners (arcs in 10-pixel boxes) and square bottom
        /// corners; it is rebuilt on each paint so it tracks the current Width and Height.
        /// </summary>
        protected void RePaint()
        {
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            path.AddArc(0, 0, 10, 10, 180, 90);
            path.AddLine(10, 0, Width - 10, 0);
            path.AddArc(Width - 10, 0, 10, 10, 270, 90);
            path.AddLine(Width, 0, Width, Height);
            path.AddLine(Width, Height, 0, Height);
            path.CloseFigure();
            Region = new Region(path);
        }

        /// <summary>
        /// Re-parses the settings JSON every 60 seconds, so a change to TrayIcon takes effect
        /// within about a minute; any value other than "(hide)" shows the icon, and a parse failure
        /// leaves visibility unchanged.
        /// </summary>
        private void ShowHideTrayIcon()
        {
            while(true)
            {

                try
                {
                ComputerSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<ComputerSettingV2>(Program.ComputerSettings);
                if (ComputerSettings.TrayIcon == "(hide)")
                       TrayIcon.Visible = false;
                   else
                       TrayIcon.Visible = true;
               }
               catch(Exception ex) { }

               Thread.Sleep(60000);
            }
        }

        private void fmMain_Load(object sender, EventArgs e)
        {
            // The form starts hidden and borderless; timer1_Tick alone decides when it appears.
            this.Visible = false;
            ControlBox = false;
            Text = string.Empty;
            var frmMaintenanceMode = new frmMaintenanceMode();
            frmMaintenanceMode.Show();


            Rectangle workingArea = Screen.GetWorkingArea(this);
            // Anchors the banner to the bottom-right corner of the working area so it sits above
            // the taskbar.
            Location = new Point(workingArea.Right - Size.Width, workingArea.Bottom - Size.Height);
            // Applies process-wide to later WebClient calls such as EndLearningMode.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Ensures the ignore map is written to disk when the application exits.
            Application.ApplicationExit += OnApplicationExit;

            TrayIcon.Visible = true;
            ShowInTaskbar = false;



            // Loaded before the reader task starts so the first dequeued notice is checked against
            // the saved ignore list.
            LoadBlockedFiles();
            Task.Run(() => CreateNamedPipe());
            Task.Run(() => ReadQueue());
            Task.Run(() => ShowHideTrayIcon());

            timer1.Enabled = true;
            timer1.Interval = 1000;
        }

        /// <summary>
        /// Polls the queue every 100 ms. Each notice is recorded in BlockedItems before the ignore
        /// checks, so ignored items still appear in the history list, and only items that pass
        /// every check raise a prompt.
        /// </summary>
        private void ReadQueue()
        {

            while(true)
            {
                // Processes pending messages on this loop's thread, which is the thread that
                // creates the permission forms below.
                Application.DoEvents();

                var data = "";
                if (Program.BlockedItemsQueue.TryDequeue(out data))
                {
                    try
                    {

                        var ta = Newtonsoft.Json.JsonConvert.DeserializeObject<EvroRiaAction>(data);
                        Program.BlockedItems.Push(data);


                        // Ignore keys are SHA-256 hashes of concatenated fields. Elevation
                        // requests match only keys that include actionType, while other actions
                        // also match by path plus hash, hash alone or path alone.
                        if (ta.actionType == "elevate")
                        {

                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.fullpath + ta.actionType)))
                                continue;

                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.fullpath + ta.hash + ta.actionType)))
                                continue;

                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.hash + ta.actionType)))
                                continue;

                        }
                        else
                        {
                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.fullpath + ta.hash)))
                                continue;
                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.hash)))
                                continue;
                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.fullpath)))
                                continue;


                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.fullpath + ta.actionType)))
                                continue;

                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.fullpath + ta.hash + ta.actionType)))
                                continue;

                            if (Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(ta.hash + ta.actionType)))
                                continue;
                        }



                        var f = new fmRequestPermission(data);
                            f.Show();
                    }
                    catch
                    { }
                }

                Thread.Sleep(100);

            }


        }

        private void TrayIcon_Click(object sender, EventArgs e)
        {
            TrayIconContextMenu.Show(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
        }


        private void OnApplicationExit(object sender, EventArgs e)
        {

            TrayIcon.Visible = false;

            Program.SaveIgnoredBlocks();



        }

        private void RapidCheckin_Click(object sender, EventArgs e)
        {
            Program.StartRapidCheckin();
        }

        private void BlockedList_Click(object sender, EventArgs e)
        {
            // Looks up any open form with the name fmBlockedList and closes it, so reopening shows
            // a fresh list and never two copies.
            Form fm = Application.OpenForms["fmBlockedList"];

            if (fm != null)
            {
                fm.Close();
            }

            var f = new fmBlockedList();

            f.Show();
        }

        /// <summary>
        /// On Yes, the in-memory map is emptied and saved at once, so forgotten items prompt again
        /// even after a restart.
        /// </summary>
        private void clearIgnoreHistoryToolStripMenuItem_Click(object sender, EventArgs e)
        {

            var msg = System.Windows.Forms.MessageBox.Show("Resetting history will cause previous requests or ignored files to be forgotten. If an ignored or requested file is blocked again, you will receive a notification. Are you sure you want to clear the history? ", "Forget Previous Notifications", System.Windows.Forms.MessageBoxButtons.YesNo);
            switch (msg)
            {
                case DialogResult.Yes:

                    Program.IgnoredItems.Clear();
                    Program.SaveIgnoredBlocks();

                    break;
                case DialogResult.No:
                    break;
                default:
                    break;
            }

        }

        private void OverrideKeyMenuItem_Click(object sender, EventArgs e)
        {

            var frm = new fmOverride();
            frm.Show();
        }

        private void fmMain_Paint(object sender, PaintEventArgs e)
        {
            RePaint();
        }

        /// <summary>
        /// Runs every second. For one minute after End is pressed the banner stays hidden: End at
        /// 10:00:00, a tick at 10:00:30 returns because 10:00:00 is after 09:59:30, and at 10:01:01
        /// checks resume.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (EndLearningModeTime > DateTime.UtcNow.AddMinutes(-1))
                    return;


            if (System.IO.File.Exists(Program.ProgramDataPath + "installmode.lock"))
            {

                // Opened with FileShare.ReadWrite so the lock file can be read while another
                // process holds it open for writing.
                using (var fs = new System.IO.FileStream(Program.ProgramDataPath + "installmode.lock", System.IO.FileMode.Open,
                System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                using (var reader = new StreamReader(fs))
                {
                    string fileContents = reader.ReadToEnd();
                    if (string.IsNullOrEmpty(fileContents))
                        return;

                    var installMode = Newtonsoft.Json.JsonConvert.DeserializeObject<InstallMode>(fileContents);


                    string localValue = Environment.UserDomainName + "\\" + Environment.UserName;

                if (installMode.endDateTime > DateTime.UtcNow && (string.IsNullOrEmpty(installMode.installModeUsers) || installMode.installModeUsers.ToLower() == localValue.ToLower() || installMode.installModeUsers.ToLower() == Environment.UserName.ToLower()))
                {
                    // Default text when the lock file gives no message; the placeholders are
                    // filled from the brand name, mode and application name.
                    string message = "%BrandName% %Mode% has been enabled.";
                    if (!string.IsNullOrEmpty(installMode.message))
                            message = installMode.message;

                        message = message.Replace("%BrandName%", Program.BrandName);
                        message = message.Replace("%Mode%", installMode.method);
                        message = message.Replace("%AppName%", installMode.appName);

                    lblInstallationInProgress.Text = message;


                        if (!installMode.permitEnd)
                        {
                            btnEnd.Visible = false;
                            // Width 255 runs the bar from x=16 to x=271, the hidden End button's
                            // right edge; 174 stops it at x=190, leaving room for the button at
                            // x=196.
                            progressBar1.Width = 255;

                            progressBar1.Visible = true;
                            progressBar1.MarqueeAnimationSpeed = 30;
                            progressBar1.Style = ProgressBarStyle.Marquee;

                        }
                        else {

                            btnEnd.Visible = true;
                            progressBar1.Width = 174;
                            progressBar1.Visible = true;
                            progressBar1.MarqueeAnimationSpeed = 30;
                            progressBar1.Style = ProgressBarStyle.Marquee;

                        }
                    this.Visible = true;
                }
                else
                {
                    progressBar1.Visible = false;
                    btnEnd.Visible = false;
                    this.Visible = false;
                }
                }
            } else
            {
                // No lock file means no install mode, so the banner is hidden.
                this.Visible = false;
            }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Waits seven seconds, then sends a GET carrying the ComputerAuthKey header; the response
        /// is ignored and any error is swallowed.
        /// </summary>
        static void EndLearningMode()
        {
            string url = "";
            Thread.Sleep(7000);
            try
            {

                url = Program.GetApiUrl() + "/endlearningmode.ashx?computerid=" + Program.ComputerId;

                using (var wc = new WebClient())
                {

                    wc.Headers.Add("ComputerAuthKey", Program.ComputerAuthKey);
                    wc.DownloadString(url);


                }
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Recording the time first makes timer1_Tick suppress the banner for a minute while the
        /// server call runs in the background and the lock file may still claim the mode is active.
        /// </summary>
        private void btnEnd_Click(object sender, EventArgs e)
        {
            EndLearningModeTime = DateTime.UtcNow;
            Task.Factory.StartNew(() => EndLearningMode());

            progressBar1.Visible = false;
            btnEnd.Visible = false;
            this.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Tray icon uses icon.ico from the application folder when present, otherwise the embedded
        /// resource; a load failure leaves the icon unset. The menu holds Blocked Items, Enter
        /// Override Key, Reset History and Rapid Check-in.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.TrayIconContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.BlockedListMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RapidCheckinMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.OverrideKeyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearIgnoreHistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lblInstallationInProgress = new System.Windows.Forms.Label();
            this.btnEnd = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.TrayIconContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // TrayIcon
            // 
            this.TrayIcon.ContextMenuStrip = this.TrayIconContextMenu;
            this.TrayIcon.Click += new System.EventHandler(this.TrayIcon_Click);
            try { if (System.IO.File.Exists(Program.ApplicationPath + "icon.ico"))
                    this.TrayIcon.Icon = new Icon(Program.ApplicationPath +  "icon.ico");
                else
                this.TrayIcon.Icon = global::PritaVio.Properties.Resources.trayicon;

            } catch
            {

            }

            // 
            // TrayIconContextMenu
            // 
            this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BlockedListMenuItem,
            this.OverrideKeyMenuItem,
            this.clearIgnoreHistoryToolStripMenuItem,this.RapidCheckinMenuItem});
            this.TrayIconContextMenu.Name = "TrayIconContextMenu";
            this.TrayIconContextMenu.Size = new System.Drawing.Size(172, 70);
            // 
            // BlockedListMenuItem
            // 
            this.BlockedListMenuItem.Name = "BlockedListMenuItem";
            this.BlockedListMenuItem.Size = new System.Drawing.Size(171, 22);
            this.BlockedListMenuItem.Text = "Blocked Items";
            this.BlockedListMenuItem.Click += new System.EventHandler(this.BlockedList_Click);

            this.RapidCheckinMenuItem.Name = "RapidCheckinMenuItem";
            this.RapidCheckinMenuItem.Size = new System.Drawing.Size(171, 22);
            this.RapidCheckinMenuItem.Text = "Rapid Check-in";
            this.RapidCheckinMenuItem.Click += new System.EventHandler(this.RapidCheckin_Click);

            // OverrideKeyMenuItem
            // 
            this.OverrideKeyMenuItem.Name = "OverrideKeyMenuItem";
            this.OverrideKeyMenuItem.Size = new System.Drawing.Size(171, 22);
            this.OverrideKeyMenuItem.Text = "Enter Override Key";
            this.OverrideKeyMenuItem.Click += new System.EventHandler(this.OverrideKeyMenuItem_Click);
            // 
            // clearIgnoreHistoryToolStripMenuItem
            // 
            this.clearIgnoreHistoryToolStripMenuItem.Name = "clearIgnoreHistoryToolStripMenuItem";
            this.clearIgnoreHistoryToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.clearIgnoreHistoryToolStripMenuItem.Text = "Reset History";
            this.clearIgnoreHistoryToolStripMenuItem.Click += new System.EventHandler(this.clearIgnoreHistoryToolStripMenuItem_Click);
            // 
            // lblInstallationInProgress
            // 
            this.lblInstallationInProgress.AutoSize = true;
            this.lblInstallationInProgress.Location = new System.Drawing.Point(13, 10);
            this.lblInstallationInProgress.Name = "lblInstallationInProgress";
            this.lblInstallationInProgress.Size = new System.Drawing.Size(0, 13);
            this.lblInstallationInProgress.TabIndex = 1;
            // 
            // btnEnd
            // 
            this.btnEnd.Location = new System.Drawing.Point(196, 26);
            this.btnEnd.Name = "btnEnd";
            this.btnEnd.Size = new System.Drawing.Size(75, 23);
            this.btnEnd.TabIndex = 2;
            this.btnEnd.Text = "End";
            this.btnEnd.UseVisualStyleBackColor = true;
            this.btnEnd.Visible = false;
            this.btnEnd.Click += new System.EventHandler(this.btnEnd_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(16, 26);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(174, 23);
            this.progressBar1.TabIndex = 3;
            this.progressBar1.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // fmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(283, 61);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnEnd);
            this.Controls.Add(this.lblInstallationInProgress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "fmMain";
            this.Opacity = 0.9D;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "fmMain";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.fmMain_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.fmMain_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.fmMain_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.fmMain_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.fmMain_MouseUp);
            this.TrayIconContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
