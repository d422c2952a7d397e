/*
 * An array-backed binary heap that stores keys and values in two parallel arrays, with the root at
 * slot 1 and slot 0 unused. Add sifts a new entry up, and every extraction moves the last entry to
 * the root and sifts it down through RemoveMinimal. Which entry sits on top depends only on the
 * comparer, so the Min in the names holds only for a less-than comparer.
 */
using System;

namespace Welremex.Collections
{
	public class BinaryHeap<TKey, TVal>
	{
		private TKey[] keys;

		private TVal[] vals;

		private int capacity;

		/// <summary>
		/// One past the last used slot, so Count is indexNext - 1; the parent of slot i is i
		/// &gt;&gt; 1 and its children are 2i and 2i + 1.
		/// </summary>
		private int indexNext = 1;

		/// <summary>
		/// Returns true when the first key belongs above the second.
		/// </summary>
		private Func<TKey, TKey, bool> comparer;

		public int Count
		{
			get
			{
				return this.indexNext - 1;
			}
		}

		/// <summary>
		/// Slot 0 is never used, so only capacity - 1 entries fit before Grow runs.
		/// </summary>
		public BinaryHeap(int capacity, Func<TKey, TKey, bool> comparer)
		{
			this.capacity = capacity;
			this.comparer = comparer;
			this.keys = new TKey[capacity];
			this.vals = new TVal[capacity];
		}

		public void Add(TKey key, TVal val)
		{
			if (this.indexNext == this.keys.Length)
			{
				this.Grow();
			}
			this.keys[this.indexNext] = key;
			this.vals[this.indexNext] = val;
			// Sift up: swap with the parent while the comparer prefers the new key; a new entry in
			// slot 5 is compared with slot 2, then with slot 1.
			for (int i = this.indexNext; i > 1; i >>= 1)
			{
				if (!this.comparer(this.keys[i], this.keys[i >> 1]))
				{
					break;
				}
				TKey tKey = this.keys[i];
				this.keys[i] = this.keys[i >> 1];
				this.keys[i >> 1] = tKey;
				TVal tVal = this.vals[i];
				this.vals[i] = this.vals[i >> 1];
				this.vals[i >> 1] = tVal;
			}
			this.indexNext++;
		}

		public TKey PeekMinKey()
		{
			if (this.indexNext <= 1)
			{
				throw new InvalidOperationException("List empty");
			}
			return this.keys[1];
		}

		/// <summary>
		/// The index is zero-based in storage order, not sorted order, with 0 being the top, and it
		/// is not range-checked here.
		/// </summary>
		public void PeekAtIndex(int index, out TKey key, out TVal val)
		{
			key = this.keys[index + 1];
			val = this.vals[index + 1];
		}

		public TVal ExtractValueMin()
		{
			if (this.indexNext <= 1)
			{
				throw new InvalidOperationException("Heap empty");
			}
			TVal result = this.vals[1];
			this.RemoveMinimal();
			return result;
		}

		public void ExtractKeyValueMin(out TKey key, out TVal val)
		{
			if (this.indexNext <= 1)
			{
				throw new InvalidOperationException("List empty");
			}
			key = this.keys[1];
			val = this.vals[1];
			this.RemoveMinimal();
		}

		public bool TryExtractKeyValueMin(out TKey key, out TVal val)
		{
			if (this.indexNext <= 1)
			{
				key = default(TKey);
				val = default(TVal);
				return false;
			}
			key = this.keys[1];
			val = this.vals[1];
			this.RemoveMinimal();
			return true;
		}

		/// <summary>
		/// Gives every value a new key from newKeyFunc, adds the pairs to otherHeap, then empties
		/// this heap.
		/// </summary>
		public void RecalculateTo(BinaryHeap<TKey, TVal> otherHeap, Func<TVal, TKey> newKeyFunc)
		{
			for (int i = 1; i < this.indexNext; i++)
			{
				TVal tVal = this.vals[i];
				otherHeap.Add(newKeyFunc(tVal), tVal);
			}
			this.Clear();
		}

		private void RemoveMinimal()
		{
			this.indexNext--;
			if (this.indexNext > 1)
			{
				this.keys[1] = this.keys[this.indexNext];
				this.vals[1] = this.vals[this.indexNext];
				// Slots below parentEnd have children; with 2 entries left, indexNext is 3 and
				// parentEnd is 2, so only slot 1 is sifted. The right child may be slot indexNext,
				// which still holds the moved key until it is cleared below, so a comparer that is
				// strict never prefers it over that equal key.
				int parentEnd = this.indexNext + 1 >> 1;
				int i = 1;
				while (i < parentEnd)
				{
					int best = i;
					if (this.comparer(this.keys[i << 1], this.keys[best]))
					{
						best = i << 1;
					}
					if (this.comparer(this.keys[(i << 1) + 1], this.keys[best]))
					{
						best = (i << 1) + 1;
					}
					if (best == i)
					{
						break;
					}
					TKey tKey = this.keys[best];
					this.keys[best] = this.keys[i];
					this.keys[i] = tKey;
					TVal tVal = this.vals[best];
					this.vals[best] = this.vals[i];
					this.vals[i] = tVal;
					i = best;
				}
			}
			// Clearing the vacated slot stops the arrays from holding references to removed
			// entries.
			this.keys[this.indexNext] = default(TKey);
			this.vals[this.indexNext] = default(TVal);
		}

		private void Grow()
		{
			// Multiplies by 1.6 and truncates, so 10 becomes 16.
			Array.Resize<TKey>(ref this.keys, this.capacity = (int)(this.capacity * 1.6f));
			Array.Resize<TVal>(ref this.vals, this.capacity);
		}

		public void Clear()
		{
			// Clears only slots 1 to Count, which drops stale references and keeps the capacity.
			Array.Clear(this.keys, 1, this.indexNext - 1);
			Array.Clear(this.vals, 1, this.indexNext - 1);
			this.indexNext = 1;
		}
	}
}
