// Stand-in for the bridge service (the Windows service GarneNexService): not the real service.
// The core: the pipes it serves (echo handshake, one "<pipeName>_Bridge" per launcher, the control
// pipe), the lock that guards all state, and the log of what came in and went out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanrafen.Commons;
using Lanrafen.Commons.NamedPipe;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.BridgeService
{
    /// <summary>
    /// The bridge service stand-in. It talks only through ProcessCommunicationService: one
    /// connection per message, one UTF-8 line each way, JSON by JsonUtility.
    /// </summary>
    public partial class Bridge
    {
        /// <summary>Fixed handshake pipe the launcher sends its EchoRequestModel to.</summary>
        public const string EchoPipe = "lanrafen-echo";

        /// <summary>Pipe that takes the stdin commands from tests: request = command line, reply = its output on one line.</summary>
        public const string ControlPipe = "lanrafen-bridge-control";

        /// <summary>Prefix of the pipe name handed to each launcher; the pid follows.</summary>
        public const string LauncherPipePrefix = "lanrafen-launcher-";

        /// <summary>Message the stand-in sends itself to learn that a server of its own listens.</summary>
        private const string Probe = "__bridge_probe__";

        private const int LogKeep = 1000;
        private const int LogShow = 200;

        private readonly ProcessCommunicationService _pipes = new ProcessCommunicationService();
        private readonly object _gate = new object();
        private readonly SettingsStore _store;
        private readonly Dictionary<int, LauncherInfo> _launchers = new Dictionary<int, LauncherInfo>();
        private readonly Dictionary<string, ContentRecord> _contents = new Dictionary<string, ContentRecord>();
        private readonly List<ServiceOption> _options = new List<ServiceOption>();
        private readonly LinkedList<LogEntry> _log = new LinkedList<LogEntry>();
        private long _seq;
        private int _quitCount;
        private int _stopServiceCount;
        private int _launcherUpdateCount;
        private Timer _timer;

        /// <summary>Seconds each phase of an install, update, uninstall, check or relocation takes.</summary>
        public double PhaseSeconds = 3;

        /// <summary>Seconds a content stays Playing before ContentPlayCompleted (1020) is pushed.</summary>
        public double PlaySeconds = 5;

        /// <summary>The state ServiceState (1021) answers instead of the one from what runs; null: from what runs.</summary>
        public ServiceState? ReportedServiceState;

        /// <summary>Push a ShowToast (5001) when an install or update finishes.</summary>
        public bool FinishToast;

        /// <summary>
        /// While set, echo requests wait unanswered, as while the service is still starting.
        /// </summary>
        public volatile bool HoldEcho;

        /// <summary>Print nothing for each message (command replies are still printed).</summary>
        public bool Quiet;

        /// <summary>Also print the ContentState and ServiceState polls.</summary>
        public bool Verbose;

        public Bridge(string dataDir)
        {
            _store = new SettingsStore(dataDir);
        }

        /// <summary>
        /// The data folder.
        /// </summary>
        public string DataDir => _store.DataDir;

        /// <summary>
        /// Serves the echo and control pipes and starts the timer. False when another instance already
        /// serves them or a pipe does not come up.
        /// </summary>
        public bool Start()
        {
            if (OtherInstanceRunning())
            {
                Console.Error.WriteLine("[bridge] another bridge stand-in already answers on " + ControlPipe + "; not started");
                return false;
            }
            RemoveStaleSockets();
            LoadService();

            _pipes.StartServer(EchoPipe, OnEcho);
            _pipes.StartServer(ControlPipe, OnControl);
            if (!WaitListening(EchoPipe) || !WaitListening(ControlPipe))
            {
                Console.Error.WriteLine("[bridge] could not serve " + EchoPipe + " / " + ControlPipe);
                return false;
            }

            _timer = new Timer(_ => Tick(), null, TickMilliseconds, TickMilliseconds);
            return true;
        }

        /// <summary>
        /// Asks the control pipe for "ping": a live instance answers "pong".
        /// </summary>
        private bool OtherInstanceRunning()
        {
            var keep = ProcessCommunicationService.ConnectTimeoutMilliseconds;
            ProcessCommunicationService.ConnectTimeoutMilliseconds = 500;
            try
            {
                return _pipes.SendMessageFromClient(ControlPipe, "ping").GetAwaiter().GetResult() == "pong";
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                ProcessCommunicationService.ConnectTimeoutMilliseconds = keep;
            }
        }

        /// <summary>
        /// On Linux and macOS .NET pipes are Unix sockets at TMPDIR/CoreFxPipe_&lt;name&gt;; a killed run
        /// leaves its files behind. No live instance owns them (checked before), so they go.
        /// </summary>
        private static void RemoveStaleSockets()
        {
            if (OperatingSystem.IsWindows())
            {
                return;
            }
            var temp = Path.GetTempPath();
            var names = new List<string> { SocketPath(EchoPipe), SocketPath(ControlPipe) };
            try
            {
                names.AddRange(Directory.GetFiles(temp, "CoreFxPipe_" + LauncherPipePrefix + "*_Bridge"));
            }
            catch (Exception)
            {
            }
            foreach (var path in names)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                        Console.Error.WriteLine("[bridge] removed stale socket " + path);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[bridge] cannot remove " + path + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// At exit: removes the socket files of the pipes this instance served (Linux, macOS).
        /// Only called once Start succeeded, so the files are this instance's own.
        /// </summary>
        public void RemoveOwnSockets()
        {
            if (OperatingSystem.IsWindows())
            {
                return;
            }
            var names = new List<string> { EchoPipe, ControlPipe };
            lock (_gate)
            {
                names.AddRange(_launchers.Values.Where(l => l.ServerStarted).Select(l => l.bridgePipeName));
            }
            foreach (var name in names)
            {
                try
                {
                    File.Delete(SocketPath(name));
                }
                catch (Exception)
                {
                }
            }
        }

        private static string SocketPath(string pipeName) => Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);

        /// <summary>
        /// StartServer listens from a background task; this sends the probe until one of the stand-in's
        /// own servers answers it, so the pipe surely listens afterwards.
        /// </summary>
        private bool WaitListening(string pipeName)
        {
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    if (_pipes.SendMessageFromClient(pipeName, Probe).GetAwaiter().GetResult() == Probe)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        // ------------------------------------------------------------------ echo handshake (§1.2)

        /// <summary>
        /// lanrafen-echo: answers EchoRequestModel with the launcher's pipe name, after its
        /// "&lt;pipeName&gt;_Bridge" already listens. Text that is not an echo request comes back as it is.
        /// </summary>
        private string OnEcho(string pipeName, string message)
        {
            if (message == null || message == Probe)
            {
                return message ?? "";
            }

            while (HoldEcho)
            {
                Thread.Sleep(100);
            }

            EchoRequestModel request;
            try
            {
                request = message.ToObj<EchoRequestModel>();
            }
            catch (Exception)
            {
                AddLog("echo", 0, pipeName, -1, "Echo", message, message);
                return message;
            }

            var name = LauncherPipePrefix + request.pid;
            LauncherInfo launcher;
            bool startServer;
            lock (_gate)
            {
                if (!_launchers.TryGetValue(request.pid, out launcher))
                {
                    launcher = new LauncherInfo { pid = request.pid };
                    _launchers[request.pid] = launcher;
                }
                launcher.pipeName = name;
                launcher.bridgePipeName = name + "_Bridge";
                launcher.filename = request.filename;
                launcher.environment = request.environment;
                launcher.groupKey = request.groupKey;
                launcher.created_pipe = false;
                launcher.quit = false;
                launcher.gone = false;
                launcher.connected_at = Now();
                startServer = !launcher.ServerStarted;
                launcher.ServerStarted = true;

                if (!string.IsNullOrEmpty(request.filename) && _store.Global.LauncherPath != request.filename)
                {
                    _store.Global.LauncherPath = request.filename;
                    _store.SaveGlobal();
                }
            }

            if (startServer)
            {
                _pipes.StartServer(launcher.bridgePipeName, OnBridge);
                if (!WaitListening(launcher.bridgePipeName))
                {
                    Console.Error.WriteLine("[bridge] " + launcher.bridgePipeName + " does not listen yet");
                }
            }

            var reply = JsonUtility.SerializeToString(new EchoResponseModel { pipeName = name });
            AddLog("echo", request.pid, pipeName, (int)request.action, "Echo." + request.action, message, reply);
            Say($"[echo] launcher pid {request.pid} ({request.environment}) -> {name}");
            return reply;
        }

        // ------------------------------------------------------------------ launcher → service (§1.4)

        /// <summary>
        /// "&lt;pipeName&gt;_Bridge": dispatches on the integer launcher_action.
        /// </summary>
        private string OnBridge(string pipeName, string message)
        {
            if (message == null || message == Probe)
            {
                return message ?? "";
            }

            LauncherInfo launcher;
            lock (_gate)
            {
                launcher = _launchers.Values.FirstOrDefault(l => l.bridgePipeName == pipeName);
            }
            var pid = launcher?.pid ?? 0;

            int action = -1;
            string reply;
            try
            {
                action = (int)message.ToObj<LauncherActionBaseModel>().launcher_action;
                reply = Dispatch(launcher, (LauncherAction)action, message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[bridge] " + pipeName + " failed: " + e.Message);
                reply = Ng(BsErrorCode.Error);
            }

            var actionName = Enum.IsDefined(typeof(LauncherAction), action) ? ((LauncherAction)action).ToString() : action.ToString();
            AddLog("in", pid, pipeName, action, actionName, message, reply);
            var isPoll = action == (int)LauncherAction.ContentState || action == (int)LauncherAction.ServiceState;
            if (!isPoll || Verbose)
            {
                Say($"[in {pid}] {actionName} {message} -> {reply}");
            }
            return reply;
        }

        // ------------------------------------------------------------------ control pipe

        /// <summary>
        /// lanrafen-bridge-control: runs one command line and answers its output on one line.
        /// </summary>
        private string OnControl(string pipeName, string message)
        {
            if (message == null || message == Probe)
            {
                return message ?? "";
            }
            if (message.Trim() == "ping")
            {
                return "pong";
            }
            var output = RunCommand(message);
            return output.Replace("\r", "").Replace("\n", " | ");
        }

        // ------------------------------------------------------------------ helpers

        private static string Reply(LauncherActionResponseModel model, bool ok = true, BsErrorCode code = BsErrorCode.None)
        {
            model.result = ok ? "OK" : "NG";
            model.result_status = ok ? BsErrorCode.None : code;
            return JsonUtility.SerializeToString(model);
        }

        /// <summary>A plain success reply.</summary>
        private static string Ok() => Reply(new LauncherActionResponseModel());

        /// <summary>A failure reply: result "NG" and a non-zero code.</summary>
        private static string Ng(BsErrorCode code) => Reply(new LauncherActionResponseModel(), false, code == BsErrorCode.None ? BsErrorCode.Error : code);

        /// <summary>Time in the "u" format.</summary>
        private static string Now() => DateTime.UtcNow.ToString("u");

        /// <summary>
        /// Runs work after the current reply went out (a short delay), off the pipe's thread.
        /// </summary>
        private static void Later(Func<Task> work, int delayMilliseconds = 150)
        {
            Task.Run(async () =>
            {
                await Task.Delay(delayMilliseconds);
                try
                {
                    await work();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[bridge] background work failed: " + e.Message);
                }
            });
        }

        private void AddLog(string direction, int pid, string pipe, int action, string actionName, string body, string result)
        {
            lock (_gate)
            {
                _log.AddLast(new LogEntry
                {
                    seq = ++_seq,
                    time = Now(),
                    direction = direction,
                    pid = pid,
                    pipe = pipe,
                    launcher_action = action,
                    action = actionName,
                    body = body,
                    result = result,
                });
                while (_log.Count > LogKeep)
                {
                    _log.RemoveFirst();
                }
            }
        }

        /// <summary>
        /// Prints a line about a message unless --quiet.
        /// </summary>
        private void Say(string text)
        {
            if (!Quiet)
            {
                Console.WriteLine(text);
            }
        }
    }
}
