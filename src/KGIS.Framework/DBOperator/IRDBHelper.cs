using System.Data;

namespace KGIS.Framework.DBOperator
{
    /// <summary>
    /// 关系数据库操作
    /// </summary>
    public interface IRDBHelper
    {
        /// <summary>
        /// 查询，结果为名为 tableName 的 DataTable；出错时抛出。
        /// release：查询后不在内存里保留该表；这里从不保留，故不起作用。
        /// </summary>
        DataTable ExecuteDatatable(string tableName, string sql, bool release = false);

        /// <summary>
        /// 执行非查询语句；出错只记日志，不抛出（要抛出用 ExecuteNonQueryWithException）
        /// </summary>
        void ExecuteSQL(string sql);

        /// <summary>
        /// 执行非查询语句；出错直接抛出
        /// </summary>
        void ExecuteNonQueryWithException(string sql, CommandType commandType);

        /// <summary>
        /// 开始事务（之后的语句都在其中，直到 Commit 或 Rollback）
        /// </summary>
        void BeginTransaction();

        /// <summary>
        /// 提交事务
        /// </summary>
        void Commit();

        /// <summary>
        /// 回滚事务；没有事务时什么也不做
        /// </summary>
        void Rollback();

        /// <summary>
        /// 断开连接（未提交的事务回滚）
        /// </summary>
        void DisConnect();
    }
}
