// Stand-in for the bridge service (the Windows service GarneNexService): not the real service.
// Per-content records and the state machine of hosts.md §1.7: operations move through their
// ContentState phases over a few seconds, driven by a timer, and touch real folders on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.BridgeService
{
    public partial class Bridge
    {
        private const int TickMilliseconds = 200;

        /// <summary>Contents of a running forced update (LauncherUpdate with isForceUpdate); null when none.</summary>
        private HashSet<string> _forceUpdate;
        private int _forceUpdatePid;
        private int _toastId;

        /// <summary>
        /// The phases of each operation, in order.
        /// </summary>
        private static ContentState[] Phases(string operation)
        {
            switch (operation)
            {
                case "install": return new[] { ContentState.InstallDownloading, ContentState.Installing };
                case "update": return new[] { ContentState.UpdateDownloading, ContentState.Updating };
                case "uninstall": return new[] { ContentState.PreparingUnInstall, ContentState.UnInstalling };
                case "check": return new[] { ContentState.Checking };
                case "relocate": return new[] { ContentState.Relocating };
                case "play": return new[] { ContentState.Playing };
                default: return new ContentState[0];
            }
        }

        /// <summary>
        /// A cuid the stand-in accepts: it also names files (shortcut, cache, default folder).
        /// </summary>
        private static bool IsValidCuid(string cuid)
        {
            return !string.IsNullOrWhiteSpace(cuid) && cuid.Length <= 200
                && cuid.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && cuid.IndexOfAny(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }) < 0
                && cuid != "." && cuid != "..";
        }

        /// <summary>
        /// The record of cuid; an unknown cuid gets a NotInstalled record. Callers hold the lock.
        /// </summary>
        private ContentRecord Record(string cuid)
        {
            if (!_contents.TryGetValue(cuid, out var record))
            {
                record = new ContentRecord
                {
                    cuid = cuid,
                    content_state = ContentState.NotInstalled,
                    install_dir_name = cuid,
                    caption = "",
                    updated_at = Now(),
                };
                record.content_state_name = record.content_state.ToString();
                _contents[cuid] = record;
            }
            return record;
        }

        /// <summary>
        /// The folder on disk for an install location: a fully qualified path as it is, otherwise
        /// (empty, or a path of another OS such as C:\Games) a folder under data/games.
        /// </summary>
        private string ResolveLocation(string location)
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                return _store.GamesDir;
            }
            if (Path.IsPathFullyQualified(location))
            {
                return location;
            }
            var safe = new string(location.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' || c == '/' || c == ':' ? '_' : c).ToArray()).Trim('_');
            return Path.Combine(_store.GamesDir, safe.Length == 0 ? "_" : safe);
        }

        /// <summary>
        /// The content's own folder: &lt;install location&gt;/&lt;install_dir_name&gt;.
        /// </summary>
        private string ContentFolder(ContentRecord record)
        {
            return Path.Combine(ResolveLocation(record.install_location), record.install_dir_name);
        }

        private void SetState(ContentRecord record, ContentState state, string caption)
        {
            record.content_state = state;
            record.content_state_name = state.ToString();
            record.caption = caption ?? "";
            record.updated_at = Now();
        }

        // ------------------------------------------------------------------ launcher actions

        private string ContentStateReply(string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                var record = Record(cuid);
                return Reply(new ContentStateResultModel
                {
                    cuid = cuid,
                    content_state = record.content_state,
                    caption = record.caption,
                    is_waiting = false,
                    is_canceling = false,
                });
            }
        }

        private string ContentInstall(LauncherInfo launcher, ContentInstallRequestModel request)
        {
            if (!IsValidCuid(request.cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                var record = Record(request.cuid);
                if (record.content_state == ContentState.Maintenance)
                {
                    return Ng(BsErrorCode.ContentMaintenance);
                }
                if (request.resumption)
                {
                    if (!record.paused || record.operation != "")
                    {
                        return Ng(BsErrorCode.Error);
                    }
                    Resume(record, launcher);
                    SaveService();
                    return Ok();
                }
                if (record.operation != "" || record.installed)
                {
                    return Ng(BsErrorCode.Error);
                }
                if (record.paused)
                {
                    // A new install replaces the paused one; its half-made folder goes.
                    DeleteFolder(record);
                    record.paused = false;
                    record.paused_operation = null;
                }
                if (!string.IsNullOrWhiteSpace(request.install_dir))
                {
                    record.install_location = request.install_dir;
                }
                record.last_error = null;
                StartOperation(record, "install", launcher);
                SaveService();
            }
            return Ok();
        }

        private string ContentUpdate(LauncherInfo launcher, string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                var record = Record(cuid);
                if (record.content_state == ContentState.Maintenance)
                {
                    return Ng(BsErrorCode.ContentMaintenance);
                }
                if (record.paused && record.paused_operation == "update" && record.operation == "")
                {
                    Resume(record, launcher);
                }
                else if (record.operation != "" || !record.installed || record.paused)
                {
                    return Ng(BsErrorCode.Error);
                }
                else
                {
                    StartOperation(record, "update", launcher);
                }
                SaveService();
            }
            return Ok();
        }

        private string ContentUninstall(LauncherInfo launcher, string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                var record = Record(cuid);
                if (record.content_state == ContentState.Maintenance)
                {
                    return Ng(BsErrorCode.ContentMaintenance);
                }
                if (record.operation != "" || (!record.installed && !record.paused))
                {
                    return Ng(BsErrorCode.Error);
                }
                // Uninstalling a paused install or update drops what was paused.
                record.paused = false;
                record.paused_operation = null;
                StartOperation(record, "uninstall", launcher);
                SaveService();
            }
            return Ok();
        }

        private string ContentChangePause(string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                if (!_contents.TryGetValue(cuid, out var record))
                {
                    return Ng(BsErrorCode.Error);
                }
                switch (record.operation)
                {
                    case "install":
                    case "update":
                        record.paused = true;
                        record.paused_operation = record.operation;
                        record.operation = "";
                        var paused = record.paused_operation == "install" ? ContentState.NotInstalled : ContentState.UpdateRequired;
                        SetState(record, paused, $"{(record.paused_operation == "install" ? "Install" : "Update")} paused ({OverallPercent(record.paused_operation, record.phase, record.progress)}%)");
                        break;
                    case "check":
                        record.operation = "";
                        SetState(record, record.return_state, "");
                        break;
                    case "uninstall" when record.phase == 0:
                        record.operation = "";
                        SetState(record, ContentState.Standby, "");
                        break;
                    case "relocate":
                        record.operation = "";
                        record.relocate_to = null;
                        SetState(record, ContentState.Standby, "");
                        break;
                    default:
                        // Nothing that can pause runs (an uninstall past its preparation cannot).
                        return Ng(BsErrorCode.Error);
                }
                SaveService();
            }
            return Ok();
        }

        private string ContactInterrupt(string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                return Reply(new ContactInterruptResponseModel { isInterruptInfo = Record(cuid).paused });
            }
        }

        private string ContentCheck(LauncherInfo launcher, string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                var record = Record(cuid);
                if (record.content_state == ContentState.Maintenance)
                {
                    return Ng(BsErrorCode.ContentMaintenance);
                }
                if (record.operation != "" || !record.installed || record.paused)
                {
                    return Ng(BsErrorCode.Error);
                }
                record.return_state = record.content_state;
                StartOperation(record, "check", launcher);
                SaveService();
            }
            return Ok();
        }

        private string ContentPlay(LauncherInfo launcher, string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            var pid = launcher?.pid ?? 0;
            lock (_gate)
            {
                var record = Record(cuid);
                if (record.content_state == ContentState.Maintenance)
                {
                    return Ng(BsErrorCode.ContentMaintenance);
                }
                if (!record.installed || record.operation != "" || record.paused || record.content_state != ContentState.Standby)
                {
                    return Ng(BsErrorCode.Error);
                }
                record.owner_pid = pid;
                if (!Directory.Exists(ContentFolder(record)))
                {
                    // The game's files are gone: told as ContentsOperationError PlayNotFound.
                    record.last_error = "PlayNotFound: " + ContentFolder(record);
                    var error = JsonUtility.SerializeToString(new ContentsOperationErrorRequestModel { cuid = cuid, errorCode = ContentsOperationErrorCode.PlayNotFound });
                    Later(() => PushOwner(pid, LauncherAction.ContentsOperationError, error));
                    return Ok();
                }
                if (string.IsNullOrEmpty(record.code))
                {
                    // No game login yet: the launcher is asked for one (2001) and answers with 1009.
                    record.awaiting_login = true;
                    Later(() => PushOwner(pid, LauncherAction.ContentLogin, cuid));
                    return Ok();
                }
                record.return_state = record.content_state;
                StartOperation(record, "play", launcher);
                SaveService();
            }
            return Ok();
        }

        private string ContentLoginCompleted(LauncherInfo launcher, ContentLoginCcompletedRequestModel request)
        {
            if (!IsValidCuid(request.cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                var record = Record(request.cuid);
                record.code = request.code;
                record.start_params = request.start_params;
                if (!request.isInstallCommandCcompleted && record.awaiting_login)
                {
                    record.awaiting_login = false;
                    if (record.installed && record.operation == "" && record.content_state == ContentState.Standby)
                    {
                        record.return_state = record.content_state;
                        StartOperation(record, "play", launcher);
                    }
                }
                SaveService();
            }
            return Ok();
        }

        private string GetContentInstallInfo(LauncherInfo launcher, string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            string info;
            lock (_gate)
            {
                var record = Record(cuid);
                info = JsonUtility.SerializeToString(new GetContentInstallInfoResultModel { cuid = cuid, install_dir_name = record.install_dir_name });
            }
            // The answer is a push of its own (1012), after the plain OK.
            var pid = launcher?.pid ?? 0;
            Later(() => PushOwner(pid, LauncherAction.GetContentInstallInfo, info));
            return Ok();
        }

        /// <summary>
        /// UpdateSetting install_location: moves an installed content (Relocating), or records the
        /// place for one not installed. Callers hold the lock.
        /// </summary>
        private BsErrorCode ChangeInstallLocation(LauncherInfo launcher, string cuid, string location)
        {
            if (!IsValidCuid(cuid) || string.IsNullOrWhiteSpace(location))
            {
                return BsErrorCode.Error;
            }
            var record = Record(cuid);
            if (record.operation != "")
            {
                return BsErrorCode.Error;
            }
            if (record.installed)
            {
                if (location != record.install_location)
                {
                    record.relocate_to = location;
                    StartOperation(record, "relocate", launcher);
                }
            }
            else
            {
                record.install_location = location;
            }
            return BsErrorCode.None;
        }

        /// <summary>
        /// serviceState from what runs, unless the service-state command set one. Callers hold the lock.
        /// </summary>
        private ServiceState CurrentServiceState()
        {
            if (ReportedServiceState.HasValue)
            {
                return ReportedServiceState.Value;
            }
            var running = _contents.Values.Select(r => r.operation).ToList();
            if (running.Contains("install") || running.Contains("update"))
            {
                return ServiceState.InstallingUpdating;
            }
            if (running.Contains("uninstall"))
            {
                return ServiceState.UnInstalling;
            }
            if (running.Contains("relocate"))
            {
                return ServiceState.Relocating;
            }
            return ServiceState.Standby;
        }

        // ------------------------------------------------------------------ state machine

        private void StartOperation(ContentRecord record, string operation, LauncherInfo launcher)
        {
            record.operation = operation;
            record.phase = 0;
            record.progress = 0;
            record.owner_pid = launcher?.pid ?? record.owner_pid;
            record.paused = false;
            record.paused_operation = null;
            EnterPhase(record);
        }

        private void Resume(ContentRecord record, LauncherInfo launcher)
        {
            record.operation = record.paused_operation;
            record.paused = false;
            record.paused_operation = null;
            record.owner_pid = launcher?.pid ?? record.owner_pid;
            SetState(record, Phases(record.operation)[record.phase], Caption(record));
        }

        /// <summary>
        /// Sets the state of the phase just begun and does what it does on disk.
        /// </summary>
        private void EnterPhase(ContentRecord record)
        {
            var state = Phases(record.operation)[record.phase];
            SetState(record, state, Caption(record));
            try
            {
                if (state == ContentState.InstallDownloading || state == ContentState.UpdateDownloading)
                {
                    File.WriteAllText(Path.Combine(_store.CacheDir, record.cuid + ".download"), $"download cache of {record.cuid} ({record.operation})\n");
                }
                else if (state == ContentState.Installing)
                {
                    Directory.CreateDirectory(ContentFolder(record));
                }
            }
            catch (Exception e)
            {
                record.last_error = e.Message;
            }
        }

        private static int OverallPercent(string operation, int phase, double progress)
        {
            var count = Math.Max(1, Phases(operation).Length);
            return (int)Math.Min(100, (phase * 100 + progress) / count);
        }

        private static string Caption(ContentRecord record)
        {
            var percent = (int)Math.Min(100, record.progress);
            switch (Phases(record.operation)[record.phase])
            {
                case ContentState.InstallDownloading: return $"Downloading {percent}%";
                case ContentState.Installing: return $"Installing {percent}%";
                case ContentState.UpdateDownloading: return $"Downloading update {percent}%";
                case ContentState.Updating: return $"Updating {percent}%";
                case ContentState.PreparingUnInstall: return $"Preparing uninstall {percent}%";
                case ContentState.UnInstalling: return $"Uninstalling {percent}%";
                case ContentState.Checking: return $"Checking {percent}%";
                case ContentState.Relocating: return $"Moving {percent}%";
                case ContentState.Playing: return "Playing";
                default: return "";
            }
        }

        /// <summary>
        /// The timer: moves every running operation on, and runs the pushes its ends cause.
        /// </summary>
        private void Tick()
        {
            var after = new List<Func<Task>>();
            lock (_gate)
            {
                var changed = false;
                foreach (var record in _contents.Values.Where(r => r.operation != "").ToList())
                {
                    var seconds = record.operation == "play" ? PlaySeconds : PhaseSeconds;
                    record.progress = seconds <= 0 ? 100 : Math.Round(record.progress + TickMilliseconds / 10.0 / seconds, 1);
                    if (record.progress < 100)
                    {
                        record.caption = Caption(record);
                        continue;
                    }
                    changed = true;
                    record.phase++;
                    record.progress = 0;
                    if (record.phase < Phases(record.operation).Length)
                    {
                        EnterPhase(record);
                    }
                    else
                    {
                        Finish(record, after);
                    }
                }
                if (changed)
                {
                    SaveService();
                }
            }
            foreach (var work in after)
            {
                Later(work, 0);
            }
        }

        /// <summary>
        /// The end of an operation. Callers hold the lock.
        /// </summary>
        private void Finish(ContentRecord record, List<Func<Task>> after)
        {
            var operation = record.operation;
            var cuid = record.cuid;
            var owner = record.owner_pid;
            record.operation = "";
            record.phase = 0;
            record.progress = 0;
            try
            {
                switch (operation)
                {
                    case "install":
                        record.installed = true;
                        record.version = Math.Max(1, record.version);
                        WriteContentFiles(record);
                        SetState(record, ContentState.Standby, "");
                        if (FinishToast)
                        {
                            after.Add(FinishToastPush(cuid, "Install finished"));
                        }
                        break;
                    case "update":
                        record.version++;
                        WriteContentFiles(record);
                        SetState(record, ContentState.Standby, "");
                        if (FinishToast)
                        {
                            after.Add(FinishToastPush(cuid, "Update finished"));
                        }
                        if (_forceUpdate != null && _forceUpdate.Remove(cuid) && _forceUpdate.Count == 0)
                        {
                            var pid = _forceUpdatePid;
                            _forceUpdate = null;
                            after.Add(() => PushOwner(pid, LauncherAction.ForceUpdateFinish, "The contents were updated."));
                        }
                        break;
                    case "uninstall":
                        DeleteFolder(record);
                        record.installed = false;
                        record.version = 0;
                        record.install_location = null;
                        record.code = null;
                        record.start_params = null;
                        SetState(record, ContentState.NotInstalled, "");
                        break;
                    case "check":
                        // A check repairs: a missing folder or file is made again.
                        WriteContentFiles(record);
                        SetState(record, record.return_state == ContentState.UpdateRequired ? ContentState.UpdateRequired : ContentState.Standby, "");
                        break;
                    case "relocate":
                        MoveFolder(record);
                        SetState(record, ContentState.Standby, "");
                        break;
                    case "play":
                        SetState(record, ContentState.Standby, "");
                        var played = JsonUtility.SerializeToString(new PlayCompletedParameter { cuid = cuid });
                        after.Add(() => PushOwner(owner, LauncherAction.ContentPlayCompleted, played));
                        break;
                }
            }
            catch (Exception e)
            {
                record.last_error = operation + ": " + e.Message;
                SetState(record, record.installed ? ContentState.Standby : ContentState.NotInstalled, "");
            }
        }

        private Func<Task> FinishToastPush(string cuid, string body)
        {
            var toast = JsonUtility.SerializeToString(new ToasterModel
            {
                action_type = ToastActionType.SendContent,
                title = cuid,
                body = body,
                id = ++_toastId,
                send_param = cuid,
                toast_type = ToastType.ContentState,
                toast_key = ToastKey.ContentUpdate,
                sound = true,
            });
            return () => Broadcast(null, LauncherAction.ShowToast, toast);
        }

        /// <summary>
        /// The content's folder with a small file that says what is installed.
        /// </summary>
        private void WriteContentFiles(ContentRecord record)
        {
            var folder = ContentFolder(record);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "content.txt"), $"cuid={record.cuid}\nversion={record.version}\n");
        }

        private void DeleteFolder(ContentRecord record)
        {
            if (string.IsNullOrWhiteSpace(record.install_dir_name))
            {
                return;
            }
            var folder = ContentFolder(record);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private void MoveFolder(ContentRecord record)
        {
            var from = ContentFolder(record);
            var to = Path.Combine(ResolveLocation(record.relocate_to), record.install_dir_name);
            if (Directory.Exists(to))
            {
                record.last_error = "relocate: " + to + " exists";
                record.relocate_to = null;
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            if (Directory.Exists(from))
            {
                try
                {
                    Directory.Move(from, to);
                }
                catch (IOException)
                {
                    // Another file system: copy, then remove.
                    CopyFolder(from, to);
                    Directory.Delete(from, true);
                }
            }
            record.install_location = record.relocate_to;
            record.relocate_to = null;
            WriteContentFiles(record);
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (var folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// The set-state command: puts a content in a state at once, stopping what ran. Standby and
        /// UpdateRequired count as installed (the folder is made if needed). Callers hold the lock.
        /// </summary>
        private void ForceState(ContentRecord record, ContentState state)
        {
            record.operation = "";
            record.phase = 0;
            record.progress = 0;
            record.paused = false;
            record.paused_operation = null;
            record.awaiting_login = false;
            if ((state == ContentState.Standby || state == ContentState.UpdateRequired) && !record.installed)
            {
                record.installed = true;
                record.version = Math.Max(1, record.version);
                WriteContentFiles(record);
            }
            else if (state == ContentState.NotInstalled)
            {
                // As after an uninstall, the game login code goes with it.
                record.installed = false;
                record.code = null;
                record.start_params = null;
            }
            var caption = state == ContentState.UpdateRequired ? "Update required"
                : state == ContentState.Maintenance ? "Maintenance"
                : state == ContentState.NotInstalled || state == ContentState.Standby ? ""
                : state.ToString();
            SetState(record, state, caption);
        }

        // ------------------------------------------------------------------ persistence

        /// <summary>
        /// Reads data/service.json. Operations that ran when the last run ended count as paused
        /// (install, update) or as stopped (the others).
        /// </summary>
        private void LoadService()
        {
            var saved = _store.LoadService();
            if (saved == null)
            {
                return;
            }
            lock (_gate)
            {
                foreach (var record in saved.contents ?? new List<ContentRecord>())
                {
                    if (!IsValidCuid(record.cuid))
                    {
                        continue;
                    }
                    record.operation ??= "";
                    record.awaiting_login = false;
                    if (record.operation == "install" || record.operation == "update")
                    {
                        record.paused = true;
                        record.paused_operation = record.operation;
                        record.operation = "";
                        SetState(record, record.paused_operation == "install" ? ContentState.NotInstalled : ContentState.UpdateRequired, "Paused");
                    }
                    else if (record.operation != "")
                    {
                        record.operation = "";
                        record.relocate_to = null;
                        SetState(record, record.installed ? ContentState.Standby : ContentState.NotInstalled, "");
                    }
                    _contents[record.cuid] = record;
                }
                _options.AddRange((saved.options ?? new List<ServiceOption>()).Where(o => o != null && !string.IsNullOrEmpty(o.name)));
            }
        }

        /// <summary>
        /// Writes data/service.json. Callers hold the lock.
        /// </summary>
        private void SaveService()
        {
            try
            {
                _store.SaveService(new SavedService
                {
                    contents = _contents.Values.OrderBy(r => r.cuid).ToList(),
                    options = _options.ToList(),
                });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[bridge] service.json not written: " + e.Message);
            }
        }
    }
}
