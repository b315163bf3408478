using System.Collections.Generic;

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
}
