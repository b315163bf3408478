namespace Lanrafen.Commons.Models
{
    /// <summary>
    /// ログイン状態
    /// </summary>
    public enum LoginState
    {
        /// <summary>
        /// 認証中です。
        /// </summary>
        DuringTheAuthentication,

        /// <summary>
        /// 認証が失敗した。
        /// </summary>
        AuthenticationFailure,

        /// <summary>
        /// アカウントの作成に成功した。
        /// </summary>
        Create,

        /// <summary>
        /// ログインに成功した
        /// </summary>
        Login,

        /// <summary>
        /// 停止中・一定時間
        /// </summary>
        SuspensionPenalty,

        /// <summary>
        /// 停止中・無期限
        /// </summary>
        SuspensionPenaltyIndefinitely
    }
}
