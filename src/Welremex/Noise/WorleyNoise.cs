using System;

namespace Welremex.Noise
{
	public static class WorleyNoise
	{
		public static long Seed = 1532523;

		static void GetPseudoRandomPosition (long x, long y, out double pX, out double pY)
		{
            // Hash of the cell coordinates mixed with Seed; changing Seed moves every feature
            // point.
            long h1 = (x * Seed + y * 7951 + 983);
            long h2 = (x * 641 + y * Seed + 137);

            h1 = ((h1 >> 16) ^ h1) * 0x45d9f3b;
            h2 = ((h2 >> 16) ^ h2) * 0x45d9f3b;

            h1 = ((h1 >> 16) ^ h1);
            h2 = ((h2 >> 16) ^ h2);

            // The low 16 bits map to [0, 1], giving a feature point inside the cell.
            pX = (h1 & 0xFFFF) / (double)0xFFFF;
            pY = (h2 & 0xFFFF) / (double)0xFFFF;
		}
		/// <summary>
		/// Evaluates Worley noise at the given coordinate pair, yielding the squared distance
		/// to the nearest feature point in the surrounding cells
		/// </summary>
		/// <param name="x">X.</param>
		/// <param name="y">Y.</param>
		public static double Evaluate(double x, double y)
		{
			// Start value above any possible result: the nearest point in a 3x3 block is within a
			// squared distance of 8.
			const double startDist2 = 10;
			double dist2 = startDist2;			

			int ix = Math.FloorToInt(x);
			int iy = Math.FloorToInt(y);
			// Offset of the sample inside its cell, in [0, 1).
			double ox = x - ix;
			double oy = y - iy;

			for (int xCur = -1; xCur <= 1; xCur++)
			{
				for (int yCur = -1; yCur <= 1; yCur++)
				{
					int cx = ix + xCur;
					int cy = iy + yCur;

					double rx, ry;
					GetPseudoRandomPosition (cx, cy, out rx, out ry);
					// Moves the feature point into the sample's frame; for example, cell offset 1
					// with point 0.5 and sample 0.2 gives 1.3.
					rx += xCur - ox;
					ry += yCur - oy;

					double d2 = rx * rx + ry * ry;
					if (d2 < dist2)
					{
						dist2 = d2;
					}
				}
			}

			return dist2;
		}
	}
}
