/*
 * Processes a persisted queue in order on one background thread. Enqueue stores an item and
 * signals the event. The worker hands the head item to ProcessItem and removes it only when the
 * delegate returns true; otherwise it sleeps timeBeforeRetry milliseconds and tries the same item
 * again, so a failing item holds up everything behind it. Start must come before Enqueue because
 * Start creates the event. Stop sets a flag, wakes the worker and waits for it to exit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ProjectBase.Collections
{
    public class PersistedQueueManager<T>
    {
        private PersistedQueue<T> queue;
        private Thread thread;
        private ManualResetEvent mre;
        private int timeBeforeRetry;

        /// <summary>
        /// Called with the head item; a true result removes it, while false or an exception leaves
        /// it for a retry.
        /// </summary>
        public ProcessItem<T> ProcessItem;

        #region Constructors and init
        /// <summary>
        /// Inits a queue manager over the items held by the given persister.
        /// </summary>
        /// <param name="persister">The persister holding the queued items</param>
        /// <param name="process">The handler that processes each item</param>
        /// <param name="timeBeforeRetry">The time in milliseconds to wait before retrying a failed item</param>
        public PersistedQueueManager(IPersitableList<T> persister, ProcessItem<T> process, int timeBeforeRetry)
        {
            this.timeBeforeRetry = timeBeforeRetry;
            this.queue = new PersistedQueue<T>(persister);
            this.ProcessItem = process;
        }

        bool stop;
        public void Start()
        {
            if ((this.thread != null) && this.thread.IsAlive) return;

            thread = new Thread(this.ProcessQueue);
            thread.Name = "ProcessQueue";
            thread.IsBackground = true;
            mre = new ManualResetEvent(false);
            stop = false;

            //Start de queue      
            mre.Reset();

            thread.Start();
        }
        #endregion

        public IEnumerable<T> Queue
        {
            get
            {
                lock (queue.SyncRoot)
                {
                    return queue.ToList();
                }
            }
        }

        #region Enqueue and dequeue
        /// <summary>
        /// Enqueues an item to the log.
        /// </summary>
        /// <param name="item">The item being enqueued</param>
        public void Enqueue(T item)
        {
            lock (queue.SyncRoot)
            {
                queue.Enqueue(item);
                // Signalling under the same lock as the add guarantees the item is stored before a
                // sleeping worker wakes to look for it.
                mre.Set();
            }
        }

        #endregion

        #region Process and send threads

        /// <summary>
        /// This is the processed executed by the internal thread started in <see cref="Start"/>. Processes all events,
        /// removing the processed ones from the queue.
        /// </summary>
        /// <param name="state"></param>
        private void ProcessQueue(object state)
        {
            while (!stop)
            {
                // An empty queue parks the worker until Enqueue or Stop sets the event; Reset then
                // clears it for the next wait.
                if (queue.Count == 0)
                {
                    mre.WaitOne();
                    mre.Reset();
                }
                else
                {
                    bool itemProcessingResult = false;
                    try
                    {
                        // Exceptions from the handler are swallowed and count as failure, so the
                        // item is retried after the delay.
                        itemProcessingResult = this.ProcessItem(queue.Peek());
                    }
                    catch { }

                    try
                    {
                        if (itemProcessingResult)
                        {
                            queue.Dequeue();
                        }
                        else
                        {
                            //It failed, wait for a while before retrying to process an item
                            Thread.Sleep(timeBeforeRetry);
                        }
                    }
                    catch { }
                }
            }
            #endregion
        }

        /// <summary>
        /// Stops the logger's internal queue processing thread
        /// </summary>
        public void Stop()
        {
            this.stop = true;
            // Setting the event wakes a worker parked in WaitOne so it can see stop; a worker in
            // the retry sleep exits only after the sleep ends, and Join waits that long.
            if (this.mre != null) this.mre.Set();
            if (this.thread != null)
                this.thread.Join();
        }
    }

}
