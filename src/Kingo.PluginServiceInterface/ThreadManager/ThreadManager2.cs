/*
 * Queues tasks and runs each batch in parallel, one dedicated thread per task. AddTask and ExeTask
 * share the list under its lock. ExeTask snapshots and clears the list, so tasks added while a
 * batch runs wait for the next ExeTask call. The caller blocks until the batch finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

namespace Kingo.ThreadManager
{
    /// <summary>
    /// 任务参数
    /// </summary>
    public class TaskParameter
    {
        /// <summary>
        /// 交给执行函数的数据
        /// </summary>
        [XmlIgnore]
        public object Data { get; set; }
    }

    /// <summary>
    /// 任务：执行函数与它的参数
    /// </summary>
    public class TaskInfo
    {
        /// <summary>
        /// 参数，原样交给 ExeFun
        /// </summary>
        public TaskParameter Parameter { get; set; }
        /// <summary>
        /// 执行函数
        /// </summary>
        public Action<object> ExeFun { get; set; }
    }

    /// <summary>
    /// 任务队列：AddTask 排队，ExeTask 全部执行并等待结束
    /// </summary>
    public class ThreadManager2
    {
        /// <summary>
        /// Also serves as the lock object for AddTask and ExeTask; it is private, so no other code
        /// can take the same lock.
        /// </summary>
        private readonly List<TaskInfo> _tasks = new List<TaskInfo>();

        /// <summary>
        /// 排入一个任务
        /// </summary>
        public void AddTask(TaskInfo task)
        {
            lock (_tasks)
            {
                _tasks.Add(task);
            }
        }

        /// <summary>
        /// 每个排队的任务在自己的线程上执行 ExeFun(Parameter)，全部结束后返回；
        /// 任务里的异常打印出来，不影响其他任务和进程。
        /// </summary>
        public void ExeTask()
        {
            List<TaskInfo> tasks;
            lock (_tasks)
            {
                // The list is copied and cleared under the lock; the threads below work from the
                // copy, so AddTask never changes a list being enumerated.
                tasks = new List<TaskInfo>(_tasks);
                _tasks.Clear();
            }
            List<Thread> threads = new List<Thread>();
            foreach (TaskInfo task in tasks)
            {
                // The foreach variable is fresh on each iteration, so each lambda runs its own
                // task.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        task.ExeFun(task.Parameter);
                    }
                    catch (Exception ex)
                    {
                        // The exception is caught inside the thread because an unhandled exception
                        // on any thread ends the process. A null ExeFun also lands here, as a
                        // NullReferenceException.
                        Console.WriteLine("Err:任务执行失败：" + ex.Message);
                    }
                });
                // Background threads do not keep the process alive when it exits.
                thread.IsBackground = true;
                threads.Add(thread);
                thread.Start();
            }
            // Joining every thread makes ExeTask return only after the whole batch has finished;
            // with no tasks it returns at once.
            foreach (Thread thread in threads)
                thread.Join();
        }
    }
}
