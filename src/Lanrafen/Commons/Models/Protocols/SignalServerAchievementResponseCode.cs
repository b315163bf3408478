namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// 実績通知結果コード
    /// </summary>
    public enum SignalServerAchievementResponseCode
    {
        /// <summary>
        /// OK.
        /// </summary>
        OK = 200,

        /// <summary>
        /// ERROR EMPTY ACCID.
        /// </summary>
        ErrEmptyAccid = 1000,

        /// <summary>
        /// ERROR EMPTY MESSAGE.
        /// </summary>
        ErrEmptyMessage = 10001
    }
}
