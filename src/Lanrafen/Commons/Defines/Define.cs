/*
 * Gathers shared enumerations for hub names, languages, hub method codes, login and maintenance
 * kinds, social and chat states, download speed steps and display options. Members without an
 * explicit value take their position from zero, so inserting or reordering them shifts every later
 * value; explicitly numbered members keep their numbers whatever their order. Each of the first
 * five client notification codes is its server send code plus 100, as with 1001 and 1101, but the
 * chat codes do not follow this pattern. Display attributes from
 * System.ComponentModel.DataAnnotations attach a readable name to a member.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanrafen.Commons.Defines
{
    /// <summary>
    /// SignalR接続先Hub名
    /// </summary>
    public enum HubType
    {
        /// <summary>
        /// The member names are lowercase, so ToString yields exactly chat or general.
        /// </summary>
        chat,
        general
    }

    /// <summary>
    /// 言語区分リスト
    /// </summary>
    public enum LanguageDefine
    {
        /// <summary>
        /// By position ja is 0 and en is 1; any other integer cast to this type names no member.
        /// </summary>
        ja,
        en
    }

    /// <summary>
    /// システム区分
    /// </summary>
    public enum SystemType
    {
        /// <summary>
        /// クライアント
        /// </summary>
        Client,

        /// <summary>
        /// クライアント(Electron .NET)
        /// </summary>
        Client_Electron,

        /// <summary>
        /// サーバー
        /// </summary>
        Server
    }

    /// <summary>
    /// SignalSendMessage用用途別メソッド
    /// </summary>
    public enum GeneralServerHubMethod
    {
        // ログイン状態の送信
        SendLoginState = 1001,
        // ログイン状態設定の送信
        SendLoginStateSettings = 1002,

        // プロフィールの送信
        SendProfile = 2001,

        // フレンド関連の送信
        SendFriendOperation = 10004,

        // グループ関連の送信
        SendGroupOperation = 20007,

        // Play状態に関する送信
        SendGamePlayState = 50001,

        // 共通チャットテキストメッセージ送信
        SendChatTextMessage = 1000005,

        // 共通チャット画像メッセージ送信
        SendChatUploadImage = 1000006,

        // 共通チャットメッセージ削除
        SendChatMessageDelete = 1000007
    }

    /// <summary>
    /// クライアント向け通知メソッド
    /// </summary>
    public enum GeneralClientHubMethod
    {
        // メンテナンス通知
        NotifyMaintenance = 101,

        // ログイン状態の通知
        ChangeLoginState = 1101,

        // プロフィールの通知
        ChangeProfile = 2101,

        // フレンド操作を通知
        NotifyFriendOperation = 10104,

        // グループ操作を通知
        NotifyGroupOperation = 20107,

        // 実績の通知
        NotifyAchievement = 30101,

        // プレイ状態を通知
        ChangeGamePlayState = 50101,

        // 共通チャットテキストメッセージ通知
        NotifyChatTextMessage = 1000103,

        // 共通チャット画像メッセージ通知
        NotifyChatUploadImage = 1000104,

        // 共通チャットメッセージ削除
        NotifyChatMessageDelete = 1000105,
    }

    /// <summary>
    ///ログインタイプ
    /// </summary>
    public enum LoginType
    {
        /// <summary>
        /// Other is declared first, so it is 0 and therefore the default LoginType.
        /// </summary>
        Other,
        SSO, // SSOトークンログイン
        V2, // V2トークン
        V3  // V3トークン
    }

    /// <summary>
    /// ExpageLoginエラー、シグナルメッセージ送信用メッセージタイプ
    /// </summary>
    public enum ExpageLoginType
    {
        /// <summary>
        /// LanrafenAccessトークン要求
        /// </summary>
        GetLanrafenAccessToken,

        /// <summary>
        /// 外部IDアクセストークン要求用データ取得
        /// </summary>
        GetLandalinAccessTokenRequestData,

        /// <summary>
        /// 外部IDアクセストークン問い合わせ
        /// </summary>
        CheckLandalinAccessToken,
    }

    /// <summary>
    /// Neither member has an explicit value, so Server is 0, the default, and Social is 1.
    /// </summary>
    public enum MaintenanceType
    {
        Server,
        Social,
    }

    /// <summary>
    /// フレンド関連のタイプ
    /// </summary>
    public enum FriendType
    {
        /// <summary>
        /// フレンド確定
        /// </summary>
        Friend,

        /// <summary>
        /// 今申請中
        /// </summary>
        Pending,

        /// <summary>
        /// 申請が来ている
        /// </summary>
        Requests,

        /// <summary>
        /// フレンドブロック
        /// </summary>
        Block,
    }

    /// <summary>
    /// Text is 0 and Image is 1, by position.
    /// </summary>
    public enum MessageType
    {
        Text,
        Image,
    }

    /// <summary>
    /// None is declared first, so a default SendMessageErrorCode of 0 means None.
    /// </summary>
    public enum SendMessageErrorCode
    {
        None,
        Penalty,
        PenaltyIndefinitely,
    }

    /// <summary>
    /// v3 is declared before v2, so v3 is 0 and v2 is 1; comparing the numbers gives the reverse of
    /// the order of the version names.
    /// </summary>
    public enum ZendaraVersion
    {
        [Display(Name = "v3")]
        v3,

        [Display(Name = "v2")]
        v2,
    }

    /// <summary>
    /// All is 0 and Limited is 1; the Display attributes give each one a Japanese label.
    /// </summary>
    public enum InstallDisclosureScope
    {
        /// <summary>
        /// 全許可
        /// </summary>
        [Display(Name = "全許可")]
        All,

        /// <summary>
        /// 限定許可
        /// </summary>
        [Display(Name = "限定許可")]
        Limited,
    }

    /// <summary>
    /// Apart from Unlimited, each value is a product of powers of 1024; for example, MS50 is 50 ×
    /// 1024 × 1024 = 52,428,800 and KS32 is 32 × 1024 = 32,768.
    /// </summary>
    public enum DownloadSpeed
    {
        /// <summary>
        /// 無制限
        /// </summary>
        Unlimited = 0,

        /// <summary>
        /// After Unlimited the values fall steadily down to KS32. Unlimited is 0, not a large
        /// number, so sorting by value puts it first.
        /// </summary>
        MS50 = 1024 * 50 * 1024,

        MS25 = 1024 * 25 * 1024,

        MS10 = 1024 * 10 * 1024,

        MS7 = 1024 * 7 * 1024,

        MS5 = 1024 * 5 * 1024,

        MS3 = 1024 * 3 * 1024,

        MS2 = 1024 * 2 * 1024,

        /// <summary>
        /// 1024 * 1.5 is a double, so the int cast is required here. 1024 × 1.5 × 1024 comes to
        /// exactly 1,572,864, so the truncation drops nothing.
        /// </summary>
        MS1_5 = (int)(1024 * 1.5 * 1024),

        /// <summary>
        /// 1024 × 1024 = 1,048,576.
        /// </summary>
        MS1 = 1024 * 1024,

        /// <summary>
        /// 768 × 1024 = 786,432, which is three quarters of MS1.
        /// </summary>
        KS768 = 768 * 1024,

        KS512 = 512 * 1024,

        KS256 = 256 * 1024,

        KS128 = 128 * 1024,

        KS64 = 64 * 1024,

        KS32 = 32 * 1024,
    }

    /// <summary>
    /// 開示範囲
    /// </summary>
    public enum DisclosureScope
    {
        /// <summary>
        /// 全ユーザーに公開
        /// </summary>
        [Display(Name = "全ユーザーに公開")]
        All,

        /// <summary>
        /// フレンドのみ
        /// </summary>
        [Display(Name = "フレンドのみ")]
        FriendOnly,

        /// <summary>
        /// 非公開
        /// </summary>
        [Display(Name = "非公開")]
        None,
    }

    /// <summary>
    /// Game through Other run from 0 to 5 in declaration order.
    /// </summary>
    public enum ContentTabType
    {
        Game, 
        News, 
        Shop, 
        Forum, 
        Movie, 
        Other,
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no operation.
    /// </summary>
    public enum SignalFriendOperationType
    {
        Request = 1,

        ReqCancel = 2,

        Accept = 3,

        Reject = 4,

        FriRelease = 5,
    }

    /// <summary>
    /// Link is 0 and News is 1.
    /// </summary>
    public enum NotificationType
    {
        Link,
        News,
    }

    public enum ContentDisclosureScope
    {
        /// <summary>
        /// 全公開
        /// </summary>
        [Display(Name = "全公開")]
        All,

        /// <summary>
        /// 限定公開
        /// </summary>
        [Display(Name = "限定公開")]
        Limited,
    }

    /// <summary>
    /// Intro is set to -1, outside the 0 to 2 range of the other members.
    /// </summary>
    public enum ChatType
    {
        Intro = -1,
        Private = 0,
        Group = 1,
        System = 2,
    }

    /// <summary>
    /// All four values are explicit, so reordering these lines keeps every number.
    /// </summary>
    public enum GetMessageType
    {
        Unread = 0,
        Prev = 1,
        Next = 2,
        Last = 3,
    }

    /// <summary>
    /// Offline is 0, so a default CommunityState reads as Offline.
    /// </summary>
    public enum CommunityState
    {
        Offline = 0,

        Online = 1,

        Hide = 2,

        Leave = 3,
    }

    /// <summary>
    /// Auto is 0 and therefore the default value.
    /// </summary>
    public enum CommunityStateDisclosure
    {
        [Display(Name = "自動")]
        Auto = 0,

        [Display(Name = "オフライン扱い")]
        AlwaysOffline = 1,

        [Display(Name = "退席扱い")]
        Leave = 2
    }

    /// <summary>
    /// コンテンツタイプ
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// PC is 0 and Browser is 1.
        /// </summary>
        PC,
        Browser,
    }

    /// <summary>
    /// メール認証の有無
    /// </summary>
    public enum MailAuthType
    {
        /// <summary>
        /// NoAuth is 0 and Auth is 1, the same numbers that AccountMailAuthType uses for its first
        /// two members.
        /// </summary>
        [Display(Name = "認証なし")]
        NoAuth = 0,

        [Display(Name = "認証あり")]
        Auth = 1,
    }

    /// <summary>
    /// ログイン認証メールの要求タイプ
    /// </summary>
    public enum AccountMailAuthType
    {
        /// <summary>
        /// Casting between this enum and MailAuthType keeps NoAuth and Auth, since the numbers
        /// match; NoConfig = 2 has no counterpart there.
        /// </summary>
        [Display(Name = "認証なし")]
        NoAuth = 0,

        [Display(Name = "認証あり")]
        Auth = 1,

        [Display(Name = "設定なし ※システム全体設定に従います")]
        NoConfig = 2,
    }

    /// <summary>
    /// ハッシュの種類
    /// </summary>
    public enum HashType
    {
        /// <summary>
        /// MURMUR is 0, so an unset HashType is MURMUR; SHA1 is 1 and displays as SHA-1.
        /// </summary>
        [Display(Name = "MURMUR")]
        MURMUR = 0,

        [Display(Name = "SHA-1")]
        SHA1 = 1,
    }
}
