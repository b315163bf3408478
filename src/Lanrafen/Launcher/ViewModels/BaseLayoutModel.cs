/*
 * Layout defaults shared by the window models that derive from it: header shown, container used, a
 * default close icon and the default launcher header colours.
 */
using Lanrafen.Commons.Defines;
using Lanrafen.Launcher.Libraries.Helper;

namespace Lanrafen.Launcher.ViewModels
{
    public class BaseLayoutModel
    {
        /**
         *  ヘッダー表示するかどうか
         */
        public bool isModal = false;
        public bool useHeader = true;
        public WindowType? window = null;
        public string headerClass = "";
        public string closeIconImg = "/img/index/WindowControl__closeButton.png";
        public string HeaderBackGroundColor = LauncherDefaultColor.BackgroundColor;
        public string HeaderFontColor = LauncherDefaultColor.FontColor;
        public bool useContainer = true;
    }
}
