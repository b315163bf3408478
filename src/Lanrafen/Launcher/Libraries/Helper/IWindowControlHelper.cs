/*
 * Declares how the launcher manages its Electron.NET BrowserWindow instances. It covers startup
 * and quit handling, lookup by WindowType and optional id, async creation of each kind of window,
 * showing and hiding groups of windows, dialogs with click callbacks, and toast data. A set of
 * flag getters and setters exposes pause and dialog state.
 */
using Lanrafen.Commons.Client;
using Lanrafen.Launcher.Models;
using ElectronNET.API;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Commons.NamedPipe;

namespace Lanrafen.Launcher.Libraries.Helper
{
    public interface IWindowControlHelper
    {
        void Init(bool isDebug = false);
        void AppBeforeQuit();
        /// <summary>
        /// windowId defaults to -1 here and in CloseWindow, the value passed when the caller names
        /// no particular window.
        /// </summary>
        BrowserWindow GetWindow(WindowType windowType, int windowId = -1);

        /// <summary>
        /// Every open window.
        /// </summary>
        IEnumerable<BrowserWindow> GetWindows();
        bool ExistWindow(WindowType windowType);
        BrowserWindow GetWindowByTypeName(string windowTypeName);
        Task<BrowserWindow> CreateLoginWindow(bool logout = false);
        Task<BrowserWindow> CreateInitWindow();
        Task<BrowserWindow> CreateContentLoginWindow(string cuid);
        Task<BrowserWindow> CreateMainWindow(string loadUrl = "");
        Task<BrowserWindow> CreateInstallWindow(string cuid);
        Task<BrowserWindow> CreateTermsWindow(string loadUrl = "");
        Task<BrowserWindow> CreateSocialTermsWindow();
        Task<BrowserWindow> CreateSocialWindow(string loadUrl = "");
        Task<BrowserWindow> CreateLauncherUpdateWindow(string addParam = default);
        Task<BrowserWindow> CreateAchievementWindow(string cuid = "");
        Task<BrowserWindow> CreateShopWindow();
        Task<BrowserWindow> CreateReleseNotesWindow();
        void ReserveToast(ToasterModel data);
        void ReserveSystemToast(string body, ToastKey? toastKey = null);
        ToasterModel GetNextToastData();
        DialogModel GetDialogData();
        void ShowWindow(List<WindowType> windowTypes = null);
        void HideWindow(List<WindowType> windowTypes = null);
        /// <summary>
        /// The two overloads differ only in the callback. The second also hands over a string with
        /// the chosen button, and closeDialog defaults to true in both.
        /// </summary>
        Task ShowDialog(DialogDisplayInfo info, System.Action<DialogButtonSelect> OnClick, bool closeDialog = true);
        Task ShowDialog(DialogDisplayInfo info, System.Action<DialogButtonSelect, string> OnClick, bool closeDialog = true);
        Task CloseWindow(WindowType windowType, int windowId = -1);
        Task<string> ShowSelectDirctoryWindow(BrowserWindow window, string defaultLocation);

        Task ShowDebugErrorDialog(string message, WindowType? parent = null);
        Task LauncherUpdateMode(string contents = default);
        Task ShowSocialWindowMainArea(bool open);

        void RootWindowClose();
        bool IsPolingPause();
        bool HasRootWindow();
        string GetRootUrl(string addUrl);

        void SetAppQuitPause(bool pause);
        bool IsTrayDialogFlag();
        void SetTrayDialogFlag(bool disp);

        bool IsHideAppDialogFlag();
        void SetHideAppDialogFlag(bool disp);
        /// <summary>
        /// Pairs with PickShortCutCuid, which takes no argument and returns a string, so a cuid
        /// goes in through one call and comes back through the other.
        /// </summary>
        void SetShortCutCuid(string cuid);
        string PickShortCutCuid();
    }
}
