/*
 * Drives the running tray through its forms by reflection to check the blocked-items list, the
 * permission request dialog, the override key, the maintenance window, the install banner, the
 * tray icon and the ignore-history reset. Each test acts as a user would: it sends actions down
 * the tray's pipe or runs a click handler on the main form's thread, then waits for the form that
 * opens and works its controls on that form's own thread. Tests in the tray collection share one
 * main form, one fake API server and one Program.IgnoredItems, and Api.Next consumes the server's
 * calls in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using PritaVio;
using Xunit;

namespace PritaVio.Tests
{
    /// <summary>
    /// Being in the tray collection makes xUnit hand this class the single TrayApp instance and run
    /// its tests one at a time with StartTests.
    /// </summary>
    [Collection("tray")]
    public class JobTests
    {
        private readonly TrayApp app;

        public JobTests(TrayApp app)
        {
            this.app = app;
        }

        /// <summary>
        /// Sends the action to the pipe, fills in the dialog that opens and clicks the button, on
        /// the dialog's own thread as a user's click is.
        /// </summary>
        private static void Request(EvroRiaAction action, string button, string reason, string email)
        {
            TrayApp.Send(action);
            var dialog = TrayApp.WaitForDialog(action.fullpath);
            // Invoke blocks until the clicks have run on the dialog's thread; the send-file box is
            // unticked each time, whatever the action asked for.
            dialog.Invoke(new Action(() =>
            {
                ((TextBox)TrayApp.Field(dialog, "txtReason")).Text = reason;
                ((TextBox)TrayApp.Field(dialog, "txtEmailAddress")).Text = email;
                ((CheckBox)TrayApp.Field(dialog, "chkSendFile")).Checked = false;
                ((Button)TrayApp.Field(dialog, button)).PerformClick();
            }));
        }

        /// <summary>
        /// Waits for the message that a request failed and closes it.
        /// </summary>
        private static void CloseUnableToRequestMessage()
        {
            // The match depends on the runtime's private message box type name and its msgbox_text
            // field.
            var message = TrayApp.WaitForForm<Form>(f => f.GetType().Name == "MessageBoxForm" && (string)TrayApp.Field(f, "msgbox_text") == "Unable to request permission");
            message.Invoke(new Action(() => message.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick()));
        }

        /// <summary>
        /// Reads the ignore history, "" before the tray first saves it, and lets the tray save it
        /// meanwhile: File.ReadAllText shares the file for reading only, so a save by the tray at
        /// that moment would fail.
        /// </summary>
        private static string IgnoredBlocksFile()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EvroRia\IgnoredBlocks.json";
            if (!File.Exists(path))
                return "";
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void BlockedItemsListsIgnoredItemsNewestFirstAndRequestsALine()
        {
            var first = Path.GetTempFileName();
            var second = Path.GetTempFileName();
            Program.IgnoredItems[Program.ComputeSha256Hash(first)] = true;
            Program.IgnoredItems[Program.ComputeSha256Hash(second)] = true;
            // Send returns only once each item is in Program.BlockedItems, so the second is on top
            // of the stack before the list opens.
            TrayApp.Send(TrayApp.Action(first));
            TrayApp.Send(TrayApp.Action(second));

            // The click handler runs through Invoke on the main form's thread, as a menu click
            // would; the list form it opens is then found by type.
            app.Main.Invoke(new Action(() => TrayApp.Call(app.Main, "BlockedList_Click", null, EventArgs.Empty)));
            var list = TrayApp.WaitForForm<fmBlockedList>(f => true);
            var lines = (ListBox)TrayApp.Field(list, "lstBlockedItems");
            list.Invoke(new Action(() =>
            {
                // Each line ends with the full path, so EndsWith checks the order without
                // depending on the date format.
                Assert.EndsWith(second, (string)lines.Items[0]);
                Assert.EndsWith(first, (string)lines.Items[1]);
                lines.SelectedIndex = 0;
                // Setting SelectedIndex first is what lets the handler open a dialog; index 0 is
                // the second item sent.
                TrayApp.Call(list, "lstBlockedItems_DoubleClick", lines, EventArgs.Empty);
            }));

            Assert.NotNull(TrayApp.WaitForDialog(second));
        }

        [Fact]
        public void SendRequestPostsTheRequestAndIgnoresTheItemUnlessAnElevation()
        {
            var path = Path.GetTempFileName();
            // Content gives this file a checksum of its own, unlike the empty temp files.
            File.WriteAllText(path, "setup");
            var elevate = TrayApp.Action(path, "elevate");
            Request(elevate, "btnSendRequest", "", "");
            // Next also drops any calls to other paths that come before the one asked for.
            Assert.NotNull(app.Api.Next("/requestpermissionjson.ashx"));
            Thread.Sleep(1000);
            var other = TrayApp.Action(Path.GetTempFileName());
            // UploadFile 0 leaves the new dialog's send-file box unticked, which the next lines
            // check.
            other.requestDetails.UploadFile = 0;
            TrayApp.Send(other);
            var otherDialog = TrayApp.WaitForDialog(other.fullpath);
            otherDialog.Invoke(new Action(() => Assert.False(((CheckBox)TrayApp.Field(otherDialog, "chkSendFile")).Checked)));

            // The same path as the elevation, now as an execute action, with a two-line reason.
            Request(TrayApp.Action(path), "btnSendRequest", "need it\r\nfor work", "me@example.com");

            var call = app.Api.Next("/requestpermissionjson.ashx");
            Assert.Equal("1", call.Headers["StatusId"]);
            Assert.Equal("True", call.Headers["SendNotification"]);
            // The reason travels Base64-encoded in a header and is decoded here as UTF-8, so its
            // line break survives.
            Assert.Equal("need it\r\nfor work", Encoding.UTF8.GetString(Convert.FromBase64String(call.Headers["RequestorReason"])));
            Assert.Equal("me@example.com", call.Headers["RequestorEmailAddress"]);
            // Action set only hash, so the sha256 in the body was filled in by the tray from the
            // file.
            Assert.Equal(Program.GetSha256Checksum(path), JsonConvert.DeserializeObject<EvroRiaAction>(call.Body).sha256);
            // The ignore key hashes path, file hash and action type: the execute request stores
            // one in memory and in IgnoredBlocks.json, while the elevate request stored none.
            var key = Program.ComputeSha256Hash(path + elevate.hash + "execute");
            // WaitFor polls because the key and the saved file may appear only after the click has
            // returned.
            Assert.True(TrayApp.WaitFor(() => Program.IgnoredItems.ContainsKey(key) && IgnoredBlocksFile().Contains(key)));
            Assert.False(Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(path + elevate.hash + "elevate")));

            // The dialog opened first still sends its own item.
            otherDialog.Invoke(new Action(((Button)TrayApp.Field(otherDialog, "btnSendRequest")).PerformClick));
            // Its body carries its own path, not that of the request sent after it opened.
            Assert.Equal(other.fullpath, JsonConvert.DeserializeObject<EvroRiaAction>(app.Api.Next("/requestpermissionjson.ashx").Body).fullpath);

            // A failed request after successful ones is reported and not ignored.
            var failing = TrayApp.Action(Path.GetTempFileName());
            // While Failing is set the server answers 500 but still records the call, so Next sees
            // the attempt.
            app.Api.Failing = true;
            Request(failing, "btnSendRequest", "", "");
            Assert.NotNull(app.Api.Next("/requestpermissionjson.ashx"));
            app.Api.Failing = false;
            CloseUnableToRequestMessage();
            // No ignore key is stored for a request that failed.
            Assert.False(Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash(failing.fullpath + failing.hash + "execute")));
        }

        [Fact]
        public void LoginAsAdminRegistersTheRequestWithoutNotification()
        {
            Request(TrayApp.Action(Path.GetTempFileName()), "btnLoginAsAdmin", "", "");

            var call = app.Api.Next("/requestpermissionjson.ashx");
            // Login as admin posts to the same endpoint as a send, but with StatusId 11 and no
            // notification.
            Assert.Equal("11", call.Headers["StatusId"]);
            Assert.Equal("False", call.Headers["SendNotification"]);

            // A failed login-as-admin request brings up the same failure message, which is closed
            // so no message box stays open.
            app.Api.Failing = true;
            Request(TrayApp.Action(Path.GetTempFileName()), "btnLoginAsAdmin", "", "");
            Assert.NotNull(app.Api.Next("/requestpermissionjson.ashx"));
            app.Api.Failing = false;
            CloseUnableToRequestMessage();
        }

        [Fact]
        public void OverrideKeySaveWritesTheCode()
        {
            // A fresh GUID makes the content unique to this run, so an override.txt left from
            // before cannot pass the assertion.
            var code = "OVR-" + Guid.NewGuid();
            // The assertion reads this fixed folder, not Program.ProgramDataPath, which TrayApp
            // moved to a temp folder, so the folder must exist.
            Directory.CreateDirectory("c:/programdata/evroria");
            app.Main.Invoke(new Action(() => TrayApp.Call(app.Main, "OverrideKeyMenuItem_Click", null, EventArgs.Empty)));
            var form = TrayApp.WaitForForm<fmOverride>(f => true);

            form.Invoke(new Action(() =>
            {
                ((TextBox)TrayApp.Field(form, "txtOverrideCode")).Text = code;
                ((Button)TrayApp.Field(form, "btnOverride")).PerformClick();
            }));

            Assert.Equal(code, File.ReadAllText(@"c:\programdata\evroria\override.txt"));
        }

        [Fact]
        public void MaintenanceWindowListsTheEndableModesOfThisUserAndEndsThem()
        {
            // The fixture's settings.json holds four maintenance modes; only the two this user may
            // end are expected as rows, while the one without PermitEnd and the one for OTHER\USER
            // are left out.
            var window = TrayApp.WaitForForm<frmMaintenanceMode>(f => f.Visible && ((FlowLayoutPanel)TrayApp.Field(f, "flowLayoutPanel1")).Controls.Count == 2);
            var rows = (FlowLayoutPanel)TrayApp.Field(window, "flowLayoutPanel1");
            Button[] ends = null;
            window.Invoke(new Action(() => ends = rows.Controls.Cast<Control>().Select(row => row.Controls.OfType<Button>().Single()).ToArray()));
            Assert.Equal(2, ends.Length);
            // Each row has one button whose text is End followed by a time in two-digit hours and
            // minutes.
            Assert.All(ends, end => Assert.Matches(new Regex(@"^End \(\d\d:\d\d\)$"), end.Text));

            window.Invoke(new Action(() => Array.ForEach(ends, end => end.PerformClick())));

            // The window hides once both modes are ended.
            Assert.True(TrayApp.WaitFor(() => !window.Visible, 3000));
            var ended = new[] { app.Api.Next("/api/maintenancemode"), app.Api.Next("/api/maintenancemode") }.Select(call => call.Headers["MaintenanceId"]);
            // The two calls may come in either order, so both id lists are sorted; the mode that
            // has not started yet is ended too.
            Assert.Equal(new[] { TrayApp.EndableId, TrayApp.NotStartedId }.OrderBy(id => id), ended.OrderBy(id => id));
        }

        [Fact]
        public void InstallBannerShowsTheMessageAndEndsLearningMode()
        {
            var label = (Label)TrayApp.Field(app.Main, "lblInstallationInProgress");
            var end = (Button)TrayApp.Field(app.Main, "btnEnd");
            // The lock file goes into the temp ProgramDataPath as the service would write it; the
            // banner fills %BrandName% from settings.json and %Mode% and %AppName% from the lock,
            // for the upper-cased user name in installModeUsers.
            Action<bool> installMode = permitEnd => File.WriteAllText(Program.ProgramDataPath + "installmode.lock", JsonConvert.SerializeObject(new fmMain.InstallMode
            {
                endDateTime = DateTime.UtcNow.AddHours(1), method = "Installation Mode", appName = "Setup.exe", message = "%BrandName% %Mode% is on for %AppName%", permitEnd = permitEnd,
                installModeUsers = Environment.UserName.ToUpper()
            }));
            installMode(false);

            // WaitFor polls because the tray picks up the lock file on its own, then shows the
            // main form with the filled-in message.
            Assert.True(TrayApp.WaitFor(() => app.Main.Visible && label.Text == "Acme Installation Mode is on for Setup.exe"));
            // With permitEnd false the End button stays hidden; rewriting the file with true makes
            // it appear.
            app.Main.Invoke(new Action(() => Assert.False(end.Visible)));
            installMode(true);
            Assert.True(TrayApp.WaitFor(() => end.Visible));

            app.Main.Invoke(new Action(end.PerformClick));

            // Invoke has already run the click, so the form is hidden at once; the end call
            // carries the App.config computer id as its query value.
            Assert.False(app.Main.Visible);
            Assert.Equal(Program.ComputerId, app.Api.Next("/endlearningmode.ashx").Query["computerid"]);
        }

        [Fact]
        public void TrayIconIsHiddenWhenTheSettingsSayHide()
        {
            // The settings' TrayIcon value "(hide)" makes the tray hide its notify icon.
            Assert.True(TrayApp.WaitFor(() => !((NotifyIcon)TrayApp.Field(app.Main, "TrayIcon")).Visible));
        }

        [Fact]
        public void ResetHistoryAnsweredYesForgetsTheIgnoredItems()
        {
            Program.IgnoredItems[Program.ComputeSha256Hash("old")] = true;
            // A saved entry lets the reset be seen both in memory and on disk.
            Program.SaveIgnoredBlocks();

            // BeginInvoke rather than Invoke, since the handler waits on its Yes/No question and
            // this thread must answer it.
            app.Main.BeginInvoke(new Action(() => TrayApp.Call(app.Main, "clearIgnoreHistoryToolStripMenuItem_Click", null, EventArgs.Empty)));
            var question = TrayApp.WaitForForm<Form>(f => f.Text == "Forget Previous Notifications");
            question.Invoke(new Action(() => question.Controls.OfType<Button>().Single(b => b.Text == "Yes").PerformClick()));

            // After Yes the map is empty and the file holds the serialized empty dictionary.
            Assert.True(TrayApp.WaitFor(() => Program.IgnoredItems.IsEmpty && IgnoredBlocksFile() == "{}"));
        }
    }
}
