namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// ファイルの状態
    /// </summary>
    public enum FileState
    {
        /// <summary>
        /// 無し。
        /// </summary>
        None,

        /// <summary>
        /// 新規追加。
        /// </summary>
        Add,

        /// <summary>
        /// 内容に変更あり。
        /// </summary>
        Modify,

        /// <summary>
        /// 削除。
        /// </summary>
        Delete
    }

    /// <summary>
    /// レア設定。
    /// </summary>
    public enum RareType
    {
        /// <summary>
        /// ノーマル。
        /// </summary>
        Normal = 0,

        /// <summary>
        /// レア。
        /// </summary>
        Rare = 1,

        /// <summary>
        /// ハイパーレア。
        /// </summary>
        HyperRare = 2,

        /// <summary>
        /// スーパーレア。
        /// </summary>
        SuperRare = 3
    }
}
