/*
 * A fixed-capacity cache that evicts the least recently used key. A dictionary maps each key to
 * its value and a slot index, and the slots form a doubly linked list by index that runs from
 * LeastAccessedKey, the oldest, to LastAccessedKey, the newest, with -1 ending it at either side.
 * Add and a hit in TryGet both move the touched slot to the newest end; once every slot is in use,
 * Add evicts the oldest key and reuses its slot. Every public call holds the SpinLock for its
 * whole duration.
 */
using System;
using System.Collections.Generic;
using Welremex.Threading;

namespace Welremex.Collections
{
	public class CacheLastUsed<TKey, TValue>
	{
		/// <summary>
		/// One node of the recency list: the neighbouring slot indices, and the key, which lets
		/// eviction remove the matching dictionary entry.
		/// </summary>
		private struct CacheKey
		{
			public int PreviousKey;

			public int NextKey;

			public TKey Key;

			public override string ToString()
			{
				return string.Format("[Key: {0} -> {1} -> {2}]", this.PreviousKey, this.NextKey, this.Key);
			}
		}

		/// <summary>
		/// The dictionary value: the cached value plus the slot that holds its key.
		/// </summary>
		private struct CacheResults
		{
			public TValue Value;

			public int CacheIndex;

			public override bool Equals(object obj)
			{
				return obj is CacheResults && this.Equals((CacheResults)obj);
			}

			public bool Equals(CacheResults obj)
			{
				return obj.CacheIndex == this.CacheIndex;
			}

			public override int GetHashCode()
			{
				return this.Value.GetHashCode() ^ this.CacheIndex.GetHashCode() * 317;
			}
		}

		private Dictionary<TKey, CacheResults> cachedItems;

		private CacheKey[] cacheKeys;

		/// <summary>
		/// Slot of the most recently used key, or -1 while the list is empty.
		/// </summary>
		private int LastAccessedKey;

		/// <summary>
		/// Slot of the least recently used key, which is the next to be evicted.
		/// </summary>
		private int LeastAccessedKey;

		/// <summary>
		/// Slots handed out so far; once this reaches capacity, new keys reuse evicted slots.
		/// </summary>
		private int ActiveKeys;

		private SpinLock cacheLock = default(SpinLock);

		public CacheLastUsed(int capacity)
		{
			this.cachedItems = new Dictionary<TKey, CacheResults>(capacity * 2);
			this.cacheKeys = new CacheKey[capacity];
			// -1 marks an empty list; the oldest starts at 0 because the first Add takes slot 0.
			this.LastAccessedKey = -1;
			this.LeastAccessedKey = 0;
			this.ActiveKeys = 0;
		}

		public void Add(TKey key, TValue val)
		{
			CacheKey slotEntry = default(CacheKey);
			this.cacheLock.Enter();
			try
			{
				CacheResults existing;
				// A key already present keeps its slot, moved to the newest end, with the new value.
				if (this.cachedItems.TryGetValue(key, out existing))
				{
					this.UpdateKey(existing.CacheIndex);
					existing.Value = val;
					this.cachedItems[key] = existing;
					return;
				}
				int slot;
				// Unused slots are filled in order first: with capacity 3, keys take slots 0, 1
				// and 2, and a fourth distinct key evicts the oldest and reuses its slot.
				if (this.ActiveKeys < this.cacheKeys.Length)
				{
					slot = this.ActiveKeys++;
				}
				else
				{
					slot = this.FreeLastKey();
				}
				// Appends the slot at the newest end, linking the previous newest forward to it.
				if (this.LastAccessedKey != -1)
				{
					this.cacheKeys[this.LastAccessedKey].NextKey = slot;
				}
				slotEntry.PreviousKey = this.LastAccessedKey;
				this.LastAccessedKey = slot;
				slotEntry.NextKey = -1;
				slotEntry.Key = key;
				this.cacheKeys[slot] = slotEntry;
				CacheResults results = new CacheResults
				{
					CacheIndex = slot,
					Value = val
				};
				this.cachedItems[key] = results;
			}
			finally
			{
				this.cacheLock.Exit();
			}
		}

		/// <summary>
		/// A hit counts as a use and moves the entry to the newest end, so reads also change the
		/// eviction order.
		/// </summary>
		public bool TryGet(TKey key, out TValue val)
		{
			this.cacheLock.Enter();
			bool result;
			try
			{
				CacheResults cacheResults;
				if (this.cachedItems.TryGetValue(key, out cacheResults))
				{
					this.UpdateKey(cacheResults.CacheIndex);
					val = cacheResults.Value;
					result = true;
				}
				else
				{
					val = default(TValue);
					result = false;
				}
			}
			finally
			{
				this.cacheLock.Exit();
			}
			return result;
		}

		/// <summary>
		/// Removes the oldest key from the dictionary and unlinks its slot from the front; Add then
		/// relinks that slot at the newest end.
		/// </summary>
		private int FreeLastKey()
		{
			CacheKey cacheKey = this.cacheKeys[this.LeastAccessedKey];
			this.cachedItems.Remove(cacheKey.Key);
			int freedSlot = this.LeastAccessedKey;
			if (cacheKey.NextKey != -1)
			{
				this.LeastAccessedKey = cacheKey.NextKey;
				this.cacheKeys[this.LeastAccessedKey].PreviousKey = -1;
			}
			else
			{
				// Capacity 1: the only slot is freed, so the list is empty until Add links it again.
				this.LastAccessedKey = -1;
			}
			return freedSlot;
		}

		/// <summary>
		/// Moves index to the newest end and leaves the newest entry alone; touching 0 in the list
		/// 0, 1, 2 makes 1 the oldest and gives 1, 2, 0.
		/// </summary>
		private void UpdateKey(int index)
		{
			if (index != this.LastAccessedKey)
			{
				CacheKey cacheKey = this.cacheKeys[index];
				if (cacheKey.PreviousKey != -1)
				{
					this.cacheKeys[cacheKey.PreviousKey].NextKey = cacheKey.NextKey;
				}
				else
				{
					this.LeastAccessedKey = cacheKey.NextKey;
				}
				// index is not the newest here, so it always has a next slot to relink.
				this.cacheKeys[cacheKey.NextKey].PreviousKey = cacheKey.PreviousKey;
				cacheKey.PreviousKey = this.LastAccessedKey;
				cacheKey.NextKey = -1;
				this.cacheKeys[this.LastAccessedKey].NextKey = index;
				this.LastAccessedKey = index;
				this.cacheKeys[index] = cacheKey;
			}
		}
	}
}
