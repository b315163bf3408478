/*
 * Coordinates launcher-wide state and reactions to server errors, maintenance notices and messages
 * pushed by the bridge service. A handful of instance fields (_appBeforeQuit,
 * _stopBrigeServiceAccess, _appStatus, _socialMaintenance, _isStartupTray) decide which dialog
 * appears and whether the launcher quits, drops to the tray or enters update mode. API and bridge
 * errors go through CommonCheckApiException and CommonCheckBsExceptionAsync, which route to the
 * maintenance, update, fraud, invalid-session or disconnection handlers. Those handlers usually
 * close the root window and show a dialog through the window-control helper. BridgeServiceAction
 * decodes JSON messages from the bridge service and can start executables, update stored settings
 * or quit the app.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;

namespace Lanrafen.Launcher.Libraries.Helper
{
    public class AppHelper : IAppHelper
    {
        private ILogger<IAppHelper> _logger;
        private IStringLocalizer _localizer;

        private IBridgeServiceCommunicator _bridgeService;
        private IUserSettingDataHelper _userSettingDataHelper;
        private IWindowControlHelper _windowControlHelper;
        private ISocialDataHelper _socialDataHelper;
        private ISignalControlHelper _signalControlHelper;
        private IProtocolRequester _protocolRequester;

        /// <summary>
        /// Set to true by BridgeServiceDisconnected so that later disconnect reports are ignored.
        /// AppQuitDialogConfirm also reads it: when true, pressing OK restarts the Windows service
        /// instead of sending a launcher action over the bridge. SetBrigeServiceAccess can change
        /// it from outside.
        /// </summary>
        private bool _stopBrigeServiceAccess = false;
        /// <summary>
        /// Guard that lets only one closing flow run at a time (quit, root-window close, update or
        /// maintenance dialog). Each flow sets it before showing its dialog. Only the OK paths of
        /// MaintenanceMode and RootWindoCloseDialogConfirm clear it again. The quit and update
        /// dialogs leave it set.
        /// </summary>
        private bool _appBeforeQuit = false;
        /// <summary>
        /// Starts at default(AppStatus). MaintenanceMode reads it to skip work while TrayOnly or
        /// Error, and SendUpdateLauncher reads it to run only once per Update state.
        /// </summary>
        private AppStatus _appStatus;
        /// <summary>
        /// Holds the last value passed to SocialMaintenance. It lets that method show its dialog
        /// only on a false-to-true change, and it is what IsSocailMaintenance reports.
        /// </summary>
        private bool _socialMaintenance = false;

        /// <summary>
        /// Callback that StartupTray invokes. It must be set through SetStartupTray first, because
        /// StartupTray calls it without a null check.
        /// </summary>
        private System.Action _startupTray;
        /// <summary>
        /// When true, error handling keeps the process alive in the tray: FraudAccess closes only
        /// the root window and MaintenanceMode passes appQuit false. QuitApp also asks the bridge
        /// service for its state before quitting.
        /// </summary>
        private bool _isStartupTray = false;


        public AppHelper(ILogger<IAppHelper> logger, IStringLocalizer<SharedResource> localizer, IBridgeServiceCommunicator bridgeService, IUserSettingDataHelper userSettingDataHelper, IWindowControlHelper windowControlHelper, ISignalControlHelper signalControlHelper, ISocialDataHelper socialDataHelper, IProtocolRequester protocolRequester)
        {
            _logger = logger;

            _userSettingDataHelper = userSettingDataHelper;
            _windowControlHelper = windowControlHelper;

            // _userSettingDataHelper must be assigned before this line because it supplies the
            // culture. The localizer is fixed to that culture when the object is built, so this
            // instance keeps using it even if the setting changes later.
            _localizer = localizer.WithCulture(_userSettingDataHelper.GetCultureInfo());

            _bridgeService = bridgeService;
            _socialDataHelper = socialDataHelper;
            _signalControlHelper = signalControlHelper;
            _protocolRequester = protocolRequester;

            // Each BeforeQuit event runs AppBeforeQuit on a thread-pool thread through Task.Run.
            Electron.App.BeforeQuit += async (e) =>
            {
                await Task.Run(() =>
                  {
                      AppBeforeQuit();
                  });
            };
        }

        /// <summary>
        /// The window helper runs its before-quit handling first, then every signal hub connection
        /// is dropped.
        /// </summary>
        public void AppBeforeQuit()
        {
            _windowControlHelper.AppBeforeQuit();
            _signalControlHelper.DisconnectAll();
        }

        /// <summary>
        /// Marks the status as Update, so any later SendUpdateLauncher call returns early. It then
        /// shows the update confirmation; pressing OK there puts the window helper into update
        /// mode.
        /// </summary>
        private async Task UpdateLauncher(AppVersionInfo appVersionInfo)
        {
            _logger.LogDebug("[Update Launcher]");
            _appStatus = AppStatus.Update;

            var appName = _localizer.GetString("app_name");
            await AppUpdateDialogConfirm(_localizer.GetString("c_confirm"), _localizer.GetString("c_launcher_update_alert", appName));
        }

        /// <summary>
        /// Runs at most once per Update state. For example, if an API error has already triggered
        /// UpdateLauncher, the status is already Update and this call only logs before returning.
        /// </summary>
        public async Task SendUpdateLauncher(string contents)
        {
            _logger.LogDebug("[Update Launcher] => " + contents);

            if (_appStatus == AppStatus.Update)
            {
                return;
            }
            _appStatus = AppStatus.Update;

            await _windowControlHelper.LauncherUpdateMode(contents);
        }

        /// <summary>
        /// In tray-start mode only the root window closes and the app stays in the tray. Otherwise
        /// the quit dialog runs and the app exits after it. In both cases the status becomes Error,
        /// which makes MaintenanceMode ignore later maintenance notices.
        /// </summary>
        public async Task FraudAccess()
        {
            _logger.LogDebug("[Error] FraudAccess");
            _appStatus = AppStatus.Error;

            var appName = _localizer.GetString("app_name");
            if (_isStartupTray)
            {
                await RootWindoCloseDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("c_fraud_access_confirm", appName));
            }
            else
            {
                await AppQuitDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("c_fraud_access_confirm", appName), LauncherAction.Quit);
            }
        }

        /// <summary>
        /// Only the first report acts, and reports are also ignored while the window helper says
        /// polling is paused. _stopBrigeServiceAccess is set before the dialog, so pressing OK in
        /// AppQuitDialogConfirm restarts the service by name instead of messaging the unreachable
        /// bridge.
        /// </summary>
        public async Task BridgeServiceDisconnected()
        {
            if (_stopBrigeServiceAccess || _windowControlHelper.IsPolingPause())
            {
                return;
            }

            _logger.LogDebug("[Error] BridgeServiceDisconnected");
            _stopBrigeServiceAccess = true;
            var appName = _localizer.GetString("app_name");
            await AppQuitDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("c_bridge_service_disconnected_confirm", appName), LauncherAction.Quit);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and it returns at its first await. It
        /// does nothing while a closing flow is active or the status is TrayOnly or Error. After
        /// the user presses OK the status becomes TrayOnly, so later maintenance notices are
        /// ignored until something else changes the status.
        /// </summary>
        public async void MaintenanceMode(string title, string message)
        {
            _logger.LogDebug("[AppStatus] " + _appStatus.ToString());

            if (_appBeforeQuit || _appStatus == AppStatus.TrayOnly || _appStatus == AppStatus.Error)
            {
                return;
            }

            _appStatus = AppStatus.Maintenance;
            _appBeforeQuit = true;
            // The root window is closed before the dialog opens, which is why the dialog has no
            // parent. Its appQuit flag is the inverse of _isStartupTray.
            _windowControlHelper.RootWindowClose();

            // Blank or null texts from the server or bridge fall back to the localized maintenance
            // title and message.
            if (String.IsNullOrWhiteSpace(title))
            {
                title = _localizer.GetString("e_error_title_Maintenance");
            }

            if (String.IsNullOrWhiteSpace(message))
            {
                message = _localizer.GetString("e_error_code_Maintenance");
            }

            await _windowControlHelper.ShowDialog(new Models.DialogDisplayInfo
            {
                title = title,
                message = message,
                type = DialogType.Maintenance,
                level = DialogLevel.Info,
                parent = null,
                appQuit = !_isStartupTray,
            }, (select) =>
            {
                // Pressing OK returns the launcher to tray-only state and reopens the
                // _appBeforeQuit guard.
                if (DialogButtonSelect.Ok == select)
                {
                    _appStatus = AppStatus.TrayOnly;
                    _appBeforeQuit = false;
                }
            }, true);
        }

        /// <summary>
        /// Returns true when the caller may carry on: status OK, or BadRequest with an error code
        /// not handled below. Returns false after a handler has taken over. Example: 503 with no
        /// MaintenanceInfo passes nulls, so MaintenanceMode uses its localized defaults. Every
        /// status other than OK, 503 and 400 (for example 401 or 500) is handled as fraud access.
        /// </summary>
        public async Task<bool> CommonCheckApiException(ApiException ae)
        {
            if (System.Net.HttpStatusCode.OK == ae.StatusCode)
            {
                return true;
            }

            if (System.Net.HttpStatusCode.ServiceUnavailable == ae.StatusCode)
            {
                // MaintenanceMode is async void, so false is returned while its dialog may still
                // be open.
                MaintenanceMode(ae.MaintenanceInfo?.Title, ae.MaintenanceInfo?.Message);
                return false;
            }

            if (System.Net.HttpStatusCode.BadRequest == ae.StatusCode)
            {
                if (ErrorCode.NotPlayableVersion == ae.ErrorCode)
                {
                    await UpdateLauncher(ae.AppVersionInfo);
                    return false;
                }

                if (ErrorCode.SocialMaintenance == ae.ErrorCode)
                {
                    await SocialMaintenance(true);
                    return false;
                }

                if (ErrorCode.InvalidContentGroupKey == ae.ErrorCode || ErrorCode.NoValidContent == ae.ErrorCode)
                {
                    await NoValidContent();
                    return false;
                }

                if (ErrorCode.FraudAccess == ae.ErrorCode)
                {
                    await FraudAccess();
                    return false;
                }

                if (ErrorCode.InvalidSession == ae.ErrorCode)
                {
                    await InvalidSession();
                    return false;
                }

                // A BadRequest with any other error code is left to the caller to handle.
                return true;
            }

            await FraudAccess();
            return false;
        }

        /// <summary>
        /// A timeout starts the disconnect-and-quit flow, and Maintenance starts full maintenance
        /// with the default texts. Every other bridge error code returns true, meaning it was not
        /// handled here.
        /// </summary>
        public async Task<bool> CommonCheckBsExceptionAsync(BsException bs)
        {
            if (BsErrorCode.TimeOut == bs.ErrorCode)
            {
                await BridgeServiceDisconnected();
                return false;
            }

            if (BsErrorCode.Maintenance == bs.ErrorCode)
            {
                MaintenanceMode(null, null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the ProductVersion of the entry assembly file through System.Version, which
        /// normalizes the numbers: "1.02.3" becomes "1.2.3". A version outside the
        /// major.minor[.build[.revision]] form, such as one with a text suffix, makes the Version
        /// constructor throw.
        /// </summary>
        public string GetAppVersionStr()
        {
            Version version = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion);
            return version.ToString() ?? "";
        }

        /// <summary>
        /// Like AppQuitDialogConfirm, but the process keeps running. The status is left alone until
        /// OK is pressed, which then switches it to TrayOnly and clears the guard so later dialogs
        /// can appear.
        /// </summary>
        public async Task RootWindoCloseDialogConfirm(string title, string message)
        {
            if (_appBeforeQuit)
            {
                return;
            }

            _appBeforeQuit = true;
            _windowControlHelper.RootWindowClose();

            await _windowControlHelper.ShowDialog(new Models.DialogDisplayInfo
            {
                title = title,
                message = message,
                type = DialogType.Alert,
                level = DialogLevel.Info,
                parent = null,
            }, (select) =>
            {
                if (DialogButtonSelect.Ok == select)
                {
                    _appStatus = AppStatus.TrayOnly;
                    _appBeforeQuit = false;
                }
            }, true);
        }
        /// <summary>
        /// Sets the Quiting status and closes the root window before the dialog. Electron.App.Quit
        /// runs once ShowDialog completes, whichever button was chosen. Only OK first tells the
        /// bridge side what to do: restart the service when access is stopped, otherwise send the
        /// given launcher action.
        /// </summary>
        public async Task AppQuitDialogConfirm(string title, string message, LauncherAction launcherAction = LauncherAction.Quit)
        {
            if (_appBeforeQuit)
            {
                return;
            }

            _appBeforeQuit = true;
            _appStatus = AppStatus.Quiting;
            _windowControlHelper.RootWindowClose();

            await _windowControlHelper.ShowDialog(new Models.DialogDisplayInfo
            {
                title = title,
                message = message,
                type = DialogType.Alert,
                level = DialogLevel.Info,
                parent = null,
            }, (select) =>
            {
                if (DialogButtonSelect.Ok == select)
                {
                    // Failures to restart or notify the service are dropped so that the quit below
                    // still runs.
                    try
                    {
                        if (_stopBrigeServiceAccess)
                        {
                            ServiceControllerUtil.Restart(AppDefine.BridgeServiceName);
                        }
                        else
                        {
                            _bridgeService.SendLauncherActionSync(new LauncherActionBaseModel() { launcher_action = launcherAction });
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }, false);
        
            Electron.App.Quit();
        }

        /// <summary>
        /// Unlike the other confirm dialogs, this one does not close the root window. Its guard is
        /// never cleared here, so no other closing dialog can appear afterward. Pressing OK pauses
        /// app quitting in the window helper before switching to update mode with no contents.
        /// </summary>
        public async Task AppUpdateDialogConfirm(string title, string message)
        {
            if (_appBeforeQuit)
            {
                return;
            }

            _appBeforeQuit = true;

            await _windowControlHelper.ShowDialog(new Models.DialogDisplayInfo
            {
                title = title,
                message = message,
                type = DialogType.Alert,
                level = DialogLevel.Info,
                parent = null,
                appQuit = true,
            }, (select) =>
            {
                if (DialogButtonSelect.Ok == select)
                {
                    _windowControlHelper.SetAppQuitPause(true);
                    _windowControlHelper.LauncherUpdateMode(null);
                }
            }, true);
        }

        /// <summary>
        /// Setting this back to false lets BridgeServiceDisconnected act again on the next report,
        /// and makes AppQuitDialogConfirm send the launcher action instead of restarting the
        /// service.
        /// </summary>
        public void SetBrigeServiceAccess(bool stop)
        {
            _stopBrigeServiceAccess = stop;
        }

        public bool IsStopBrigeServiceAccess()
        {
            return _stopBrigeServiceAccess;
        }

        public bool IsAppBeforeQuit()
        {
            return _appBeforeQuit;
        }

        /// <summary>
        /// Clears the login window's browser cache when the server's clear date is newer than the
        /// one stored for the current Windows user, or when none is stored. For example, a stored
        /// date one day earlier than clearDateStr leads to a clear, while an equal date only logs
        /// "Unnecessary". A blank input does nothing.
        /// </summary>
        public async Task CrearCache(string clearDateStr)
        {
            if (String.IsNullOrWhiteSpace(clearDateStr))
            {
                return;
            }

            var windowsUserName = System.Environment.UserName;
            var clearDate = TimeUtility.ParseDate(clearDateStr);
            var beforeClearDate = _userSettingDataHelper.GetCacheClearDate(windowsUserName);

            _logger.LogInformation($"[CrearCache] check windowsUserName =>{windowsUserName} clearDate => {clearDate} beforeClearDate => {beforeClearDate}");
            if (!beforeClearDate.HasValue || clearDate > beforeClearDate)
            {
                try
                {
                    // Without a login window nothing is cleared and the stored date stays
                    // unchanged, so the next call with the same date tries again.
                    var loginWindow = _windowControlHelper.GetWindow(WindowType.Login);
                    if (null != loginWindow)
                    {
                        _logger.LogDebug("[CrearCache Start] " + TimeUtility.NowString("u"));
                        await loginWindow.WebContents.Session.ClearCacheAsync();
                        _logger.LogDebug("[CrearCache End  ] " + TimeUtility.NowString("u"));

                        // The raw input string, not the parsed date, is stored under
                        // "clear_cache_date" keyed by Windows user name through the bridge
                        // service. This stored value is what later calls compare against.
                        var updateInfoItem = new UpdateSettingItem();
                        updateInfoItem.target_name = "clear_cache_date";
                        updateInfoItem.target_key = windowsUserName;
                        updateInfoItem.target_value = clearDateStr;
                        var updateSettingRequest = new UpdateSettingRequestModel();
                        updateSettingRequest.update_list = new List<UpdateSettingItem>();
                        updateSettingRequest.update_list.Add(updateInfoItem);
                        var result = await _bridgeService.SendLauncherAction<UpdateSettingRequestModel, LauncherActionResponseModel>(updateSettingRequest);
                    }
                    else
                    {
                        _logger.LogError("[Crear Cache Error] No login window");
                    }
                }
                catch (BsException bse)
                {
                    await CommonCheckBsExceptionAsync(bse);
                }
                catch (Exception ex)
                {
                    _logger.LogError("[Crear Cache Error] " + ex.Message);
                    _logger.LogError(ex.StackTrace ?? "");
                }
            }
            else
            {
                _logger.LogInformation("[CrearCache] Unnecessary => " + clearDateStr);
            }
        }

        /// <summary>
        /// Logs the old and new status before overwriting it, which makes state changes traceable
        /// in the log.
        /// </summary>
        public void SetAppStatus(AppStatus appStatus)
        {
            _logger.LogInformation($"[SetAppStatus]  { _appStatus} => {appStatus}");
            _appStatus = appStatus;
        }

        public AppStatus GetAppStatus()
        {
            return _appStatus;
        }

        /// <summary>
        /// The three clears run in order inside one try block. If one throws, the later ones are
        /// skipped; for example, a failure in ClearSocialData leaves the account data in place.
        /// </summary>
        public void ClearLoginData()
        {
            try
            {
                _socialDataHelper.ClearSocialData();
                _userSettingDataHelper.ClearAccountData();
                _signalControlHelper.ClearCallbackEvent(HubType.general);
            }
            catch (Exception ex)
            {
                _logger.LogError("[ClearLoginData Error] " + ex.Message);
                _logger.LogError(ex.StackTrace);
            }
        }

        /// <summary>
        /// dialogDisp is computed before the field changes, so it captures the transition. False to
        /// true with the social window open closes it and shows the dialog. True to true only
        /// closes the window. Any change to false just re-enables social IPC. If no social window
        /// is open, no dialog appears here, but IsSocailMaintenance(true) can show it later.
        /// </summary>
        public async Task SocialMaintenance(bool isMaintenance)
        {
            var dialogDisp = _socialMaintenance == false && isMaintenance;

            _socialMaintenance = isMaintenance;
            _socialDataHelper.SetEnableSocialIpc(!isMaintenance);

            if (isMaintenance && _windowControlHelper.ExistWindow(WindowType.Social))
            {
                await _windowControlHelper.CloseWindow(WindowType.Social);
                if (dialogDisp)
                {
                    await ShowSocailMaintenance();
                }
            }
        }

        /// <summary>
        /// The dialog is parented to the main window, and its callback ignores the selection.
        /// </summary>
        private async Task ShowSocailMaintenance()
        {
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString("c_social_maintenance_confirm"),
                type = DialogType.Maintenance,
                level = DialogLevel.Info,
                parent = WindowType.Main
            }, (select) => { });
        }

        /// <summary>
        /// Every type other than Social starts full maintenance with the default texts, whatever
        /// the value of isMaintenance.
        /// </summary>
        public async Task SignalSendMaintenance(MaintenanceType maintenanceType, bool isMaintenance)
        {
            if (MaintenanceType.Social == maintenanceType)
            {
                await SocialMaintenance(isMaintenance);
            }
            else
            {
                MaintenanceMode(null, null);
            }
        }

        /// <summary>
        /// The meaning of message depends on the action: a localization key for Alert, and JSON for
        /// the other handled actions. Unknown actions are ignored. Several branches call async void
        /// methods or leave tasks unawaited, so this method returns before their dialogs close.
        /// </summary>
        public void BridgeServiceAction(BsAction action, string message)
        {
            if (BsAction.Alert == action)
            {
                AlertAll(message);
            }
            else if (BsAction.Maintenance == action)
            {
                var info = JsonUtility.ToObj<MaintenanceInfo>(message);
                MaintenanceMode(info.Title, info.Message);
            }
            else if (BsAction.NotifyUpdateTotalSetting == action)
            {
                var request = JsonUtility.ToObj<NotifyUpdateTotalSettingModel>(message);
                if (null != request)
                {
                    NotifyUpdateTotalSetting(request.cuid);
                }
            }
            else if (BsAction.ForceUpdateFinish == action)
            {
                // The returned task is not awaited. The dialog, and the quit that follows it,
                // continue after this method has returned.
                AppQuitDialogConfirm(_localizer.GetString("c_confirm"), message, LauncherAction.Quit);
            }
            else if (BsAction.SetInstallDirectory == action)
            {
                var info = JsonUtility.ToObj<GetContentInstallInfoResultModel>(message);
                _userSettingDataHelper.SetInstallDirectory(info.cuid, info.install_dir_name);
            }
            else if (BsAction.AppStart == action)
            {
                // For AppStart the message is wrapped: the outer model carries cuid, and sendData
                // holds a nested SendAppStartRequest as JSON. Blank sendData means nothing is
                // started.
                var model = JsonUtility.ToObj<ContentsOperationErrorRequestModel>(message);
                if (String.IsNullOrWhiteSpace(model.sendData))
                {
                    return;
                }
                
                var command = JsonUtility.ToObj<SendAppStartRequest>(model.sendData);
                bool result = ExeStart(command.exePath, command.arguments);

                _logger.LogInformation($"=== AppStart => {result} exePath => {command.exePath} arguments => {command.arguments}");
                // After a successful start the launcher drops to the tray and reserves a toast. It
                // also fires an execution-log request with language ja and from_shortcut false,
                // without awaiting it. If the start fails, only the log line is written.
                if (result)
                {
                    _windowControlHelper.RootWindowClose();
                    SetAppStatus(AppStatus.TrayOnly);
                    RequestContentExecuteLogSave(model.cuid, LanguageDefine.ja, false);

                    _windowControlHelper.ReserveSystemToast(_localizer.GetString("l_play_after_minimalize"), ToastKey.ContentStartLauncherMinimize);
                }
            }
            else if (BsAction.SelfLauncherUpdate == action)
            {
                // Here the message is the SendAppStartRequest itself, not wrapped. The bridge
                // service is told to quit, and the finally block quits Electron whether the start
                // succeeded or the send failed.
                var command = JsonUtility.ToObj<SendAppStartRequest>(message);
                bool result = ExeStart(command.exePath, command.arguments);

                _logger.LogInformation($"=== AppStart => {result} exePath => {command.exePath} arguments => {command.arguments}");
                try
                {
                    _bridgeService.SendLauncherActionSync(new LauncherActionBaseModel() { launcher_action = LauncherAction.Quit });
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    Electron.App.Quit();
                }
            }
            else if (BsAction.PlayCompletedClose == action)
            {
                // Same tray-and-toast handling as a successful AppStart, but no process is
                // started.
                _windowControlHelper.RootWindowClose();
                SetAppStatus(AppStatus.TrayOnly);

                _windowControlHelper.ReserveSystemToast(_localizer.GetString("l_play_after_minimalize"), ToastKey.ContentStartLauncherMinimize);
            }
            else if (BsAction.InstallCommandError == action)
            {
                // The command is null when sendData is blank. InstallCommandError then skips
                // straight to its confirmation dialog.
                var model = JsonUtility.ToObj<ContentsOperationErrorRequestModel>(message);
                SendAppStartRequest command = null;
                if (!String.IsNullOrWhiteSpace(model.sendData))
                {
                    command = JsonUtility.ToObj<SendAppStartRequest>(model.sendData);
                }
                InstallCommandError(model.cuid, command);
            }
            else if (BsAction.UnInstallCommandError == action)
            {
                // Mirrors the install branch: a blank sendData leaves the command null and goes
                // directly to the uninstall confirmation dialog.
                var model = JsonUtility.ToObj<ContentsOperationErrorRequestModel>(message);
                SendAppStartRequest command = null;
                if (!String.IsNullOrWhiteSpace(model.sendData))
                {
                    command = JsonUtility.ToObj<SendAppStartRequest>(model.sendData);
                }
                UninstallCommandError(model.cuid, command);
            }
            else if (BsAction.UpdateLastAllToastTime == action)
            {
                // A null deserialization result is ignored. Otherwise the notice-toast time is
                // stored through the settings helper.
                var info = JsonUtility.ToObj<UpdateLastAllToastTimeRequestModel>(message);
                if (null != info)
                {
                    _userSettingDataHelper.SetSetNoticeToastDateTime(info.NoticeToastDateTime);
                }
            }
        }

        /// <summary>
        /// messageKey is looked up in the localizer, and the callback ignores the selection. Being
        /// async void, it returns to BridgeServiceAction at its first await.
        /// </summary>
        private async void AlertAll(String messageKey)
        {
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString(messageKey),
                type = DialogType.Alert,
                level = DialogLevel.Info,
                parent = null
            }, (select) => { });
        }

        /// <summary>
        /// Reached for both InvalidContentGroupKey and NoValidContent, and always ends with the
        /// quit dialog.
        /// </summary>
        public async Task NoValidContent()
        {
            _logger.LogDebug("[Error] NoValidContent");
            var appName = _localizer.GetString("app_name");
            await AppQuitDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("c_no_valid_content_confirm", appName), LauncherAction.Quit);
        }

        /// <summary>
        /// Refreshes options from the bridge service first; a failed refresh still continues to the
        /// notifications. The main window gets "update_content_options" only when cuid is not
        /// blank, and always gets "update_total_settings" with an empty payload. Without a main
        /// window the settings are still refreshed but nothing is sent.
        /// </summary>
        public async void NotifyUpdateTotalSetting(String cuid)
        {
            await BsGetSettings();

            var mainWindow = _windowControlHelper.GetWindow(WindowType.Main);
            if (null != mainWindow)
            {
                if (!String.IsNullOrWhiteSpace(cuid))
                {
                    var options = _userSettingDataHelper.GetContentOptionSetting(cuid);
                    var result = new ContentOptionResult()
                    {
                        cuid = cuid,
                        options = options
                    };
                    var message = JsonUtility.SerializeToString(result);
                    Electron.IpcMain.Send(mainWindow, "update_content_options", message);
                }
                Electron.IpcMain.Send(mainWindow, "update_total_settings", "");
            }
        }

        /// <summary>
        /// Shows the dialog only when asked to and maintenance is active. It returns the flag in
        /// every case.
        /// </summary>
        public async Task<bool> IsSocailMaintenance(bool dialogDisp)
        {
            if (dialogDisp && _socialMaintenance)
            {
                await ShowSocailMaintenance();
            }
            return _socialMaintenance;
        }


        /// <summary>
        /// Uses the confirm title rather than the error title, but otherwise ends in the same quit
        /// flow as the other fatal errors.
        /// </summary>
        private async Task InvalidSession()
        {
            _logger.LogDebug("[Error] InvalidSession");
            var appName = _localizer.GetString("app_name");
            await AppQuitDialogConfirm(_localizer.GetString("c_confirm"), _localizer.GetString("c_invalid_session_logout_confirm", appName), LauncherAction.Quit);
        }

        /// <summary>
        /// Hides the launcher to the tray, waits one second, then opens a login window with
        /// argument true. Each time that window finishes loading, the logout URL is fetched and
        /// sent over "goto_logout_url". If the request fails, nothing is sent.
        /// </summary>
        public async Task Logout()
        {
            _windowControlHelper.RootWindowClose();

            SetAppStatus(AppStatus.TrayOnly);

            await Task.Delay(1000);
            var logoutWindow = await _windowControlHelper.CreateLoginWindow(true);
            logoutWindow.WebContents.OnDidFinishLoad += async () =>
            {
                var logoutInfo = await RequestGetLogoutUrl();
                if (null != logoutInfo)
                {
                    Electron.IpcMain.Send(logoutWindow, "goto_logout_url", logoutInfo.access_url);
                }
            };
        }

        /// <summary>
        /// Returns null on any failure. An ApiException first goes through the common check, so for
        /// example an invalid session there opens the quit dialog.
        /// </summary>
        private async Task<ServerLogoutResponseModel> RequestGetLogoutUrl()
        {

            string api_url = @"/api/logout/url";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

            try
            {
                var accId = _userSettingDataHelper.GetAccId();
                var model = await _protocolRequester.Request<ServerLogoutRequestModel, ServerLogoutResponseModel>(api_url, new ServerLogoutRequestModel()
                {
                    acc_id = accId
                });

                // A null response would throw on the access_url read here; the generic catch logs
                // it and returns null.
                _logger.LogDebug("[API] " + api_url + " access_url => " + model.access_url);
                return model;
            }
            catch (ApiException api_exp)
            {
                await CommonCheckApiException(api_exp);
                return null;
            }
            catch (System.Exception ex)
            {
                this._logger.LogError("[API(" + api_url + ") Error] => " + ex.Message);
                this._logger.LogError(ex.StackTrace);
                return null;
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// Returns false without calling the bridge when no account id is stored, for example
        /// before login. On success the returned options replace those held by the settings helper.
        /// Bridge errors go through the common check, and all failures return false.
        /// </summary>
        public async Task<bool> BsGetSettings()
        {
            try
            {
                var accId = _userSettingDataHelper.GetAccId();
                if (null == accId)
                {
                    return false;
                }

                var result = await _bridgeService.SendLauncherAction<GetSettingsRequestModel, GetSettingsResultModel>(new GetSettingsRequestModel()
                {
                    acc_id = accId
                });
                _userSettingDataHelper.SetBsOptions(result.options);

                return true;
            }
            catch (BsException bse)
            {
                await CommonCheckBsExceptionAsync(bse);
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError("[BridgeService Error] BsGetSettings :" + ex.Message);
                _logger.LogError(ex.StackTrace);
                return false;
            }
        }

        public void SetStartupTray(System.Action startupTray)
        {
            this._startupTray = startupTray;
        }

        /// <summary>
        /// Throws NullReferenceException if SetStartupTray has not supplied a callback.
        /// </summary>
        public void StartupTray()
        {
            this._startupTray();
        }

        public bool isStratupTray()
        {
            return this._isStartupTray;
        }

        public void SetIsStartupTray(bool start)
        {
            this._isStartupTray = start;
        }

        /// <summary>
        /// Returns false when path exactly equals a non-blank beforePath (case-sensitive string
        /// comparison). Otherwise it reports whether the combined folder exists. Example: path
        /// "D:\Games" and contentDirName "X" checks "D:\Games\X". A rooted contentDirName replaces
        /// path entirely in Path.Combine.
        /// </summary>
        public bool CheckExistsDir(string path, string contentDirName, string beforePath = null)
        {
            if (!String.IsNullOrWhiteSpace(beforePath) && path == beforePath)
            {
                return false;
            }
            return Directory.Exists(Path.Combine(path, contentDirName));
        }

        /// <summary>
        /// An unknown cuid shows nothing. Otherwise an error-level maintenance dialog parented to
        /// the main window shows the content's name.
        /// </summary>
        public async Task ShowContentMaintenaceDialog(string cuid)
        {
            var content = _userSettingDataHelper.GetContentInfo(cuid);
            if (content == null)
            {
                return;
            }

            await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
            {
                level = DialogLevel.Error,
                type = DialogType.Maintenance,
                parent = WindowType.Main,
                title = _localizer.GetString("c_content_maintenance"),
                message = _localizer.GetString("c_content_maintenance_confirm", content.name)
            }, (select) => { });
        }

        /// <summary>
        /// Verb takes effect only with UseShellExecute true, which this method sets. The working
        /// directory is the executable's own folder. Returns false when starting throws, for
        /// example when the elevation prompt is declined. Disposing the Process object does not end
        /// the started program.
        /// </summary>
        private bool ExeStart(string path, string argumnets)
        {
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = path;
                    process.StartInfo.Verb = "RunAs"; // 관리자 권한 실행
                    process.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.Arguments = argumnets;
                    var result = process.Start();
                    if (result)
                    {
                        _logger.LogInformation("[ExeStart Start]");
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "[ExeStart Start Error]");
                return false;
            }
        }

        /// <summary>
        /// Returns true at once if the tray dialog is already showing. Outside tray-start mode, or
        /// when launcherQuit is true, it quits immediately. Otherwise it asks the bridge service
        /// for its state and chooses between an information dialog, a confirmation, or stopping the
        /// service. Any exception quits the app and returns false.
        /// </summary>
        public async Task<bool> QuitApp(bool launcherQuit = false)
        {
            try
            {
                if (_windowControlHelper.IsTrayDialogFlag())
                {
                    return true;
                }

                _logger.LogInformation($"[QuitApp] _isStartupTray => {_isStartupTray} launcherQuit => {launcherQuit}");

                if (_isStartupTray)
                {
                    if (launcherQuit)
                    {
                        Electron.App.Quit();
                    }
                    else
                    {
                        var stateResult = _bridgeService.SendLauncherActionSync<ServiceStateRequestModel, ServiceStateResultModel>(new ServiceStateRequestModel());
                        var serviceState = stateResult.serviceState;

                        switch (serviceState)
                        {
                            // The message key is built from the enum name, for example
                            // "c_bridge_service_state_Registered". In these two states the
                            // launcher only informs the user and does not quit.
                            case ServiceState.NotRegistered:
                            case ServiceState.Registered:
                                {
                                    _windowControlHelper.SetTrayDialogFlag(true);

                                    await _windowControlHelper.ShowDialog(new Models.DialogDisplayInfo
                                    {
                                        title = _localizer.GetString("c_confirm"),
                                        message = _localizer.GetString($"c_bridge_service_state_{stateResult.serviceState}"),
                                        type = DialogType.Alert,
                                        level = DialogLevel.Info,
                                        parent = null,
                                        controlId = "tray_dialog",
                                    }, (select) => { }, true);
                                }
                                break;
                            // While the service is installing or updating, the user must confirm
                            // with OK before the service is stopped and the app quits. Any other
                            // answer leaves both running.
                            case ServiceState.InstallingUpdating:
                                {
                                    _windowControlHelper.SetTrayDialogFlag(true);

                                    await _windowControlHelper.ShowDialog(new Models.DialogDisplayInfo
                                    {
                                        title = _localizer.GetString("c_confirm"),
                                        message = _localizer.GetString($"c_bridge_service_state_{stateResult.serviceState}"),
                                        type = DialogType.Confirm,
                                        level = DialogLevel.Info,
                                        parent = null,
                                        controlId = "tray_dialog",
                                    }, (select) =>
                                    {
                                        if (DialogButtonSelect.Ok == select)
                                        {
                                            StopBridgeService();
                                        }
                                    }, true);
                                }
                                break;
                            // Every other state stops the service and quits without asking.
                            default:
                                {
                                    StopBridgeService();
                                }
                                break;
                        }
                    }
                }
                else
                {
                    Electron.App.Quit();
                }
            }
            catch (BsException bse)
            {
                _logger.LogError($"[QuitApp Error] {bse.ErrorCode}");
                Electron.App.Quit();
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError("[QuitApp Error] " + ex.Message);
                _logger.LogError(ex.StackTrace ?? "");
                Electron.App.Quit();
                return false;
            }
            return true;
        }

        /// <summary>
        /// The finally block quits Electron even when the stop request fails, so the launcher exits
        /// in either case.
        /// </summary>
        private void StopBridgeService()
        {
            try
            {
                var result = _bridgeService.SendLauncherActionSync(new LauncherActionBaseModel { launcher_action = LauncherAction.StopService });
            }
            catch (BsException bse)
            {
                _logger.LogError($"[StopBridgeService Error] {bse.ErrorCode}");
            }
            catch (Exception ex)
            {
                _logger.LogError("[StopBridgeService Error] " + ex.Message);
                _logger.LogError(ex.StackTrace ?? "");
            }
            finally
            {
                Electron.App.Quit();
            }
        }

        /// <summary>
        /// Ignored while the quit-confirm dialog is already showing. When notification settings are
        /// missing, or their dialog option is off, the launcher hides straight to the tray.
        /// Otherwise a checkbox confirm asks first, and only OK hides.
        /// </summary>
        public async Task HideApp()
        {
            if (_windowControlHelper.IsHideAppDialogFlag())
            {
                return;
            }

            var settings = _userSettingDataHelper.GetNotificationSettings();
            if (null != settings && settings.app_quit_dialog_display)
            {
                _windowControlHelper.SetHideAppDialogFlag(true);

                await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
                {
                    title = _localizer.GetString("c_confirm"),
                    message = _localizer.GetString("c_app_quit_confirm"),
                    type = DialogType.CheckBoxConfirm,
                    level = DialogLevel.Info,
                    parent = null,
                    controlId = "app_quit_dialog_display",
                }, (select) =>
                {
                    if (DialogButtonSelect.Ok == select)
                    {
                        _windowControlHelper.RootWindowClose();
                        SetAppStatus(AppStatus.TrayOnly);
                    }
                }, true);
            }
            else
            {
                _windowControlHelper.RootWindowClose();
                SetAppStatus(AppStatus.TrayOnly);
            }
        }

        /// <summary>
        /// Shows every window the window helper returns, hidden ones included.
        /// </summary>
        public void ShowApp()
        {
            foreach (var window in _windowControlHelper.GetWindows())
            {
                window.Show();
            }
        }

        /// <summary>
        /// Does nothing without a main window. If a command path is given and starts, completion is
        /// reported immediately. If there is no path or the start fails, a confirm dialog lets the
        /// user report completion anyway; OK runs that report on the thread pool.
        /// </summary>
        private async void InstallCommandError(string cuid, SendAppStartRequest command = null)
        {
            _logger.LogInformation("[InstallCommandError] cuid => " + cuid + " command => " + command?.exePath);
            var window = _windowControlHelper.GetWindow(WindowType.Main);
            if (null == window)
            {
                return;
            }

            if (null != command && !String.IsNullOrWhiteSpace(command.exePath))
            {
                bool result = ExeStart(command.exePath, command.arguments);

                _logger.LogInformation($"=== InstallCommandError => {result} exePath => {command.exePath} arguments => {command.arguments}");
                if (result)
                {
                    await InstallCommandErrorCompleted(cuid);
                    return;
                }
            }

            await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString("e_content_operetion_error_FailedInstallCommand"),
                type = DialogType.Confirm,
                level = DialogLevel.Info,
                parent = WindowType.Main,
                controlId = "install_command_error_dialog"
            }, (select) =>
            {
                if (DialogButtonSelect.Ok == select)
                {
                    var task = Task.Run(async () =>
                    {
                        await InstallCommandErrorCompleted(cuid);
                    });
                }
            }, true);
        }
        /// <summary>
        /// Reports completion only when a login code is stored for cuid; without one nothing is
        /// sent. Start parameters come from the settings helper, and bridge failures are only
        /// logged.
        /// </summary>
        private async Task InstallCommandErrorCompleted(string cuid)
        {
            string typename = "InstallCommandErrorCompleted";
            try
            {
                _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");

                var code = _userSettingDataHelper.GetContentLoginCode(cuid);
                if (null == code)
                {
                    return;
                }

                var result = await _bridgeService.SendLauncherAction<ContentLoginCcompletedRequestModel, LauncherActionResponseModel>(new ContentLoginCcompletedRequestModel()
                {
                    cuid = cuid,
                    code = code,
                    start_params = _userSettingDataHelper.GetContentStartParams(cuid),
                    isInstallCommandCcompleted = true
                });
            }
            catch (BsException bse)
            {
                _logger.LogError($"[InstallCommandError Error] {bse.ErrorCode}");
            }
            catch (Exception ex)
            {
                _logger.LogError("[InstallCommandError Error] " + ex.Message);
                _logger.LogError(ex.StackTrace ?? "");
            }
            finally
            {
                _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");
            }

        }

        /// <summary>
        /// Same flow as InstallCommandError, with the uninstall message and dialog id.
        /// </summary>
        private async void UninstallCommandError(string cuid, SendAppStartRequest command = null)
        {
            _logger.LogInformation("[UninstallCommandError] cuid => " + cuid + " command => " + command?.exePath);
            var window = _windowControlHelper.GetWindow(WindowType.Main);
            if (null == window)
            {
                return;
            }

            if (null != command && !String.IsNullOrWhiteSpace(command.exePath))
            {
                bool result = ExeStart(command.exePath, command.arguments);

                _logger.LogInformation($"=== UninstallCommandError => {result} exePath => {command.exePath} arguments => {command.arguments}");
                if (result)
                {
                    await UninstallCommandErrorCompleted(cuid);
                    return;
                }
            }

            await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString("e_content_operetion_error_FailedUnInstallCommand"),
                type = DialogType.Confirm,
                level = DialogLevel.Info,
                parent = WindowType.Main,
                controlId = "uninstall_command_error_dialog"
            }, (select) =>
            {
                if (DialogButtonSelect.Ok == select)
                {
                    var task = Task.Run(async () =>
                    {
                        await UninstallCommandErrorCompleted(cuid);
                    });
                }
            }, true);
        }
        /// <summary>
        /// Unlike the install path, no login code is needed. The request carries only cuid and the
        /// completion flag, and errors are only logged.
        /// </summary>
        private async Task UninstallCommandErrorCompleted(string cuid)
        {
            string typename = "UninstallCommandErrorCompleted";
            try
            {
                _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");

                var result = await _bridgeService.SendLauncherAction<ContentUninstallRequestModel, LauncherActionResponseModel>(new ContentUninstallRequestModel()
                {
                    cuid = cuid,
                    isUninstallCommandCompleted = true
                });
            }
            catch (BsException bse)
            {
                _logger.LogError($"[UninstallCommandErrorCompleted Error] {bse.ErrorCode}");
            }
            catch (Exception ex)
            {
                _logger.LogError("[UninstallCommandErrorCompleted Error] " + ex.Message);
                _logger.LogError(ex.StackTrace ?? "");
            }
            finally
            {
                _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");
            }
        }

        /// <summary>
        /// Records a content launch for the stored account. Returns null on failure, after an
        /// ApiException has gone through the common check, which can open maintenance or quit
        /// dialogs.
        /// </summary>
        private async Task<ContentExecuteLogResponseModel> RequestContentExecuteLogSave(String cuid, LanguageDefine language, bool from_shortcut)
        {
            string api_url = @"/api/content/execute/log/save";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

            try
            {
                var accId = _userSettingDataHelper.GetAccId();
                return await _protocolRequester.Request<ContentExecuteLogRequestModel, ContentExecuteLogResponseModel>(api_url, new ContentExecuteLogRequestModel()
                {
                    acc_id = accId,
                    content_unique_id = cuid,
                    language = language,
                    from_shortcut = from_shortcut
                });
            }
            catch (ApiException api_exp)
            {
                await CommonCheckApiException(api_exp);
                return null;
            }
            catch (System.Exception ex)
            {
                this._logger.LogError("[API(" + api_url + ") Error] => " + ex.Message);
                this._logger.LogError(ex.StackTrace);
                return null;
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }
    }
}
