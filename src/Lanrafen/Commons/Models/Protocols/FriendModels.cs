using System.Collections.Generic;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols.Social;

namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// API request of /api/friend/change_favorite_setting.
    /// </summary>
    public class ChangeFriendFavoriteRequestModel
    {
        public string acc_id;
        public string friend_acc_id;
        public bool is_favorite;
    }

    /// <summary>
    /// API response of /api/friend/change_favorite_setting.
    /// </summary>
    public class ChangeFriendFavoriteResponseModel
    {
    }

    /// <summary>
    /// API request of /api/friend/delete.
    /// </summary>
    public class DeleteFriendRequestModel
    {
        public string acc_id;
        public string friend_acc_id;
    }

    /// <summary>
    /// API response of /api/friend/delete.
    /// </summary>
    public class DeleteFriendResponseModel
    {
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/friend/block/edit.
    /// </summary>
    public class EditBlockAccountRequestModel
    {
        public FriendEditMethod edit_method;
        public string acc_id;
        public string friend_acc_id;
    }

    /// <summary>
    /// API response of /api/friend/block/edit.
    /// </summary>
    public class EditBlockAccountResponseModel
    {
    }

    /// <summary>
    /// API request of /api/friend/pending/edit.
    /// </summary>
    public class EditPendingFriendRequestModel
    {
        public FriendEditMethod edit_method;
        public string acc_id;
        public string friend_acc_id;
    }

    /// <summary>
    /// API response of /api/friend/pending/edit.
    /// </summary>
    public class EditPendingFriendResponseModel
    {
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/friend/request/edit.
    /// </summary>
    public class EditRequestFriendRequestModel
    {
        public FriendEditMethod edit_method;
        public string acc_id;
        public string friend_acc_id;
    }

    /// <summary>
    /// API response of /api/friend/request/edit.
    /// </summary>
    public class EditRequestFriendResponseModel
    {
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/friend/block/list.
    /// </summary>
    public class GetBlockAccountsRequest
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/friend/block/list.
    /// </summary>
    public class GetBlockAccountsResponse
    {
        public List<SimpleAccount> accounts;
    }

    /// <summary>
    /// API request of /api/account/friend_info.
    /// </summary>
    public class GetFriendAccountRequestModel
    {
        public string acc_id;
        public string friend_code;
        public string friend_acc_id;
    }

    /// <summary>
    /// API response of /api/account/friend_info.
    /// </summary>
    public class GetFriendAccountResponseModel
    {
        public BaseAccount account;
        public bool is_favorite;
        public CommunityState communityState;
        public List<AccountContent> account_content_list;
        public ProgressMessageInfo progress_message;
    }

    /// <summary>
    /// API request of /api/friend/all/list.
    /// </summary>
    public class GetFriendListAllRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/friend/all/list.
    /// </summary>
    public class GetFriendListAllResponseModel
    {
        public bool is_chat_maintenance;
        public List<SimpleAccount> friend_accounts;
        public List<SimpleAccount> pending_accounts;
        public List<SimpleAccount> requesting_accounts;
    }

    /// <summary>
    /// API request of /api/friend/list.
    /// </summary>
    public class GetFriendListRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/friend/list.
    /// </summary>
    public class GetFriendListResponseModel
    {
        public List<SimpleAccount> friends;
    }

    /// <summary>
    /// API request of /api/friend/pending/list.
    /// </summary>
    public class GetPendingFriendRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/friend/pending/list.
    /// </summary>
    public class GetPendingFriendResponseModel
    {
        public List<SimpleAccount> accounts;
    }

    /// <summary>
    /// API request of /api/friend/request/list.
    /// </summary>
    public class GetRequestsFriendRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/friend/request/list.
    /// </summary>
    public class GetRequestsFriendResponseModel
    {
        public List<SimpleAccount> accounts;
    }
}
