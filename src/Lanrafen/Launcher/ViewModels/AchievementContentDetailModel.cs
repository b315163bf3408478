/*
 * Layout model carrying a content achievement response for the achievement detail view, with the
 * shared header and container settings inherited.
 */
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.ViewComponents;
using Lanrafen.Launcher.ViewModels;
using static Lanrafen.Commons.Models.Protocols.ToSignalSvAchievementRequestModel;

namespace Lanrafen.Launcher.ViewModels
{
    public class AchievementContentDetailModel : BaseLayoutModel
    {
        public GetContentAchievementResponseModel res;

    }
}
