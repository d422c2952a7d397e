/*
 * A mutable struct of three doubles. It converts to and from the engine's float Vector3 and the
 * rounding Vector3Int, and offers addition, subtraction and length.
 */
namespace Welremex
{
	/// <summary>
	/// Double-precision world position, exact far from the floating origin.
	/// </summary>
	public struct Vector3Double
	{
		public double x;

		public double y;

		public double z;

		public static readonly Vector3Double zero = new Vector3Double(0, 0, 0);

		public Vector3Double(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Widening from float to double is exact.
		/// </summary>
		public Vector3Double(UnityEngine.Vector3 v)
		{
			this.x = v.x;
			this.y = v.y;
			this.z = v.z;
		}

		public UnityEngine.Vector3 ToVector3
		{
			get
			{
				// The cast to float loses precision far out. For example, 16777217.0 becomes
				// 16777216 because a float holds every integer exactly only up to 2^24.
				return new UnityEngine.Vector3((float)this.x, (float)this.y, (float)this.z);
			}
		}

		public Vector3Int ToVector3Int
		{
			get
			{
				// Each part is rounded as in Vector3Int's constructor: 2.5 becomes 2 and 3.5
				// becomes 4.
				return new Vector3Int(this);
			}
		}

		public double magnitude
		{
			get
			{
				return System.Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);
			}
		}

		public static Vector3Double operator +(Vector3Double a, Vector3Double b)
		{
			return new Vector3Double(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		/// <summary>
		/// A float offset can be added directly. Its parts widen to double exactly.
		/// </summary>
		public static Vector3Double operator +(Vector3Double a, UnityEngine.Vector3 b)
		{
			return new Vector3Double(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3Double operator -(Vector3Double a, Vector3Double b)
		{
			return new Vector3Double(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3Double operator -(Vector3Double a, UnityEngine.Vector3 b)
		{
			return new Vector3Double(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public override string ToString()
		{
			// Uses the current culture, so some machines print a decimal comma.
			return string.Format("({0}, {1}, {2})", this.x, this.y, this.z);
		}
	}
}
