/*
 * A Windows Forms dialog that lets a user ask for approval of an action described by a
 * JSON-serialized action object. The constructor deserializes the action, and Load sets the title
 * and the attach-file checkbox from the action type and the upload policy. Sending posts the
 * action, the reason and the email to the request endpoint on a background worker, uploads the
 * file when the server lacks it, and records non-elevation items as ignored. Logging in as admin
 * posts the request with another status on a second worker and opens the matching approval page in
 * the browser. Both paths share Action and RequestId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using PritaVio.Properties;

namespace PritaVio
{
    public class fmRequestPermission : Form
    {
        /// <summary>
        /// Each dialog keeps its own action and request, so dialogs open at the same time do not
        /// overwrite each other's, and the background workers read this dialog's values.
        /// </summary>
        private EvroRiaAction Action = new EvroRiaAction();
        /// <summary>
        /// Copied from the checkbox on send, so the worker thread reads this field instead of
        /// touching the control.
        /// </summary>
        public bool UploadFile = false;
        private string RequestorEmailAddress = "";
        private string RequestorReason = "";
        /// <summary>
        /// The response body from GenerateRequestJson. Both completion handlers treat an empty
        /// value as failure, and the admin path puts it into the portal URL.
        /// </summary>
        private string RequestId = "";

        private CheckBox chkSendFile;
        private TextBox txtReason;
        private Label lblReason;
        private Label lblEnterEmailAddress;
        private TextBox txtEmailAddress;
        private PictureBox imgLogo;
        private ContextMenuStrip contextMenuStrip1;
        private BackgroundWorker backgroundWorker1;
        private Button btnCancelRequest;
        private Button btnSendRequest;
        private FlowLayoutPanel flowLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label lblRequestType;
        private Label lblFullPath;
        private FlowLayoutPanel flowLayoutPanel5;
        private FlowLayoutPanel flowLayoutPanel3;
        private FlowLayoutPanel flowLayoutPanel6;
        private Button btnLoginAsAdmin;
        private BackgroundWorker backgroundWorker2;
        private IContainer components = null;

        /// <summary>
        /// Used only for the file upload. WebRequest.Timeout is in milliseconds, so 9999999 allows
        /// about 2.8 hours instead of the default 100 seconds.
        /// </summary>
        public class WebClientWithTimeout : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest wr = base.GetWebRequest(address);
                wr.Timeout = 9999999;
                return wr;
            }
        }

        public fmRequestPermission(string json)
        {
            InitializeComponent();
            // The deserialized object replaces the instance made by the field initializer.
            Action = JsonConvert.DeserializeObject<EvroRiaAction>(json);
        }

        private void RequestPermission_Load(object sender, EventArgs e)
        {
            CenterToScreen();

            // ApplicationPath is joined to the file name with no separator added, so it must
            // already end with one.
            if (File.Exists(Program.ApplicationPath + "icon.ico"))
                Icon = new System.Drawing.Icon(Program.ApplicationPath + "icon.ico");
            else
                Icon = Resources.trayicon;
            if (File.Exists(Program.ApplicationPath + "logo.jpg"))
                imgLogo.ImageLocation = Program.ApplicationPath + "logo.jpg";
            MinimumSize = new System.Drawing.Size(450, 100);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = true;
            MinimizeBox = false;
            MaximizeBox = false;
            lblFullPath.Text = Action.fullpath;
            // This sets Visible and Checked by action type. SetupRequest runs after it, so the
            // UploadFile policy has the last word on the checkbox.
            if (Action.actionType == "elevate")
            {
                lblRequestType.Text = "Request to Elevate an Application";
                chkSendFile.Visible = true;
                chkSendFile.Checked = true;
            }
            else if (Action.actionType == "execute")
            {
                lblRequestType.Text = "Request to Run a New Program";
                chkSendFile.Visible = true;
                chkSendFile.Checked = true;
            }
            else
            {
                lblRequestType.Text = "Request to Access a Storage Device";
                chkSendFile.Visible = false;
                chkSendFile.Checked = false;
            }
            SetupRequest();
            Text = Program.BrandName;
            AcceptButton = btnSendRequest;
            // Worker one stores the address it sent, so the next dialog opens with the same email.
            txtEmailAddress.Text = Program.LastUsedEmailAddress;
            ActiveControl = txtReason;
        }

        private void SetupRequest()
        {
            // 0 hides the attach option, 1 lets the user choose (default on), and 2 forces it on
            // without allowing a change. Any other value leaves the box as Load set it.
            if (Action.requestDetails.UploadFile == 0)
            {
                chkSendFile.Visible = false;
                chkSendFile.Checked = false;
                chkSendFile.Enabled = false;
            }
            else if (Action.requestDetails.UploadFile == 1)
            {
                chkSendFile.Visible = true;
                chkSendFile.Checked = true;
                chkSendFile.Enabled = true;
            }
            else if (Action.requestDetails.UploadFile == 2)
            {
                chkSendFile.Visible = true;
                chkSendFile.Checked = true;
                chkSendFile.Enabled = false;
            }

            // The designer creates the reason and email boxes hidden, and they appear only here.
            txtEmailAddress.Visible = true;
            txtReason.Visible = true;
            lblReason.Visible = true;
            lblEnterEmailAddress.Visible = true;
            btnCancelRequest.Visible = true;
            btnSendRequest.Visible = true;
            btnCancelRequest.Visible = true;
            // Runs after the policy branches, so a storage request always hides and unchecks the
            // box. For example, UploadFile 2 on a storage request leaves the box hidden, unchecked
            // and disabled, so no upload follows.
            if (Action.actionType != "execute" && Action.actionType != "elevate")
            {
                chkSendFile.Visible = false;
                chkSendFile.Checked = false;
            }
        }

        private void CloseForm()
        {
            Close();
        }

        private bool VerifyEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a GET with the checksum in a header. A response containing "filepresent" means the
        /// server already has the file. Any other response means an upload is needed. Errors are
        /// rethrown with the URL and the serialized action appended.
        /// </summary>
        private bool VerifyIfUploadRequired(string sha256)
        {
            bool UploadRequired = true;

            string postData = JsonConvert.SerializeObject(Action, Newtonsoft.Json.Formatting.None);
            string serverResponse = "";
            var url = "";
            try
            {
                url = "https://upload.vendor.example/verify.ashx?computerid=" + Program.ComputerId + "&authkey=" + Program.ComputerAuthKey;
                using (var client = new WebClient())
                {
                    client.Headers.Add("sha256", sha256);
                    serverResponse = client.DownloadString(url);
                    if (serverResponse.Contains("filepresent"))
                        UploadRequired = false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + Environment.NewLine + url + postData, ex);
            }

            return UploadRequired;
        }

        /// <summary>
        /// The serialized action goes in the UTF-8 body and the request metadata in headers. The
        /// reason is Base64-encoded because the multiline box can hold line breaks and non-ASCII
        /// text that header values cannot carry. Worker one calls this with (true, 1) and worker
        /// two with (false, 11).
        /// </summary>
        private string GenerateRequestJson(bool sendNotification, int statusId)
        {
            string postData = JsonConvert.SerializeObject(Action, Newtonsoft.Json.Formatting.None);
            byte[] byteData = Encoding.UTF8.GetBytes(postData);
            string serverResponse = "";
            var url = "";
            try
            {
                url = Program.GetApiUrl() + "/requestpermissionjson.ashx?computerid=" + Program.ComputerId + "&authkey=" + Program.ComputerAuthKey;
                using (var client = new WebClient())
                {
                    client.Headers.Add("SendNotification", sendNotification.ToString());
                    client.Headers.Add("StatusId", statusId.ToString());
                    client.Headers.Add("RequestorReason", Base64Encode(RequestorReason));
                    client.Headers.Add("RequestorEmailAddress", RequestorEmailAddress);
                    byte[] responsebytes = client.UploadData(url, "POST", byteData);
                    serverResponse = Encoding.UTF8.GetString(responsebytes);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + Environment.NewLine + url + postData, ex);
            }

            // The raw response decoded as UTF-8 becomes RequestId.
            return serverResponse;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        private string Base64Encode(string input)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// The key is a SHA-256 of Action.hash alone for manifest.json paths. Otherwise it is a
        /// SHA-256 of fullpath, hash and actionType joined. TryAdd leaves an existing key
        /// unchanged, and the set is saved after each call.
        /// </summary>
        private void AddIgnoredItem(EvroRiaAction action, bool ignore)
        {
            if (action.fullpath.EndsWith("manifest.json"))
                Program.IgnoredItems.TryAdd(Program.ComputeSha256Hash(Action.hash), true);
            else
                Program.IgnoredItems.TryAdd(Program.ComputeSha256Hash(Action.fullpath + Action.hash + Action.actionType), true);
            Program.SaveIgnoredBlocks();
        }

        /// <summary>
        /// Runs off the UI thread. The checksum is computed before the post so that it travels in
        /// the serialized action. The upload runs only after the request has been sent.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            Program.LastUsedEmailAddress = RequestorEmailAddress;
            Action.sha256 = Program.GetSha256Checksum(Action.fullpath);
            RequestId = GenerateRequestJson(true, 1);
            if (UploadFile)
                UploadFileToServer();
        }

        private void UploadFileToServer()
        {
            //upload file
            try
            {
                // With no checksum there is nothing to check with the server, so the upload is
                // skipped.
                if (string.IsNullOrEmpty(Action.sha256))
                    return;
                if (VerifyIfUploadRequired(Action.sha256))
                {
                    using (WebClientWithTimeout client = new WebClientWithTimeout())
                    {
                        client.Headers.Add("Sha256", Action.sha256);
                        client.UploadFile("https://upload.vendor.example/upload.ashx", "POST", Action.fullpath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts the same action without a notification and sends no upload. The reason and email
        /// fields are sent with whatever values they hold, which are empty unless a send has
        /// already set them.
        /// </summary>
        private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            Action.sha256 = Program.GetSha256Checksum(Action.fullpath);
            RequestId = GenerateRequestJson(false, 11);
        }

        private void backgroundWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // As for a sent request, an empty id counts as failure, and no page is opened.
            if (string.IsNullOrEmpty(RequestId))
            {
                MessageBox.Show("Unable to request permission");
                return;
            }
            string _url = "";
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = @"c:\program files\evroria\";
            // Execute and elevate requests open the same permit page. All other types open the
            // storage approval popup. Because UseShellExecute is on, the URL opens in the default
            // browser.
            if (Action.actionType == "execute")
                _url = Program.GetPortalUrl() + "/login.aspx?redirect=/V2/UnifiedAudit/PermitApplicationFromApprovalRequest/" + RequestId;
            else if (Action.actionType == "elevate")
                _url = Program.GetPortalUrl() + "/login.aspx?redirect=/V2/UnifiedAudit/PermitApplicationFromApprovalRequest/" + RequestId;
            else
            {
                _url = Program.GetPortalUrl() + "/storagecontrolapproval.aspx?popup=true&approvalrequestid=" + RequestId;
            }
            startInfo.FileName = _url;
            Process.Start(startInfo);
            // After the browser is launched, StartRapidCheckin is called and the dialog closes.
            Program.StartRapidCheckin();

            CloseForm();
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On success, only non-elevation items go to the ignored set.
            if (!string.IsNullOrEmpty(RequestId))
            {
                if (Action.actionType != "elevate")
                    AddIgnoredItem(Action, false);
                CloseForm();
            }
            else
                MessageBox.Show("Unable to request permission");
        }

        private void lblReason_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The button is disabled first because a second RunWorkerAsync call while the worker is
        /// busy throws.
        /// </summary>
        private void btnLoginAsAdmin_Click(object sender, EventArgs e)
        {
            try
            {
                btnLoginAsAdmin.Enabled = false;
                backgroundWorker2.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }

        private void btnSendRequest_Click(object sender, EventArgs e)
        {
            // An empty address is allowed because the field is optional. Only a non-empty, trimmed
            // address is validated.
            string _email = txtEmailAddress.Text.Trim();
            if (!string.IsNullOrEmpty(_email))
            {
                if (!VerifyEmail(_email))
                {
                    MessageBox.Show("Invalid Email Address Format");
                    return;
                }
            }
            // The inputs are copied into fields before the worker starts, because DoWork runs on
            // another thread.
            RequestorEmailAddress = txtEmailAddress.Text;
            RequestorReason = txtReason.Text;
            UploadFile = chkSendFile.Checked;
            backgroundWorker1.RunWorkerAsync();
            btnSendRequest.Enabled = false;
            CloseForm();
        }

        private void btnCancelRequest_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        private void flowLayoutPanel6_Paint(object sender, PaintEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks every control top-down in flowLayoutPanel6: the logo and title panel, the reason,
        /// the email, the checkbox and the button row. The reason and email boxes start hidden
        /// until SetupRequest shows them. Both workers and the Load handler are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(fmRequestPermission));
            chkSendFile = new CheckBox();
            txtReason = new TextBox();
            lblReason = new Label();
            lblEnterEmailAddress = new Label();
            txtEmailAddress = new TextBox();
            imgLogo = new PictureBox();
            contextMenuStrip1 = new ContextMenuStrip(components);
            backgroundWorker1 = new BackgroundWorker();
            btnCancelRequest = new Button();
            btnSendRequest = new Button();
            flowLayoutPanel2 = new FlowLayoutPanel();
            tableLayoutPanel3 = new TableLayoutPanel();
            flowLayoutPanel1 = new FlowLayoutPanel();
            btnLoginAsAdmin = new Button();
            lblRequestType = new Label();
            lblFullPath = new Label();
            flowLayoutPanel5 = new FlowLayoutPanel();
            flowLayoutPanel3 = new FlowLayoutPanel();
            flowLayoutPanel6 = new FlowLayoutPanel();
            backgroundWorker2 = new BackgroundWorker();
            ((ISupportInitialize)imgLogo).BeginInit();
            flowLayoutPanel1.SuspendLayout();
            flowLayoutPanel5.SuspendLayout();
            flowLayoutPanel3.SuspendLayout();
            flowLayoutPanel6.SuspendLayout();
            SuspendLayout();

            chkSendFile.AutoSize = true;
            chkSendFile.Font = new Font("Segoe UI", 9.5f);
            chkSendFile.Location = new Point(8, 341);
            chkSendFile.Name = "chkSendFile";
            chkSendFile.Size = new System.Drawing.Size(262, 21);
            chkSendFile.TabIndex = 3;
            chkSendFile.Text = "Attach a copy of the file with the request";
            chkSendFile.UseVisualStyleBackColor = true;

            txtReason.Font = new Font("Segoe UI", 9.5f);
            txtReason.Location = new Point(8, 173);
            txtReason.MaxLength = 255;
            txtReason.Multiline = true;
            txtReason.Name = "txtReason";
            txtReason.Size = new System.Drawing.Size(527, 86);
            txtReason.TabIndex = 1;
            txtReason.Visible = false;

            lblReason.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblReason.Font = new Font("Segoe UI", 9.5f);
            lblReason.Location = new Point(8, 120);
            lblReason.Name = "lblReason";
            lblReason.Padding = new Padding(0, 3, 0, 3);
            lblReason.Size = new System.Drawing.Size(528, 50);
            lblReason.TabIndex = 41;
            lblReason.Text = "To help the cybersecurity professionals process your request, please outline a reason for your request and any information that may help them process the request. (Optional)";
            lblReason.Click += lblReason_Click;

            lblEnterEmailAddress.Font = new Font("Segoe UI", 9.5f);
            lblEnterEmailAddress.Location = new Point(8, 262);
            lblEnterEmailAddress.Name = "lblEnterEmailAddress";
            lblEnterEmailAddress.Padding = new Padding(0, 3, 0, 3);
            lblEnterEmailAddress.Size = new System.Drawing.Size(527, 46);
            lblEnterEmailAddress.TabIndex = 42;
            lblEnterEmailAddress.Text = "Please enter your email address to receive a notification once your request has been processed. (Optional) ";

            txtEmailAddress.Font = new Font("Segoe UI", 9.5f);
            txtEmailAddress.Location = new Point(8, 311);
            txtEmailAddress.MaxLength = 255;
            txtEmailAddress.Name = "txtEmailAddress";
            txtEmailAddress.Size = new System.Drawing.Size(527, 24);
            txtEmailAddress.TabIndex = 2;
            txtEmailAddress.Visible = false;

            imgLogo.Image = (Image)resources.GetObject("imgLogo.Image");
            imgLogo.ImeMode = ImeMode.NoControl;
            imgLogo.Location = new Point(3, 3);
            imgLogo.Name = "imgLogo";
            imgLogo.Size = new System.Drawing.Size(104, 100);
            imgLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            imgLogo.TabIndex = 22;
            imgLogo.TabStop = false;

            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new System.Drawing.Size(61, 4);

            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;

            btnCancelRequest.Font = new Font("Segoe UI", 9.5f);
            btnCancelRequest.ImeMode = ImeMode.NoControl;
            btnCancelRequest.Location = new Point(355, 4);
            btnCancelRequest.Margin = new Padding(3, 4, 3, 4);
            btnCancelRequest.Name = "btnCancelRequest";
            btnCancelRequest.Size = new System.Drawing.Size(170, 41);
            btnCancelRequest.TabIndex = 6;
            btnCancelRequest.Text = "Cancel";
            btnCancelRequest.UseVisualStyleBackColor = true;
            btnCancelRequest.Click += btnCancelRequest_Click;

            btnSendRequest.BackColor = Color.FromArgb(0, 61, 109);
            btnSendRequest.FlatStyle = FlatStyle.Flat;
            btnSendRequest.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            btnSendRequest.ForeColor = Color.White;
            btnSendRequest.ImeMode = ImeMode.NoControl;
            btnSendRequest.Location = new Point(3, 4);
            btnSendRequest.Margin = new Padding(3, 4, 3, 4);
            btnSendRequest.Name = "btnSendRequest";
            btnSendRequest.Size = new System.Drawing.Size(170, 41);
            btnSendRequest.TabIndex = 4;
            btnSendRequest.Text = "Send Request";
            btnSendRequest.UseVisualStyleBackColor = false;
            btnSendRequest.Click += btnSendRequest_Click;

            flowLayoutPanel2.AutoSize = true;
            flowLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowLayoutPanel2.Dock = DockStyle.Bottom;
            flowLayoutPanel2.Location = new Point(0, 753);
            flowLayoutPanel2.Name = "flowLayoutPanel2";
            flowLayoutPanel2.Size = new System.Drawing.Size(543, 0);
            flowLayoutPanel2.TabIndex = 47;

            tableLayoutPanel3.AutoSize = true;
            tableLayoutPanel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel3.ColumnCount = 1;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel3.Dock = DockStyle.Top;
            tableLayoutPanel3.Location = new Point(0, 0);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.Size = new System.Drawing.Size(543, 0);
            tableLayoutPanel3.TabIndex = 46;

            flowLayoutPanel1.Controls.Add(btnSendRequest);
            flowLayoutPanel1.Controls.Add(btnLoginAsAdmin);
            flowLayoutPanel1.Controls.Add(btnCancelRequest);
            flowLayoutPanel1.Location = new Point(5, 365);
            flowLayoutPanel1.Margin = new Padding(0);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(534, 51);
            flowLayoutPanel1.TabIndex = 43;

            btnLoginAsAdmin.Font = new Font("Segoe UI", 9.5f);
            btnLoginAsAdmin.ImeMode = ImeMode.NoControl;
            btnLoginAsAdmin.Location = new Point(179, 4);
            btnLoginAsAdmin.Margin = new Padding(3, 4, 3, 4);
            btnLoginAsAdmin.Name = "btnLoginAsAdmin";
            btnLoginAsAdmin.Size = new System.Drawing.Size(170, 41);
            btnLoginAsAdmin.TabIndex = 5;
            btnLoginAsAdmin.Text = "Login as Admin";
            btnLoginAsAdmin.UseVisualStyleBackColor = true;
            btnLoginAsAdmin.Click += btnLoginAsAdmin_Click;

            lblRequestType.AutoSize = true;
            lblRequestType.Font = new Font("Segoe UI", 16f, FontStyle.Bold);
            lblRequestType.Location = new Point(3, 0);
            lblRequestType.Name = "lblRequestType";
            lblRequestType.Size = new System.Drawing.Size(197, 30);
            lblRequestType.TabIndex = 0;
            lblRequestType.Text = "Elevation Request";

            lblFullPath.AutoSize = true;
            lblFullPath.Font = new Font("Segoe UI", 9.5f);
            lblFullPath.Location = new Point(8, 30);
            lblFullPath.Margin = new Padding(8, 0, 3, 0);
            lblFullPath.Name = "lblFullPath";
            lblFullPath.Size = new System.Drawing.Size(74, 17);
            lblFullPath.TabIndex = 1;
            lblFullPath.Text = "%FullPath%";

            flowLayoutPanel5.Controls.Add(imgLogo);
            flowLayoutPanel5.Controls.Add(flowLayoutPanel3);
            flowLayoutPanel5.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel5.Location = new Point(8, 8);
            flowLayoutPanel5.Name = "flowLayoutPanel5";
            flowLayoutPanel5.Size = new System.Drawing.Size(527, 109);
            flowLayoutPanel5.TabIndex = 23;

            flowLayoutPanel3.Controls.Add(lblRequestType);
            flowLayoutPanel3.Controls.Add(lblFullPath);
            flowLayoutPanel3.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel3.Location = new Point(113, 3);
            flowLayoutPanel3.Name = "flowLayoutPanel3";
            flowLayoutPanel3.Size = new System.Drawing.Size(408, 97);
            flowLayoutPanel3.TabIndex = 23;

            flowLayoutPanel6.AutoSize = true;
            flowLayoutPanel6.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowLayoutPanel6.BackColor = Color.WhiteSmoke;
            flowLayoutPanel6.Controls.Add(flowLayoutPanel5);
            flowLayoutPanel6.Controls.Add(lblReason);
            flowLayoutPanel6.Controls.Add(txtReason);
            flowLayoutPanel6.Controls.Add(lblEnterEmailAddress);
            flowLayoutPanel6.Controls.Add(txtEmailAddress);
            flowLayoutPanel6.Controls.Add(chkSendFile);
            flowLayoutPanel6.Controls.Add(flowLayoutPanel1);
            flowLayoutPanel6.Dock = DockStyle.Fill;
            flowLayoutPanel6.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel6.Location = new Point(0, 0);
            flowLayoutPanel6.Name = "flowLayoutPanel6";
            flowLayoutPanel6.Padding = new Padding(5);
            flowLayoutPanel6.Size = new System.Drawing.Size(543, 753);
            flowLayoutPanel6.TabIndex = 0;
            flowLayoutPanel6.Paint += flowLayoutPanel6_Paint;

            backgroundWorker2.DoWork += backgroundWorker2_DoWork;
            backgroundWorker2.RunWorkerCompleted += backgroundWorker2_RunWorkerCompleted;

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.WhiteSmoke;
            ClientSize = new System.Drawing.Size(543, 753);
            Controls.Add(flowLayoutPanel6);
            Controls.Add(flowLayoutPanel2);
            Controls.Add(tableLayoutPanel3);
            Name = "fmRequestPermission";
            Opacity = 0.95;
            Text = "EvroRia Request Permission";
            Load += RequestPermission_Load;

            ((ISupportInitialize)imgLogo).EndInit();
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel5.ResumeLayout(false);
            flowLayoutPanel3.ResumeLayout(false);
            flowLayoutPanel3.PerformLayout();
            flowLayoutPanel6.ResumeLayout(false);
            flowLayoutPanel6.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
