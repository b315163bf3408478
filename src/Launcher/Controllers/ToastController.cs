/*
 * Renders the toast window's page using the next toast data taken from the window control helper.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using ElectronNET.API;
using ElectronNET.API.Entities;

using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Commons.Client;

namespace Launcher.Controllers
{
    /// <summary>
    /// トースト Controller
    /// </summary>
    public class ToastController : LanrafenController<ToastController>
    {

        #region Constroctors

        /// <summary>
        /// Calls the shorter base constructor, which takes no protocol requester or bridge
        /// communicator.
        /// </summary>
        public ToastController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            ILogger<ToastController> logger,
            IAppHelper appHelper)
            : base(localizer, usHelper, wcHelper, logger, appHelper)
        {
            _logger = logger;
            return;
        }

        #endregion

        /// <summary>
        /// メインエントリ
        /// </summary>
        /// <returns></returns>
        public IActionResult Index()
        {
            // Each request uses whatever the helper returns as the view model, without checking
            // it.
            var data = _windowControlHelper.GetNextToastData();

            return View(data);

        }
    }

}
