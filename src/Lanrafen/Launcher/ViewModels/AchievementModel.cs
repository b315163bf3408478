/*
 * Layout model carrying one account's achievement info.
 */
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.ViewModels;

namespace Lanrafen.Launcher.ViewModels
{
    public class AchievementModel : BaseLayoutModel
    {
        public AccountAchievementInfo info;
    }
}
