/*
 * A Queue guarded by a SpinLock, holding the lock for each call. TryDequeue is the form to use
 * when several threads may be taking items, because its emptiness test and its dequeue happen
 * together.
 */
using System;
using System.Collections.Generic;
using Welremex.Threading;

namespace Welremex.Collections.Threadsafe
{
	public class ThreadedQueue<T>
	{
		private SpinLock spinLock;

		private readonly Queue<T> internalQueue;

		public int Count
		{
			get
			{
				this.spinLock.Enter();
				int count;
				try
				{
					count = this.internalQueue.Count;
				}
				finally
				{
					this.spinLock.Exit();
				}
				return count;
			}
		}

		public ThreadedQueue(int initialCapacity = 16)
		{
			this.internalQueue = new Queue<T>(16);
		}

		/// <summary>
		/// A linear scan with the default equality for T, done under the lock.
		/// </summary>
		public bool Contains(T item)
		{
			this.spinLock.Enter();
			bool result;
			try
			{
				result = this.internalQueue.Contains(item);
			}
			finally
			{
				this.spinLock.Exit();
			}
			return result;
		}

		public void Clear()
		{
			this.spinLock.Enter();
			try
			{
				this.internalQueue.Clear();
			}
			finally
			{
				this.spinLock.Exit();
			}
		}

		/// <summary>
		/// The Count test and the dequeue share one lock hold, so two threads cannot both take the
		/// last item.
		/// </summary>
		public bool TryDequeue(out T item)
		{
			this.spinLock.Enter();
			bool result;
			try
			{
				if (this.internalQueue.Count > 0)
				{
					item = this.internalQueue.Dequeue();
					result = true;
				}
				else
				{
					item = default(T);
					result = false;
				}
			}
			finally
			{
				this.spinLock.Exit();
			}
			return result;
		}

		/// <summary>
		/// Throws InvalidOperationException from Queue when empty, and the lock is still released.
		/// </summary>
		public T Dequeue()
		{
			this.spinLock.Enter();
			T result;
			try
			{
				result = this.internalQueue.Dequeue();
			}
			finally
			{
				this.spinLock.Exit();
			}
			return result;
		}

		public void Enqueue(T value)
		{
			this.spinLock.Enter();
			try
			{
				this.internalQueue.Enqueue(value);
			}
			finally
			{
				this.spinLock.Exit();
			}
		}
	}
}
