/*
 * Pairs shared social protocol models with launcher-side state: an account with its kind of
 * connection, and a group with whether joining is still pending.
 */
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;

namespace Lanrafen.Launcher.Libraries.Helper
{
    public class SocialSimpleAccount
    {
        /// <summary>
        /// 繋がりの種類
        /// </summary>
        public FriendType friendType;

        /// <summary>
        /// プレイヤー情報
        /// </summary>
        public SimpleAccount account;
    }

    /// <summary>
    /// Neither field is set here, so isPending starts false and info starts null until a caller
    /// assigns them.
    /// </summary>
    public class SocialGroupInfo
    {
        /// <summary>
        /// グループ参加待機中か
        /// </summary>
        public bool isPending;

        /// <summary>
        /// グループ情報
        /// </summary>
        public GroupInfo info;
    }

}
