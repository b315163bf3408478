namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// フレンド関連リクエスト結果コード
    /// </summary>
    public enum SignalServerFriendOperationResponseCode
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
        /// ERROR EMPTY TARGET ACCID.
        /// </summary>
        ErrEmptyTargetAccId = 1001,

        /// <summary>
        /// ERROR INVALID ACCID.
        /// </summary>
        ErrInvalidAccId = 1002
    }
}
