/*
 * Runs SQL over one SQLite connection. Every command is made in CreateCommand, which attaches the
 * current transaction, so after BeginTransaction all queries and statements run inside it until
 * Commit or Rollback clears it. After DisConnect the connection is gone, and any further command
 * throws InvalidOperationException. ExecuteSQL logs and swallows failures, while
 * ExecuteNonQueryWithException lets them reach the caller.
 */
using System;
using System.Data;
using System.Data.SQLite;
using KGIS.Framework.Utils;

namespace KGIS.Framework.DBOperator
{
    /// <summary>
    /// IRDBHelper over one open SQLiteConnection
    /// </summary>
    internal class SQLiteDBHelper : IRDBHelper
    {
        private SQLiteConnection _connection;
        /// <summary>
        /// Null when no transaction is open; Commit and Rollback reset it, so a second call to
        /// either does nothing.
        /// </summary>
        private SQLiteTransaction _transaction;

        public SQLiteDBHelper(SQLiteConnection connection)
        {
            _connection = connection;
        }

        public DataTable ExecuteDatatable(string tableName, string sql, bool release = false)
        {
            // Disposing the command and the adapter leaves the shared, already open connection
            // open; only DisConnect closes it.
            using (SQLiteCommand command = CreateCommand(sql, CommandType.Text))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                DataTable table = new DataTable(tableName);
                adapter.Fill(table);
                return table;
            }
        }

        public void ExecuteSQL(string sql)
        {
            try
            {
                using (SQLiteCommand command = CreateCommand(sql, CommandType.Text))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Failures go only to the log, so the caller sees a failed statement as if it had
                // run. A transaction in progress stays open for Commit or Rollback.
                LogAPI.Debug("ExecuteSQL 失败：" + sql);
                LogAPI.Debug(ex);
            }
        }

        public void ExecuteNonQueryWithException(string sql, CommandType commandType)
        {
            using (SQLiteCommand command = CreateCommand(sql, commandType))
            {
                command.ExecuteNonQuery();
            }
        }

        public void BeginTransaction()
        {
            // 立即取得写锁（BEGIN IMMEDIATE）：几个连接同时写一个文件时（ZLHZHelper.InsertDB），
            // 后来者在开始处等待，而不是写到一半互相锁死
            _transaction = _connection.BeginTransaction(IsolationLevel.Serializable);
        }

        public void Commit()
        {
            if (_transaction == null)
                return;
            try
            {
                _transaction.Commit();
            }
            finally
            {
                // Dispose and clearing run even when Commit throws, so a failed commit leaves no
                // transaction attached to later commands.
                _transaction.Dispose();
                _transaction = null;
            }
        }

        public void Rollback()
        {
            if (_transaction == null)
                return;
            try
            {
                _transaction.Rollback();
            }
            catch (Exception ex)
            {
                // A rollback error is logged, not thrown, because Rollback is also the first step
                // of DisConnect, which must go on to close the connection.
                LogAPI.Debug(ex);
            }
            finally
            {
                _transaction.Dispose();
                _transaction = null;
            }
        }

        public void DisConnect()
        {
            // Any open transaction is rolled back first, so work not committed before
            // disconnecting is discarded.
            Rollback();
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        private SQLiteCommand CreateCommand(string sql, CommandType commandType)
        {
            if (_connection == null)
                throw new InvalidOperationException("数据库连接已断开");
            SQLiteCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            command.CommandType = commandType;
            // Null outside a transaction, which leaves the command in SQLite's autocommit mode.
            command.Transaction = _transaction;
            return command;
        }
    }
}
