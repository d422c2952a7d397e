using System;
using System.Collections.Generic;
using System.Threading;
using Welremex.Collections.Threadsafe;

namespace Welremex.Threading
{
	/// <summary>
	/// Class to help with lightweight thread of execution.
	/// Need a lightweight function? ThreadPool
	/// Need some state or function longer alive: ThreadWrapper
	/// </summary>
	public class ThreadPool
	{
		private List<Thread> poolThreads;
		private readonly ThreadedQueue<Action> poolTasks = new ThreadedQueue<Action>(64);

		/// <summary>
		/// Starts the ThreadPool with the specified number of threads.
		/// </summary>
		/// <param name="threads">Threads.</param>
		public ThreadPool(int threads)
		{
			// Threads are background, so they do not keep the process alive after quit.
			poolThreads = new List<Thread>(threads);
			for (int i = 0; i < threads; i++) {
				Thread t = new Thread(ThreadMethod);
				t.IsBackground = true;
				t.Priority = ThreadPriority.BelowNormal;
				t.Start();
				poolThreads.Add(t);
			}
		}
		/// <summary>
		/// The number of tasks still in queue
		/// </summary>
		/// <value>A non-negative number; smaller is better since it means the thread has some idle time</value>
		public int QueuedTaskCount
		{
			get { return poolTasks.Count; }
		}

		/// <summary>
		/// Call this function to kill all threads in the pool forcefully.
		/// </summary>
		public void OnDestroy()
		{
			foreach (Thread t in poolThreads) {
				t.Abort();
			}
			poolThreads.Clear();
			poolTasks.Clear();
		}

		/// <summary>
		/// Queues the given task; is not garantueed to be executed at a given time
		/// </summary>
		/// <param name="task">Task.</param>
		public void QueueTask(Action task)
		{
			poolTasks.Enqueue(task);
		}

		private void ThreadMethod()
		{
			try
			{
				while (true)
				{
					Action task;
					// Drains all queued tasks before sleeping 1 ms; an empty queue costs one sleep
					// per thread per loop. A task that throws is logged and the worker goes on.
					while (poolTasks.TryDequeue (out task)) {
						try {
							task.Invoke();
						} catch(Exception exception) when (exception.GetType() != typeof(ThreadAbortException)) {
							Log.WriteException("Exception in threadpool:", exception);
						}
					}
					Thread.Sleep(1);
				}
			}
			catch(Exception exception)
			{
                // Abort from OnDestroy arrives as ThreadAbortException and is not logged; it
                // ends this worker thread for good.
                if (exception.GetType() != typeof(ThreadAbortException))
                {
                    Log.WriteException("Exception in threadpool:", exception);
                }
			}
		}
	}
}
