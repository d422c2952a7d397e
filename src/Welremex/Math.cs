using UnityEngine;

namespace Welremex
{
	/// <summary>
	/// Lerp clamps t to [0, 1], as the engine's Mathf.Lerp does.
	/// </summary>
	public static class Math
	{
		public static float Abs(float value)
		{
			return value < 0f ? -value : value;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static float Lerp(float a, float b, float t)
		{
			t = Clamp(t, 0f, 1f);
			return a + (b - a) * t;
		}

		public static Vector3Double Lerp(Vector3Double a, Vector3Double b, float t)
		{
			double s = Clamp(t, 0f, 1f);
			return new Vector3Double(a.x + (b.x - a.x) * s, a.y + (b.y - a.y) * s, a.z + (b.z - a.z) * s);
		}

		/// <summary>
		/// Component-wise blend, normalized afterwards. b is negated first when the two lie in
		/// opposite hemispheres, so the blend takes the shorter way round.
		/// </summary>
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Clamp(t, 0f, 1f);
			if (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			float x = a.x + (b.x - a.x) * t;
			float y = a.y + (b.y - a.y) * t;
			float z = a.z + (b.z - a.z) * t;
			float w = a.w + (b.w - a.w) * t;
			float length = (float)System.Math.Sqrt(x * x + y * y + z * z + w * w);
			return new Quaternion(x / length, y / length, z / length, w / length);
		}

		/// <summary>
		/// Where value lies between a and b, clamped to [0, 1]; 0 when a equals b.
		/// </summary>
		public static double InverseLerp(double a, double b, double value)
		{
			if (a == b)
			{
				return 0.0;
			}
			double t = (value - a) / (b - a);
			return t < 0.0 ? 0.0 : (t > 1.0 ? 1.0 : t);
		}

		public static int FloorToInt(double value)
		{
			return (int)System.Math.Floor(value);
		}

		public static int RoundToInt(float value)
		{
			return (int)System.Math.Round(value);
		}

		public static bool IsPowerOfTwo(int value)
		{
			return value > 0 && (value & (value - 1)) == 0;
		}
	}
}
