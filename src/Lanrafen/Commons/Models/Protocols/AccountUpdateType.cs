namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// 更新タイプ
    /// </summary>
    public enum AccountUpdateType
    {
        /// <summary>
        /// アカウント名の更新。
        /// </summary>
        name,

        /// <summary>
        /// アバターIDの更新。
        /// </summary>
        avatar_id,

        /// <summary>
        /// コメントの更新。
        /// </summary>
        comment,

        /// <summary>
        /// コミュニティ状態(Online·Offline)の公開方法の更新。
        /// </summary>
        community_state_disclosure,

        /// <summary>
        /// 公開範囲の更新。
        /// </summary>
        disclosure_scope,

        /// <summary>
        /// ユニーク設定の更新。（無し）
        /// </summary>
        unique_config,

        /// <summary>
        /// メール認証区分
        /// </summary>
        mailauth
    }
}
