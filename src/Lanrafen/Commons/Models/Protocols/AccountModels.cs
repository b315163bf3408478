using System.Collections.Generic;
using Lanrafen.Commons.Defines;

namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// The signed-in account with its disclosure settings.
    /// </summary>
    public class Account : BaseAccount
    {
        public CommunityStateDisclosure community_state_disclosure;
        public DisclosureScope disclosure_scope;
    }

    /// <summary>
    /// A content the account plays, with its user name.
    /// </summary>
    public class AccountContent
    {
        public string cuid;
        public string user_name;
        public DisclosureScope? disclosure_scope;
    }

    /// <summary>
    /// AccountContent with the content's name and icon for display.
    /// </summary>
    public class AccountContentDisp
    {
        public string cuid;
        public string user_name;
        public DisclosureScope? disclosure_scope;
        public string icon_url;
        public string content_name;
    }

    /// <summary>
    /// Per-account value of a content's unique config.
    /// </summary>
    public class AccountContentUniqueConfig
    {
        public string content_id;
        public string name;
        public string value;
    }

    /// <summary>
    /// Launcher version that can be played, and where its package is: the reply of
    /// /api/app/version and the error body of NotPlayableVersion.
    /// </summary>
    public class AppVersionInfo
    {
        public string version;
        public string update_url;
    }

    /// <summary>
    /// Account fields shown in profiles.
    /// </summary>
    public class BaseAccount
    {
        public string acc_id;
        public string name;
        public string source_url;
        public string avatar_id;
        public string friend_code;
        public string comment;
        public string logout_at;
    }

    /// <summary>
    /// API request of /api/account/info.
    /// </summary>
    public class GetAccountRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/account/info.
    /// </summary>
    public class GetAccountResponseModel
    {
        public Account account;
        public string launcher_id;
        public List<AccountContent> account_content_list;
        public ProgressMessageInfo progress_message;
        public AccountAchievementInfo achievementInfo;
        public bool required_chat_terms_agree;
        public List<AccountContentUniqueConfig> unique_config;
        public bool lanrafen_mailauth;
        public bool account_mailauth;
        public CommunityState communityState;
    }

    /// <summary>
    /// API request of /api/avatar/list.
    /// </summary>
    public class GetUserAvatarListRequestModel
    {
        public string acc_id;
        public LanguageDefine language;
    }

    /// <summary>
    /// API response of /api/avatar/list.
    /// </summary>
    public class GetUserAvatarListResponseModel
    {
        public List<AvatarInfo> avatar_list;

        /// <summary>
        /// One avatar.
        /// </summary>
        public class AvatarInfo
        {
            public string avatar_id;
            public string source_url;
        }
    }

    /// <summary>
    /// The account's progress message for a content.
    /// </summary>
    public class ProgressMessageInfo
    {
        public string cuid;
        public string message;
    }

    /// <summary>
    /// Progress message with the content's name and icon.
    /// </summary>
    public class ProgressMessageInfoDisp
    {
        public string cuid;
        public string message;
        public string icon_url;
        public string content_name;
    }

    /// <summary>
    /// Account as it appears in friend and member lists.
    /// </summary>
    public class SimpleAccount
    {
        public string acc_id;
        public string name;
        public string avatar_url;
        public CommunityState community_state;
        public bool is_favorite;
        public string logout_at;
        public ProgressMessageInfo progress_message;
    }

    /// <summary>
    /// API request of /api/account/update.
    /// </summary>
    public class UpdateAccountRequestModel
    {
        public string acc_id;
        public List<UpdateAccountItem> update_list;

        /// <summary>
        /// One profile change.
        /// </summary>
        public class UpdateAccountItem
        {
            public AccountUpdateType update_type;
            public string value;
        }
    }

    /// <summary>
    /// API response of /api/account/update.
    /// </summary>
    public class UpdateAccountResponseModel
    {
    }
}
