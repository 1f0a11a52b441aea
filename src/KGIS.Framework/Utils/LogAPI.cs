/*
 * Appends timestamped lines, each tagged with the managed thread id, to one file per day under the
 * program folder. Both Debug overloads funnel into Write, which serialises file access with a
 * single lock and swallows every error.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace KGIS.Framework.Utils
{
    /// <summary>
    /// 日志：追加到程序目录下 Logs\yyyyMMdd.log，线程安全
    /// </summary>
    public static class LogAPI
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 记一条消息
        /// </summary>
        public static void Debug(string message)
        {
            Write(message);
        }

        /// <summary>
        /// 记一个异常（类型、消息与堆栈）
        /// </summary>
        public static void Debug(Exception exception)
        {
            // A null exception still writes a line holding only the timestamp and thread id.
            Write(exception == null ? string.Empty : exception.ToString());
        }

        private static void Write(string text)
        {
            try
            {
                DateTime now = DateTime.Now;
                // The folder and file name are worked out on every call, so a line logged at 23:59
                // and one at 00:01 land in two different files.
                string dir = Path.Combine(SysAppPath.GetCurrentAppPath(), "Logs");
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}",
                    now, Thread.CurrentThread.ManagedThreadId, text, Environment.NewLine);
                lock (_lock)
                {
                    // Directory creation and the append share the lock, so threads of this process
                    // never interleave partial lines or race to create the file.
                    Directory.CreateDirectory(dir);
                    // UTF8Encoding(false) emits no byte order mark, so new log files start
                    // directly with text.
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyyMMdd") + ".log"), line, new UTF8Encoding(false));
                }
            }
            catch (Exception)
            {
                // 记日志本身出错时不能再抛：它多在 catch 块里被调用
            }
        }
    }
}
