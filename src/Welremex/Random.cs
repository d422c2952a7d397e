using System;

namespace Welremex
{
    /// <summary>
    /// Thread-Safe welremex random number generator; maximum overhead of one System.Random only per initialized thread.
    /// </summary>
	public static class Random
	{
		/// <summary>
		/// Shared generator used only to seed per-thread generators, under a lock.
		/// </summary>
		static readonly System.Random globalRandom = new System.Random();

		/// <summary>
		/// Each thread gets its own System.Random, so no locking is needed after seeding.
		/// </summary>
		[ThreadStatic]
		static System.Random localRandom;

		/// <summary>
		///     Returns a nonnegative random number.
		/// </summary>
		/// <returns>
		///     A 32-bit signed integer greater than or equal to zero and less than <see cref="F:System.Int32.MaxValue" />.
		/// </returns>
		public static int Next()
		{
			VerifyLocal();

			return localRandom.Next();
		}

		/// <summary>
		///     Returns a nonnegative random number less than the specified maximum.
		/// </summary>
		/// <param name="max">The exclusive upper bound of the random number to be generated. <paramref name="max" /> must be greater than or equal to zero. </param>
		/// <returns>
		///     A 32-bit signed integer greater than or equal to zero, and less than <paramref name="max" />; that is, the range of return
		///     values ordinarily includes zero but not <paramref name="max" />. However, if <paramref name="max" /> equals zero, <paramref name="max" /> is returned.
		/// </returns>
		public static int Next(int max)
		{
			VerifyLocal();

			return localRandom.Next (max);
		}

		/// <summary>
		///     Returns a random number within a specified range.
		/// </summary>
		/// <param name="min">The inclusive lower bound of the random number returned.</param>
		/// <param name="max">The exclusive upper bound of the random number returned. <paramref name="max" /> must be greater than or equal to <paramref name="min" />.</param>
		/// <returns>
		///     A 32-bit signed integer greater than or equal to <paramref name="min" /> and less than <paramref name="max" />; that is, the range of return values includes
		///     <paramref name="min" /> but not <paramref name="max" />. If <paramref name="min" /> equals <paramref name="max" />, <paramref name="min" /> is returned.
		/// </returns>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		///     <paramref name="min" /> is greater than <paramref name="max" />.
		/// </exception>
		public static int Next(int min, int max)
		{
			VerifyLocal();

			return localRandom.Next(min, max);
		}
		/// <summary>
		/// Returns a random non-negative long built from two non-negative 32-bit random numbers.
		/// </summary>
		/// <returns>A 64-bit signed integer</returns>
        public static long NextLong()
        {
            VerifyLocal();

            // The high part is below 2^31, so the sign bit is never set; the low 32 bits come from
            // two 16-bit draws, since Next alone never sets bit 31.
            return ((long)localRandom.Next() << 32) | ((long)localRandom.Next(0x10000) << 16) | (long)localRandom.Next(0x10000);
        }

		/// <summary>
		/// Returns a random boolean.
		/// </summary>
		/// <returns>A boolean</returns>
		public static bool NextBool()
		{
			VerifyLocal();

			// Next returns values in [0, 2^31 - 1), so this threshold splits them into two nearly
			// equal halves.
			return localRandom.Next() > (0x3FFFFFFF);
		}

		/// <summary>
		///     Returns a random number between 0.0 and 1.0.
		/// </summary>
		/// <returns>
		///     A double-precision floating point number greater than or equal to 0.0, and less than 1.0.
		/// </returns>
		public static double NextDouble()
		{
			VerifyLocal();

			return localRandom.NextDouble();
		}
		/// <summary>
		/// Returns a <see cref="System.Double"/> between the given values
		/// </summary>
		/// <returns>A double between the two given values</returns>
		/// <param name="min">The inclusive minimum value</param>
		/// <param name="max">The exclusive maximum value</param>
		public static double NextDouble(double min, double max)
		{
			VerifyLocal();

			double rnd = localRandom.NextDouble();

            // Scales [0, 1) to [min, max); with max below min the result lies in (max, min].
            return (rnd * (max-min)) + min;
		}
		/// <summary>
		/// Returns a <see cref="Single"/> greater than or equal to 0.0 and less than 1.0
		/// </summary>
		/// <returns>A floating point number</returns>
		public static float NextFloat()
		{
			VerifyLocal();

			return (float)localRandom.NextDouble();
		}
		/// <summary>
		/// Returns a <see cref="Single"/> between the given values
		/// </summary>
		/// <returns>A single between the two given values</returns>
		/// <param name="min">The inclusive minimum value</param>
		/// <param name="max">The exclusive maximum value</param>
		public static float NextFloat(float min, float max)
		{
			// Rounding to float can make the result equal max.
			return (float)NextDouble(min, max);
		}

		static void VerifyLocal()
		{
			if (localRandom == null)
			{
				// Seeds from the shared generator under its lock, so threads that start together
				// still get different seeds.
				lock(globalRandom)
				{
					localRandom = new System.Random(globalRandom.Next());
				}
			}
		}
	}
}
