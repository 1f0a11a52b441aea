/*
 * Turns a file path or a connection string into an open SQLite connection wrapped in an
 * IRDBHelper. GetFilePath extracts the data source, and CreateDbHelper normalises the separators
 * and builds a connection string with FailIfMissing. It then opens the connection and hands it to
 * SQLiteDBHelper, which owns it from then on.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace KGIS.Framework.DBOperator
{
    /// <summary>
    /// 创建数据库操作对象
    /// </summary>
    public static class RDBFactory
    {
        /// <summary>
        /// 打开 SQLite 数据库。path 可以是文件路径，也可以是含 "Data Source=路径" 的连接字符串
        /// （其余键如 Initial Catalog、Max Pool Size 不用）。文件须已存在；打不开时抛出，消息含路径。
        /// </summary>
        public static IRDBHelper CreateDbHelper(string path, DatabaseType type)
        {
            // GetFilePath runs first so that the separator replacement and FailIfMissing apply to
            // the bare file name, whichever form the caller passed.
            string file = GetFilePath(path);
            // 原生 SQLite 不经过 MONO_IOMAP，'\' 在 Unix 上要换成 '/'
            if (Path.DirectorySeparatorChar == '/')
                file = file.Replace('\\', '/');
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = file;
            // Without FailIfMissing, SQLite would create an empty database at a mistyped path, and
            // later queries would fail on missing tables instead of here.
            builder.FailIfMissing = true;
            SQLiteConnection connection = new SQLiteConnection(builder.ConnectionString);
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                // The connection is disposed before rethrowing because no helper will own it; the
                // original error stays available as InnerException.
                connection.Dispose();
                throw new Exception("打开数据库失败：" + file + "，" + ex.Message, ex);
            }
            // From here the helper owns the connection, and its DisConnect disposes it.
            return new SQLiteDBHelper(connection);
        }

        private static string GetFilePath(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            // A string counts as a connection string only when it has '=' and mentions data
            // source. For example, "Data Source= D:\x\a.sqlite ;Version=3" yields "D:\x\a.sqlite",
            // while "D:\x\a.sqlite" falls through unchanged.
            if (path.IndexOf('=') >= 0 && path.IndexOf("data source", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                // A malformed connection string makes this setter throw ArgumentException, which
                // reaches the caller.
                builder.ConnectionString = path;
                object value;
                // If no data source key is found (the words only appeared inside another value),
                // the whole trimmed string is used as the path.
                if (builder.TryGetValue("data source", out value) && value != null)
                    return value.ToString().Trim();
            }
            return path.Trim();
        }
    }
}
