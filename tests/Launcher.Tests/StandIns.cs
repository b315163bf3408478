using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lanrafen.Commons.NamedPipe;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// Starts the platform and bridge stand-ins once for all job tests; each test starts the
    /// launchers it needs under the Electron stand-in.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public static readonly string Root = FindRoot();
        private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        public string PlatformUrl { get; }
        public string BridgeData { get; }
        private readonly Process _platform;
        private readonly Process _bridge;
        private readonly List<LauncherRun> _launchers = new List<LauncherRun>();
        private static readonly HttpClient Http = new HttpClient();

        public StandIns()
        {
            PlatformUrl = "http://127.0.0.1:" + FreePort();
            BridgeData = Directory.CreateTempSubdirectory("lanrafen-bridge-").FullName;
            _platform = Run("dotnet", Root, null, StubPath("platform-server", "PlatformServer.dll"), "--urls", PlatformUrl);
            _bridge = Run(StubPath("bridge-service", "GarneNexService.exe"), Root, null, "--data", BridgeData);
            WaitForLine(_platform, "READY");
            WaitForLine(_bridge, "READY");
        }

        private static string StubPath(string stub, string file) => Path.Combine(Root, "stubs", stub, "bin", Configuration, "net10.0", file);

        /// <summary>
        /// Starts a launcher in the Local environment pointed at the platform stand-in.
        /// </summary>
        public LauncherRun StartLauncher(params string[] switches)
        {
            var env = new Dictionary<string, string>
            {
                ["ConnectionStrings__Protocol"] = PlatformUrl,
                ["ConnectionStrings__S3"] = PlatformUrl + "/static/",
                ["ConnectionStrings__Signal"] = PlatformUrl,
            };
            var args = new List<string> { Path.Combine(Root, "stubs", "electron-host", "main.js"), "--host-allow-relaunch", "--Environment=Local" };
            args.AddRange(switches);
            args.AddRange(new[] { "--", "dotnet", Path.Combine("bin", Configuration, "net10.0", "Launcher.dll") });
            var process = Run("node", Path.Combine(Root, "src", "Launcher"), env, args.ToArray());
            var ready = WaitForLine(process, "READY");
            var launcher = new LauncherRun(process, Regex.Match(ready, "control=(\\S+)").Groups[1].Value);
            _launchers.Add(launcher);
            return launcher;
        }

        /// <summary>
        /// A line command to the platform stand-in; returns its result.
        /// </summary>
        public JsonElement Platform(string command) => Post(PlatformUrl + "/control", command);

        /// <summary>
        /// A line command to the bridge stand-in over its control pipe; returns what it prints.
        /// </summary>
        public string Bridge(string command) => new ProcessCommunicationService().SendMessageFromClient("lanrafen-bridge-control", command).GetAwaiter().GetResult();

        /// <summary>
        /// Submits a form of a page the platform stand-in serves (sign-in, game sign-in), as a
        /// person does in the window; the page's token comes from its URL.
        /// </summary>
        public string SubmitPage(string pageUrl, params (string name, string value)[] fields)
        {
            var uri = new Uri(pageUrl);
            var form = fields.ToList();
            form.Add(("token", System.Web.HttpUtility.ParseQueryString(uri.Query)["token"]));
            var content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.name, f.value)));
            return Http.PostAsync(uri.GetLeftPart(UriPartial.Path), content).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads a page as a window of the launcher would.
        /// </summary>
        public string GetPage(string url) => Http.GetStringAsync(url).GetAwaiter().GetResult();

        /// <summary>
        /// The bridge stand-in's log entries of one launcher, as action names.
        /// </summary>
        public List<string> BridgeActions(int pid) => JsonDocument.Parse(Bridge("state")).RootElement.GetProperty("log").EnumerateArray()
            .Where(e => e.GetProperty("pid").GetInt32() == pid && e.GetProperty("direction").GetString() == "in")
            .Select(e => e.GetProperty("action").GetString()).ToList();

        internal static JsonElement Post(string url, string command)
        {
            var response = Http.PostAsync(url, new StringContent(command, Encoding.UTF8)).GetAwaiter().GetResult();
            var reply = JsonDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()).RootElement;
            Assert.True(reply.GetProperty("ok").GetBoolean(), command + " => " + reply);
            return reply.GetProperty("result");
        }

        public void Dispose()
        {
            _launchers.ForEach(l => l.Dispose());
            foreach (var process in new[] { _platform, _bridge })
            {
                process.Kill(true);
            }
            Directory.Delete(BridgeData, true);
        }

        private static Process Run(string file, string cwd, Dictionary<string, string> env, params string[] args)
        {
            var info = new ProcessStartInfo(file) { WorkingDirectory = cwd, RedirectStandardOutput = true, RedirectStandardInput = true };
            args.ToList().ForEach(info.ArgumentList.Add);
            foreach (var item in env ?? new Dictionary<string, string>())
            {
                info.Environment[item.Key] = item.Value;
            }
            return Process.Start(info);
        }

        private static string WaitForLine(Process process, string start)
        {
            var read = Task.Run(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith(start))
                {
                }
                return line;
            });
            Assert.True(read.Wait(TimeSpan.FromSeconds(60)) && read.Result != null, process.StartInfo.FileName + " did not start");
            Task.Run(() => { while (process.StandardOutput.ReadLine() != null) { } });
            return read.Result;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Lanrafen.slnx")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }

    /// <summary>
    /// One launcher under the Electron stand-in, driven through its control endpoint.
    /// </summary>
    public sealed class LauncherRun : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Process _process;
        private readonly string _control;

        public LauncherRun(Process process, string control)
        {
            _process = process;
            _control = control.TrimEnd('/');
        }

        public JsonElement Cmd(string command) => StandIns.Post(_control + "/cmd", command);

        /// <summary>
        /// The open windows as (label, id), e.g. ("Init", 1).
        /// </summary>
        public List<(string label, int id)> Windows() => Cmd("windows").EnumerateArray().Select(w => (w.GetProperty("label").GetString(), w.GetProperty("id").GetInt32())).ToList();

        public int WaitWindow(string label)
        {
            return Cmd("wait-window /" + label + "/ 30000").GetProperty("id").GetInt32();
        }

        public JsonElement Window(int id) => Cmd("windows").EnumerateArray().Single(w => w.GetProperty("id").GetInt32() == id);

        /// <summary>
        /// The launcher process's id (the bridge stand-in keys its launchers by it).
        /// </summary>
        public int Pid => State().GetProperty("dotnet").GetProperty("pid").GetInt32();

        /// <summary>
        /// The Electron stand-in's whole state (windows, tray, externals opened, dialogs...).
        /// </summary>
        public JsonElement State() => JsonDocument.Parse(Http.GetStringAsync(_control + "/state").GetAwaiter().GetResult()).RootElement;

        /// <summary>
        /// The first message on the channel after the last command, as its first argument.
        /// </summary>
        public string WaitSent(string channel) => Cmd("wait-sent " + channel + " 30000").GetProperty("args")[0].ToString();

        /// <summary>
        /// Clicks a button of the dialog window (Ok or Cancel), as its page sends it.
        /// </summary>
        public void ClickDialog(int dialogWindow, string button = "Ok")
        {
            var prefix = "DialogButtonSelect_" + button + "_";
            var channel = Cmd("channels").EnumerateObject().Where(c => c.Name.StartsWith(prefix) && c.Value.GetInt32() > 0)
                .OrderBy(c => int.Parse(c.Name.Substring(prefix.Length))).Last().Name;
            Cmd($"ipc {dialogWindow} {channel}");
        }

        /// <summary>
        /// Start-up until the Login window: the Init page asks for the bridge as it does.
        /// </summary>
        public int ToLogin()
        {
            Cmd("wait-window /(Init|Login)/ 30000");
            Assert.True(Eventually(() =>
            {
                var windows = Windows();
                if (windows.Any(w => w.label == "Login"))
                {
                    return true;
                }
                // The Init window may close between the listing and the send; the next round sees Login.
                windows.Where(w => w.label == "Init").ToList().ForEach(w => Http.PostAsync(_control + "/cmd", new StringContent($"ipc {w.id} is_bridgeservice_start_completed")).Wait());
                return false;
            }, 30));
            return WaitWindow("Login");
        }

        /// <summary>
        /// Signs in on the sign-in page the Login window shows, then sends what that page sends.
        /// </summary>
        public void SubmitSignIn(StandIns standIns, string name, string password)
        {
            var login = ToLogin();
            standIns.SubmitPage(Window(login).GetProperty("frames")[0].GetString(), ("name", name), ("password", password));
            Cmd($"ipc {login} get_login_state");
        }

        /// <summary>
        /// Signs in and waits for the Main window; returns its id.
        /// </summary>
        public int SignIn(StandIns standIns, string name, string password)
        {
            SubmitSignIn(standIns, name, password);
            var home = WaitWindow("Home");
            WaitSent("init_complete");
            return home;
        }

        public bool WaitExit(int seconds) => _process.WaitForExit(seconds * 1000);

        /// <summary>
        /// Polls the condition until it holds or the time is up.
        /// </summary>
        public static bool Eventually(System.Func<bool> condition, int seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(200);
            }
            return true;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill(true);
            }
        }
    }

    [CollectionDefinition("launcher")]
    public class LauncherCollection : ICollectionFixture<StandIns>
    {
    }
}
