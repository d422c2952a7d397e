using System;
using System.Threading;
using Welremex.Collections.Threadsafe;

namespace Welremex.Threading
{
    /// <summary>
    /// A thread wrapper; is started upon instantiation and will remain alive until the app quits
    /// </summary>
    public class ThreadWrapper<T>
    {
        private readonly Thread thread;
        private readonly Action<T> threadAction;
        private readonly ThreadedQueue<T> pooledItems = new ThreadedQueue<T>(16);
        /// <summary>
        /// Starts signalled, so the first wait passes and the loop checks the queue once at
        /// startup.
        /// </summary>
        private readonly AutoResetEvent resetEvent = new AutoResetEvent(true);
        private readonly bool shouldGraph;
        private readonly string name;
        private readonly DebugStats.GraphType graphActivity;

        private bool shouldQuit;

        public ThreadWrapper(Action<T> action, string name)
        {
            this.name = name;
            this.threadAction = action;
            this.thread = new Thread(ThreadLoop);
            this.shouldGraph = false;
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        public ThreadWrapper(Action<T> action, string name, DebugStats.GraphType activityGraph) : this(action, name)
        {
            this.shouldGraph = true;
            this.graphActivity = activityGraph;
        }

        /// <summary>
        /// Number of queued items
        /// </summary>
        /// <value>A non-negative integer</value>
        public int QueuedItems
        {
            get { return this.pooledItems.Count; }
        }

        /// <summary>
        /// True if and only if the thread is alive
        /// </summary>
        /// <value>A boolean</value>
        public bool IsAlive
        {
            get { return this.thread.IsAlive; }
        }

        /// <summary>
        /// Forces the thread to wake up
        /// </summary>
        public void PokeThread()
        {
            this.resetEvent.Set();
        }

        /// <summary>
        /// Quit the thread and finish the loop
        /// </summary>
        public void Quit()
        {
            this.shouldQuit = true;
            this.PokeThread();
        }

        /// <summary>
        /// Queues an item to be processed
        /// </summary>
        public void AddItem(T item)
        {
            this.pooledItems.Enqueue(item);
            this.PokeThread();
        }

        private void ThreadLoop()
        {
            // Registers Quit with the application so the loop can wake and end on shutdown.
            General.Application.OnQuit(200, this.Quit, string.Format("Quit threadwrapper {0}", this.name));
            Welremex.Log.Write ("Started thread: {0}", this.name);
            // The outer loop restarts processing after an exception, so one failing item does not
            // stop the thread.
            while (General.Application.IsAlive && !this.shouldQuit)
            {
                try
                {
                    while (General.Application.IsAlive && !this.shouldQuit)
                    {
                        T item;
                        // Items run one at a time in queue order on this thread.
                        if (this.pooledItems.TryDequeue (out item))
                        {
                            if (this.shouldGraph)
                            {
                                DebugStats.StartGraph (this.graphActivity);
                            }

                            this.threadAction(item);

                            if (this.shouldGraph)
                            {
                                DebugStats.StopGraph (this.graphActivity);
                            }
                        }
                        else
                        {
                            // Blocks until AddItem, PokeThread or Quit signals; an AutoResetEvent
                            // wakes one wait per Set, and the queue is checked again after each
                            // wake.
                            this.resetEvent.WaitOne();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An item that threw skipped its StopGraph above.
                    if (this.shouldGraph)
                    {
                        DebugStats.StopGraph (this.graphActivity);
                    }
                    Log.WriteException("Error in thread {0}: ", ex, this.name);
                }
            }
            Log.Write ("Stopped thread: {0}", this.name);
        }
    }
}
