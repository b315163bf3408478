using System.Collections.Generic;
using Lanrafen.Commons.Defines;

namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// Signal hub payload, received for ChangeLoginState.
    /// </summary>
    public class SignalChangeLoginState
    {
        public CommunityState state;
        public string logout_at;
    }

    /// <summary>
    /// Signal hub payload, received for NotifyChatMessageDelete.
    /// </summary>
    public class SignalChatNotifyDeleteMessageModel
    {
        public MessageInfo info;
    }

    /// <summary>
    /// Signal hub payload, received for NotifyChatUploadImage.
    /// </summary>
    public class SignalChatNotifyImageModel
    {
        public MessageInfo image_info;
    }

    /// <summary>
    /// Signal hub payload, received for NotifyChatTextMessage.
    /// </summary>
    public class SignalChatNotifyTextModel
    {
        public MessageInfo textmessage_info;
    }

    /// <summary>
    /// Signal hub payload, sent with SendChatMessageDelete.
    /// </summary>
    public class SignalChatSendDeleteMessageModel
    {
        public MessageInfo info;
    }

    /// <summary>
    /// Signal hub payload, sent with SendChatUploadImage.
    /// </summary>
    public class SignalChatSendImageModel
    {
        public MessageInfo image_info;
    }

    /// <summary>
    /// Signal hub payload, sent with SendChatTextMessage.
    /// </summary>
    public class SignalChatSendTextModel
    {
        public MessageInfo textmessage_info;
    }

    /// <summary>
    /// Signal hub payload, sent with SendFriendOperation.
    /// </summary>
    public class SignalFriendOperationRequestModel
    {
        public string acc_id;
        public string target_accId;
        public SignalFriendOperationType operation_type;
    }

    /// <summary>
    /// Signal hub payload, received for NotifyFriendOperation.
    /// </summary>
    public class SignalFriendOperationResponseModel
    {
        public SignalFriendOperationType operation_type;
        public SimpleAccount simpleAccount;
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// Signal hub payload, received for NotifyGroupOperation.
    /// </summary>
    public class SignalGroupNotifyOperationModel
    {
        public SignalGroupOperationType operation_type;
        public GroupInfo group_info;
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// Signal hub payload, sent with SendGroupOperation.
    /// </summary>
    public class SignalGroupSendOperationModel
    {
        public string target_group_id;
        public List<string> specially_accIds;
        public SignalGroupOperationType operation_type;
    }

    /// <summary>
    /// Signal hub payload, received for NotifyMaintenance.
    /// </summary>
    public class SignalNotifyMaintenanceResponseModel
    {
        public MaintenanceType maintenance_type;
        public bool is_maintenance;
    }

    /// <summary>
    /// Signal hub payload, received for ChangeProfile.
    /// </summary>
    public class SignalProfileChangeResponseModel
    {
        public SimpleAccount simpleAccount;
    }

    /// <summary>
    /// Signal hub payload, received for ChangeGamePlayState.
    /// </summary>
    public class ToClientGameProgressModel
    {
        public string acc_id;
        public AccountContent account_content;
        public ProgressMessageInfo messageInfo;
    }

    /// <summary>
    /// Signal hub payload, received for NotifyAchievement.
    /// </summary>
    public class ToSignalSvAchievementRequestModel
    {
        public int from_level;
        public int to_level;
        public int to_point;
        public int to_coin;
        public int platinum;
        public int gold;
        public int silver;
        public int bronze;
        public List<ContentInfo> contents;

        /// <summary>
        /// Achievement gained in one content.
        /// </summary>
        public class ContentInfo
        {
            public string content_unique_id;
            public string game_icon_url;
            public string game_name;
            public string name;
            public int to_point;
            public TrophyType trophy_type;
            public string complete_date;
        }
    }
}
