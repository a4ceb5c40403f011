using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    /// <summary>
    /// Runs its tasks on a fixed number of threads of its own, so at most that many run at once and
    /// COM objects made by a task are made and released on one of these threads. Dispose lets the
    /// queued tasks finish, then ends the threads.
    /// </summary>
    internal sealed class LimitedTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
        private readonly List<Thread> threads = new List<Thread>();

        public LimitedTaskScheduler(int maximumConcurrency)
        {
            for (int i = 0; i < maximumConcurrency; i++)
            {
                var thread = new Thread(() =>
                {
                    foreach (var task in tasks.GetConsumingEnumerable())
                    {
                        TryExecuteTask(task);
                    }
                });
                thread.IsBackground = true;
                thread.Start();
                threads.Add(thread);
            }
        }

        public override int MaximumConcurrencyLevel
        {
            get { return threads.Count; }
        }

        protected override void QueueTask(Task task)
        {
            tasks.Add(task);
        }

        /// <summary>
        /// Inlining is allowed only on this scheduler's own threads.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return threads.Contains(Thread.CurrentThread) && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return tasks.ToArray();
        }

        /// <summary>
        /// An await that ends on one of these threads may dispose from it, so that thread is not
        /// waited for: it ends by itself once the queue is empty.
        /// </summary>
        public void Dispose()
        {
            tasks.CompleteAdding();
            foreach (var thread in threads)
            {
                if (thread != Thread.CurrentThread)
                {
                    thread.Join();
                }
            }
        }
    }
}
