/*
 * Builds a SettingsModel from the user-settings helper, adds the terms and privacy page addresses,
 * and renders either the full settings view or the total-settings partial depending on mode.
 * Unless mode is "Total", the app helper's BsGetSettings call is awaited first. That call falls
 * between reading the user settings and reading the option and account values.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;

namespace Lanrafen.Launcher.ViewComponents
{
    public class SettingsViewComponent : ViewComponent
    {
        private ILogger<SettingsViewComponent> _logger;
        private IUserSettingDataHelper _userSettingDataHelper;
        private IBridgeServiceCommunicator _pipe;
        private IAppHelper _appHelper;
        private IWebHostEnvironment _env;

        public SettingsViewComponent(IUserSettingDataHelper usHelper, ILogger<SettingsViewComponent> logger,IBridgeServiceCommunicator pipe, IWebHostEnvironment env,IAppHelper appHelper)
        {
            _logger = logger;
            _userSettingDataHelper = usHelper;
            _pipe = pipe;
            _env = env;
            _appHelper = appHelper;
        }

        public async Task<IViewComponentResult> InvokeAsync(string mode)
        {
            _logger.LogDebug("[VIEW COMPONENT] Settings mode => "+ mode);
            var settings = await GetSettings(mode);
            if (settings == null) return Content("");
            var cmsServer = AppSettings.GetKeyValue(AppSettings.ConnectionStringsS3);

            // The environment name is compared in lower case, so any casing of Production picks
            // the shorter EULA path; Path.Combine adds a separator only when cmsServer does not
            // already end with one.
            if (_env.EnvironmentName.ToLower() =="production") {
                settings.ruleUrl = Path.Combine(cmsServer, "html/eula/index.html");
            }
            else
            {
                settings.ruleUrl = Path.Combine(cmsServer, "contents/cms/html/eula/index.html");
            }
            
            settings.privacyUrl = "https://www.publisher.example/privacy.php";
            // Any mode other than exactly "Total", including null, renders the full settings view.
            if (mode == "Total")
            {
                return View("/Views/Home/_TotalSettings.cshtml", settings);
            }
            return View("/Views/Home/settings.cshtml", settings);
        }


        private async Task<SettingsModel> GetSettings(string mode)
        {
            SettingsModel settings = new SettingsModel ();
            // User settings are read before the BsGetSettings await, and the remaining values
            // after it.
            var user = GetUserSettings();

            if (mode != "Total")
            {
                // Skipped for the total-settings view, which takes the helper's values without
                // this call.
                await _appHelper.BsGetSettings();
            }
            settings.user = user;
            
            settings.options = _userSettingDataHelper.GetOptionSettings();
            settings.iconList = _userSettingDataHelper.GetAvatarList();
            settings.launcheId = _userSettingDataHelper.GetLauncherId();
            settings.lanrafen_mailauth = _userSettingDataHelper.IsLanrafenMailAuth();
            settings.account_mailauth = _userSettingDataHelper.IsAccountMailAuth();

            return settings;
        }
        /// <summary>
        /// Bundles account data, community state and notification settings into one model for the
        /// view.
        /// </summary>
        private UserSettingsModel GetUserSettings()
        {
            return new UserSettingsModel()
            {
                account = _userSettingDataHelper.GetAccountData(),
                communityState = _userSettingDataHelper.GetCommunityState(),
                notification = _userSettingDataHelper.GetNotificationSettings()
            };
        }
    }
}
