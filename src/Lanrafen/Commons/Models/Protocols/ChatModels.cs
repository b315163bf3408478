using System.Collections.Generic;
using Lanrafen.Commons.Defines;

namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// API request of /api/chat/delete_active_message_user.
    /// </summary>
    public class ChatDeleteActiveMessageUserRequestModel
    {
        public string acc_id;
        public string friend_acc_id;
    }

    /// <summary>
    /// API response of /api/chat/delete_active_message_user.
    /// </summary>
    public class ChatDeleteActiveMessageUserResponseModel
    {
    }

    /// <summary>
    /// API request of /api/chat/message_delete.
    /// </summary>
    public class ChatDeleteMessageRequestModel
    {
        public string acc_id;
        public ChatType chat_type;
        public string target_id;
        public string message_id;
    }

    /// <summary>
    /// API response of /api/chat/message_delete.
    /// </summary>
    public class ChatDeleteMessageResponseModel
    {
        public MessageInfo info;
    }

    /// <summary>
    /// API request of /api/chat/get_active_message_users.
    /// </summary>
    public class ChatGetActiveMessageUsersRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/chat/get_active_message_users.
    /// </summary>
    public class ChatGetActiveMessageUsersResponseModel
    {
        public List<SocialMessageDispAccount> message_friends;
        public int system_unread_num;
    }

    /// <summary>
    /// API request of /api/chat/get_messages.
    /// </summary>
    public class ChatGetMessagesRequestModel
    {
        public string acc_id;
        public ChatType chat_type;
        public string target_id;
        public string older_than_message_id;
        public string older_than_time;
    }

    /// <summary>
    /// API response of /api/chat/get_messages.
    /// </summary>
    public class ChatGetMessagesResponseModel
    {
        public List<MessageInfo> messages;
        public string oldest_message_create_at;
    }

    /// <summary>
    /// Reply of /api/chat/upload_image, posted by the page.
    /// </summary>
    public class ChatImageUploadResponseModel
    {
        public SendMessageErrorCode message_error;
        public string penalty_date;
        public ErrorCode error_code;
        public MessageInfo image_info;
    }

    /// <summary>
    /// API request of /api/chat/regist_read_messages.
    /// </summary>
    public class ChatRegistReadRequestModel
    {
        public string acc_id;
        public ChatType chat_type;
        public string target_id;
        public string message_id;
    }

    /// <summary>
    /// API response of /api/chat/regist_read_messages.
    /// </summary>
    public class ChatRegistReadResponseModel
    {
    }

    /// <summary>
    /// API request of /api/chat/send_textmessage.
    /// </summary>
    public class ChatSendTextRequestModel
    {
        public string acc_id;
        public ChatType chat_type;
        public string target_id;
        public string message;
    }

    /// <summary>
    /// API response of /api/chat/send_textmessage.
    /// </summary>
    public class ChatSendTextResponseModel
    {
        public SendMessageErrorCode message_error;
        public string penalty_date;
        public MessageInfo textmessage_info;
    }

    /// <summary>
    /// API request of /api/chat/term_agree/log/save.
    /// </summary>
    public class ChatTermAgreeLogRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/chat/term_agree/log/save.
    /// </summary>
    public class ChatTermAgreeLogResponseModel
    {
    }

    /// <summary>
    /// A chat message.
    /// </summary>
    public class MessageInfo
    {
        public string message_id;
        public string acc_id;
        public string name;
        public string icon_url;
        public ChatType chat_type;
        public string target_id;
        public string message;
        public MessageType message_type;
        public string create_at;
        public bool is_read;
    }

    /// <summary>
    /// A chat message with display dates.
    /// </summary>
    public class MessageInfoDisp
    {
        public MessageInfo info;
        public string disp_time;
        public string disp_date;
        public string distinction_date;
    }

    /// <summary>
    /// Chat partner with the last message time and unread count.
    /// </summary>
    public class SocialMessageDispAccount
    {
        public SimpleAccount account;
        public string last_message_at;
        public int unread_num;
    }
}
