/*
 * Defines Redis key names as static read-only strings for caches, login state, tokens and
 * maintenance flags. Most are templates whose {0} and {1} markers are composite-format
 * placeholders, so formatting a template with one or two values produces a concrete key. The
 * others are fixed keys used as they stand. These strings are the keys themselves, so changing one
 * leaves data stored under the old name unreachable through the new one.
 */
namespace Lanrafen.Launcher.Libraries.Define
{
    public class RedisKeyDefine
    {
        // Publicでオンプレ本番と区別化する場合はココの値も変えてください
        public static readonly string ContentListCacheName = "content-list-{0}";
        public static readonly string LoginCachePrefix = "lanrafen-login-state-{0}";
        public static readonly string LoginDevicePrefix = "lanrafen-login-device-{0}";
        public static readonly string AccountInfoCachePrefix = "lanrafen-account-info-{0}";
        public static readonly string AccountContentConfigCachePrefix = "lanrafen-account-content-config-{0}";
        /// <summary>
        /// Needs two format arguments; string.Format with only one throws a FormatException because
        /// {1} has no value.
        /// </summary>
        public static readonly string UserAvatarCachePrefix = "user-account_avatar-{0}-{1}";
        public static readonly string ContentExecuteInfoCachePrefix = "content-execute-info-{0}";
        public static readonly string ContentExecuteAuthCachePrefix = "content-execute-auth-{0}";
        public static readonly string ContentLoginInfoPrefix = "content-login-{0}";
        public static readonly string ContentLoginAuthInfoPrefix = "content-login-auth-{0}";
        public static readonly string TryContentLoginLANDALIN = "try-content-login-{0}";
        /// <summary>
        /// Like the avatar key, this template and the refresh-token template below each need two
        /// format arguments.
        /// </summary>
        public static readonly string PublicAccessTokenPrefix = "access-token-{0}-{1}";
        public static readonly string PublicRefreshTokenPrefix = "refresh-token-{0}-{1}";
        public static readonly string SessionTokenKeyPrefix = "session-token-{0}";
        public static readonly string SessionAccidKeyPrefix = "session-accid-{0}";
        public static readonly string DebugLANDALINAuthCode = "debug-landalin-auth-code-{0}";
        public static readonly string DebugLANDALINAccessCode = "debug-landalin-access-code-{0}";
        public static readonly string UpdateGameProgressCachePrefix = "update-game-progress-{0}";
        public static readonly string PublicIndividualAccessTokenKey = "lanrafen-individual-access-token-{0}";
        public static readonly string PublicIndividualRefreshTokenKey = "lanrafen-individual-refresh-token-{0}";
        public static readonly string LanrafenAccessTokenCacheKey = "lanrafen-accesstoken-{0}";
        public static readonly string TempHoldLANDALINAccessTokenKey = "tmp-landalin-accesstoken-{0}";
        public static readonly string ExpageLoginPrefix = "forum-login-info-{0}";
        public static readonly string ZendaraAuthInfoPrefix = "landalin-authnication-info-{0}";
        /// <summary>
        /// From here down to IsChatMaintenance the keys carry no placeholder, so each one names a
        /// single shared entry rather than one entry per value.
        /// </summary>
        public static readonly string AvatarChacheKey = "avatar-chache";
        public static readonly string MaintenanceNotices = "maintenance-state-list";
        public static readonly string IsMaintenance = "is-maintenance";
        public static readonly string IsSkipMailAuth = "is-skip-mail-auth";
        public static readonly string IsChatMaintenance = "is-chat-maintenance";
        public static readonly string IsVersionDiffCached = "is-version-diff-cached-{0}";
        public static readonly string EnvironmentVersion = "version-environment-{0}";
        public static readonly string LauncherStorage = "Launcher-Storage-{0}";
        public static readonly string ContentGroupHashKey = "lanrafen-contentgroup-hash";
        public static readonly string ContentVersionCacheState = "lanrafen-content-version-cache-{0}";
        public static readonly string StacktraceThrowSlackCounter = "stacktrace-systemtype-{0}";

        /// <summary>
        /// A single fixed key with no per-value part.
        /// </summary>
        public static readonly string CurrentToastCacheState = "lanrafen-current-toast-cache";
    }
}
