using System;
using System.Threading;
using Welremex.Collections.Threadsafe;

namespace Welremex.Threading
{
	/// <summary>
	/// Central point to queue work to do for either the main thread or side threads.
	/// </summary>
	public static class ThreadManager
	{
		/// <summary>
		/// Min-heap keyed by due time in seconds since start; the comparer puts earlier times
		/// first.
		/// </summary>
		static ThreadedBinaryHeap<double, Action> actionsFuture = new ThreadedBinaryHeap<double, Action>(32, (a, b) => a <= b);
		
		static ThreadedQueue<Action> actionsThisFrame = new ThreadedQueue<Action>(16);

		/// <summary>
		/// Invokes this action on the main thread a number of seconds after this call was made
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="secondsTillInvoke">Seconds till invoke.</param>
		public static void InvokeOnMainThread(Action action, double secondsTillInvoke)
		{
			if (action == null)
			{
				return;
			}

			// Due time is absolute, so a zero or negative delay runs on the next ExecuteMainThread
			// call.
			actionsFuture.Add(Welremex.Time.SecondsSinceStartDouble + secondsTillInvoke, action);
		}

		/// <summary>
		/// Invokes this action on the main thread as soon as possible
		/// </summary>
		/// <param name="action">Action.</param>
		public static void InvokeOnMainThread(Action action)
		{
			if (action == null)
			{
				return;
			}

			actionsThisFrame.Enqueue(action);
		}

		/// <summary>
		/// Clears the queue of actions to invoke
		/// </summary>
		public static void Clear()
		{
			actionsFuture.Clear();
			actionsThisFrame.Clear();
		}

		/// <summary>
		/// Method used by update in the gameloop; invokes all required actions pending on the main thread
		/// </summary>
		public static void ExecuteMainThread()
		{
            double currentTime = Welremex.Time.SecondsSinceStartDouble;
			// Only actions strictly due before the time read once at entry run here; later ones
			// wait for a later call.
			while (actionsFuture.Count > 0 && actionsFuture.PeekMinKey() < currentTime)
			{
				actionsFuture.ExtractValueMin().Invoke();
			}

			Action next;
			// Actions queued from this loop run in the same pass, since the queue is drained until
			// empty.
			while (actionsThisFrame.TryDequeue (out next)) {
				next.Invoke();
			}
		}

		/// <summary>
		/// Sleep the specified ms dont use it.
		/// </summary>
		/// <param name="ms">Ms.</param>
		public static void Sleep(int ms)
		{
			Thread.Sleep(ms);
		}
	}
}
