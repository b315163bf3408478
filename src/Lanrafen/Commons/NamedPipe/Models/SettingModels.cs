using System.Collections.Generic;
using Lanrafen.Commons.Client;

namespace Lanrafen.Commons.NamedPipe.Models
{
    /// <summary>
    /// アカウントごとのユーザー設定オプションです。
    /// </summary>
    public class UserSettingOptions
    {
        /// <summary>
        /// 自動ログインするかどうかです。
        /// </summary>
        public bool AutoLogin;

        /// <summary>
        /// コンテンツ規約への同意履歴です。
        /// </summary>
        public List<ContentTermsAgree> contentTermsAgrees = new List<ContentTermsAgree>();

        /// <summary>
        /// 通知設定です。
        /// </summary>
        public NotificationSettings notification = new NotificationSettings();
    }

    /// <summary>
    /// コンテンツ規約への同意です。
    /// </summary>
    public class ContentTermsAgree
    {
        /// <summary>
        /// コンテンツのcuidです。
        /// </summary>
        public string cuid;

        /// <summary>
        /// 規約のIDです。
        /// </summary>
        public int termsId;

        /// <summary>
        /// 同意した日時です。
        /// </summary>
        public string agree_date;
    }

    /// <summary>
    /// 通知設定です。項目名は画面の設定キーと同じです。
    /// </summary>
    public class NotificationSettings
    {
        public bool app_quit_dialog_display = true;
        public bool notification_function_display = true;
        public bool n_friend_request_received = true;
        public bool n_friend_login = true;
        public bool n_message_reception = true;
        public bool n_invite_to_chat_group = true;
        public bool n_installation_complete = true;
        public bool n_update_complete = true;
        public bool n_content_start_launcher_minimize = true;
        public bool n_performance_achievement = true;
        public bool s_friend_request_received = true;
        public bool s_friend_login = true;
        public bool s_message_reception = true;
        public bool s_invite_to_chat_group = true;
        public bool s_installation_complete = true;
        public bool s_update_complete = true;
        public bool s_content_start_launcher_minimize = true;
        public bool s_performance_achievement = true;
    }

    /// <summary>
    /// Install location of one content.
    /// </summary>
    public class BsInstallationInfo
    {
        public string cuid;
        public string install_location;
        public string install_dir_name;
    }

    /// <summary>
    /// Settings the service keeps.
    /// </summary>
    public class BsOptionSettingsModel
    {
        public List<BsInstallationInfo> bs_installation_list;
    }

    /// <summary>
    /// Settings shared by every account of the machine.
    /// </summary>
    public class GlobalSettingModel
    {
        public string DeviceId;
        public string LauncherPath;
        public bool auto_login;
        public List<WindowsUserSetting> windows_user_settings;
    }

    /// <summary>
    /// Settings file as the service reads it.
    /// </summary>
    public class TotalSettingModel
    {
        public GlobalSettingModel Global;
        public UserSettingModel User;
    }

    /// <summary>
    /// One setting change.
    /// </summary>
    public class UpdateSettingItem
    {
        public string target_name;
        public string target_key;
        public string target_value;
        public string cuid;
    }

    /// <summary>
    /// Settings of one Windows user.
    /// </summary>
    public class WindowsUserSetting
    {
        public string UserName;
        public string CacheClearDate;
    }
}
