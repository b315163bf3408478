namespace Lanrafen.Commons.Enlist.Operations
{
    /// <summary>
    /// Two-phase operation: Execute applies the change, then exactly one of Commit or Rollback ends
    /// it.
    /// </summary>
    public interface IRollbackableOperation
    {
        /// <summary>
        /// 操作を実行する。
        /// </summary>
        void Execute();

        /// <summary>
        /// 操作をコミットする。
        /// </summary>
        void Commit();

        /// <summary>
        /// 操作をロールバックする。
        /// </summary>
        void Rollback();
    }
}
