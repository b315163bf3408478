/*
 * Renders the maintenance window with the launcher's default header colors, the Maintenance window
 * type and an empty maintenance URL. No IPC channels are bound here, so the page depends only on
 * its view model.
 */
using System;
using System.Security.Policy;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Launcher.Models;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Launcher.Controllers
{
    // メンテナンス画面コントローラー
    public class MaintenanceController : LanrafenController<MaintenanceController>
    {
        private ISignalControlHelper _signal;

        /// <summary>
        /// Unlike the logout and release notes controllers, it forwards the social helper to the
        /// base, so every base service field is set.
        /// </summary>
        public MaintenanceController(
            IStringLocalizer<Lanrafen.Launcher.Resources.SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            IProtocolRequester pReq,
            ILogger<MaintenanceController> logger,
            IBridgeServiceCommunicator communicator,
            ISignalControlHelper signal,
            ISocialDataHelper social,
            IAppHelper appHelper) : base(localizer, usHelper, wHelper, pReq, communicator, logger, social, appHelper)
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
            // Header colors come from the fixed LauncherDefaultColor values rather than from user
            // settings.
            var viewModel = new MaintenanceModel
            {
                HeaderBackGroundColor = LauncherDefaultColor.BackgroundColor,
                HeaderFontColor = LauncherDefaultColor.FontColor,
                window = WindowType.Maintenance,

                // 一時的に無効にします
                maintenance_url = ""
            };

            return View(viewModel);
        }

    }
}
