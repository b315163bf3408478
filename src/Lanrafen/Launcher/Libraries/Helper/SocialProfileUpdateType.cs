/*
 * Lists four kinds of social profile update, numbered 0 to 3 in declared order.
 */
namespace Lanrafen.Launcher.Libraries.Helper
{
    public enum SocialProfileUpdateType
    {
        ProgressMessage,
        CommunityState,
        Profile,
        IsFavorite
    }
}
