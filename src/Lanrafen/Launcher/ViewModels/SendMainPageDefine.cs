/*
 * Names what is sent to the main page; None is zero and so is the default value.
 */
namespace Lanrafen.Launcher.ViewModels
{
    public enum SendMainPageDefine
    {
        None,
        Setting,
    }
}
