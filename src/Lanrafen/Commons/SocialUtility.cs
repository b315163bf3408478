/*
 * Decides which presence state other users see and whether a profile item is visible, based on the
 * user's disclosure settings.
 */
using Lanrafen.Commons.Defines;

namespace Lanrafen.Commons
{
    public static class SocialUtility
    {
        /// <summary>
        /// 通知する在席状況を設定より取得する
        /// </summary>
        /// <param name="settingState">ユーザー設定の在席状態</param>
        /// <param name="loginState">ログインしているか</param>
        public static CommunityState GetDispCommunityState(CommunityStateDisclosure settingState, CommunityState loginState)
        {
            // The Leave and AlwaysOffline settings replace the real state; any other setting
            // returns loginState unchanged.
            if (settingState == CommunityStateDisclosure.Leave)
            {
                return CommunityState.Leave;
            }
            else if(settingState == CommunityStateDisclosure.AlwaysOffline)
            {
                return CommunityState.Offline;
            }

            return loginState;
        }

        /// <summary>
        /// 項目を公開するか
        /// </summary>
        /// <param name="userSetting">ユーザー設定の項目公開</param>
        /// <param name="userContentSetting">コンテンツ設定の項目公開</param>
        /// <param name="isFriend">判定対象がフレンドかどうか</param>
        public static bool isDisclosure(DisclosureScope userSetting, DisclosureScope userContentSetting, bool isFriend = false)
        {
            if (userSetting == DisclosureScope.None)
                return false;

            // FriendOnly makes the result equal isFriend, so with the default isFriend of false a
            // FriendOnly item is hidden; scopes other than None and FriendOnly return true.
            if (userSetting == DisclosureScope.FriendOnly)
            {
                if (isFriend)
                    return true;
                else
                    return false;
            }

            return true;
          
        }
    }
}
