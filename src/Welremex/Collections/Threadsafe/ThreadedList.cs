/*
 * A List guarded by a SpinLock that offers only adding, clearing and counting, each holding the
 * lock for one call.
 */
using System.Collections.Generic;
using Welremex.Threading;

namespace Welremex.Collections.Threadsafe
{
	public class ThreadedList<T>
	{
		private SpinLock spinLock;

		private readonly List<T> internalList;

		/// <summary>
		/// Read under the lock, but the value can change once the lock is released.
		/// </summary>
		public int Count
		{
			get
			{
				this.spinLock.Enter();
				int count;
				try
				{
					count = this.internalList.Count;
				}
				finally
				{
					this.spinLock.Exit();
				}
				return count;
			}
		}

		public ThreadedList(int initialCapacity = 16)
		{
			this.internalList = new List<T>(16);
		}

		public void Clear()
		{
			this.spinLock.Enter();
			try
			{
				this.internalList.Clear();
			}
			finally
			{
				this.spinLock.Exit();
			}
		}

		public void Add(T item)
		{
			this.spinLock.Enter();
			try
			{
				this.internalList.Add(item);
			}
			finally
			{
				this.spinLock.Exit();
			}
		}
	}
}
