namespace Lanrafen.Commons.Defines
{
    /// <summary>
    /// アプリケーション定義
    /// </summary>
    public static class AppDefine
    {
        /// <summary>
        /// Shown in window titles, the tray and toasts.
        /// </summary>
        public const string AppName = "Lanrafen";

        /// <summary>
        /// Windows service name of the bridge service.
        /// </summary>
        public const string BridgeServiceName = "GarneNexService";

        /// <summary>
        /// Prefix of a shortcut URL: prefix + "cuid/env/groupKey".
        /// </summary>
        public const string URLProtocol = "lanrafen://";

        /// <summary>
        /// File name of the downloaded launcher updater.
        /// </summary>
        public const string StarterAppName = "LanrafenStarter.exe";

        /// <summary>
        /// A file of this name in the working directory turns DevTools on.
        /// </summary>
        public const string DevelopmentToolEnableFileName = "devtool_enable";
    }

    /// <summary>
    /// Command-line switches of the launcher (--name=value).
    /// </summary>
    public static class ClientStartArgument
    {
        public const string ShortCutKey = "shortcut";
        public const string Environment = "environment";
        public const string NoUpdate = "noupdate";
        public const string ContentGroupKey = "groupkey";
        public const string CuidKey = "cuid";
        public const string ForceUpdate = "forceupdate";
        public const string Tray = "tray";
    }

    /// <summary>
    /// ソーシャル定義
    /// </summary>
    public static class SocailDefine
    {
        /// <summary>
        /// The system account whose messages appear in the system chat.
        /// </summary>
        public const string BANDANA_ACC_ID = "bandana";
        public const string BANDANA_NAME = "Lanrafen";
        public const string BANDANA_ICON_URL = "/img/icon32.png";

        /// <summary>
        /// Compared with FriendType names: every friend list.
        /// </summary>
        public const string FriendTypeAll = "All";

        public const DisclosureScope DefaultDisclosureScope = DisclosureScope.All;
        public const int ChatActiveUserGetLimit = 50;
        public const int FriendCountMax = 100;
        public const int FriendRequestCountMax = 50;
        public const int GroupMemberCountMax = 30;
        public const int GroupNameMaxLength = 20;
        public const int GroupCommentMaxLength = 100;
    }

    /// <summary>
    /// アカウント定義
    /// </summary>
    public static class AccountDefine
    {
        public const int NameMinLength = 1;
        public const int NameMaxLength = 20;
        public const int CommentMaxLength = 100;
    }

    /// <summary>
    /// ランチャーの初期設定
    /// </summary>
    public static class LauncherDefaultOption
    {
        public const LanguageDefine Language = LanguageDefine.ja;
    }

    /// <summary>
    /// ランチャーの既定色
    /// </summary>
    public static class LauncherDefaultColor
    {
        public const string BackgroundColor = "#20232a";
        public const string FontColor = "#ffffff";
    }
}
