/*
 * Runs the sub window in which the user logs in to one content item, identified by cuid. Index
 * first asks the server API for an access URL. On success it passes that URL to the login view
 * through ViewBag and registers a UI event handler that receives the login result as JSON. On
 * failure it closes the window and answers BadRequest. The handler checks the result, saves a
 * login log through the API, then passes the cuid and code to the bridge service and closes the
 * window when that succeeds; every other failure ends in an error dialog whose dismissal closes
 * the window.
 */
using System;
using System.Threading.Tasks;
using ElectronNET.API;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;

using LanguageDefine = Lanrafen.Commons.Defines.LanguageDefine;

namespace Launcher.Controllers
{
    public class ContentLoginController : LanrafenController<ContentLoginController>
    {
        private ISignalControlHelper _signal;
        private IWebHostEnvironment _environment;
        /// <summary>
        /// Every window close and every error dialog in this controller refers to this one window
        /// type, so the login page, its dialogs and the close calls all target the same sub window.
        /// </summary>
        private static readonly WindowType _contentLoginWindowType = WindowType.Sub;

        /// <summary>
        /// Localization key for the generic login failure text; it is also handed to GetErrorMsg
        /// alongside a specific error code.
        /// </summary>
        private readonly string _login_default_error_key = "e_error_code_LoginFailed";

        public ContentLoginController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            IProtocolRequester pReq,
            ILogger<ContentLoginController> logger,
            IBridgeServiceCommunicator communicator,
            ISignalControlHelper signal,
            ISocialDataHelper social,
            IWebHostEnvironment environment,
            IAppHelper appHelper
        )
            : base(localizer, usHelper, wHelper, pReq, communicator, logger, social, appHelper)
        {
            _logger = logger;
            _signal = signal;
            _environment = environment;
        }

        public async Task<IActionResult> Index(string cuid)
        {
            ViewBag.authCodeConfirm = false;
            ViewBag.isLanrafenLogin = false;

            // APIを実行して、access_urlを取得する
            var ret = await this.GetContentAccessUrl(cuid);
            // GetContentAccessUrl returns null for maintenance and for every caught failure, so in
            // all those cases the login page is not rendered.
            if (ret != null)
            {
                ViewBag.LoginIframeUrl = ret.access_url;

                // The handler is registered on each call of Index and captures this call's cuid,
                // which the check further down compares against.
                OnUiEvent("get_content_login_state", async (args) =>
                {
                    _logger.LogDebug($"[get_content_login_state] result => {args}");
                    string showMsg = null;
                    try
                    {
                        // A cast or JSON parse failure here falls to the catch block and shows the
                        // generic login error.
                        string jsonSt = (string)args;
                        GetContentLoginStateResponseModel response = JsonUtility.ToObj<GetContentLoginStateResponseModel>(jsonSt);

                        // An authentication failure closes the window silently, with no dialog,
                        // before error_code is looked at.
                        if(response.login_state == Lanrafen.Commons.Models.LoginState.AuthenticationFailure)
                        {
                            await _windowControlHelper.CloseWindow(_contentLoginWindowType);
                            return;
                        }

                        if (response.error_code != GetContentLoginStateResponseModel.LoginErrorCode.None)
                        {
                            // The error is looked up by the enum member's name: a member named X
                            // is passed as the string "X".
                            showMsg = GetErrorMsg(response.error_code.ToString(), null, _login_default_error_key);
                        }

                        // An empty or whitespace message counts as no error, so processing goes on
                        // to the cuid check.
                        if (!string.IsNullOrWhiteSpace(showMsg))
                        {
                            await ShowLoginError(showMsg);
                            return;
                        }

                        // A result whose cuid differs from the one this page was opened for is
                        // dropped: no log, no bridge request, no dialog, and the window stays
                        // open.
                        if (response.cuid != cuid)
                        {
                            return;
                        }

                        // The login log is saved before the completion request.
                        // SendLogContentLogin catches its own exceptions, so a failed log does not
                        // stop the login.
                        await this.SendLogContentLogin(response.cuid);

                        // The window closes only when the bridge request returns true. A false
                        // result falls through to the generic error dialog below.
                        if (await this.BsContentLoginCcompletedRequest(response.cuid, response.code))
                        {
                            _logger.LogDebug("[CONTENT LOGIN] success cuid => " + cuid);
                            await _windowControlHelper.CloseWindow(_contentLoginWindowType);
                            return;
                        }

                        showMsg = _localizer.GetString(_login_default_error_key);
                        await ShowLoginError(showMsg);
                    }
                    catch (Exception e)
                    {
                        // Any exception in parsing or in the steps above ends in the generic login
                        // error dialog.
                        this.OutputErrorException("get_content_login_state", e);
                        showMsg = _localizer.GetString(_login_default_error_key);
                        await ShowLoginError(showMsg);
                    }
                });
            }
            else
            {
                // Closing here keeps an empty login window from staying open when no access URL
                // was obtained.
                await _windowControlHelper.CloseWindow(_contentLoginWindowType);
                ViewBag.LoginIframeUrl = null;
                return BadRequest();
            }

            BaseLayoutModel model = new BaseLayoutModel();
            model.HeaderBackGroundColor = LauncherDefaultColor.BackgroundColor;
            model.HeaderFontColor = LauncherDefaultColor.FontColor;
            model.window = _contentLoginWindowType;
            return View("Views/Login/Index.cshtml", model);
        }

        /// <summary>
        /// BridgeService(WIN)にコンテンツログイン完了リクエストを送信
        /// </summary>
        /// <param name="cuid">コンテンツID</param>
        /// <param name="code">アクセスコード</param>
        /// <returns></returns>
        private async Task<bool> BsContentLoginCcompletedRequest(string cuid, string code)
        {
            string typename = "ContentLoginCcompletedRequestModel";
            _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");
            try
            {
                // The code is stored in user settings before the request is sent, so it stays
                // stored even when the bridge request then fails.
                this._userSettingDataHelper.SetContentLoginCode(cuid, code);
                // The start parameters saved for this cuid travel with the code. Success is
                // decided only by whether this call throws; the response itself is not checked.
                var res = await _pipe.SendLauncherAction<ContentLoginCcompletedRequestModel, LauncherActionResponseModel>(new ContentLoginCcompletedRequestModel()
                {
                    cuid = cuid,
                    code = code,
                    start_params = this._userSettingDataHelper.GetContentStartParams(cuid)
                });
                return true;
            }
            catch (BsException be)
            {
                // Bridge service exceptions go to the shared check, and other exceptions are only
                // logged; both paths return false.
                await this.CommonCheckBsExceptionAsync(be);
            }
            catch (Exception e)
            {
                this.OutputErrorException("BridgeService(" + typename + ")", e, false);
            }
            finally
            {
                _logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// API アクセス
        /// <para />
        /// コンテンツアクセスURL取得
        /// </summary>
        /// <param name="cuid">コンテンツID</param>
        /// <returns>取得できたアクセスURL 失敗時はnull</returns>
        private async Task<GetContentAccessUrlResponseModel> GetContentAccessUrl(string cuid)
        {
            string api_url = "/api/content/login/url";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                var response = await _protocolRequester.Request<GetContentAccessUrlRequestModel, GetContentAccessUrlResponseModel>(api_url, new GetContentAccessUrlRequestModel()
                {
                    acc_id = this._userSettingDataHelper.GetAccId(),
                    cuid = cuid,
                    auto_login = this._userSettingDataHelper.GetSettingsAutoLogin()
                });
                _logger.LogDebug($"[API] {api_url} url => {response.access_url} is_maintenance => {response.is_maintenance}");

                // During maintenance, a maintenance dialog for the content is shown and null is
                // returned, so Index closes the login window.
                if (response.is_maintenance)
                {
                    await this._appHelper.ShowContentMaintenaceDialog(cuid);
                    return null;
                }

                return response;
            }
            catch (ApiException ae)
            {
                // When the shared check returns false, null is returned with no further dialog.
                // Otherwise the API message is mapped to text, with the default login key passed
                // along, and shown.
                var checkRet = await this.CommonCheckApiExceptionAsync(ae);

                if (!checkRet)
                {
                    return null;
                }

                string errMsg = this.GetErrorMsg(ae.Message, null, _login_default_error_key);
                await this.ShowLoginError(errMsg);
                return null;
            }
            catch (Exception e)
            {
                this.OutputErrorException("API(" + api_url + ")", e);
                // A non-API failure shows a dedicated access URL message instead of the generic
                // login error.
                await this.ShowLoginError(_localizer.GetString("e_login_error_AccessUrlFailure"));
                return null;
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }
        /// <summary>
        /// Saves a server-side log of the content login. Errors are only logged, never shown or
        /// rethrown, so Index always goes on to the bridge request.
        /// </summary>
        private async Task SendLogContentLogin(string cuid)
        {
            string api_url = "/api/content/login/log/save";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                string accId = this._userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<ContentLoginLogRequestModel, ContentLoginLogResponseModel>(api_url, new ContentLoginLogRequestModel()
                {
                    content_unique_id = cuid,
                    acc_id = accId
                });
                _logger.LogDebug("[API] " + api_url + " success");
            }
            catch (ApiException ae)
            {

                // The shared check runs first; when it returns false, the method ends without
                // writing its own error log entry.
                var checkRet = await this.CommonCheckApiExceptionAsync(ae);

                if (!checkRet)
                {
                    return;
                }

                _logger.LogError("[API(" + api_url + ") Error] ErrorCode:" + ae.Message);

                return;
            }
            catch (Exception e)
            {
                this.OutputErrorException("API(" + api_url + ")", e);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// Shows an error alert parented to the login sub window. Whichever button is chosen, the
        /// callback closes that window.
        /// </summary>
        private async Task ShowLoginError(string msg)
        {
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
            {
                level = DialogLevel.Error,
                type = DialogType.Alert,
                parent = _contentLoginWindowType,
                title = _localizer.GetString("e_error_title"),
                message = msg
            }, (DialogButtonSelect select) =>
            {
                // The close runs on a separate task and is not awaited, so the dialog callback
                // returns at once.
                _ = Task.Run(() => { return _windowControlHelper.CloseWindow(_contentLoginWindowType); });
                return;
            }, false);
        }
    }
}
