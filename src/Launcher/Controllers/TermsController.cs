/*
 * Serves the chat and content terms-of-use pages in the launcher's sub window and handles the
 * agree events those pages send over IPC. Chat registers a handler that logs the agreement to the
 * API and then opens or focuses the social window. Content fetches the content's terms from the
 * API, stores them through the user settings helper and renders them through ContentNext. Its
 * agree handler saves the date and logs the agreement, then either loads the next terms or gets an
 * auth code and hands it to the bridge service. Failures are logged or shown in an error dialog
 * that closes the sub window.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Web;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.Win32;

using ElectronNET.API;
using ElectronNET.API.Entities;

using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.ViewModels;
using Lanrafen.Launcher.Resources;

using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Defines;
using BsNmp = Lanrafen.Commons.NamedPipe.Models;

namespace Launcher.Controllers
{
    /// <summary>
    /// 利用規約 用のコントローラ
    /// </summary>
    public class TermsController : LanrafenController<TermsController>
    {

       /// <summary>
       /// Kept from the constructor; the same instance is also passed to the base class.
       /// </summary>
       private IBridgeServiceCommunicator _communicator;

        public TermsController(

            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            IProtocolRequester pReq,
            ILogger<TermsController> logger,
            IBridgeServiceCommunicator communicator,
            IAppHelper appHelper
        )
            : base(localizer, usHelper, wHelper, pReq, communicator, logger, null, appHelper)
        {
            _logger = logger;
            _communicator = communicator;
            return;
        }

        #region クライアント利用規約

        /// <summary>
        /// チャット利用規約 の表示
        /// </summary>
        /// <returns>表示HTML</returns>
        public IActionResult Chat()
        {
            var model = new BaseLayoutModel();
            // The chat terms page is rendered without the shared header.
            model.useHeader = false;

            // IPC: チャット利用規約同意
            OnUiEvent("chat_trems_agree", async (args) =>
            {
                // The log call runs first because a successful call clears the required-chat-terms
                // flag that _ShowSocialWindow checks; if the log API fails, the flag stays set and
                // the social window is not opened, but the sub window still closes.
                await _SendLogChatAgree();
                await _ShowSocialWindow();
                return;
            });
            return View(model);
        }

        #endregion
        /// <summary>
        /// 【コンテンツ】利用規約[kLanrafen/ContentTerms]
        /// </summary>
        /// <param name="cuid">ローンチャー管理用ID</param>
        /// <returns>表示HTML</returns>
        public async Task<IActionResult> Content(string cuid, bool confirm_btn = true)
        {
            // A null result means maintenance or a failed request, and any dialog has already been
            // shown inside GetContentTerms; the sub window is then closed and BadRequest is
            // returned.
            var result = await this.GetContentTerms(cuid);
            if (result == null)
            {
                await _windowControlHelper.CloseWindow(WindowType.Sub);
                return BadRequest();
            }


            // IPC: コンテンツ利用規約同意
            OnUiEvent("content_agree", async (args) =>
            {
                // The page sends its result as a JSON string carrying cuid, terms_id and
                // nextTerms, and these values drive the rest of the handler.
                var model = JsonUtility.ToObj<TermsContentResultModel>((string)(args));

                // 同意日時をローカルファイルに保存する
                try
                {
                    // A failure to store the agree date is only logged, so the agree log and the
                    // game start still go ahead.
                    _userSettingDataHelper.SetContentAgreeDate(model.cuid, model.terms_id);
                }
                catch (Exception e)
                {
                    OutputErrorException("content_agree", e, true);
                }

                // SendLogContentAgree handles its own errors, so the flow continues even if the
                // log is not saved.
                await this.SendLogContentAgree(model.cuid, model.terms_id);

                // When nextTerms is true, more terms remain for this content, so the sub window
                // navigates to ContentNext instead of starting the game.
                if (model.nextTerms)
                {
                    // 次の利用規約に切り替え
                    var url = _windowControlHelper.GetRootUrl($"Terms/ContentNext?cuid={model.cuid}");
                    // If the sub window no longer exists, the navigation is skipped without any
                    // message.
                    var window = _windowControlHelper.GetWindow(WindowType.Sub);
                    if (window != null)
                    {
                        window.LoadURL(url);
                    }
                }
                else
                {
                    // ゲーム開始
                    await this.SendLogContentLogin(model.cuid);

                    // BridgeServiceにコード返却
                    var target_code = await this.GetLanrafenAuthCode(model.cuid);
                    // No code means maintenance or an error whose dialog was already shown.
                    if (string.IsNullOrWhiteSpace(target_code))
                    {
                        return;
                    }
                    // The code is sent to the bridge service together with the content's start
                    // parameters; the sub window closes only when that send succeeds, and on
                    // failure an error dialog has already been shown or the common bridge check
                    // has stopped the flow.
                    var complete_result = await this.BsContentLoginCcompletedRequest(model.cuid, target_code);
                    if (complete_result)
                    {
                        _logger.LogDebug("[Terms Agree] success cuid => " + model.cuid);
                        await _windowControlHelper.CloseWindow(WindowType.Sub);
                    }
                }
                return;
            });

            // Content only fetches the terms and adds the agree handler; ContentNext produces the
            // page itself, and the next-terms navigation loads ContentNext too.
            return ContentNext(cuid);
        }

        /// <summary>
        /// 【コンテンツ】次の利用規約[kLanrafen/ContentNext]
        /// </summary>
        /// <returns>表示HTML</returns>
        public IActionResult ContentNext(string cuid)
        {
            var nextTerms = false;

            // Asks for the next terms the user must agree to for cuid; the result may be null,
            // which is logged as the text null and leaves terms_data null and nextTerms false.
            var nextTerm = _userSettingDataHelper.GetNextContentTermsAgree(cuid);
            var json = nextTerm != null ? JsonUtility.ToJson(nextTerm) : "null";
            _logger.LogInformation("[ContentNext] cuid => " + cuid + " : " + json);

            if (nextTerm != null)
            {
                // A second query that starts after nextTerm's terms_id sets the flag: if terms A
                // are shown and B follows A, nextTerms is true; when B is shown and nothing
                // follows, it is false.
                var followingTerm = _userSettingDataHelper.GetNextContentTermsAgree(cuid, nextTerm.terms_id);
                nextTerms = followingTerm != null;
            }

            var model = new TermsContentModel();

            model.cuid = cuid;
            model.isModal = true;
            // The header class, close icon and transparent background set the page up as a modal
            // with a fitted header.
            model.headerClass = "tp_header -fit";
            model.closeIconImg = "/img/btn03.png";
            model.HeaderBackGroundColor = "transparent";
            model.terms_data = nextTerm;
            model.nextTerms = nextTerms;

            // The Content view renders both the first terms and any following terms.
            return View("Content", model);
        }

        #region プライベート

        // 認証成功したあとの処理
        // ソーシャル画面表示
        private async Task _ShowSocialWindow()
        {

            try
            {
                // During app shutdown the method returns before opening any window, and it also
                // leaves the sub window open.
                if (_appHelper.IsAppBeforeQuit())
                {
                    return; // 終了処理中は開始しない
                }

                // The social window is shown only after a successful agree log has cleared the
                // required-chat-terms flag.
                if (!_userSettingDataHelper.GetRequiredChatTermsAgree())
                {
                    var window = _windowControlHelper.GetWindow(WindowType.Social);
                    if (window != null)
                    {
                        window.Focus();
                    }
                    else
                    {
                        window = await _windowControlHelper.CreateSocialWindow("");
                        // コミュニティ情報を一覧画面に更新要求
                        if (window != null)
                        {
                            // The refresh request is sent only after the new window's page
                            // finishes loading, and it asks for the list of all friend types.
                            window.WebContents.OnDidFinishLoad += () =>
                            {
                                Electron.IpcMain.Send(window, "req_update_social_list", SocailDefine.FriendTypeAll);
                            };
                        }
                    }
                }

                // The sub window is closed whether or not a social window was shown.
                await _windowControlHelper.CloseWindow(WindowType.Sub);
            }
            catch (Exception e)
            {
                OutputErrorException("ShowSocialWindow", e, true);
            }
            return;
        }

        /// <summary>
        /// チャット利用規約「同意」ログをAPIに投げる
        /// </summary>
        private async Task _SendLogChatAgree()
        {
            string api_url = "/api/chat/term_agree/log/save";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                var acc_id = _userSettingDataHelper.GetAccId();
                var request = new ChatTermAgreeLogRequestModel { acc_id = acc_id };
                var response = await _protocolRequester.Request<ChatTermAgreeLogRequestModel, ChatTermAgreeLogResponseModel>(api_url, request);
                _logger.LogDebug($"[API] {api_url} success");
                // The flag is cleared only after the API call returns; if any exception is thrown,
                // it stays set.
                _userSettingDataHelper.SetRequiredChatTermsAgree(false);
            }
            catch (ApiException ae)
            {
                // エラー処理
                var canContinue = await CommonCheckApiExceptionAsync(ae);
                // The error code is logged here only when the common check reports that the flow
                // may continue; the exception is not rethrown in either case.
                if (canContinue)
                {
                    _logger.LogError($"[API({api_url}) Error] ErrorCode:{ae.Message}");
                }
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e, true);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        private async Task<ContentTermsResponseModel> GetContentTerms(string cuid)
        {
            string api_url = "/api/content/terms";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                var acc_id = _userSettingDataHelper.GetAccId();
                var languate = _userSettingDataHelper.GetLanguage().Value;

                var request = new ContentTermsRequestModel()
                {
                        cuid = cuid,
                        language = languate,
                        acc_id = acc_id
                };
                var response = await _protocolRequester.Request<ContentTermsRequestModel, ContentTermsResponseModel>(api_url, request);
                // On maintenance, the content's maintenance dialog is shown and null is returned
                // before the terms list is stored.
                if (response.is_maintenance)
                {
                    await _appHelper.ShowContentMaintenaceDialog(cuid);
                    return null;
                }
                // The terms list is stored under the cuid that the response returns, and
                // ContentNext later queries it through the same helper.
                _userSettingDataHelper.SetContentTermsList(response.cuid, response.terms_data);
                _logger.LogDebug($"[API] {api_url} terms_data => {response.terms_data.Count} is_maintenance => {response.is_maintenance}");
                return response;
            }
            catch (ApiException ae)
            {
                // エラー処理
                var canContinue = await CommonCheckApiExceptionAsync(ae);
                // When the common check says the flow must stop, null is returned without a terms
                // dialog; otherwise the mapped API error message is shown.
                if (!canContinue)
                {
                    return null;
                }
                var msg = GetErrorMsg(ae.Message);
                await _ShowTermsError(msg);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e, true);
                // Unexpected errors show the default localized error message, and every failure
                // path ends by returning null.
                await _ShowTermsError(_localizer.GetString(_default_error_key));
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        private async Task<string> GetLanrafenAuthCode(string cuid)
        {
            string api_url = "/api/content/generate_lanrafen_authcode";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                var acc_id = _userSettingDataHelper.GetAccId();
                var languate = _userSettingDataHelper.GetLanguage().Value;
                var request = new ContentLanrafenAuthcodeRequestModel()
                {
                    acc_id = acc_id,
                    content_unique_id = cuid,
                };
                var response = await _protocolRequester.Request<ContentLanrafenAuthcodeRequestModel, ContentLanrafenAuthcodeResponseModel>(api_url, request);
                _logger.LogDebug($"[API] {api_url} lanrafen_authcode => {response.lanrafen_authcode}");

                // The code is returned as received; Content treats null or whitespace as a signal
                // to stop.
                return response.lanrafen_authcode;
            }
            catch (ApiException ae)
            {
                // エラー処理
                var canContinue = await CommonCheckApiExceptionAsync(ae);
                // Error handling matches GetContentTerms: the method either stops quietly or shows
                // the mapped message, and returns null in both cases.
                if (!canContinue)
                {
                    return null;
                }
                var msg = GetErrorMsg(ae.Message);
                await _ShowTermsError(msg);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e, true);
                await _ShowTermsError(_localizer.GetString(_default_error_key));
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// コンテンツ利用規約「同意」ログをAPIに投げる
        /// </summary>
        /// <param name="cuid">【カスタムID】コンテンツの一意性を担保するID</param>

        private async Task SendLogContentAgree(string cuid, int termsId)
        {
            string api_url = "/api/content/term_agree/log/save";
            _logger.LogDebug($"[API] { api_url } start ----------------------------------------");
            try
            {
                // Records agreement to terms_id for this cuid and account; errors are logged and
                // never rethrown, so the caller always continues.
                var acc_id = _userSettingDataHelper.GetAccId();
                var request = new ContentTermAgreeLogRequestModel()
                {
                        content_unique_id = cuid,
                        acc_id = acc_id,
                        terms_id = termsId,
                };

                var response = await _protocolRequester.Request<ContentTermAgreeLogRequestModel, ContentTermAgreeLogResponseModel>(api_url, request);
                _logger.LogDebug($"[API] { api_url } success");

            }
            catch (ApiException ae)
            {
                // エラー処理
                var canContinue = await CommonCheckApiExceptionAsync(ae);
                if (canContinue)
                {
                    _logger.LogError($"[API({api_url}) Error] ErrorCode:{ae.Message}");
                }
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e, true);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        /// コンテンツ利用ログをAPIに投げる
        /// </summary>
        /// <param name="cuid">カスタムID</param>
        private async Task SendLogContentLogin(string cuid)
        {
            string api_url = "/api/content/login/log/save";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                var acc_id = _userSettingDataHelper.GetAccId();
                var request = new ContentLoginLogRequestModel()
                {
                        content_unique_id = cuid,
                        acc_id = acc_id
                };
                // As with the agree log, a failure here is only logged and does not stop the game
                // start that follows.
                var response = await _protocolRequester.Request<ContentLoginLogRequestModel, ContentLoginLogResponseModel>(api_url, request);
                _logger.LogDebug($"[API] {api_url} success");
            }
            catch (ApiException ae)
            {
                // エラー処理
                var canContinue = await CommonCheckApiExceptionAsync(ae);
                if (canContinue)
                {
                    _logger.LogError($"[API({api_url}) Error] ErrorCode:{ae.Message}");
                }
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e, true);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        private async Task<bool> BsContentLoginCcompletedRequest(string cuid, string code)
        {
            string typename = "ContentLoginCcompletedRequestModel";
            _logger.LogDebug($"[BridgeService] send {typename} start ----------------------------------------");
            try
            {
                // The start parameters stored for cuid are sent together with the code.
                var request_model = new BsNmp.ContentLoginCcompletedRequestModel()
                {
                        cuid = cuid,
                        code = code,
                        start_params = _userSettingDataHelper.GetContentStartParams(cuid)
                };

                var response = await _pipe.SendLauncherAction<BsNmp.ContentLoginCcompletedRequestModel, BsNmp.LauncherActionResponseModel>(request_model);
               
                // True is returned once the send completes without throwing.
                return true;
            }
            catch (BsException bse)
            {
                var canContinue = await CommonCheckBsExceptionAsync(bse);
                // If the common check stops on a bridge error, false is returned without a dialog;
                // otherwise the default error dialog is shown and false is returned.
                if (!canContinue)
                {
                    return false;
                }
                await this._ShowTermsError(_localizer.GetString(_default_error_key));
            }
            catch (Exception e)
            {
                OutputErrorException($"BridgeService({typename})", e, true);
                await this._ShowTermsError(_localizer.GetString(_default_error_key));
            }
            finally
            {
                _logger.LogDebug($"[BridgeService] send {typename} end ------------------------------------------");
            }
            return false;
        }

        private async Task _ShowTermsError(string msg)
        {
            var dialogDisplayInfo = new DialogDisplayInfo
            {
                level = DialogLevel.Error,
                type = DialogType.Alert,
                parent = WindowType.Sub,
                title = _localizer["e_error_title"],
                message = msg
            };

            // Shows an error alert parented to the sub window; whichever button is chosen, the sub
            // window is closed on a pool thread, because the callback itself is synchronous.
            await _windowControlHelper.ShowDialog(dialogDisplayInfo, (DialogButtonSelect select) =>
            {
                Task.Run(() => _windowControlHelper.CloseWindow(WindowType.Sub));
            },false);
        }

        #endregion


    }

}
