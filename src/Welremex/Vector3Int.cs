/*
 * An integer three-part position used as a value and as a hash key. Equality compares all three
 * parts, and Equals and GetHashCode agree with it. Arithmetic works part by part with unchecked
 * int rules: results wrap on overflow, and / and % truncate toward zero. The float and double
 * constructors round each part.
 */
using System;

namespace Welremex
{
	/// <summary>
	/// Integer block or chunk position. Blocks are centred on their integer position, so a world
	/// position belongs to the block whose centre is nearest; a position on a border goes to the
	/// even one, as Mathf.RoundToInt rounds (VoxelPhysics.tMaxHelper relies on it).
	/// </summary>
	public struct Vector3Int : IEquatable<Vector3Int>
	{
		public int x;

		public int y;

		public int z;

		public static readonly Vector3Int zero = new Vector3Int(0, 0, 0);
		public static readonly Vector3Int one = new Vector3Int(1, 1, 1);
		public static readonly Vector3Int up = new Vector3Int(0, 1, 0);
		public static readonly Vector3Int down = new Vector3Int(0, -1, 0);
		public static readonly Vector3Int left = new Vector3Int(-1, 0, 0);
		public static readonly Vector3Int right = new Vector3Int(1, 0, 0);
		public static readonly Vector3Int forward = new Vector3Int(0, 0, 1);
		public static readonly Vector3Int back = new Vector3Int(0, 0, -1);
		/// <summary>
		/// IsValid is false only for this exact value.
		/// </summary>
		public static readonly Vector3Int invalidPos = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);

		public Vector3Int(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Rounding examples: 1.5 gives 2, 2.5 gives 2, and -0.5 gives 0.
		/// </summary>
		public Vector3Int(UnityEngine.Vector3 v)
		{
			this.x = (int)System.Math.Round(v.x);
			this.y = (int)System.Math.Round(v.y);
			this.z = (int)System.Math.Round(v.z);
		}

		public Vector3Int(Vector3Double v)
		{
			this.x = (int)System.Math.Round(v.x);
			this.y = (int)System.Math.Round(v.y);
			this.z = (int)System.Math.Round(v.z);
		}

		public bool IsValid
		{
			get
			{
				return this != invalidPos;
			}
		}

		public UnityEngine.Vector3 Vector
		{
			get
			{
				return new UnityEngine.Vector3(this.x, this.y, this.z);
			}
		}

		public Vector3Double VectorD
		{
			get
			{
				return new Vector3Double(this.x, this.y, this.z);
			}
		}

		public int MaxPartAbs
		{
			get
			{
				// The largest absolute part, for example (3, -7, 2) gives 7. Math.Abs throws
				// OverflowException for a part equal to int.MinValue, such as any part of
				// invalidPos.
				return System.Math.Max(System.Math.Abs(this.x), System.Math.Max(System.Math.Abs(this.y), System.Math.Abs(this.z)));
			}
		}

		public int SqrMagnitude
		{
			get
			{
				// This is int arithmetic, so the sum wraps once it passes int.MaxValue, for
				// example with all three parts at 26755.
				return this.x * this.x + this.y * this.y + this.z * this.z;
			}
		}

		public Vector3Int Add(int x, int y, int z)
		{
			return new Vector3Int(this.x + x, this.y + y, this.z + z);
		}

		public static Vector3Int Min(Vector3Int a, Vector3Int b)
		{
			return new Vector3Int(System.Math.Min(a.x, b.x), System.Math.Min(a.y, b.y), System.Math.Min(a.z, b.z));
		}

		public static Vector3Int Max(Vector3Int a, Vector3Int b)
		{
			return new Vector3Int(System.Math.Max(a.x, b.x), System.Math.Max(a.y, b.y), System.Math.Max(a.z, b.z));
		}

		public static Vector3Int AndBitwise(Vector3Int a, Vector3Int b)
		{
			// Masking with (15, 15, 15) gives the offset inside a 16-wide cell even for negative
			// parts: -1 & 15 is 15, where -1 % 16 would give -1.
			return new Vector3Int(a.x & b.x, a.y & b.y, a.z & b.z);
		}

		public static Vector3Int operator +(Vector3Int a, Vector3Int b)
		{
			return new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3Int operator -(Vector3Int a, Vector3Int b)
		{
			return new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3Int operator *(Vector3Int a, int b)
		{
			return new Vector3Int(a.x * b, a.y * b, a.z * b);
		}

		public static Vector3Int operator /(Vector3Int a, int b)
		{
			// Truncates toward zero, so -1 / 16 is 0 and -17 / 16 is -1. A divisor of zero throws
			// DivideByZeroException.
			return new Vector3Int(a.x / b, a.y / b, a.z / b);
		}

		public static Vector3Int operator %(Vector3Int a, int b)
		{
			// The result keeps the dividend's sign: -1 % 16 is -1.
			return new Vector3Int(a.x % b, a.y % b, a.z % b);
		}

		public static bool operator ==(Vector3Int a, Vector3Int b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3Int a, Vector3Int b)
		{
			return !(a == b);
		}

		/// <summary>
		/// The ordering operators hold only when they hold for every component.
		/// </summary>
		public static bool operator <(Vector3Int a, Vector3Int b)
		{
			// This is only a partial order. (1, 5, 1) and (2, 4, 2) are neither < nor > each
			// other, so a false <= does not imply >, and these operators cannot drive a sort.
			return a.x < b.x && a.y < b.y && a.z < b.z;
		}

		public static bool operator >(Vector3Int a, Vector3Int b)
		{
			return a.x > b.x && a.y > b.y && a.z > b.z;
		}

		public static bool operator <=(Vector3Int a, Vector3Int b)
		{
			return a.x <= b.x && a.y <= b.y && a.z <= b.z;
		}

		public static bool operator >=(Vector3Int a, Vector3Int b)
		{
			return a.x >= b.x && a.y >= b.y && a.z >= b.z;
		}

		public bool Equals(Vector3Int other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			// A null or any other type gives false.
			return obj is Vector3Int && this == (Vector3Int)obj;
		}

		public override int GetHashCode()
		{
			// HashCode.Combine uses a per-process random seed, so hash values differ between runs
			// and cannot be saved or sent.
			return HashCode.Combine(this.x, this.y, this.z);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", this.x, this.y, this.z);
		}
	}
}
