/*
 * Layout model carrying the launcher release notes info.
 */
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;

namespace Lanrafen.Launcher.ViewModels
{
    public class ReleseNotesModel : BaseLayoutModel
    {
        public LauncherReleasenotesInfo info;
    }
}
