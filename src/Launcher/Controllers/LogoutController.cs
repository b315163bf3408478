/*
 * Shows the logout page and binds its two UI channels. On logout_complete it clears cookies, tells
 * the bridge service about the logout, drops all SignalR connections, and then opens the login
 * window whatever happened before. On goto_logout_url_error it clears cookies, asks the bridge to
 * quit, and quits the launcher itself.
 */
using System;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Launcher.Models;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.NamedPipe;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Launcher.Controllers
{
    // ログアウトコントローラー
    public class LogoutController : LanrafenController<LogoutController>
    {
        private ISignalControlHelper _signal;

        /// <summary>
        /// Passes null as the social helper, so _socialDataHelper is not available in this
        /// controller.
        /// </summary>
        public LogoutController(
            IStringLocalizer<Lanrafen.Launcher.Resources.SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            IProtocolRequester pReq,
            ILogger<LogoutController> logger,
            IBridgeServiceCommunicator pipe,
            ISignalControlHelper signal,
            IAppHelper appHelper) : base(localizer, usHelper, wHelper, pReq, pipe, logger, null, appHelper)
        {
            _logger = logger;
            _signal = signal;
        }

        /// <summary>
        /// 初期描画を行います
        /// </summary>
        /// <returns></returns>
        public IActionResult Index()
        {
            // Handlers are registered each time Index runs. OnUiEvent removes earlier handlers on
            // the same channel, so each one fires only once per message.
            OnUiEvent("logout_complete", async (args) =>
            {
                try
                {
                    // cookie削除
                    Electron.HostHook.Call("all_clear_cookie", "");

                    // ブリッジ側にLogoutを通知.
                    var logoutResp = _pipe.SendLauncherActionSync(new LauncherActionRequestModel()
                    {
                        launcher_action = LauncherAction.Logout,
                    });

                    // SignalRの切断処理
                    _signal.DisconnectAll();
                    _logger.LogInformation("[signal] Logout => DisconnectAll.");

                } catch (BsException bs)
                {
                    // If the common bridge exception check returns false, the handler returns
                    // early. The finally block still runs, so the login window is opened in every
                    // outcome.
                    var ret = await CommonCheckBsExceptionAsync(bs);
                    if (!ret)
                    {
                        return;
                    }

                } catch (Exception e)
                {
                    OutputErrorException("logout_complete", e);

                } finally
                {
                    // ログイン画面へ切り替え
                    var loginWindow = await _windowControlHelper.CreateLoginWindow(false);
                    // The logout window is closed only when the new login window is ready to show,
                    // so it stays up until its replacement can appear.
                    loginWindow.OnReadyToShow += async () =>
                    {
                        await _windowControlHelper.CloseWindow(WindowType.Logout);
                    };
                }
            });

            OnUiEvent("goto_logout_url_error", (args) =>
            {
                // Electron.App.Quit sits in the finally block, so the launcher exits even when
                // clearing cookies or sending the Quit request throws.
                try
                {
                    _logger.LogError(string.Format("[Logout] goto_logout_url_error :{0}", args));

                    // cookie削除
                    Electron.HostHook.Call("all_clear_cookie", "");

                    // 本体終了
                    _pipe.SendLauncherActionSync(new LauncherActionRequestModel()
                    {
                        launcher_action = LauncherAction.Quit,
                    });

                } catch (Exception e)
                {
                    OutputErrorException("goto_logout_url_error", e);

                }
                finally
                {
                    // ランチャー終了
                    Electron.App.Quit();
                }
            });


            // viewModel
            var viewModel = new BaseLayoutModel()
            {
            };

            // The view gets an empty base layout model.
            return View(viewModel);
        }
    }
}
