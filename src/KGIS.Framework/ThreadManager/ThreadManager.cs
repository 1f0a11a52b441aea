/*
 * Runs work items on the thread pool and counts how many are still pending. QueueUserWorkItem
 * increments the counter before queueing. The pool callback decrements it only after both the work
 * and its completion callback have run, so a caller that polls ActiveCount down to zero knows
 * every completion callback has finished. Run keeps exceptions from either callback off the pool
 * thread.
 */
using System;
using System.Threading;
using Kingo.ThreadManager;
using KGIS.Framework.Utils;

namespace KGIS.Framework.ThreadManager
{
    /// <summary>
    /// 后台工作项：在线程池上执行，ActiveCount 为尚未结束的工作项数
    /// </summary>
    public class ThreadManager
    {
        private static readonly ThreadManager _instance = new ThreadManager();
        /// <summary>
        /// Changed only through Interlocked and read through Volatile.Read, because increments
        /// happen on the caller's thread and decrements on pool threads.
        /// </summary>
        private int _activeCount;

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static ThreadManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// 尚未结束的工作项数（排队、执行中或正在执行完成回调）
        /// </summary>
        public int ActiveCount
        {
            get { return Volatile.Read(ref _activeCount); }
        }

        /// <summary>
        /// 在线程池线程上执行 work，再执行 complete（可为 null），两者都拿到同一个 Data = state 的 TaskParameter。
        /// 异常记日志并打印，不会结束进程；work 抛出时 complete 照样执行。
        /// timeOut 不用：工作项都是要跑几分钟的提取任务（含 GP 子进程），按 10 秒中止会让每个调用都失败，
        /// 而中止托管线程本身也不安全。
        /// </summary>
        public void QueueUserWorkItem(WaitCallback callBack, object state, WaitCallback completeCallBack, int timeOut)
        {
            // One parameter object is shared by the work and its completion, so a value the work
            // writes into Data is seen by the completion callback.
            TaskParameter parameter = new TaskParameter { Data = state };
            // Incremented before queueing so that ActiveCount cannot read zero between queueing
            // and the pool thread starting.
            Interlocked.Increment(ref _activeCount);
            try
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        Run(callBack, parameter);
                        Run(completeCallBack, parameter);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref _activeCount);
                    }
                });
            }
            catch
            {
                // If queueing itself fails, the item never runs, so the count taken above is given
                // back before rethrowing.
                Interlocked.Decrement(ref _activeCount);
                throw;
            }
        }

        private static void Run(WaitCallback callBack, TaskParameter parameter)
        {
            if (callBack == null)
                return;
            try
            {
                callBack(parameter);
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex);
                Console.WriteLine("Err:" + ex.Message);
            }
        }
    }
}
