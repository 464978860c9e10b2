/*
 * A title-less, always-on-top, draggable panel lists each maintenance mode that applies to the
 * current user and can be ended early. Once a second the timer parses Program.ComputerSettings.
 * When the serialized list of modes has changed, it clears the rows, creates any row that is
 * missing and refreshes each row's countdown. Clicking a row's End button stores the mode id so
 * later ticks skip it, clears the cached JSON so the rows are rebuilt, and asks the server in the
 * background to end that mode. A tick that finds no endable mode hides the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq.Expressions;

using Newtonsoft.Json;

namespace PritaVio
{
    public partial class frmMaintenanceMode : Form
    {
        /// <summary>
        /// This is the serialized form of the last mode list that was drawn. Each tick compares
        /// against it to decide whether the rows must be rebuilt, and an empty value forces a
        /// rebuild.
        /// </summary>
        public static string MaintenanceModeJson = "";
        /// <summary>
        /// These are the ids of modes ended from this panel. Nothing here removes entries, so an
        /// ended mode stays hidden even while the settings still list it.
        /// </summary>
        public static List<string> endedMaintenanceIds = new List<string>();
        public frmMaintenanceMode()
        {
            InitializeComponent();
        }

        private bool mouseDown;
        private Point lastLocation;

        /// <summary>
        /// The press point is kept in the client coordinates of whichever control raised the event,
        /// and fm_MouseMove uses it as the drag offset.
        /// </summary>
        private void fm_MouseDown(object sender, MouseEventArgs e)
        {
            mouseDown = true;
            lastLocation = e.Location;
        }

        private void fm_MouseUp(object sender, MouseEventArgs e)
        {
            mouseDown = false;
        }

        private void fm_MouseMove(object sender, MouseEventArgs e)
        {
            // Opacity runs from 0 to 1, so any value below 100 is replaced and the form becomes
            // fully opaque as soon as the mouse moves over it.
            if (Opacity < 100f)
                Opacity = 100f;
            if (mouseDown)
            {
                // The form moves by how far the pointer has moved since the press. With the press
                // at (10,5) and the pointer now at (14,8), the form shifts 4 right and 3 down.
                this.Location = new Point(
                    (this.Location.X - lastLocation.X) + e.X, (this.Location.Y - lastLocation.Y) + e.Y);

                this.Update();
            }
        }

        public class MaintenanceMode
        {
            public Guid MaintenanceId { get; set; }
            public string Type { get; set; }
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public string Application { get; set; }
            public List<string> Users = new List<string>();
            public bool PermitEnd = false;
        }

        /// <summary>
        /// This is the target for deserializing Program.ComputerSettings. This form reads only
        /// MaintenanceModes, and any field missing from the JSON keeps the default shown.
        /// </summary>
        public class ComputerSetting
        {

            public bool DebugMode = false;
            public int PolicyRefreshIntervalSeconds = 60;
            public List<string> ExcludeProcesses = new List<string>();

            public int PreventStop = 2;
            public bool ShouldRestart = false;
            public int PolicyVersion = 0;
            public int StoragePolicyVersion = 0;
            public bool UploadBaseFile = false;

            public string Logo = "";
            public string BrandName = "";
            public string TrayIcon = "";
            public List<string> ExcludedPath = new List<string>();
            public DateTime CurrentUtcTime = DateTime.UtcNow;

            public bool KillRunningProcess = false;
            public bool MonitorPowerShell = false;

            public List<string> Products = new List<string>();
            public List<MaintenanceMode> MaintenanceModes = new List<MaintenanceMode>();
            public string EvroRiaServiceHash = "";
            public string EvroRiaDriverHash = "";
            public string TorsaZaHash = "";
            public string UpdatePath = "";
        }
        /// <summary>
        /// The form starts hidden and without a caption; the timer decides later whether to show
        /// it.
        /// </summary>
        private void MaintenanceMode_Load(object sender, EventArgs e)
        {
            this.ControlBox = false;
            this.Text = String.Empty;
            this.TopMost = true;
            this.Visible = false;
        }
        private void flowLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// This runs through Task.Factory.StartNew, so the seven-second wait stays off the click
        /// handler. It then sends a GET to the maintenance-mode endpoint with the auth key and the
        /// mode id as headers. The response is ignored, and errors are only written to the console.
        /// </summary>
        private static void EndMaintenanceMode(string id)
        {
            string url = "";
            System.Threading.Thread.Sleep(7000);
            try
            {
                url = Program.GetApiUrl() + "/api/maintenancemode?computerid=" + Program.ComputerId;
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("AuthKey", Program.ComputerAuthKey);
                    client.Headers.Add("MaintenanceId", id);
                    client.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void btnEnd_Click(object sender, EventArgs e)
        {
            var vBtn = sender as Button;
            Console.WriteLine(vBtn.Name);
            // Button names are "btn" followed by the mode's hyphenated GUID, so Substring(3) gives
            // exactly the id text that the server call sends and that the tick looks up in
            // endedMaintenanceIds.
            string maintenanceId = vBtn.Name.Substring(3);
            endedMaintenanceIds.Add(maintenanceId);
            // Clearing the cache makes the next tick see a change, dispose every row and redraw
            // without the ended mode.
            MaintenanceModeJson = "";
            Task.Factory.StartNew(() => EndMaintenanceMode(maintenanceId));
        }

        private void progressBar1_Click(object sender, EventArgs e)
        {

        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            string userName = Environment.UserDomainName + "\\" + Environment.UserName;
            try
            {
                // Any failure in this tick, such as settings that cannot be parsed, is swallowed
                // by the empty catch, and the panel stays as it was until the next tick.
                ComputerSetting vSetting = JsonConvert.DeserializeObject<ComputerSetting>(Program.ComputerSettings);
                // Indexes the row arrays and counts only rows that were shown.
                int n = 0;
                string maintenanceModeJson = JsonConvert.SerializeObject(vSetting.MaintenanceModes);
                // Disposing a child removes it from the Controls collection, so disposing index 0
                // until the count is zero clears every row.
                if (maintenanceModeJson != MaintenanceModeJson)
                    while (flowLayoutPanel1.Controls.Count > 0)
                        flowLayoutPanel1.Controls[0].Dispose();
                MaintenanceModeJson = maintenanceModeJson;

                // The arrays are sized to all listed modes because the number that will actually
                // be shown is not known yet.
                var vlblStatus = new Label[vSetting.MaintenanceModes.Count];
                var vButton = new Button[vSetting.MaintenanceModes.Count];
                var vFlowLayoutPanels = new FlowLayoutPanel[vSetting.MaintenanceModes.Count];
                var vProgressBars = new ProgressBar[vSetting.MaintenanceModes.Count];
                int vMaintenanceModeCount = 0;
                foreach (var vMaintenanceMode in vSetting.MaintenanceModes)
                {
                    if (endedMaintenanceIds.Contains(vMaintenanceMode.MaintenanceId.ToString()))
                    {
                        continue;
                    }
                    // A mode limited to named users is skipped unless the current user is among
                    // them.
                    if (vMaintenanceMode.Users.Count > 0 && !vMaintenanceMode.Users.Contains(userName.ToUpper()))
                    {
                        continue;
                    }
                    // Only modes that may be ended are counted and drawn. Others are skipped even
                    // when they apply to this user.
                    if (vMaintenanceMode.PermitEnd)
                        vMaintenanceModeCount++;
                    else
                        continue;
                    // Dates are treated as UTC. Example: start 10:00, end 10:30, now 10:10 gives
                    // total 1800, elapsed 600, 33.3%, and 1200 seconds shown as "20:00".
                    var totalSeconds = (vMaintenanceMode.EndDate - vMaintenanceMode.StartDate).TotalSeconds;
                    var elapsedSeconds = (DateTime.UtcNow - vMaintenanceMode.StartDate).TotalSeconds;

                    var percentage = ((elapsedSeconds / totalSeconds) * 100);
                    var seconds = Convert.ToInt32(totalSeconds - elapsedSeconds);
                    var t = TimeSpan.FromSeconds(seconds);

                    string timeString = t.ToString(@"mm\:ss");
                    // Above 3600 seconds an hours field is added. For example, 5400 remaining
                    // seconds is shown as "01:30:00".
                    if (seconds > 3600)
                        timeString = t.ToString(@"hh\:mm\:ss");
                    if (seconds > 86400)
                        timeString = t.ToString(@"hh\:mm\:ss");

                    // Row panels are named "pnl" plus the GUID without hyphens. A row is therefore
                    // created only once per mode, and later ticks take the else branch to refresh
                    // its button text.
                    if (!this.flowLayoutPanel1.Controls.ContainsKey("pnl" + vMaintenanceMode.MaintenanceId.ToString().Replace("-", "")))
                    {
                        vFlowLayoutPanels[n] = new FlowLayoutPanel();
                        vFlowLayoutPanels[n].Name = "pnl" + vMaintenanceMode.MaintenanceId.ToString().Replace("-", "");
                        vFlowLayoutPanels[n].Width = 250;
                        vFlowLayoutPanels[n].Height = 70;

                        vProgressBars[n] = new ProgressBar();
                        vProgressBars[n].Width = 140;
                        vProgressBars[n].Enabled = true;
                        vProgressBars[n].Style = ProgressBarStyle.Blocks;
                        vProgressBars[n].Height = 22;
                        // Value is set while Maximum is still the default 100, so it must lie
                        // between 0 and 100 at this point. A mode that has not started yet is at 0.
                        if (percentage > 100)
                            percentage = 99;
                        if (percentage < 0)
                            percentage = 0;
                        vProgressBars[n].Value = Convert.ToInt32(percentage);
                        // Raising Maximum to 110 after Value is set keeps the bar short of full: a
                        // value of 99 fills about 90 percent of it.
                        vProgressBars[n].Maximum = 110;

                        vlblStatus[n] = new Label();
                        vlblStatus[n].Name = "n" + n;
                        vlblStatus[n].Font = new Font("Segoe UI", 9.5f);

                        // Type is compared without regard to case. For every recognised type
                        // except installation, the label text is also written back into Type on
                        // this tick's copy, and an unrecognised type leaves the label empty.
                        if (vMaintenanceMode.Type.ToLower() == "installation")
                            vlblStatus[n].Text = Program.BrandName + " Installation mode is temporarily enabled";
                        else if (vMaintenanceMode.Type.ToLower() == "elevation")
                            vlblStatus[n].Text = vMaintenanceMode.Type = Program.BrandName + " Elevation mode is temporarily enabled";
                        else if (vMaintenanceMode.Type.ToLower() == "monitoronly")
                            vlblStatus[n].Text = vMaintenanceMode.Type = Program.BrandName + " Monitor Only mode is temporarily enabled";
                        else if (vMaintenanceMode.Type.ToLower() == "learning")
                            vlblStatus[n].Text = vMaintenanceMode.Type = Program.BrandName + " Learning mode is temporarily enabled";
                        else if (vMaintenanceMode.Type.ToLower() == "tamperoff")
                            vlblStatus[n].Text = vMaintenanceMode.Type = Program.BrandName + " Tamper protection has been temporarily disabled";
                        vlblStatus[n].Width = 250;
                        vlblStatus[n].Height = 40;

                        vButton[n] = new Button();
                        // The button name keeps the hyphens, unlike the panel name, because
                        // btnEnd_Click and the update branch rebuild the id from it.
                        vButton[n].Name = "btn" + vMaintenanceMode.MaintenanceId.ToString();
                        vButton[n].Text = "End (%)".Replace("%", timeString);
                        vButton[n].Width = 90;
                        vButton[n].Height = 22;

                        vlblStatus[n].MouseDown += fm_MouseDown;
                        vlblStatus[n].MouseMove += fm_MouseMove;
                        vlblStatus[n].MouseUp += fm_MouseUp;

                        vProgressBars[n].MouseDown += fm_MouseDown;
                        vProgressBars[n].MouseMove += fm_MouseMove;
                        vProgressBars[n].MouseUp += fm_MouseUp;

                        vButton[n].Click += btnEnd_Click;

                        flowLayoutPanel1.Controls.Add(vFlowLayoutPanels[n]);

                        vFlowLayoutPanels[n].Controls.Add(vlblStatus[n]);
                        vFlowLayoutPanels[n].Controls.Add(vProgressBars[n]);
                        vFlowLayoutPanels[n].Controls.Add(vButton[n]);

                        // Each new row moves the form back to the bottom-right corner of the
                        // working area of its screen, based on the form's current size.
                        Rectangle workingArea = Screen.GetWorkingArea(this);
                        this.Location = new Point(workingArea.Right - Size.Width, workingArea.Bottom - Size.Height);
                        this.Visible = true;
                    }
                    else
                    {
                        // The search covers all descendants because the button sits inside its row
                        // panel. Only the countdown text is refreshed here.
                        Button button = this.Controls.Find("btn" + vMaintenanceMode.MaintenanceId.ToString(), true).FirstOrDefault() as Button;
                        button.Text = "End (%)".Replace("%", timeString);
                    }

                    n++;
                }
                // Visibility follows the count of endable modes, so the form hides on the first
                // tick after the last one is ended.
                if (vMaintenanceModeCount > 0)
                    this.Visible = true;
                else
                    this.Visible = false;
            }
            catch
            {
            }
        }

        private FlowLayoutPanel flowLayoutPanel1;
        private Timer timer1;
    }
}
