/*
 * Renders the dialog window for the dialog data currently held by the window control helper. Index
 * picks the view from the dialog type: directory selection, the two social types and maintenance
 * each have their own view, and every other type uses the default dialog view. The model goes to
 * the view unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;

namespace Launcher.Controllers
{
    public class DialogController : LanrafenController<DialogController>
    {
        public DialogController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            ILogger<DialogController> logger,
            IAppHelper appHelper
        )
            : base(localizer, usHelper, wcHelper, logger, appHelper)
        {
            _logger = logger;
        }

        public IActionResult Index()
        {
            // If the helper returns null or a model without displayInfo, the type checks below
            // throw.
            DialogModel model = _windowControlHelper.GetDialogData();

            string viewUrl = "/Views/Dialog/Index.cshtml";

            if(model.displayInfo.type == DialogType.DirectorySelect)
            {
                viewUrl = "/Views/Dialog/Directory.cshtml";
            }
            else if (model.displayInfo.type == DialogType.SocialDelete || model.displayInfo.type == DialogType.SocialInfo)
            {
                viewUrl = "/Views/Dialog/Social.cshtml";
            }
            else if (model.displayInfo.type == DialogType.Maintenance)
            {
                viewUrl = "/Views/Dialog/ContentMaintenance.cshtml";
            }

            return View(viewUrl, model);
        }
    }
}
