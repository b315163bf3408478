/*
 * Declares the launcher's store of social data: chat message lists kept per target id and
 * ChatType, system messages, friend lists per FriendType, and pending and ordinary groups, plus
 * calls that send message lists and updates on to the chat view. Most getters and setters are
 * keyed by a target, account, message or group id. Several group methods take an isPending flag
 * that picks between the pending and the ordinary group collections.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Launcher.ViewModels;

namespace Lanrafen.Launcher.Libraries.Helper
{
    public interface ISocialDataHelper
    {
        /// <summary>
        /// Along with the list, it takes the creation time of the oldest message as a string;
        /// SetMargeMessageList takes the same four parameters.
        /// </summary>
        void SetMessageList(string targetId, ChatType chatType, List<MessageInfo> list, string oldestMessageCreateAt);

        void SetMargeMessageList(string targetId, ChatType chatType, List<MessageInfo> list, string oldestMessageCreateAt);

        /// <summary>
        /// 個別の message を保存しておく
        /// シグナル受信時等に使用する
        /// </summary>
        /// <param name="info"></param>
        MessageInfoDisp AddMessageInfo(MessageInfo info);

        MessageInfoDisp CreateMessageInfoDisp(MessageInfo info);

        /// <summary>
        /// readTime defaults to null, so callers may leave it out.
        /// </summary>
        List<MessageInfoDisp> GetMessageList(string targetId, ChatType chatType, string readTime = null);

        void SendIpcMessageInfo(MessageInfoDisp item, MessageUpdateType updateType);

        /// <summary>
        /// チャット画面にメッセージ一覧を送る
        /// </summary>
        /// <param name="targetId"></param>
        /// <param name="chatType"></param>
        /// <param name="messageList"></param>
        /// <param name="updateType"></param>
        void SendChatList(string targetId, ChatType chatType, List<MessageInfoDisp> messageList, MessageUpdateType updateType);

        void SendNotifyMessage(string targetId, ChatType chatType, bool newSystemMessage = false);

        /// <summary>
        /// チャット画面に表示している画面を保持する
        /// </summary>
        /// <param name="targetId"></param>
        /// <param name="chatType"></param>
        void SetDispChat(string targetId, ChatType chatType);

        /// <summary>
        /// This method and GetMessageRegistReadModel take no arguments, so each model is built from
        /// state the implementation holds rather than from the caller.
        /// </summary>
        ChatGetMessagesRequestModel GetMessageHistoryModel();

        ChatRegistReadRequestModel GetMessageRegistReadModel();

        void UpdateMessageReadFlag(string targetId, ChatType chatType, string messageId);

        /// <summary>
        /// systemUnreadNum is an int, while GetSystemUnread reports only a bool.
        /// </summary>
        void SetActiveMessageUserList(List<SocialMessageDispAccount> list, int systemUnreadNum);

        List<SocialMessageDispAccount> GetActiveMessageUserList();

        void DeleteActiveMessageUserList(string accId);

        string GetUploadImageUrl();

        /// <summary>
        /// REST APIで丸ごとシステムメッセージを保存しておく
        /// ヘッダーアイコンから表示する
        /// ・クライアント起動時に取得
        /// ・新規システムメッセージ受信時に更新
        /// </summary>
        /// <param name="info"></param>
        void SetSystemMessageInfo(MessageInfo info, bool notify = false);

        bool GetSystemUnread();

        MessageInfoDisp GetMessageInfoDisp(string messageId);

        /// <summary>
        /// 接続中のシークレットであればビューのみ削除
        /// それ以外ならチャット相手に通知して削除
        /// </summary>
        /// <param name="info"></param>
        void DeleteMessage(MessageInfo info);

        /// <summary>
        /// The parameter has the same shape as IAppHelper.SignalSendMaintenance: it takes a
        /// MaintenanceType and a bool and returns a Task, so that method can be passed in directly.
        /// </summary>
        void LoginCompleted(Func<MaintenanceType, bool, Task> MaintenanceAction);

        void SetFriendDataComplete(bool state);

        bool IsFriendDataComplete();

        List<string> GetFilterResultAccId(FriendType friendType, string searchWord);

        /// <summary>
        /// Friend lists are set and read per FriendType, so each of the four kinds has its own
        /// list.
        /// </summary>
        void SetFriendList(FriendType friendType, List<SimpleAccount> list);

        SimpleAccount GetFriendByAccId(FriendType friendType, string accId);

        List<SimpleAccount> GetFriendList(FriendType friendType);

        /// <summary>
        /// The return type is a nullable FriendType, so callers must handle null as well as the
        /// four list kinds.
        /// </summary>
        FriendType? GetFriendType(string accId);

        void SetFriendFavorite(string friendAccId, bool isFavorite);

        /// <summary>
        /// フレンドをlocalのデータから削除する
        /// </summary>
        /// <param name="friendAccId"></param>
        void FriendDelete(string friendAccId);

        void TestUpdateProfile(string friendAccId);

        ProgressMessageInfoDisp GetCommunityStateProgressMessageInfoDisp(CommunityState state);

        void SendIpcSocialBadge();

        void ClearSocialData();

        void SetEnableSocialIpc(bool enabled);

        bool IsEnableSocialIpc();

        /// <summary>
        /// isPending defaults to false, which selects the non-pending collection unless true is
        /// passed; SetGroupInfo and GetGroupList behave the same way.
        /// </summary>
        void SetGroupList(List<GroupInfo> list, bool isPending = false);

        void SetGroupInfo(GroupInfo info, bool isPending = false);

        List<GroupInfo> GetGroupList(bool isPending = false);

        /// <summary>
        /// Here isPending is a nullable bool that defaults to null, a third choice besides pending
        /// and not pending.
        /// </summary>
        GroupInfo GetGroupInfo(string groupId, bool? isPending = null);

        /// <summary>
        /// info defaults to null, so a response can be given with only a group id and a response
        /// type.
        /// </summary>
        void GroupInvitation(string groupId, GroupInvitationResponseType res, GroupInfo info = null);

        /// <summary>
        /// onlyNoPending defaults to false.
        /// </summary>
        void GroupDelete(string groupId, bool onlyNoPending = false);

        void GroupWithDraw(string groupId);

        void SendUpdateGroupInfo(string groupId, bool newAdd, bool isPending = false);

        /// <summary>
        /// isPending is nullable here too, but it defaults to false rather than null, so null must
        /// be passed explicitly.
        /// </summary>
        void SendDeleteGroupInfo(string groupId, bool? isPending = false);
    }
}
