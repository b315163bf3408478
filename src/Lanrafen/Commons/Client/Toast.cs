/*
 * Defines toast keys, toast categories and follow-up action kinds. ToastKey values are grouped by
 * range, such as the 1000s for friends, 2001 for chat, 3001 for groups, the 4000s for content and
 * 5001 for performance; the other two enums count from zero.
 */
namespace Lanrafen.Commons.Client
{
    public enum ToastKey
    {
        All = 101,
        User = 201,
        ForceDisplay = 301,
        FriendRequest = 1001,
        FriendLogin = 1002,
        ChatMessage = 2001,
        GroupInvitation = 3001,
        ContentUpdate = 4001,
        ContentStartLauncherMinimize = 4002,
        PerformanceAchievement = 5001
    }

    public enum ToastType
    {
        General,
        AllUsers,
        ContentUsers,
        ContentState,
        Social,
        Performance,
        Alert
    }

    public enum ToastActionType
    {
        NotSend,
        SendContent,
        SendNews,
        SendSocial
    }
}
