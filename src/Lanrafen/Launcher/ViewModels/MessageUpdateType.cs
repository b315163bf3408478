/*
 * Lists three ways a message can be updated: replacing it, or placing it first or last.
 */
namespace Lanrafen.Launcher.ViewModels
{
    public enum MessageUpdateType
    {
        Replace,
        First,
        Last,
    }
}
