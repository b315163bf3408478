// Stand-in for the bridge service (the Windows service GarneNexService): not the real service.
// The launcher → service actions of hosts.md §1.4: each request is read as the concrete model its
// launcher_action names and answered with LauncherActionResponseModel or a typed reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.BridgeService
{
    public partial class Bridge
    {
        /// <summary>
        /// Answers one launcher action. launcher is null for a pipe the stand-in does not know.
        /// </summary>
        private string Dispatch(LauncherInfo launcher, LauncherAction action, string message)
        {
            switch (action)
            {
                case LauncherAction.CreatedPipe:
                    return CreatedPipe(launcher);
                case LauncherAction.ReadTotalSetting:
                    return ReadTotalSetting(message.ToObj<ReadTotalSettingRequestModel>());
                case LauncherAction.WriteUserSetting:
                    return WriteUserSetting(message.ToObj<WriteUserSettingRequestModel>());
                case LauncherAction.Login:
                    return Login(launcher, message.ToObj<LoginRequestModel>());
                case LauncherAction.Logout:
                    return Logout(launcher);
                case LauncherAction.ContentState:
                    return ContentStateReply(message.ToObj<ContentStateRequestModel>().cuid);
                case LauncherAction.ContentInstall:
                    return ContentInstall(launcher, message.ToObj<ContentInstallRequestModel>());
                case LauncherAction.ContentUpdate:
                    return ContentUpdate(launcher, message.ToObj<ContentUpdateRequestModel>().cuid);
                case LauncherAction.ContentUnInstall:
                    return ContentUninstall(launcher, message.ToObj<ContentUninstallRequestModel>().cuid);
                case LauncherAction.ContentChangePause:
                    return ContentChangePause(message.ToObj<ContentChangePauseRequestModel>().cuid);
                case LauncherAction.ContentLoginCcompleted:
                    return ContentLoginCompleted(launcher, message.ToObj<ContentLoginCcompletedRequestModel>());
                case LauncherAction.ContentPlay:
                    return ContentPlay(launcher, message.ToObj<ContentPlayRequestModel>().cuid);
                case LauncherAction.ContentCheck:
                    return ContentCheck(launcher, message.ToObj<ContentCheckRequestModel>().cuid);
                case LauncherAction.GetContentInstallInfo:
                    return GetContentInstallInfo(launcher, message.ToObj<GetContentInstallInfoRequestModel>().cuid);
                case LauncherAction.CreateShortcuts:
                    return CreateShortcuts(launcher, message.ToObj<CreateShortcutsRequestModel>().cuid);
                case LauncherAction.GetSettings:
                    return GetSettings();
                case LauncherAction.UpdateSetting:
                    return UpdateSetting(launcher, message.ToObj<UpdateSettingRequestModel>());
                case LauncherAction.Quit:
                    lock (_gate)
                    {
                        _quitCount++;
                        if (launcher != null)
                        {
                            launcher.quit = true;
                        }
                    }
                    return Ok();
                case LauncherAction.LauncherInitialized:
                    return Ok();
                case LauncherAction.LauncherUpdate:
                    return LauncherUpdate(launcher, message.ToObj<LauncherUpdateRequestModel>());
                case LauncherAction.ServiceState:
                    lock (_gate)
                    {
                        return Reply(new ServiceStateResultModel { serviceState = CurrentServiceState() });
                    }
                case LauncherAction.StopService:
                    // Recorded only: the stand-in keeps running so tests can go on.
                    lock (_gate)
                    {
                        _stopServiceCount++;
                    }
                    return Ok();
                case LauncherAction.ContactInterrupt:
                    return ContactInterrupt(message.ToObj<ContactInterruptRequestModel>().cuid);
                case LauncherAction.DeleteCache:
                    return DeleteCache();
                default:
                    // ContentChangeCancel (1008) and ContentChangeResume (1019) are never sent by the
                    // launcher; anything unknown fails.
                    return Ng(BsErrorCode.Error);
            }
        }

        private string CreatedPipe(LauncherInfo launcher)
        {
            if (launcher == null)
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                // The launcher binds its message handler only after this reply arrives, so pushes
                // wait a little longer than the reply.
                launcher.created_pipe = true;
                launcher.ReadyAfter = Environment.TickCount64 + 500;
            }
            return Ok();
        }

        // ------------------------------------------------------------------ settings (§1.6)

        private string ReadTotalSetting(ReadTotalSettingRequestModel request)
        {
            if (!SettingsStore.IsValidTargetFile(request.targetFile))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                return Reply(new ReadTotalSettingResponseModel { totalSetting = _store.TotalSetting(request.targetFile) });
            }
        }

        private string WriteUserSetting(WriteUserSettingRequestModel request)
        {
            if (!SettingsStore.IsValidTargetFile(request.targetFile) || string.IsNullOrWhiteSpace(request.userData))
            {
                return Ng(BsErrorCode.Error);
            }
            try
            {
                // Stored as written; it must read as a UserSettingModel, or ReadTotalSetting would
                // hand the launcher something it cannot parse.
                request.userData.ToObj<UserSettingModel>();
            }
            catch (Exception)
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                _store.WriteUser(request.targetFile, request.userData);
            }
            return Ok();
        }

        private string GetSettings()
        {
            // Written by hand so the kept settings ride along as extra fields: options.<name> for a
            // setting of the service, and <name> on a content's entry of bs_installation_list. The
            // launcher's DataContractJsonSerializer skips fields its models do not have.
            var json = new StringBuilder();
            lock (_gate)
            {
                json.Append("{\"options\":{\"bs_installation_list\":[");
                var first = true;
                foreach (var record in _contents.Values.Where(r => r.installed).OrderBy(r => r.cuid))
                {
                    var entry = JsonUtility.SerializeToString(new BsInstallationInfo
                    {
                        cuid = record.cuid,
                        install_location = record.install_location,
                        install_dir_name = record.install_dir_name,
                    });
                    json.Append(first ? "" : ",");
                    json.Append(entry.Substring(0, entry.Length - 1));
                    AppendOptions(json, _options.Where(o => o.cuid == record.cuid));
                    json.Append('}');
                    first = false;
                }
                json.Append(']');
                AppendOptions(json, _options.Where(o => string.IsNullOrEmpty(o.cuid)));
                json.Append("},\"result\":\"OK\",\"result_status\":0}");
            }
            return json.ToString();
        }

        private static void AppendOptions(StringBuilder json, IEnumerable<ServiceOption> options)
        {
            foreach (var option in options)
            {
                if (option.name == "bs_installation_list")
                {
                    continue;
                }
                json.Append(',').Append(JsonUtility.SerializeToString(option.name)).Append(':').Append(JsonUtility.SerializeToString(option.value ?? ""));
            }
        }

        private string UpdateSetting(LauncherInfo launcher, UpdateSettingRequestModel request)
        {
            if (request.update_list == null || request.update_list.Count == 0)
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                foreach (var item in request.update_list)
                {
                    if (item == null || string.IsNullOrWhiteSpace(item.target_name))
                    {
                        return Ng(BsErrorCode.Error);
                    }
                    switch (item.target_name)
                    {
                        case "clear_cache_date":
                            _store.SetCacheClearDate(item.target_key ?? "", item.target_value);
                            break;
                        case "install_location":
                            var error = ChangeInstallLocation(launcher, item.cuid, item.target_value);
                            if (error != BsErrorCode.None)
                            {
                                return Ng(error);
                            }
                            break;
                        case "auto_login":
                            _store.Global.auto_login = item.target_value == "1" || string.Equals(item.target_value, "true", StringComparison.OrdinalIgnoreCase);
                            _store.SaveGlobal();
                            break;
                        default:
                            var cuid = string.IsNullOrWhiteSpace(item.cuid) ? null : item.cuid;
                            var option = _options.FirstOrDefault(o => o.cuid == cuid && o.name == item.target_name);
                            if (option == null)
                            {
                                option = new ServiceOption { cuid = cuid, name = item.target_name };
                                _options.Add(option);
                            }
                            option.value = item.target_value;
                            break;
                    }
                }
                SaveService();
            }
            return Ok();
        }

        // ------------------------------------------------------------------ account

        private string Login(LauncherInfo launcher, LoginRequestModel request)
        {
            if (launcher == null || string.IsNullOrWhiteSpace(request.acc_id))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                launcher.acc_id = request.acc_id;
            }
            return Ok();
        }

        private string Logout(LauncherInfo launcher)
        {
            lock (_gate)
            {
                if (launcher != null)
                {
                    launcher.acc_id = null;
                }
                // Game login codes belong to the account that signed in.
                foreach (var record in _contents.Values)
                {
                    record.code = null;
                    record.start_params = null;
                    record.awaiting_login = false;
                }
                SaveService();
            }
            return Ok();
        }

        // ------------------------------------------------------------------ other service actions

        private string DeleteCache()
        {
            lock (_gate)
            {
                try
                {
                    if (Directory.Exists(_store.CacheDir))
                    {
                        Directory.Delete(_store.CacheDir, true);
                    }
                    Directory.CreateDirectory(_store.CacheDir);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[bridge] DeleteCache: " + e.Message);
                    return Ng(BsErrorCode.Error);
                }
            }
            return Ok();
        }

        private string CreateShortcuts(LauncherInfo launcher, string cuid)
        {
            if (!IsValidCuid(cuid))
            {
                return Ng(BsErrorCode.Error);
            }
            lock (_gate)
            {
                var record = Record(cuid);
                var env = string.IsNullOrWhiteSpace(launcher?.environment) ? "production" : launcher.environment;
                var url = AppDefineUrl + cuid + "/" + env + "/" + (launcher?.groupKey ?? "");
                var exec = string.IsNullOrWhiteSpace(launcher?.filename) ? _store.Global.LauncherPath : launcher.filename;
                var text = new StringBuilder()
                    .Append("[Desktop Entry]\n")
                    .Append("Type=Application\n")
                    .Append("Name=").Append(cuid).Append('\n')
                    .Append("Exec=\"").Append(exec ?? "").Append("\" --shortcut=").Append(url).Append('\n')
                    .Append("URL=").Append(url).Append('\n')
                    .Append("Path=").Append(record.installed ? ContentFolder(record) : "").Append('\n')
                    .ToString();
                File.WriteAllText(Path.Combine(_store.ShortcutsDir, cuid + ".desktop"), text);
            }
            return Ok();
        }

        /// <summary>Same as AppDefine.URLProtocol: a shortcut URL is this plus "cuid/env/groupKey".</summary>
        private const string AppDefineUrl = Lanrafen.Commons.Defines.AppDefine.URLProtocol;

        private string LauncherUpdate(LauncherInfo launcher, LauncherUpdateRequestModel request)
        {
            // The contents the launcher names are updated; with isForceUpdate the end of the last
            // one is told with ForceUpdateFinish (2004), which makes the launcher quit. A downloaded
            // launcher (isLauncherUpdate) is for the starter to install: the real service starts it;
            // here it is counted, and the launcher is told to quit (QuitTray 6001) unless a forced
            // update still runs.
            bool forced;
            lock (_gate)
            {
                var started = new List<string>();
                foreach (var cuid in (request.contents ?? new List<string>()).Where(IsValidCuid).Distinct())
                {
                    var record = Record(cuid);
                    if (record.installed && record.operation == "" && record.content_state != ContentState.Maintenance)
                    {
                        if (record.paused)
                        {
                            Resume(record, launcher);
                        }
                        else
                        {
                            StartOperation(record, "update", launcher);
                        }
                        started.Add(cuid);
                    }
                }
                forced = request.isForceUpdate && started.Count > 0;
                if (forced)
                {
                    _forceUpdate = new HashSet<string>(started);
                    _forceUpdatePid = launcher?.pid ?? 0;
                }
                if (request.isLauncherUpdate)
                {
                    _launcherUpdateCount++;
                }
                SaveService();
            }
            if (request.isLauncherUpdate && !forced && launcher != null)
            {
                var pid = launcher.pid;
                Later(() => PushOwner(pid, LauncherAction.QuitTray, null), 500);
            }
            return Ok();
        }
    }
}
