/*
 * Lists four badge kinds with lowercase member names, numbered 0 to 3.
 */
namespace Lanrafen.Launcher.Models
{
    public enum BadgeType
    {
        content,
        news,
        social,
        performance
    }
}
