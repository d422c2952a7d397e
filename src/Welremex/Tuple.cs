using System;

namespace Welremex
{
	/// <summary>
	/// Mutable value type with public fields; copies compare by content through Equals.
	/// </summary>
	internal struct Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
	{
		/// <summary>
		/// The first element of this tuple.
		/// </summary>
		public T1 Item1;

		/// <summary>
		/// The second element of this tuple.
		/// </summary>
		public T2 Item2;

		/// <summary>
		/// Tests of <paramref name="obj"/> is a tuple, and whether the items in the tuple are
		/// content-wise equal to this ones.
		/// </summary>
		/// <param name="obj">The object to test.</param>
		/// <returns>true if <paramref name="obj"/> is equal to this tuple.</returns>
		public override bool Equals(object obj)
		{
			return (obj is Tuple<T1, T2>) && Equals((Tuple<T1, T2>)obj);
		}

		/// <summary>
		/// Tests of <paramref name="other"/> has items that are content so this
		/// tuple's items. If the items in the tuple implement value based equality, the tuples
		/// will have been value-based equal.
		/// <returns>true if <paramref name="other"/> is content-based equal to this tuple.</returns>
		/// </summary>
		public bool Equals (Tuple<T1, T2> other)
		{
			// Null items are equal only to null items; non-null items use their own Equals.
			if (Item1 != null)
			{
				if (!Item1.Equals(other.Item1))
				{
					return false;
				}
			}
			else if (other.Item1 != null)
			{
				return false;
			}

			if (Item2 != null)
			{
				if (!Item2.Equals(other.Item2))
				{
					return false;
				}
			}
			else if (other.Item2 != null)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		///     Gets a hash code for this instance.
		/// </summary>
		/// <returns>
		///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// XOR of item hashes: swapped equal-typed items give the same hash, and two equal
			// items give zero.
			int hash = 0;

			if (Item1 != null)
			{
				hash ^= Item1.GetHashCode();
			}
			if (Item2 != null)
			{
				hash ^= Item2.GetHashCode();
			}

			return hash;
		}

		/// <summary>
		///     Returns a string that represents the current tuple instance.
		/// </summary>
		/// <returns>
		///     A string the represents the tuple instance.
		/// </returns>
		public override string ToString()
		{
			return string.Format("Tuple2:({0}, {1})", Item1, Item2);
		}
	}

	/// <summary>
	/// Same equality and hashing rules as the two-item tuple, extended to a third item.
	/// </summary>
	internal struct Tuple<T1, T2, T3> : IEquatable<Tuple<T1, T2, T3>>
	{		
		/// <summary>
		/// The first element of this tuple.
		/// </summary>
		public T1 Item1;

		/// <summary>
		/// The second element of this tuple.
		/// </summary>
		public T2 Item2;

		/// <summary>
		/// The third element of this tuple.
		/// </summary>
		public T3 Item3;

		/// <summary>
		/// Tests of <paramref name="obj"/> is a tuple, and whether the items in the tuple are
		/// content-wise equal to this ones.
		/// </summary>
		/// <param name="obj">The object to test.</param>
		/// <returns>true if <paramref name="obj"/> is equal to this tuple.</returns>
		public override bool Equals(object obj)
		{
			return (obj is Tuple<T1, T2, T3>) && Equals((Tuple<T1, T2, T3>)obj);
		}

		/// <summary>
		/// Tests of <paramref name="other"/> has items that are content so this
		/// tuple's items. If the items in the tuple implement value based equality, the tuples
		/// will have been value-based equal.
		/// <returns>true if <paramref name="other"/> is content-based equal to this tuple.</returns>
		/// </summary>
		public bool Equals (Tuple<T1, T2, T3> other)
		{
			// Each item is compared in order and the first mismatch returns false.
			if (Item1 != null)
			{
				if (!Item1.Equals(other.Item1))
				{
					return false;
				}
			}
			else if (other.Item1 != null)
			{
				return false;
			}

			if (Item2 != null)
			{
				if (!Item2.Equals(other.Item2))
				{
					return false;
				}
			}
			else if (other.Item2 != null)
			{
				return false;
			}
			
			if (Item3 != null)
			{
				if (!Item3.Equals(other.Item3))
				{
					return false;
				}
			}
			else if (other.Item3 != null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///     Gets a hash code for this instance.
		/// </summary>
		/// <returns>
		///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// XOR makes the hash ignore item order, so (a, b, c) and (c, b, a) collide.
			int hash = 0;

			if (Item1 != null)
			{
				hash ^= Item1.GetHashCode();
			}
			if (Item2 != null)
			{
				hash ^= Item2.GetHashCode();
			}
			if (Item3 != null)
			{
				hash ^= Item3.GetHashCode();
			}
			
			return hash;
		}

		/// <summary>
		///     Returns a string that represents the current tuple instance.
		/// </summary>
		/// <returns>
		///     A string the represents the tuple instance.
		/// </returns>
		public override string ToString()
		{
		 return string.Format("Tuple3:({0}, {1}, {2})", Item1, Item2, Item3);
		}
	}
}
