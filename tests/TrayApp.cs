using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using PritaVio;
using Xunit;

namespace PritaVio.Tests
{
    /// <summary>
    /// The tray program, started once as Program.Main starts it, with ProgramDataPath in a temp folder.
    /// </summary>
    public class TrayApp
    {
        public readonly fmMain Main;

        public TrayApp()
        {
            Program.ProgramDataPath = Path.Combine(Path.GetTempPath(), "pritavio-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Program.ProgramDataPath);
            var loaded = new ManualResetEventSlim();
            fmMain main = null;
            var ui = new Thread(() =>
            {
                main = new fmMain();
                main.Load += (s, e) => loaded.Set();
                Application.Run(main);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            loaded.Wait(30000);
            Main = main;
        }

        /// <summary>
        /// Writes the action to the tray's pipe and waits until the tray has read it, as the pipe
        /// takes the next client only once the last one is handled.
        /// </summary>
        public static void Send(EvroRiaAction action)
        {
            var before = Program.BlockedItems.Count;
            using (var pipe = new NamedPipeClientStream(".", Environment.UserDomainName + "\\" + Environment.UserName, PipeDirection.InOut))
            {
                pipe.Connect(10000);
                var line = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(action) + "\n");
                pipe.Write(line, 0, line.Length);
            }
            var until = DateTime.UtcNow.AddSeconds(15);
            while (Program.BlockedItems.Count == before && DateTime.UtcNow < until)
                Thread.Sleep(50);
        }

        public static EvroRiaAction Action(string path, string actionType = "execute")
        {
            return new EvroRiaAction { fullpath = path, hash = Program.GetSha256Checksum(path), actionType = actionType, datetime = DateTime.Now };
        }

        /// <summary>
        /// Waits for an open form of type T that matches.
        /// </summary>
        public static T WaitForForm<T>(Func<T, bool> match, int timeoutMs = 15000) where T : Form
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < until)
            {
                try
                {
                    var form = Application.OpenForms.OfType<T>().FirstOrDefault(match);
                    if (form != null)
                        return form;
                }
                catch (InvalidOperationException) { }
                Thread.Sleep(100);
            }
            return null;
        }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
        }

        public static string FullPath(fmRequestPermission form)
        {
            return ((Label)Field(form, "lblFullPath")).Text;
        }

        public static void Close(Form form)
        {
            form.Invoke(new Action(form.Close));
        }
    }

    [CollectionDefinition("tray")]
    public class TrayCollection : ICollectionFixture<TrayApp> { }
}
