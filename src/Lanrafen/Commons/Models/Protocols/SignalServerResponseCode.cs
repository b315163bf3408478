namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// サーバー側シグナル処理の結果コード
    /// </summary>
    public enum SignalServerResponseCode
    {
        /// <summary>
        /// SUCCESS.
        /// </summary>
        OK = 200,

        /// <summary>
        /// ERROR EMPTY ACCID.
        /// </summary>
        ErrEmptyAccid = 1000,

        /// <summary>
        /// ERROR EMPTY MESSAGE.
        /// </summary>
        ErrEmptyMessage = 10001,

        /// <summary>
        /// ERROR NOTIFICATION.
        /// </summary>
        ErrNotification = 20001,
    }
}
