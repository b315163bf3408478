// Stand-in for the bridge service (the Windows service GarneNexService): not the real service.
// Line commands, read on stdin and on the control pipe "lanrafen-bridge-control": they push the
// service-initiated messages of hosts.md §1.5 and show or change the stand-in's state.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.BridgeService
{
    public partial class Bridge
    {
        /// <summary>
        /// Text of the help command.
        /// </summary>
        public const string HelpText =
@"Commands (stdin, or one line on the pipe lanrafen-bridge-control; pushes take --pid <pid> to reach one launcher, else every connected one):
  toast [--key <ToastKey>] <title> <body>      ShowToast 5001 (key default ContentUpdate)
  error <cuid> <code> [sendData]               ContentsOperationError 2003; code = number or name (PlayNotFound, FailedPlay...); sendData = JSON, or exePath [args] made into SendAppStartRequest
  maintenance <title> <message>                ContentsOperationError 2003 with errorCode Maintenance and maintenanceInfo
  force-update-finish <text>                   ForceUpdateFinish 2004
  notify-setting [cuid]                        NotifyUpdateTotalSetting 2005
  launcher-update-error <exePath> [args]       LauncherUpdateError 2006
  start-content <cuid>                         StartContentsLauncher 2002
  quit-tray                                    QuitTray 6001
  toast-time                                   UpdateLastAllToastTime 5002 with now
  push <action> [parameter]                    any action number or name, parameters [parameter] or []
  set-state <cuid> <ContentState>              put a content in a state at once (name or number)
  dir-name <cuid> <name>                       install_dir_name of a content (default: the cuid)
  play-time <seconds>                          how long Playing lasts before ContentPlayCompleted 1020
  phase-time <seconds>                         how long each phase of an operation lasts
  finish-toast on|off                          push a toast when an install or update finishes
  hold-echo on|off                             leave handshakes unanswered while on (a service still starting)
  service-state <ServiceState>|auto            answer ServiceState 1021 with this state (e.g. Registered: the Windows service is registered, not started); auto: from what runs
  state                                        JSON: launchers, contents, options, log
  contents                                     one line per content
  clear-log                                    empty the log
  help";

        /// <summary>
        /// Runs one command line and returns what it prints.
        /// </summary>
        public string RunCommand(string line)
        {
            try
            {
                return RunCommandCore(line ?? "");
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
        }

        private string RunCommandCore(string line)
        {
            int? pid = null;
            var pidMatch = Regex.Match(line, @"(^|\s)--pid\s+(\d+)(?=\s|$)");
            if (pidMatch.Success)
            {
                pid = int.Parse(pidMatch.Groups[2].Value, CultureInfo.InvariantCulture);
                line = line.Remove(pidMatch.Index, pidMatch.Length);
            }

            var rest = line.Trim();
            var command = NextToken(ref rest).ToLowerInvariant();
            switch (command)
            {
                case "":
                    return "";
                case "help":
                case "?":
                    return HelpText;
                case "ping":
                    return "pong";

                case "toast":
                {
                    var key = ToastKey.ContentUpdate;
                    if (rest.StartsWith("--key", StringComparison.Ordinal))
                    {
                        NextToken(ref rest);
                        var keyText = NextToken(ref rest);
                        if (!TryParseEnum(keyText, out key))
                        {
                            return "unknown ToastKey " + keyText;
                        }
                    }
                    var title = NextToken(ref rest);
                    var body = Unquote(rest);
                    if (title == "")
                    {
                        return "usage: toast [--key <ToastKey>] <title> <body>";
                    }
                    int id;
                    lock (_gate)
                    {
                        id = ++_toastId;
                    }
                    var toast = new ToasterModel
                    {
                        action_type = ToastActionType.NotSend,
                        title = title,
                        body = body,
                        id = id,
                        toast_type = ToastType.General,
                        toast_key = key,
                        sound = true,
                    };
                    return Send(pid, LauncherAction.ShowToast, JsonUtility.SerializeToString(toast));
                }

                case "error":
                {
                    var cuid = NextToken(ref rest);
                    var codeText = NextToken(ref rest);
                    if (cuid == "" || !TryParseEnum(codeText, out ContentsOperationErrorCode code))
                    {
                        return "usage: error <cuid> <code> [sendData]";
                    }
                    var model = new ContentsOperationErrorRequestModel { cuid = cuid, errorCode = code, sendData = AppStartData(rest) };
                    return Send(pid, LauncherAction.ContentsOperationError, JsonUtility.SerializeToString(model));
                }

                case "maintenance":
                {
                    var title = NextToken(ref rest);
                    var model = new ContentsOperationErrorRequestModel
                    {
                        errorCode = ContentsOperationErrorCode.Maintenance,
                        maintenanceInfo = new MaintenanceInfo { Title = title, Message = Unquote(rest) },
                    };
                    return Send(pid, LauncherAction.ContentsOperationError, JsonUtility.SerializeToString(model));
                }

                case "force-update-finish":
                    return Send(pid, LauncherAction.ForceUpdateFinish, Unquote(rest));

                case "notify-setting":
                    return Send(pid, LauncherAction.NotifyUpdateTotalSetting, JsonUtility.SerializeToString(new NotifyUpdateTotalSettingModel { cuid = NextToken(ref rest) }));

                case "launcher-update-error":
                {
                    var data = AppStartData(rest);
                    if (data == null)
                    {
                        return "usage: launcher-update-error <exePath> [args]";
                    }
                    return Send(pid, LauncherAction.LauncherUpdateError, JsonUtility.SerializeToString(new LauncherUpdateErrorRequestModel { sendData = data }));
                }

                case "start-content":
                {
                    var cuid = NextToken(ref rest);
                    if (cuid == "")
                    {
                        return "usage: start-content <cuid>";
                    }
                    return Send(pid, LauncherAction.StartContentsLauncher, JsonUtility.SerializeToString(new StartContentsLauncherRequestModel { cuid = cuid }));
                }

                case "quit-tray":
                    return Send(pid, LauncherAction.QuitTray, null);

                case "toast-time":
                    return Send(pid, LauncherAction.UpdateLastAllToastTime, JsonUtility.SerializeToString(new UpdateLastAllToastTimeRequestModel { NoticeToastDateTime = DateTime.Now }));

                case "push":
                {
                    var actionText = NextToken(ref rest);
                    if (!TryParseEnum(actionText, out LauncherAction action))
                    {
                        return "usage: push <action> [parameter]";
                    }
                    return Send(pid, action, rest == "" ? null : Unquote(rest));
                }

                case "set-state":
                {
                    var cuid = NextToken(ref rest);
                    var stateText = NextToken(ref rest);
                    if (!IsValidCuid(cuid) || !TryParseEnum(stateText, out ContentState state))
                    {
                        return "usage: set-state <cuid> <ContentState>";
                    }
                    lock (_gate)
                    {
                        var record = Record(cuid);
                        ForceState(record, state);
                        SaveService();
                        return $"{cuid}: {(int)state} {state}";
                    }
                }

                case "dir-name":
                {
                    var cuid = NextToken(ref rest);
                    var name = NextToken(ref rest);
                    if (!IsValidCuid(cuid) || !IsValidCuid(name))
                    {
                        return "usage: dir-name <cuid> <name>";
                    }
                    lock (_gate)
                    {
                        var record = Record(cuid);
                        if (record.installed || record.paused || record.operation != "")
                        {
                            return cuid + " is installed or busy; its folder name stays " + record.install_dir_name;
                        }
                        record.install_dir_name = name;
                        SaveService();
                        return $"{cuid}: install_dir_name {name}";
                    }
                }

                case "play-time":
                case "phase-time":
                {
                    if (!double.TryParse(NextToken(ref rest), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                    {
                        return "usage: " + command + " <seconds>";
                    }
                    lock (_gate)
                    {
                        if (command == "play-time")
                        {
                            PlaySeconds = seconds;
                        }
                        else
                        {
                            PhaseSeconds = seconds;
                        }
                    }
                    return command + " " + seconds.ToString(CultureInfo.InvariantCulture);
                }

                case "finish-toast":
                case "hold-echo":
                {
                    var value = NextToken(ref rest).ToLowerInvariant();
                    if (value != "on" && value != "off")
                    {
                        return "usage: " + command + " on|off";
                    }
                    if (command == "hold-echo")
                    {
                        HoldEcho = value == "on";
                    }
                    else
                    {
                        FinishToast = value == "on";
                    }
                    return command + " " + value;
                }

                case "service-state":
                {
                    var stateText = NextToken(ref rest);
                    ServiceState state = default;
                    if (stateText != "auto" && !TryParseEnum(stateText, out state))
                    {
                        return "usage: service-state <ServiceState>|auto";
                    }
                    lock (_gate)
                    {
                        ReportedServiceState = stateText == "auto" ? (ServiceState?)null : state;
                        return "service-state " + (ReportedServiceState?.ToString() ?? "auto");
                    }
                }

                case "state":
                    return StateJson();

                case "contents":
                {
                    var text = new StringBuilder();
                    lock (_gate)
                    {
                        foreach (var r in _contents.Values.OrderBy(r => r.cuid))
                        {
                            text.Append($"{r.cuid}: {(int)r.content_state} {r.content_state}")
                                .Append(r.caption != "" ? " \"" + r.caption + "\"" : "")
                                .Append(r.installed ? " installed at " + ContentFolder(r) : "")
                                .Append(r.paused ? " paused " + r.paused_operation : "")
                                .Append(r.operation != "" ? " running " + r.operation : "")
                                .Append('\n');
                        }
                    }
                    return text.Length == 0 ? "no contents" : text.ToString().TrimEnd('\n');
                }

                case "clear-log":
                    lock (_gate)
                    {
                        _log.Clear();
                    }
                    return "log cleared";

                default:
                    return "unknown command " + command + " (help lists them)";
            }
        }

        /// <summary>
        /// Pushes and waits for the launchers' replies.
        /// </summary>
        private string Send(int? pid, LauncherAction action, string parameter)
        {
            return Broadcast(pid, action, parameter).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The JSON the state command prints.
        /// </summary>
        public string StateJson()
        {
            lock (_gate)
            {
                var serviceState = CurrentServiceState();
                return JsonUtility.SerializeToString(new StateSnapshot
                {
                    service_state = (int)serviceState,
                    service_state_name = serviceState.ToString(),
                    data_dir = _store.DataDir,
                    phase_seconds = PhaseSeconds,
                    play_seconds = PlaySeconds,
                    finish_toast = FinishToast,
                    quit_count = _quitCount,
                    stop_service_count = _stopServiceCount,
                    launcher_update_count = _launcherUpdateCount,
                    launchers = _launchers.Values.OrderBy(l => l.pid).ToList(),
                    contents = _contents.Values.OrderBy(r => r.cuid).ToList(),
                    options = _options.ToList(),
                    log = _log.Skip(Math.Max(0, _log.Count - LogShow)).ToList(),
                });
            }
        }

        /// <summary>
        /// sendData of an error: JSON as it is, otherwise "exePath [args]" as SendAppStartRequest;
        /// null when empty.
        /// </summary>
        private static string AppStartData(string rest)
        {
            rest = rest.Trim();
            if (rest == "")
            {
                return null;
            }
            if (rest.StartsWith("{", StringComparison.Ordinal))
            {
                return rest;
            }
            var exePath = NextToken(ref rest);
            return JsonUtility.SerializeToString(new SendAppStartRequest { exePath = exePath, arguments = Unquote(rest) });
        }

        private static bool TryParseEnum<T>(string text, out T value) where T : struct, Enum
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                value = (T)Enum.ToObject(typeof(T), number);
                return true;
            }
            return Enum.TryParse(text, true, out value) && !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Takes the next word (or "quoted words") off rest.
        /// </summary>
        private static string NextToken(ref string rest)
        {
            rest = rest.TrimStart();
            if (rest.Length == 0)
            {
                return "";
            }
            string token;
            if (rest[0] == '"')
            {
                var end = rest.IndexOf('"', 1);
                if (end < 0)
                {
                    end = rest.Length;
                }
                token = rest.Substring(1, end - 1);
                rest = end + 1 < rest.Length ? rest.Substring(end + 1) : "";
            }
            else
            {
                var end = rest.IndexOfAny(new[] { ' ', '\t' });
                token = end < 0 ? rest : rest.Substring(0, end);
                rest = end < 0 ? "" : rest.Substring(end);
            }
            rest = rest.TrimStart();
            return token;
        }

        /// <summary>
        /// The rest of a line, without surrounding quotes.
        /// </summary>
        private static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
