/*
 * Serves the error page. Index renders its default view with no model, and the constructor only
 * passes its dependencies to the shared controller base and keeps the logger.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Resources;

namespace Launcher.Controllers
{
    public class ErrorController : LanrafenController<ErrorController>
    {
        public ErrorController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            ILogger<ErrorController> logger,
            IAppHelper appHelper
        )
            : base(localizer, usHelper, wHelper, logger, appHelper)
        {
            _logger = logger;
        }

        /// <summary>
        /// The view is found by ASP.NET Core's naming convention for this controller and action.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }
    }
}
