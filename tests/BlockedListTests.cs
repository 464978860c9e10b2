using System;
using System.IO;
using System.Windows.Forms;
using PritaVio;
using Xunit;

namespace PritaVio.Tests
{
    [Collection("tray")]
    public class BlockedListTests
    {
        private readonly TrayApp app;

        public BlockedListTests(TrayApp app)
        {
            this.app = app;
        }

        [Fact]
        public void BlockedItemsListsIgnoredItemsNewestFirstAndRequestsALine()
        {
            var first = Path.GetTempFileName();
            var second = Path.GetTempFileName();
            Program.IgnoredItems[Program.ComputeSha256Hash(first)] = true;
            Program.IgnoredItems[Program.ComputeSha256Hash(second)] = true;
            TrayApp.Send(TrayApp.Action(first));
            TrayApp.Send(TrayApp.Action(second));

            app.Main.Invoke(new Action(() => TrayApp.Call(app.Main, "BlockedList_Click", null, EventArgs.Empty)));
            var list = TrayApp.WaitForForm<fmBlockedList>(f => true);
            var lines = (ListBox)TrayApp.Field(list, "lstBlockedItems");
            list.Invoke(new Action(() =>
            {
                Assert.EndsWith(second, (string)lines.Items[0]);
                Assert.EndsWith(first, (string)lines.Items[1]);
                lines.SelectedIndex = 0;
                TrayApp.Call(list, "lstBlockedItems_DoubleClick", lines, EventArgs.Empty);
            }));

            Assert.NotNull(TrayApp.WaitForForm<fmRequestPermission>(f => f.Visible && TrayApp.FullPath(f) == second));
        }
    }
}
