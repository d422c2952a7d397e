/*
 * A Dictionary guarded by a SpinLock for adding, removing, lookup and scans over its values. Add
 * rejects duplicates by returning false, and the scanning methods run the caller's callback while
 * the lock is held.
 */
using System;
using System.Collections.Generic;
using Welremex.Threading;

namespace Welremex.Collections.Threadsafe
{
	public class ThreadedDictionary<TKey, TValue> where TKey : IEquatable<TKey>
	{
		private SpinLock spinlock;

		private readonly Dictionary<TKey, TValue> baseDictionary;

		public int Count
		{
			get
			{
				return this.baseDictionary.Count;
			}
		}

		public ThreadedDictionary(int initialCapacity = 16)
		{
			this.baseDictionary = new Dictionary<TKey, TValue>(initialCapacity);
		}

		public bool Add(TKey key, TValue value)
		{
			this.spinlock.Enter();
			bool result;
			try
			{
				// A duplicate key leaves the stored value as it is and returns false, instead of
				// letting Dictionary.Add throw.
				if (this.baseDictionary.ContainsKey(key))
				{
					result = false;
				}
				else
				{
					this.baseDictionary.Add(key, value);
					result = true;
				}
			}
			finally
			{
				this.spinlock.Exit();
			}
			return result;
		}

		public bool Remove(TKey key)
		{
			this.spinlock.Enter();
			bool result;
			try
			{
				result = this.baseDictionary.Remove(key);
			}
			finally
			{
				this.spinlock.Exit();
			}
			return result;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			this.spinlock.Enter();
			bool result;
			try
			{
				result = this.baseDictionary.TryGetValue(key, out value);
			}
			finally
			{
				this.spinlock.Exit();
			}
			return result;
		}

		/// <summary>
		/// The action runs while the lock is held, so every other call on this dictionary waits
		/// until all values have been visited; a null action does nothing.
		/// </summary>
		public void ForeachValue(Action<TValue> eachValueAction)
		{
			if (eachValueAction != null)
			{
				this.spinlock.Enter();
				try
				{
					foreach (TValue current in this.baseDictionary.Values)
					{
						eachValueAction(current);
					}
				}
				finally
				{
					this.spinlock.Exit();
				}
			}
		}

		/// <summary>
		/// Returns the first match in Dictionary enumeration order, which is unspecified; the
		/// finally block releases the lock even on the early return.
		/// </summary>
		public bool TryFindFirstWhere(Predicate<TValue> predicate, out TValue outVal)
		{
			outVal = default(TValue);
			if (predicate != null)
			{
				this.spinlock.Enter();
				try
				{
					foreach (TValue current in this.baseDictionary.Values)
					{
						if (predicate(current))
						{
							outVal = current;
							return true;
						}
					}
				}
				finally
				{
					this.spinlock.Exit();
				}
			}
			return false;
		}
	}
}
