/*
 * Serves the launcher's achievement pages inside the sub window. Index shows the account's overall
 * achievements and ContentDetail shows the achievements of one content. Each action first
 * registers a "close_window" UI event that closes the sub window. It then blocks on a private
 * request helper and passes the result into a view model flagged modal and headerless. Both
 * helpers build a request from the stored account id and language and send it through the protocol
 * requester. They turn every failure into a null result after logging it or showing a dialog, so
 * the views must handle a missing payload.
 */
using ElectronNET.API;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;
using System;
using System.Threading.Tasks;

namespace Launcher.Controllers
{
    /// <summary>
    /// Most dependencies are handed to the base class; this controller uses its window helper, user
    /// settings, protocol requester, localizer and error-output helpers.
    /// </summary>
    public class AchievementController : LanrafenController<AchievementController>
    {
        /// <summary>
        /// 依存性の注入によりインスタンス化されるので、Startup.csでの登録を忘れずに
        /// </summary>
        /// <param name="localizer"></param>
        /// <param name="usHelper"></param>
        /// <param name="wcHelper"></param>
        /// <param name="logger"></param>
        /// <param name="pReq"></param>
        public AchievementController(
            Microsoft.Extensions.Localization.IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            ILogger<AchievementController> logger,
            IProtocolRequester pReq,
            IBridgeServiceCommunicator pipe,
            ISocialDataHelper social,
            IAppHelper appHelper
            ) : base(localizer, usHelper, wcHelper, pReq, pipe, logger, social, appHelper)
        {
            // Keeps the typed logger in _logger, which the request helpers use for their start and
            // end debug lines.
            _logger = logger;
        }
        /// <summary>
        /// 実績ページ表示 (the window's URL when no content is given)
        /// </summary>
        /// <returns></returns>
        public IActionResult Index()
        {
            // Registered on every page load, before the data is fetched; a failure while closing
            // is only logged, so the exception does not escape the async handler.
            OnUiEvent("close_window", async (args) =>
            {
                try
                {
                    await _windowControlHelper.CloseWindow(WindowType.Sub);
                }
                catch (Exception e)
                {
                    OutputErrorException("close_window", e);
                }
            });
            // Blocks the request thread until the API call ends; GetAchievement catches its own
            // errors, so res is null on failure and the view receives null info rather than an
            // error page.
            var res = GetAchievement().GetAwaiter().GetResult();
            return View(new AchievementModel() { isModal = true, useHeader = false, info = res?.achievementInfo });
        }
        /// <summary>
        /// 実績詳細ページ表示
        /// </summary>
        /// <returns></returns>
        public IActionResult ContentDetail(string content_unique_id)
        {
            var sub_bw = _windowControlHelper.GetWindow(WindowType.Sub);
            OnUiEvent("close_window", async (args) =>
            {
                try
                {
                    await _windowControlHelper.CloseWindow(WindowType.Sub);
                }
                catch (Exception e)
                {
                    OutputErrorException("close_window", e);
                }
            });

            // Uses the same isModal and useHeader flags as the Index model.
            var model = new AchievementContentDetailModel()
            {
                isModal = true,
                useHeader = false,
            };
            // A second guard: GetContentAchievement already returns null on handled failures, so
            // model.res stays null either way and the view is always returned.
            try
            {
                var res = GetContentAchievement(content_unique_id).GetAwaiter().GetResult();
                model.res = res;
            }
            catch (Exception ex)
            {
                OutputErrorException("ContentDetail", ex);
            }
            return View(model);
        }
        /// <summary>
        /// 実績取得
        /// </summary>
        /// <returns></returns>
        private async Task<GetAchievementResponseModel> GetAchievement()
        {
            // The same path string is used for the request, both debug lines and the error tag.
            var api_url = "/api/achievement/get";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                //業務ロジック

                var req_model = new GetAchievementRequestModel()
                {
                    acc_id = _userSettingDataHelper.GetAccId(),
                    language_type = _userSettingDataHelper.GetLanguage(true).Value,
                };

                // Awaited inside the try, so its exceptions reach the catches below and the
                // finally still logs the end line.
                return await _protocolRequester.Request<GetAchievementRequestModel, GetAchievementResponseModel>(
                    api_url,
                    req_model
                );
            }
            catch (ApiException ae)
            {
                // If the common check returns false, null is returned at once with no dialog.
                // Otherwise the localized text keyed by the error prefix plus the exception
                // message is shown, and control falls through to the final return null.
                var ret = await CommonCheckApiExceptionAsync(ae);
                if (!ret) return null;

                //リトライ出来ない、復帰不能なエラーの場合、エラーダイアログ表示
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + ae.Message));
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e);
            }
            finally
            {
                // Runs on success and on every failure path, so each start line gets a matching
                // end line.
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            // Reached only after a caught exception, which makes null the single failure signal
            // for callers.
            return null;
        }
        /// <summary>
        /// コンテンツ実績取得
        /// </summary>
        /// <param name="content_unique_id"></param>
        /// <returns></returns>
        private async Task<GetContentAchievementResponseModel> GetContentAchievement(string content_unique_id)
        {
            // Unlike the overall request, this one also carries content_unique_id, passed
            // unchanged from the ContentDetail argument with no check for null or empty.
            var api_url = "/api/achievement/get_content";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                //業務ロジック

                var req_model = new GetContentAchievementRequestModel()
                {
                    acc_id = _userSettingDataHelper.GetAccId(),
                    content_unique_id = content_unique_id,
                    language_type = _userSettingDataHelper.GetLanguage(true).Value,
                };

                return await _protocolRequester.Request<GetContentAchievementRequestModel, GetContentAchievementResponseModel>(
                    api_url,
                    req_model
                );
            }
            catch (ApiException ae)
            {
                // Same handling as in GetAchievement: either an immediate null or a localized
                // dialog followed by the final null.
                var ret = await CommonCheckApiExceptionAsync(ae);
                if (!ret) return null;

                //リトライ出来ない、復帰不能なエラーの場合、エラーダイアログ表示
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + ae.Message));
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            // Every caught failure ends here, so ContentDetail gets null in model.res.
            return null;
        }
    }
}
