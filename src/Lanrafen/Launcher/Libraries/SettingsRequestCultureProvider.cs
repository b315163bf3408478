/*
 * Gives ASP.NET Core request localization the language read from the user's settings through
 * IUserSettingDataHelper on each request.
 */
using System.Threading.Tasks;
using Lanrafen.Launcher.Libraries.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Logging;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// Pages are shown in the language of the user's settings; without one, the next provider
    /// decides.
    /// </summary>
    public class SettingsRequestCultureProvider : RequestCultureProvider
    {
        private readonly ILogger<SettingsRequestCultureProvider> _logger;
        private readonly IUserSettingDataHelper _userSettingDataHelper;

        public SettingsRequestCultureProvider(ILogger<SettingsRequestCultureProvider> logger, IUserSettingDataHelper userSettingDataHelper)
        {
            _logger = logger;
            _userSettingDataHelper = userSettingDataHelper;
        }

        public override Task<ProviderCultureResult> DetermineProviderCultureResult(HttpContext httpContext)
        {
            var language = _userSettingDataHelper.GetLanguage();
            if (!language.HasValue)
            {
                // NullProviderCultureResult is a finished task holding null, so the localization
                // middleware moves on to the next provider.
                return NullProviderCultureResult;
            }
            _logger.LogDebug("[Culture] " + language.Value);
            // The value's ToString text becomes the culture name, and the middleware ignores a
            // name outside its supported cultures.
            return Task.FromResult(new ProviderCultureResult(language.Value.ToString()));
        }
    }
}
