/*
 * Checks the tray's start-up paths on the shared fixture: an item arriving on the pipe opens a
 * request dialog unless its key is ignored, ignored items saved to disk load back, a missing
 * file's checksum is empty, and a rapid check-in leaves its file for the service.
 */
using System;
using System.IO;
using PritaVio;
using Xunit;

namespace PritaVio.Tests
{
    [Collection("tray")]
    public class StartTests
    {
        private readonly TrayApp app;

        public StartTests(TrayApp app)
        {
            this.app = app;
        }

        [Fact]
        public void BlockedItemOnThePipeOpensTheRequestDialogUnlessIgnored()
        {
            var ignored = TrayApp.Action("/bin/sh");
            // Here the ignore key hashes the path joined to its file hash, with no action type.
            Program.IgnoredItems[Program.ComputeSha256Hash(ignored.fullpath + ignored.hash)] = true;
            TrayApp.Send(ignored);
            TrayApp.Send(TrayApp.Action("/bin/ls"));

            var dialog = TrayApp.WaitForDialog("/bin/ls");
            Assert.NotNull(dialog);
            // A zero timeout checks only once, just after the other item's dialog appeared.
            Assert.Null(TrayApp.WaitForForm<fmRequestPermission>(f => TrayApp.FullPath(f) == "/bin/sh", 0));
            TrayApp.Close(dialog);
        }

        [Fact]
        public void IgnoredItemsSavedAreLoadedBack()
        {
            Program.IgnoredItems.Clear();
            Program.IgnoredItems[Program.ComputeSha256Hash("a")] = true;
            Program.SaveIgnoredBlocks();
            Program.IgnoredItems.Clear();

            TrayApp.Call(app.Main, "LoadBlockedFiles");

            Assert.True(Program.IgnoredItems.ContainsKey(Program.ComputeSha256Hash("a")));
        }

        [Fact]
        public void ChecksumOfAMissingFileIsEmpty()
        {
            Assert.Equal("", Program.GetSha256Checksum("/no/such/file"));
        }

        [Fact]
        public void RapidCheckinWritesTheFileForTheService()
        {
            Program.StartRapidCheckin();

            Assert.True(File.Exists(Program.ProgramDataPath + "rapidcheckin.txt"));
        }
    }
}
