/*
 * Holds the content list for the achievement view, which starts empty, and a localize dictionary
 * that stays null until assigned.
 */
using System.Collections.Generic;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.ViewModels;
using static Lanrafen.Commons.Models.Protocols.ToSignalSvAchievementRequestModel;

namespace Lanrafen.Launcher.ViewModels
{
    public class AchievementContentModel
    {
        public List<ContentInfo> contents = new List<ContentInfo>();
        public Dictionary<string,string> localize;
    }
}
