/*
 * Message and social update shapes sent to the chat views. MessageListModel carries a chat type,
 * an update type, a target id, older-than markers and the messages. PrivateMessageList adds the
 * partner account and unread count, and GroupMessageList adds the group info. Each of the
 * remaining classes carries one kind of change: a group update or delete, a message delete, member
 * requests, notifications, active users, a friend profile, a favourite or a group setting.
 */
using System.Collections.Generic;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Commons.Models.Protocols;

namespace Lanrafen.Launcher.ViewModels
{
    public class MessageListModel
    {
        public ChatType chat_type;
        public MessageUpdateType updateType;
        public string target_id;
        public string older_than_message_id;
        public string older_than_time;
        public List<MessageInfoDisp> messages;
        public string oldest_message_create_at;
    }

    public class PrivateMessageList : MessageListModel
    {
        public SimpleAccount account;
        public int unread_num;
    }
    public class GroupMessageList : MessageListModel
    {
        public GroupInfo group_info;
    }
    public class UpdateGroupModel
    {
        public bool new_add;
        public bool is_pending;
        public GroupInfo info;
    }
    public class DeleteGroupModel
    {
        public string group_id;
        /// <summary>
        /// Nullable, so it is null when the pending state is not set.
        /// </summary>
        public bool? is_pending;
    }
    public class DeleteMessage
    {
        public MessageInfoDisp info;
    }
    public class MemberRequest
    {
        public string group_id;
        public List<string> acc_ids;
    }

    public class NotifyMessage
    {
        public ChatType chat_type;
        public string target_id;
        public int unread_num;
        public SimpleAccount account;
        public bool new_system_message;
        public GroupInfo group;
    }

    public class ActiveMessageUserList
    {
        public List<SocialMessageDispAccount> users;
        public bool systemUnRead;
    }

    public class UpdateFriendProfileModel
    {
        public SimpleAccount account;
        public bool has_friend;
        public bool has_group;
        public bool has_message;
    }

    public class ChangeFavorite
    {
        public string target_id;
        public bool is_favorite;
    }

    public class ChangeGroupSetting
    {
        public string group_id;
        /// <summary>
        /// Says which group setting changes; value carries the new setting as a string.
        /// </summary>
        public GroupSettingChangeType change_type;
        public string value;
    }
}
