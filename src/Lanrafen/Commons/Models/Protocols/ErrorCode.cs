/*
 * Defines the numeric result codes a command can report, with None at 0. Most codes are grouped by
 * their leading digits: 1 and 2 are general failures, 999 is for the patcher only, 1000 and the
 * 2000s cover login and maintenance, the 100000s cover access and session, the 200000s login and
 * authentication, the 300000s content, the 400000s account edits, the 500000s friends, the 600000s
 * groups and the 700000s chat. Every member has an explicit value, so declaration order does not
 * matter. Numbers skipped inside a block, such as 200005, belong to no member.
 */
namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// サーバー側PROJECTの存在するコマンドエラーコード定義
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>エラー無し</summary>
        None = 0,

        /// <summary>通常のエラー</summary>
        Error = 1,

        /// <summary>タイムアウト</summary>
        TimeOut = 2,

        /// <summary>プレイ可能バージョンではないコード</summary>
        /// NOTE:パッチャー専用エラー
        NotPlayableVersion = 999,

        /// <summary>ログイン要求されている</summary>
        LoginRequired = 1000,

        /// <summary>現在メンテナンス中です</summary>
        Maintenance = 2000,

        /// <summary>ゲーム起動などに関するメンテナンス</summary>
        ContentMaintenance = 2001,

        /// <summary>ソーシャル系のメンテナンス※1人の時だけ</summary>
        SocialMaintenance = 2002,

        /// <summary>NoGワードに引っかかったため、処理できない</summary>
        NgWordIncluded = 100000,

        /// <summary>不正アクセスのため、処理できない</summary>
        FraudAccess = 100001,

        /// <summary>不正なセッション</summary>
        InvalidSession = 100002,

        /// <summary>アカウント削除済み</summary>
        AccountDeleted = 100003,

        /// <summary>アカウント停止中</summary>
        AccountSuspended = 100004,

        /// <summary>ログイン失敗（fatal）</summary>
        LoginFailed = 200000,

        /// <summary>デバイスID不正</summary>
        LoginDeviceIdFraud = 200001,

        /// <summary>未知のトークン</summary>
        LoginUnknownAccessToken = 200002,

        /// <summary>コンテンツがインストールできない</summary>
        NotAllowContentInstall = 200003,

        /// <summary>複数ユーザーが同時ログインしている</summary>
        ContentLoginAsDifferentUser = 200004,

        /// <summary>クライアントの認証鍵が一致しない。</summary>
        NotMatchClientAuthInfo = 200006,

        /// <summary>メール送信失敗エラー</summary>
        SendMailFailed = 200010,

        /// <summary>メール認証コントロール</summary>
        NotMatchLoginAuthCode = 200011,

        /// <summary>期限切れ</summary>
        ExpiredLoginAuthCode = 200012,

        /// <summary>回数オーバー</summary>
        CountOverLoginAuthCode = 200013,

        /// <summary>ヘッダーが不正です</summary>
        InvalidHeader = 200020,

        /// <summary>外部ID APIでエラーが発生しました</summary>
        FailedLandalinApiRequest = 200021,

        /// <summary>無効なコンテンツ</summary>
        InvalidContent = 300000,

        /// <summary>無効なコンテンツグループキー</summary>
        InvalidContentGroupKey = 300001,

        /// <summary>有効なコンテンツが存在しない</summary>
        NoValidContent = 300002,

        /// <summary>
        /// Sits in the 300000 content block and has no summary of its own. 300003 is not assigned,
        /// so there is a gap after NoValidContent at 300002. Its number, not its position, sets its
        /// value, so the integer 300004 maps to this member only as long as that number stays
        /// unchanged.
        /// </summary>
        InvalidClientSecret = 300004,

        /// <summary>ユーザが該当アバターを所持していない</summary>
        AccountNotPossessionAvatar = 400000,

        /// <summary>コメント文字数超過エラー</summary>
        AccountCommentOverLimit = 400001,

        /// <summary>ユーザー名重複エラー</summary>
        AccountDuplicateName = 400002,

        /// <summary>アカウント情報のフォーマット不正</summary>
        InvalidAccount = 400003,

        /// <summary>アカウント文字数超過エラー</summary>
        AccountNameOverLimit = 400004,

        /// <summary>コミュ状態情報不正</summary>
        CommutyStateDisclosureInvalid = 400005,

        /// <summary>コミュ状態スコープ情報不正</summary>
        CommutyStateScopeInvalid = 400006,

        /// <summary>アカウント情報の公開状態の情報不正</summary>
        DisclosureScopeInvalid = 400007,

        /// <summary>改行文字数超過</summary>
        NewLineOverLimit = 400008,

        /// <summary>使用不可の文字が含まれています</summary>
        AccountNameUnusableCharacters = 400009,

        /// <summary>先頭文字には使用できない文字が使われています。</summary>
        AccountNameFirstCharacters = 400010,

        /// <summary>メール認証フラグ不正</summary>
        MailAuthValueIsInvalid = 400011,

        /// <summary>フレンド情報のフォーマット不正なエラー</summary>
        FriendDiscardEdit = 500001,

        /// <summary>ブロック中のリクエストは送れない</summary>
        FriendBlock = 500002,

        /// <summary>既にフレンド登録済み</summary>
        FriendAlreadyFriend = 500003,

        /// <summary>申請の上限を超えている。</summary>
        FriendRequestCountMax = 500004,

        /// <summary>申請してきている人に再度申請しようとしている</summary>
        FriendAlreadyRequestedFrom = 500005,

        /// <summary>申請中の人に申請しようとしている</summary>
        FriendAlreadyRequestingTo = 500006,

        /// <summary>申請を含めたフレンド数の上限を超えている</summary>
        FriendCountOverLimit = 500007,

        /// <summary>フレンド登録対象の制限を超えた数</summary>
        FriendTargetCountOverLimit = 500008,

        /// <summary>グループ名が空</summary>
        GroupEmptyGroupName = 600000,

        /// <summary>グループ名が重複</summary>
        GroupDuplicateGroupName = 600001,

        /// <summary>招待するメンバーが空</summary>
        GroupEmptyInvitationMembers = 600002,

        /// <summary>招待者が既に招待済み</summary>
        GroupAlreadyInvited = 600003,

        /// <summary>存在しないグループ</summary>
        GroupDoesNotExist = 600004,

        /// <summary>既にメンバーそのもの</summary>
        GroupAlreadyMember = 600005,

        /// <summary>招待なしで許可しようとしている。</summary>
        GroupInvitationNotFound = 600006,

        /// <summary>既に脱退済み</summary>
        GroupAlreadyWithdraw = 600007,

        /// <summary>脱退したら影響を受けてしまうエラー 今回はリーダー唯一だから</summary>
        GroupWithDrawLastOneMember = 600008,

        /// <summary>やると影響があるまたは権限がないというエラー</summary>
        GroupNotAuthorized = 600009,

        /// <summary>グループ名文字数オーバー</summary>
        GroupNameOverLimit = 600010,

        /// <summary>グループコメント文字数オーバー</summary>
        GroupCommentOverLimit = 600011,

        /// <summary>対象が自分自身で既にメンバー</summary>
        GroupAlreadyMemberMyself = 6000012,

        /// <summary>対象が自分自身で既に脱退済み</summary>
        GroupAlreadyWithdrawMyself = 6000013,

        /// <summary>グループ未登録</summary>
        GroupEmptyGroupIcon = 600014,

        /// <summary>グループメンバー上限超過</summary>
        GroupMemberCountOverLimit = 600015,

        /// <summary>メッセージが適切ではありません。</summary>
        ChatEmptyMessage = 700000,

        /// <summary>指定した送信相手が存在しません</summary>
        ChatTargetNotExists = 700001,

        /// <summary>送信できる画像の拡張子ではありません。</summary>
        ChatInvalidFileExtension = 700002,

        /// <summary>チャット画像のアップロードに失敗しました</summary>
        ChatUploadFailed = 700003,

        /// <summary>チャット用の許可容量を超過しています。</summary>
        ChatFileSizeLimitOver = 700004,
    }
}
