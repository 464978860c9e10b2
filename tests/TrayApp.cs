using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using PritaVio;
using Xunit;

namespace PritaVio.Tests
{
    /// <summary>
    /// The tray program, started once as Program.Main starts it, with ProgramDataPath in a temp
    /// folder that holds the service's settings, and a local server at App.config's ApiUrl.
    /// </summary>
    public class TrayApp
    {
        public readonly fmMain Main;
        public readonly ApiServer Api = new ApiServer();
        public static readonly string EndableId = Guid.NewGuid().ToString();
        public static readonly string NotStartedId = Guid.NewGuid().ToString();

        public TrayApp()
        {
            Program.ProgramDataPath = Path.Combine(Path.GetTempPath(), "pritavio-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Program.ProgramDataPath);
            // Two maintenance modes this user may end, one of them not started yet, one not
            // endable, one for another user.
            var now = DateTime.UtcNow;
            File.WriteAllText(Program.ProgramDataPath + "settings.json", JsonConvert.SerializeObject(new
            {
                BrandName = "Acme",
                TrayIcon = "(hide)",
                MaintenanceModes = new[]
                {
                    new { MaintenanceId = NotStartedId, Type = "Learning", StartDate = now.AddMinutes(10), EndDate = now.AddMinutes(30), Users = new[] { (Environment.UserDomainName + "\\" + Environment.UserName).ToUpper() }, PermitEnd = true },
                    new { MaintenanceId = EndableId, Type = "Installation", StartDate = now, EndDate = now.AddMinutes(20), Users = new[] { (Environment.UserDomainName + "\\" + Environment.UserName).ToUpper() }, PermitEnd = true },
                    new { MaintenanceId = Guid.NewGuid().ToString(), Type = "Learning", StartDate = now, EndDate = now.AddMinutes(20), Users = new string[0], PermitEnd = false },
                    new { MaintenanceId = Guid.NewGuid().ToString(), Type = "Elevation", StartDate = now, EndDate = now.AddMinutes(20), Users = new[] { "OTHER\\USER" }, PermitEnd = true },
                }
            }));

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
            WaitFor(() => Program.BlockedItems.Count > before);
        }

        public static EvroRiaAction Action(string path, string actionType = "execute")
        {
            return new EvroRiaAction { fullpath = path, hash = Program.GetSha256Checksum(path), actionType = actionType, datetime = DateTime.Now };
        }

        /// <summary>
        /// Waits until the condition holds.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Waits for an open form of type T that matches, once its window is made. Under Mono a
        /// form is open, and its Load has run, before it records the thread that made it, and
        /// until then Invoke runs on the calling thread.
        /// </summary>
        public static T WaitForForm<T>(Func<T, bool> match, int timeoutMs = 15000) where T : Form
        {
            T form = null;
            WaitFor(() =>
            {
                try
                {
                    form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.InvokeRequired && match(f));
                }
                catch (InvalidOperationException) { }
                return form != null;
            }, timeoutMs);
            return form;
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

        public static fmRequestPermission WaitForDialog(string path)
        {
            return WaitForForm<fmRequestPermission>(f => f.Visible && FullPath(f) == path);
        }

        public static void Close(Form form)
        {
            form.Invoke(new Action(form.Close));
        }
    }

    /// <summary>
    /// The management server's calls as the tray makes them: records each one and answers a new
    /// request id to a POST, OK to a GET.
    /// </summary>
    public class ApiServer
    {
        public class Call
        {
            public string Path;
            public NameValueCollection Query;
            public NameValueCollection Headers;
            public string Body;
        }

        private readonly BlockingCollection<Call> calls = new BlockingCollection<Call>();

        /// <summary>
        /// While set, each call is recorded and answered 500.
        /// </summary>
        public bool Failing;

        public ApiServer()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(Program.GetApiUrl() + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var call = new Call { Path = context.Request.Url.AbsolutePath, Query = context.Request.QueryString, Headers = context.Request.Headers };
                    using (var reader = new StreamReader(context.Request.InputStream))
                        call.Body = reader.ReadToEnd();
                    var answer = System.Text.Encoding.UTF8.GetBytes(context.Request.HttpMethod == "POST" ? Guid.NewGuid().ToString() : "OK");
                    context.Response.StatusCode = Failing ? 500 : 200;
                    calls.Add(call);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The next call to the path, or null when none comes in time.
        /// </summary>
        public Call Next(string path, int timeoutMs = 15000)
        {
            Call call;
            while (calls.TryTake(out call, timeoutMs))
                if (call.Path == path)
                    return call;
            return null;
        }
    }

    [CollectionDefinition("tray")]
    public class TrayCollection : ICollectionFixture<TrayApp> { }
}
