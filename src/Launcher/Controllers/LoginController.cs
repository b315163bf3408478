/*
 * Runs the launcher's login window from the first server call to the hand-off to the main window.
 * Index clears old login data, asks the server for a login access URL and, only when one is
 * returned, registers UI event handlers that poll the login state, resend or check an emailed auth
 * code, or restart the login. The server state picks one of three paths: an error dialog, the
 * auth-code entry screen, or LauncherLogin. LauncherLogin loads or creates the account's settings,
 * connects the signal hub, sends a login action over the pipe and swaps the login window for the
 * main window. The pending account id kept by the user settings helper links these steps:
 * CheckLoginState stores it, CheckAuthCode, ResendAuthCode and LauncherLogin read it, and
 * LauncherLogin or back_login clears it. Replies to the page go over Electron IPC, and failures
 * appear as error dialogs that by default close the root window.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Commons.Client;
using Lanrafen.Commons;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;

namespace Launcher.Controllers
{
    public class LoginController : LanrafenController<LoginController>
    {
        /// <summary>
        /// Localization key for the generic login failure text, used directly and also as the
        /// fallback key given to GetErrorMsg.
        /// </summary>
        private readonly string _login_default_error_key = "e_error_code_LoginFailed";
        /// <summary>
        /// Used only by LauncherLogin to open the general hub connection and report the online
        /// state.
        /// </summary>
        private ISignalControlHelper _signal;
        /// <summary>
        /// Read only to set debug_user when the host runs in the Development or Local environment.
        /// </summary>
        private IWebHostEnvironment _environment;

        public LoginController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            IProtocolRequester pReq,
            ILogger<LoginController> logger,
            IBridgeServiceCommunicator communicator,
            ISignalControlHelper signal,
            IWebHostEnvironment environment,
            ISocialDataHelper social,
            IAppHelper appHelper)
            : base(localizer, usHelper, wHelper, pReq, communicator, logger, social, appHelper)
        {
            _logger = logger;
            _signal = signal;
            _environment = environment;
        }

        /// <summary>
        /// Builds the login view, which always renders. The iframe URL is left null when no access
        /// URL could be obtained, and in that case no UI handlers are registered.
        /// </summary>
        public async Task<IActionResult> Index()
        {
            // Each visit to the login page starts from cleared login data, before any server call
            // is made.
            _appHelper.ClearLoginData();
            ViewBag.authCodeConfirm = true;
            ViewBag.isLanrafenLogin = true;
            var model = await RequestGetAccessUrl();
            if (model != null)
            {
                // Applies the server-supplied cache_clear_date before the iframe URL is handed to
                // the view.
                await _appHelper.CrearCache(model.cache_clear_date);
                ViewBag.LoginIframeUrl = model.access_url;
                // This local is captured by the handlers below. back_login reassigns it, so
                // get_login_state events that fire after a restart check the new token rather than
                // the first one.
                var token = model.access_token;
                // Runs the state check on the thread pool and returns at once, so the UI event is
                // not blocked by the server round trip.
                OnUiEvent("get_login_state", (args) =>
                {
                    _ = Task.Run(async () =>
                    {
                        await CheckLoginState(token);
                    });
                });
                // Asks for confirmation first. Only the Ok button starts a resend in the
                // background, and any other choice does nothing.
                OnUiEvent("resend_authcode_request", async (args) =>
                {
                    await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
                    {
                        title = _localizer.GetString("c_confirm"),
                        message = _localizer.GetString("c_resend_authcode_confirm"),
                        type = DialogType.Confirm,
                        level = DialogLevel.Info,
                        parent = WindowType.Login,
                    },
                    (DialogButtonSelect select) =>
                    {
                        switch (select)
                        {
                            case DialogButtonSelect.Ok:
                                _ = Task.Run(async () =>
                                {
                                    await ResendAuthCode();
                                });
                                break;
                        }
                    }, true);
                });
                OnUiEvent("check_authcode", async (args) =>
                {
                    // The event argument is cast directly to string. Empty or whitespace input is
                    // rejected on the page without calling the server.
                    var inputAuthCode = (string)args;
                    if (string.IsNullOrWhiteSpace(inputAuthCode))
                    {
                        var checkResultMsg = _localizer.GetString("e_authcode_empty");
                        SendAuthCodeCheckResult(false, checkResultMsg);
                    }
                    else
                    {
                        // A successful check continues straight into LauncherLogin, which uses the
                        // pending account id stored by CheckLoginState.
                        if (await CheckAuthCode(inputAuthCode))
                        {
                            await LauncherLogin();
                        }
                    }
                });
                // Restarts the login with auto-login forced off. On failure RequestGetAccessUrl
                // has already shown an error dialog, so the handler just returns.
                OnUiEvent("back_login", async (args) =>
                {
                    var reModel = await RequestGetAccessUrl(true);
                    if (reModel == null)
                    {
                        return;
                    }

                    // Replaces the captured token, so later get_login_state events poll with the
                    // new session.
                    token = reModel.access_token;
                    // Drops the account that was waiting for an auth code, then tells the page to
                    // hide the code screen and load the new URL.
                    _userSettingDataHelper.SetPendingAuthenticationAccId(null);
                    SendIpcLoginWindow(
                        "hide_authcode_confirm",
                        reModel.access_url
                    );
                });
            }
            else
            {
                // No handlers exist in this branch. The error dialog has already been raised
                // inside RequestGetAccessUrl.
                ViewBag.LoginIframeUrl = null;
            }

            var viewModel = new BaseLayoutModel();
            return View(viewModel);
        }

        /// <summary>
        /// Returns the access URL response, or null after showing an error dialog on any failure.
        /// reLogin=true sends auto_login=false whatever the saved setting is. A missing device id
        /// fails before the server is contacted.
        /// </summary>
        private async Task<GetAccessUrlResponseModel> RequestGetAccessUrl(bool reLogin = false)
        {
            string api_url = "/api/login/url";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

                var device_id = _userSettingDataHelper.GetDeviceId();
                if (string.IsNullOrWhiteSpace(device_id))
                {
                    await ShowLoginError(_localizer.GetString("e_error_code_Error"), true);
                    return null;
                }

                // For example, a Local environment sends debug_user=true even though it is not
                // Development.
                var isDebug = _environment.IsDevelopment() || _environment.IsLocal();
                var autoLogin = _userSettingDataHelper.GetSettingsAutoLogin();
                if (reLogin)
                {
                    autoLogin = false;
                }

                var reqModel = new GetAccessUrlRequestModel
                {
                    device_id = device_id,
                    debug_user = isDebug,
                    auto_login = autoLogin,
                };
                var responseModel = await _protocolRequester.Request<GetAccessUrlRequestModel, GetAccessUrlResponseModel>(api_url, reqModel);
                _logger.LogDebug("[API] " + api_url + " : " + responseModel.access_url);

                // The tray is started only after a successful response, because every failure path
                // returns before reaching this call.
                _appHelper.StartupTray();

                return responseModel;
            }
            catch (ApiException ae)
            {
                // The login-specific dialog appears only when the common check returns true.
                // Either way the method returns null.
                var common = await CommonCheckApiExceptionAsync(ae);
                if (common)
                {
                    var err = GetErrorMsg(ae.Message, defaultMsgKey: _login_default_error_key);
                    await ShowLoginError(err);
                }

                return null;
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
                var err = _localizer.GetString(_login_default_error_key);
                await ShowLoginError(err);
                return null;
            }
            finally
            {
                // Runs on success and on every failure path, so each start marker in the log gets
                // a matching end marker.
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// Turns the server login state into either an error message or the next step. An empty
        /// errorMsg means continue. Failures stop before the pending account id is stored.
        /// </summary>
        private async Task CheckLoginState(string accessToken)
        {
            string errorMsg = string.Empty;
            GetLoginStateResponseModel response = null;
            try
            {
                // LOGIN ステータスをチェックする
                response = await GetLoginState(accessToken);

                // ログインエラーチェック
                if (response.login_state == LoginState.SuspensionPenalty)
                {
                    // アカウント ペナルティあり（期間）
                    var penaltyDate = TimeUtility.ParseDate(response.penalty_date, false);
                    // Formats the penalty end as a 24-hour year/month/day hour:minute string,
                    // which is inserted into the localized message.
                    var penaltyDateStr = TimeUtility.FormatString(penaltyDate, "yyyy/MM/dd HH:mm");
                    errorMsg = _localizer.GetString("e_account_limit", penaltyDateStr);
                }
                else if (response.login_state == LoginState.SuspensionPenaltyIndefinitely)
                {
                    // アカウント ペナルティあり（無期限）
                    errorMsg = _localizer.GetString("e_account_limit_indefinitely");
                }
                else if (response.login_state == LoginState.AuthenticationFailure)
                {
                    // When the server also asks for an auth code, AuthenticationFailure is not
                    // treated as an error, and the flow falls through to the code entry screen.
                    if (!response.check_auth_code)
                    {
                        // 認証失敗
                        errorMsg = _localizer.GetString(_login_default_error_key);
                    }
                }
            }
            catch (ApiException ae)
            {
                var common = await CommonCheckApiExceptionAsync(ae);
                if (!common)
                {
                    // When the common check returns false, the method ends silently: no dialog is
                    // shown and no account id is stored.
                    return;
                }

                errorMsg = GetErrorMsg(ae.Message, defaultMsgKey: _login_default_error_key);
            }
            catch (Exception)
            {
                errorMsg = _localizer.GetString(_login_default_error_key);
            }

            // Any message set above ends the flow here. This also covers the exception paths in
            // which response is still null, so the code below never runs with a null response.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                await ShowLoginError(errorMsg);
                return;
            }

            // 認証要求の AccId を保存しておく
            _userSettingDataHelper.SetPendingAuthenticationAccId(response.acc_id);

            // check_auth_code decides between the code entry screen and finishing the login
            // directly.
            if (response.check_auth_code)
            {
                if (response.mail_address == null)
                {
                    // A null mail address is replaced with an empty string so the page always
                    // receives a string.
                    response.mail_address = "";
                }

                SendIpcLoginWindow("show_authcode_confirm", response.mail_address);
            }
            else
            {
                await LauncherLogin();
            }
        }

        /// <summary>
        /// Completes the login for the pending account id. Progress moves through
        /// ServerAuthenticated, LoadUserSettingData, SignalConnected and Completed in that order,
        /// and a failure leaves it at the last stage reached.
        /// </summary>
        private async Task LauncherLogin()
        {
            _userSettingDataHelper.SetLoginProggress(LauncherLoginProgress.ServerAuthenticated);

            var accid = _userSettingDataHelper.GetPendingAuthenticationAccId();

            try
            {
                // ユーザー環境の読み込みと保存
                if (!_userSettingDataHelper.LoadSettingFileByAccId(accid))
                {
                    // ユーザー環境が未作成だった場合
                    var lang = _userSettingDataHelper.GetLanguage(true).Value;
                    var settings = new UserSettingModel()
                    {
                        Language = lang,
                    };
                    _userSettingDataHelper.CreateUserSettings(accid, settings);
                }
                _userSettingDataHelper.SetLoginProggress(LauncherLoginProgress.LoadUserSettingData);

                // The pending id is cleared only after the settings are loaded. An exception
                // thrown before this line leaves it set.
                _userSettingDataHelper.SetPendingAuthenticationAccId(null);
            }
            catch (BsException be)
            {
                await CommonCheckBsExceptionAsync(be);
                return;
            }
            catch (Exception e)
            {
                OutputErrorException("Load UserSettingData", e, true);
                var msg = _localizer.GetString("e_login_error_AccessUrlFailure");
                await ShowLoginError(msg, true);
                return;
            }

            // Environment information is sent on the thread pool while the signal and pipe steps
            // run. The login does not await it, and its outcome does not affect the login.
            var taskLauncherEnv = Task.Run(SendLauncherEnvironmentalInformation);

            try
            {
                // コミュニティサーバーに認証後の情報を送信
                _signal.CreateConnection(HubType.general, AppSettings.Values[AppSettings.ConnectionStringsSignal]);
                // SignalSendMaintenance is handed to LoginCompleted after the general hub
                // connection has been created.
                _socialDataHelper.LoginCompleted(_appHelper.SignalSendMaintenance);
                // Reports this account as Online on the general hub, after the connection has been
                // created.
                _signal.Send(HubType.general, GeneralServerHubMethod.SendLoginState, accid, CommunityState.Online.ToString());
                _userSettingDataHelper.SetLoginProggress(LauncherLoginProgress.SignalConnected);

                // ログインIPCを送り、環境をセットアップ
                _pipe.SendLauncherActionSync(new LoginRequestModel()
                {
                    launcher_action = LauncherAction.Login,
                    acc_id = accid,
                });
                // Completed is recorded only after the synchronous pipe login action returns, and
                // before any window changes.
                _userSettingDataHelper.SetLoginProggress(LauncherLoginProgress.Completed);

                // メイン画面を表示する
                var window = await _windowControlHelper.CreateMainWindow("");
                // The login window is closed only after the main window has been created.
                await _windowControlHelper.CloseWindow(WindowType.Login);
            }
            catch (BsException be)
            {
                await CommonCheckBsExceptionAsync(be);
            }
            catch (Exception e)
            {
                OutputErrorException("CheckLoginState", e, true);
                await ShowLoginError(_localizer.GetString("e_error_code_Error"), true);
            }
        }

        /// <summary>
        /// Sends the token to the state endpoint and rethrows every exception unchanged.
        /// CheckLoginState does the mapping to messages, and this method adds only the start and
        /// end log lines.
        /// </summary>
        private async Task<GetLoginStateResponseModel> GetLoginState(string token)
        {
            string api_url = "/api/login/state";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                var reqModel = new GetLoginStateRequestModel { access_token = token };
                return await _protocolRequester.Request<GetLoginStateRequestModel, GetLoginStateResponseModel>(api_url, reqModel);
            }
            catch (ApiException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// Returns true only when the server accepts the code, after first telling the page it
        /// succeeded. A wrong code leaves input enabled. An expired code or too many attempts
        /// disables input. Other API errors show a dialog that closes the root window.
        /// </summary>
        private async Task<bool> CheckAuthCode(string inputAuthCode)
        {
            string api_url = "/api/login/authcode/check";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

                var accId = _userSettingDataHelper.GetPendingAuthenticationAccId();
                var deviceId = _userSettingDataHelper.GetDeviceId();

                var reqModel = new CheckAuthCodeRequestModel()
                {
                    acc_id = accId,
                    device_id = deviceId,
                    auth_code = inputAuthCode,
                };
                var responseModel = await _protocolRequester.Request<CheckAuthCodeRequestModel, CheckAuthCodeResponseModel>(api_url, reqModel);
                SendAuthCodeCheckResult(true);
                return true;
            }
            catch (ApiException ae)
            {
                var common = await CommonCheckApiExceptionAsync(ae);
                // The message is built before the common check, but it is used only when that
                // check returns true.
                var err = GetErrorMsg(ae.Message, defaultMsgKey: "e_error_authcode");
                if (!common)
                {
                    return false;
                }

                if (ae.ErrorCode == ErrorCode.NotMatchLoginAuthCode)
                {
                    SendAuthCodeCheckResult(false, err);
                }
                else if (ae.ErrorCode == ErrorCode.ExpiredLoginAuthCode || ae.ErrorCode == ErrorCode.CountOverLoginAuthCode)
                {
                    SendAuthCodeCheckResult(false, err, true);
                }
                else
                {
                    await ShowLoginError(err);
                }
            }
            catch (Exception e)
            {
                // A non-API failure is reported on the page with a generic message, and input
                // stays enabled, instead of a dialog being shown.
                OutputErrorException("API(" + api_url + ")", e, true);
                var msg = _localizer.GetString("e_error_code_Error");
                SendAuthCodeCheckResult(false, msg);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            // Every failure path reaches this line, because no catch block returns true.
            return false;
        }

        /// <summary>
        /// Serializes the result to JSON and sends it on the check_authcode_result channel. By
        /// default the message is empty and input stays enabled.
        /// </summary>
        private void SendAuthCodeCheckResult(bool isSuccess, string message = "", bool inputDisabled = false)
        {
            var checkResult = new ViewResultCheckAuthCode()
            {
                isSuccess = isSuccess,
                message = message,
                inputDisabled = inputDisabled,
            };
            SendIpcLoginWindow("check_authcode_result", checkResult.ToJson());
        }

        /// <summary>
        /// Asks the server to email the auth code again for the pending account and device. The
        /// discard in the resend handler drops the boolean result.
        /// </summary>
        private async Task<bool> ResendAuthCode()
        {
            string api_url = "/api/login/authcode/sendmail";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

                var accId = _userSettingDataHelper.GetPendingAuthenticationAccId();
                var deviceId = _userSettingDataHelper.GetDeviceId();

                var reqModel = new SendMailAuthCodeRequestModel()
                {
                    acc_id = accId,
                    device_id = deviceId,
                };
                var responseModel = await _protocolRequester.Request<SendMailAuthCodeRequestModel, SendMailAuthCodeResponseModel>(api_url, reqModel);
                return true;
            }
            catch (ApiException ae)
            {
                var common = await CommonCheckApiExceptionAsync(ae);
                if (!common)
                {
                    return false;
                }
                string message;
                if (ae.ErrorCode == ErrorCode.ExpiredLoginAuthCode)
                {
                    // An expired code gets its own message key instead of the exception message.
                    message = GetErrorMsg("ExpiredLoginAuthCode_sendmail", defaultMsgKey: "e_error_code_Error");
                }
                else
                {
                    message = GetErrorMsg(ae.Message, defaultMsgKey: "e_error_code_Error");
                }
                // Every error code except SendMailFailed closes the root window when the dialog is
                // confirmed. A failed mail send leaves the login window open for another try.
                await ShowLoginError(message, ae.ErrorCode != ErrorCode.SendMailFailed);
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
                var msg = _localizer.GetString("e_error_code_Error");
                // Unexpected failures show a dialog that leaves the window open.
                await ShowLoginError(msg, false);
            }
            finally
            {
                // Sends a success result on every path, failures included, so the page gets a
                // check_authcode_result after each resend attempt.
                SendAuthCodeCheckResult(true);

                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// Shows an error alert parented to the login window. With rootWindowClose, pressing Ok
        /// closes the root window. Otherwise the dialog callback does nothing.
        /// </summary>
        private async Task ShowLoginError(string msg, bool rootWindowClose = true)
        {
            var opt = new DialogDisplayInfo
            {
                level = DialogLevel.Error,
                type = DialogType.Alert,
                parent = WindowType.Login,
                title = _localizer["e_error_title"],
                message = msg,
            };
            if (rootWindowClose)
            {
                await _windowControlHelper.ShowDialog(opt, (select) =>
                {
                    switch (select)
                    {
                        case DialogButtonSelect.Ok:
                            _windowControlHelper.RootWindowClose();
                            break;
                    }
                }, true);
            }
            else
            {
                await _windowControlHelper.ShowDialog(opt, (select) =>
                {
                    return;
                }, true);
            }
        }

        /// <summary>
        /// Gathers login-time environment data in five independent try blocks, so one failing probe
        /// does not stop the others. The payload is sent if at least one block succeeds. For
        /// example, if the OS and memory probes throw, the counter ends at 3 and the model is sent
        /// with those two fields unset.
        /// </summary>
        private async Task SendLauncherEnvironmentalInformation()
        {
            var model = new LauncherLoginLogRequestModel();
            int successConut = 0;

            try
            {
                // Uses GetAccId rather than the pending id, which LauncherLogin has already
                // cleared before starting this task.
                model.acc_id = _userSettingDataHelper.GetAccId();
                // If the browser lookup throws, device_id is never set, although acc_id was
                // already assigned.
                model.browser = WinEnvironmentalInformation.GetDefaultBrowser();
                model.device_id = _userSettingDataHelper.GetDeviceId();
                successConut++;
            }
            catch (Exception ex)
            {
                OutputErrorException("GetLauncherEnvironmentalInformation(browser)", ex, false);
            }

            try
            {
                model.OS = WinEnvironmentalInformation.GetOSName();
                successConut++;
            }
            catch (Exception ex)
            {
                OutputErrorException("GetLauncherEnvironmentalInformation(OS)", ex, false);
            }

            try
            {
                model.memory = WinEnvironmentalInformation.GetMemoryGB();
                successConut++;
            }
            catch (Exception ex)
            {
                OutputErrorException("GetLauncherEnvironmentalInformation(memory)", ex, false);
            }

            try
            {
                model.processor = WinEnvironmentalInformation.GetProcessorName();
                successConut++;
            }
            catch (Exception ex)
            {
                OutputErrorException("GetLauncherEnvironmentalInformation(processor)", ex, false);
            }

            try
            {
                model.graphic_board = WinEnvironmentalInformation.GetGraphicBoardName();
                successConut++;
            }
            catch (Exception ex)
            {
                OutputErrorException("GetLauncherEnvironmentalInformation(graphic_board)", ex, false);
            }

            if (successConut > 0)
            {
                _logger.LogDebug($"[GetLauncherEnvironmentalInformation] data => {model.ToJson()}");
                await SnedLauncherLoginLog(model);
            }
            else
            {
                _logger.LogDebug($"[GetLauncherEnvironmentalInformation Error] Data could not be acquired.");
            }
        }

        /// <summary>
        /// Posts the environment log. The response is discarded and errors are only logged, with no
        /// dialog, so this call cannot interrupt the login.
        /// </summary>
        private async Task SnedLauncherLoginLog(LauncherLoginLogRequestModel model)
        {
            var api_url = "/api/login/log/save";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                var response = await _protocolRequester.Request<LauncherLoginLogRequestModel, LauncherLoginLogResponseModel>(api_url, model);
            }
            catch (ApiException ae)
            {
                var common = await CommonCheckApiExceptionAsync(ae);
                if (!common)
                {
                    return;
                }

                // Reached only when the common check returns true. In that case the API error
                // message is logged.
                _logger.LogError($"[API({api_url}) Error] ErrorCode:" + ae.Message);
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// Sends msg on the named channel to the login window's renderer. The message is silently
        /// dropped once the login window no longer exists.
        /// </summary>
        private void SendIpcLoginWindow(string cannel, string msg)
        {
            var window = _windowControlHelper.GetWindow(WindowType.Login);
            if (window != null)
            {
                ElectronNET.API.Electron.IpcMain.Send(window, cannel, msg);
            }
        }
    }
}
