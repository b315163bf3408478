using System.Collections.Generic;
using Lanrafen.Commons.Defines;

namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// API request of /api/content/execute/log/save.
    /// </summary>
    public class ContentExecuteLogRequestModel
    {
        public string acc_id;
        public string content_unique_id;
        public LanguageDefine language;
        public bool from_shortcut;
    }

    /// <summary>
    /// API response of /api/content/execute/log/save.
    /// </summary>
    public class ContentExecuteLogResponseModel
    {
    }

    /// <summary>
    /// API request of /api/content/generate_lanrafen_authcode.
    /// </summary>
    public class ContentLanrafenAuthcodeRequestModel
    {
        public string acc_id;
        public string content_unique_id;
    }

    /// <summary>
    /// API response of /api/content/generate_lanrafen_authcode.
    /// </summary>
    public class ContentLanrafenAuthcodeResponseModel
    {
        public bool is_maintenance;
        public string lanrafen_authcode;
    }

    /// <summary>
    /// API request of /api/content/list.
    /// </summary>
    public class ContentListRequestModel
    {
        public LanguageDefine language;
        public string acc_id;
        public string content_group_key;
        public bool releasenotes;
    }

    /// <summary>
    /// API response of /api/content/list.
    /// </summary>
    public class ContentListResponseModel
    {
        public List<Content> pc_contents;
        public List<Content> browser_contents;
        public LauncherReleasenotesInfo launcher_releasenotes;

        /// <summary>
        /// One content of the list.
        /// </summary>
        public class Content
        {
            public string cuid;
            public string content_id;
            public string name;
            public string icon_url;
            public string list_display_name;
            public string banner_url;
            public bool is_new;
            public int launcher_index;
        }
    }

    /// <summary>
    /// API request of /api/content/login/log/save.
    /// </summary>
    public class ContentLoginLogRequestModel
    {
        public string content_unique_id;
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/content/login/log/save.
    /// </summary>
    public class ContentLoginLogResponseModel
    {
    }

    /// <summary>
    /// API request of /api/content/tabs.
    /// </summary>
    public class ContentTabRequestModel
    {
        public string cuid;
        public LanguageDefine language;
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/content/tabs.
    /// </summary>
    public class ContentTabResponseModel
    {
        public string cuid;
        public string install_background_url;
        public string background_url;
        public string background_color;
        public string logo_up_color;
        public string logo_down_color;
        public string font_color;
        public string execute_url;
        public List<TermsInfo> terms;
        public bool is_create_shortcut;
        public string support_page_url;
        public LoginType login_type;
        public bool install_permit;
        public List<TabInfo> tabs;
        public List<ContentUniqueConfigInfo> unique_configs;

        /// <summary>
        /// One choice of a unique config.
        /// </summary>
        public class ConfigItem
        {
            public string item_name;
            public string start_arguments;
            public bool is_default;
        }

        /// <summary>
        /// A unique config of the content.
        /// </summary>
        public class ContentUniqueConfigInfo
        {
            public string config_name;
            public List<ConfigItem> items;
        }

        /// <summary>
        /// One tab of the content page.
        /// </summary>
        public class TabInfo
        {
            public ContentTabType tab_type;
            public string url;
        }

        /// <summary>
        /// Terms of the content and their update date.
        /// </summary>
        public class TermsInfo
        {
            public int terms_id;
            public string terms_update_date;
        }
    }

    /// <summary>
    /// API request of /api/content/term_agree/log/save.
    /// </summary>
    public class ContentTermAgreeLogRequestModel
    {
        public string content_unique_id;
        public string acc_id;
        public int terms_id;
    }

    /// <summary>
    /// API response of /api/content/term_agree/log/save.
    /// </summary>
    public class ContentTermAgreeLogResponseModel
    {
    }

    /// <summary>
    /// Terms of a content with their confirmation date.
    /// </summary>
    public class ContentTermsInfo
    {
        public int terms_id;
        public string confirm_date;
        public string title;
        public string text;
    }

    /// <summary>
    /// API request of /api/content/terms.
    /// </summary>
    public class ContentTermsRequestModel
    {
        public string cuid;
        public LanguageDefine language;
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/content/terms.
    /// </summary>
    public class ContentTermsResponseModel
    {
        public string cuid;
        public bool is_maintenance;
        public List<ContentTermsInfo> terms_data;
    }

    /// <summary>
    /// Unique configs of one content.
    /// </summary>
    public class ContentUniqueConfig
    {
        public string content_id;
        public List<ContentTabResponseModel.ContentUniqueConfigInfo> configs;
    }

    /// <summary>
    /// API request of /api/content/login/url.
    /// </summary>
    public class GetContentAccessUrlRequestModel
    {
        public string acc_id;
        public string cuid;
        public bool auto_login;
    }

    /// <summary>
    /// API response of /api/content/login/url.
    /// </summary>
    public class GetContentAccessUrlResponseModel
    {
        public string access_url;
        public bool is_maintenance;
    }

    /// <summary>
    /// Game login state that the content login page reports.
    /// </summary>
    public class GetContentLoginStateResponseModel
    {
        public LoginState login_state;
        public LoginErrorCode error_code;
        public string cuid;
        public string code;

        /// <summary>
        /// Errors of the content login page.
        /// </summary>
        public enum LoginErrorCode
        {
            None
        }
    }

    /// <summary>
    /// Release notes of the launcher.
    /// </summary>
    public class LauncherReleasenotesInfo
    {
        public string message;
        public string release_date;
    }
}
