/*
 * Names each launcher window kind; IWindowControlHelper takes these to find, show, hide and close
 * windows.
 */
namespace Lanrafen.Launcher.Libraries.Helper
{
    public enum WindowType
    {
        Main,
        Login,
        Sub,
        Logout,
        Toast,
        Install,
        Social,
        Dialog,
        Maintenance,
        Init,
        Update
    }
}
