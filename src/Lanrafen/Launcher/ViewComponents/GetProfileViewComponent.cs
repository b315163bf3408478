/*
 * View component that renders the profile partial view with the GetProfileModel it is given; the
 * localizer, user-settings helper and logger come from dependency injection.
 */
using Lanrafen.Launcher.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Lanrafen.Launcher.Resources;
using Microsoft.Extensions.Logging;
using Lanrafen.Launcher.Libraries.Helper;

namespace Lanrafen.Launcher.ViewComponents
{
    public class GetProfileViewComponent : ViewComponent
    {
        private ILogger<GetProfileViewComponent> _logger;
        private IUserSettingDataHelper _userSettingDataHelper;
        private readonly IStringLocalizer<SharedResource> _localizer;

        public GetProfileViewComponent(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, ILogger<GetProfileViewComponent> logger)
        {
            _logger = logger;
            _localizer = localizer;
            _userSettingDataHelper = usHelper;
        }

        /// <summary>
        /// Only logs and renders, and the model goes to the view unchanged, so the caller must fill
        /// it.
        /// </summary>
        public IViewComponentResult Invoke(GetProfileModel model)
        {
            _logger.LogDebug("[VIEW COMPONENT] GetProfile");
            return View("/Views/Social/profile.cshtml", model);
        }
    }
}
