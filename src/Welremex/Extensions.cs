using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Welremex
{
	public static class Extensions
	{
		/// <summary>
		/// Strings are read with the invariant culture, so "0.5" is a half everywhere. An enum is
		/// parsed from its name or built from a number, and turns into its name as a string.
		/// </summary>
		public static T ChangeType<T>(this object value)
		{
			if (value is T)
			{
				return (T)value;
			}
			Type type = typeof(T);
			if (type.IsEnum)
			{
				if (value is string)
				{
					return (T)Enum.Parse(type, (string)value);
				}
				return (T)Enum.ToObject(type, value);
			}
			return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Empties the list but keeps its capacity for reuse.
		/// </summary>
		public static void DirtyClear<T>(this List<T> list)
		{
			list.Clear();
		}

		public static int FindIndexWhere<T, TArg>(this List<T> list, Func<T, TArg, bool> match, TArg arg)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (match(list[i], arg))
				{
					return i;
				}
			}
			return -1;
		}

		public static bool ExistsWhere<T, TArg>(this List<T> list, Func<T, TArg, bool> match, TArg arg)
		{
			return list.FindIndexWhere(match, arg) >= 0;
		}

		public static int SumWhere<T, TArg>(this List<T> list, Func<T, TArg, bool> match, TArg arg, Func<T, int> selector)
		{
			int sum = 0;
			for (int i = 0; i < list.Count; i++)
			{
				if (match(list[i], arg))
				{
					sum += selector(list[i]);
				}
			}
			return sum;
		}

		public static Bounds Shift(this Bounds bounds, Vector3 offset)
		{
			return new Bounds(bounds.center + offset, bounds.size);
		}

		public static int Max(this int a, int b)
		{
			return a > b ? a : b;
		}
	}
}
