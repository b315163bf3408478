/*
 * Renders the release notes as a modal without a header. Its content is the release notes info
 * already held in user settings, so no request is made and no IPC channel is bound.
 */
using ElectronNET.API;
using ElectronNET.API.Entities;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Launcher.Models;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Resources;
using System;

namespace Launcher.Controllers
{
    /// <summary>
    /// リリースノートコントローラー
    /// </summary>
    public class ReleseNotesController : LanrafenController<ReleseNotesController>
    {
        private IBridgeServiceCommunicator _communicator;

        /// <summary>
        /// The bridge communicator is stored both in the base _pipe field and in _communicator, so
        /// both fields refer to the same instance.
        /// </summary>
        public ReleseNotesController(
            IStringLocalizer<Lanrafen.Launcher.Resources.SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            IProtocolRequester pReq,
            ILogger<ReleseNotesController> logger,
            IBridgeServiceCommunicator communicator,
            IAppHelper appHelper) : base(localizer, usHelper, wHelper, pReq, communicator, logger, null, appHelper)
        {
            _logger = logger;
            _communicator = communicator;
        }

        public async System.Threading.Tasks.Task<IActionResult> Index()
        {
            // The header is hidden and transparent, with a fixed close icon. The info shown is
            // whatever GetReleasenotesInfo holds when the page opens.
            var viewModel = new ReleseNotesModel()
            {
                isModal = true,
                useHeader = false,
                headerClass = "tp_header -fit",
                closeIconImg = "/img/btn03.png",
                HeaderBackGroundColor = "transparent",
                info = _userSettingDataHelper.GetReleasenotesInfo()
            };

            return View(viewModel);
        }
    }
}
