/*
 * Makes a BinaryHeap usable from several threads by holding its own SpinLock around every call
 * into the wrapped heap. The Try methods check Count and act within the same hold, so the check
 * and the action cannot be split by another thread. Moving into another threaded heap also takes
 * that heap's lock, under a static lock shared by every instance.
 */
using System;
using Welremex.Threading;

namespace Welremex.Collections.Threadsafe
{
	public class ThreadedBinaryHeap<TKey, TVal>
	{
		/// <summary>
		/// Taken around every use of InternalHeap.
		/// </summary>
		private SpinLock spinLock;

		/// <summary>
		/// Held while one heap recalculates into another, so no two threads each hold one heap's
		/// lock while waiting for the other's.
		/// </summary>
		private static readonly object recalculateLock = new object();

		private readonly BinaryHeap<TKey, TVal> InternalHeap;

		public ThreadedBinaryHeap(int capacity, Func<TKey, TKey, bool> comparer)
		{
			this.InternalHeap = new BinaryHeap<TKey, TVal>(capacity, comparer);
		}

		public TKey PeekMinKey()
		{
			this.spinLock.Enter();
			TKey result;
			try
			{
				result = this.InternalHeap.PeekMinKey();
			}
			finally
			{
				this.spinLock.Exit();
			}
			return result;
		}

		/// <summary>
		/// Counting and peeking happen within one lock hold, so no other thread can empty the heap
		/// between them.
		/// </summary>
		public bool TryPeekMinKey(out TKey key)
		{
			this.spinLock.Enter();
			bool result;
			try
			{
				if (this.InternalHeap.Count == 0)
				{
					key = default(TKey);
					result = false;
				}
				else
				{
					key = this.InternalHeap.PeekMinKey();
					result = true;
				}
			}
			finally
			{
				this.spinLock.Exit();
			}
			return result;
		}

		/// <summary>
		/// The index is the zero-based storage position used by PeekAtIndex; the Count check under
		/// the lock keeps it in range, so a Count of 3 accepts 0 to 2.
		/// </summary>
		public bool TryPeekAtIndex(int index, out TKey key, out TVal val)
		{
			this.spinLock.Enter();
			bool result;
			try
			{
				if (this.InternalHeap.Count <= index)
				{
					key = default(TKey);
					val = default(TVal);
					result = false;
				}
				else
				{
					this.InternalHeap.PeekAtIndex(index, out key, out val);
					result = true;
				}
			}
			finally
			{
				this.spinLock.Exit();
			}
			return result;
		}

		/// <summary>
		/// Holds only this heap's lock; the target BinaryHeap is not locked here, so whoever owns
		/// it must keep other threads off it for the duration.
		/// </summary>
		public void RecalculateTo(BinaryHeap<TKey, TVal> otherHeap, Func<TVal, TKey> newKeyFunc)
		{
			this.spinLock.Enter();
			try
			{
				this.InternalHeap.RecalculateTo(otherHeap, newKeyFunc);
			}
			finally
			{
				this.spinLock.Exit();
			}
		}

		/// <summary>
		/// Takes otherHeap's lock first, then this heap's, under recalculateLock; two heaps moving
		/// into each other at once take turns.
		/// </summary>
		public void RecalculateTo(ThreadedBinaryHeap<TKey, TVal> otherHeap, Func<TVal, TKey> newKeyFunc)
		{
			lock (recalculateLock)
			{
				otherHeap.spinLock.Enter();
				try
				{
					this.RecalculateTo(otherHeap.InternalHeap, newKeyFunc);
				}
				finally
				{
					otherHeap.spinLock.Exit();
				}
			}
		}

		/// <summary>
		/// The value can be out of date as soon as the lock is released.
		/// </summary>
		public int Count
		{
			get
			{
				this.spinLock.Enter();
				int count;
				try
				{
					count = this.InternalHeap.Count;
				}
				finally
				{
					this.spinLock.Exit();
				}
				return count;
			}
		}

		public void Clear()
		{
			this.spinLock.Enter();
			try
			{
				this.InternalHeap.Clear();
			}
			finally
			{
				this.spinLock.Exit();
			}
		}

		public void Add(TKey key, TVal val)
		{
			this.spinLock.Enter();
			try
			{
				this.InternalHeap.Add(key, val);
			}
			finally
			{
				this.spinLock.Exit();
			}
		}

		/// <summary>
		/// On an empty heap BinaryHeap throws InvalidOperationException, and the finally block
		/// still releases the lock.
		/// </summary>
		public TVal ExtractValueMin()
		{
			this.spinLock.Enter();
			TVal result;
			try
			{
				result = this.InternalHeap.ExtractValueMin();
			}
			finally
			{
				this.spinLock.Exit();
			}
			return result;
		}

		public void ExtractKeyValueMin(out TKey key, out TVal val)
		{
			this.spinLock.Enter();
			try
			{
				this.InternalHeap.ExtractKeyValueMin(out key, out val);
			}
			finally
			{
				this.spinLock.Exit();
			}
		}

		/// <summary>
		/// Counting and extracting share one lock hold, unlike reading Count and then calling
		/// ExtractKeyValueMin, where another thread could take the last entry in between.
		/// </summary>
		public bool TryExtractKeyValueMin(out TKey key, out TVal val)
		{
			this.spinLock.Enter();
			bool result;
			try
			{
				if (this.InternalHeap.Count == 0)
				{
					key = default(TKey);
					val = default(TVal);
					result = false;
				}
				else
				{
					this.InternalHeap.ExtractKeyValueMin(out key, out val);
					result = true;
				}
			}
			finally
			{
				this.spinLock.Exit();
			}
			return result;
		}
	}
}
