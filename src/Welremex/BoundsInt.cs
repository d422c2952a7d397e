/*
 * An integer axis-aligned box stored as min and max corners, with moves, overlap tests,
 * intersection and union that each return a new box. The static overlap test counts both corners
 * as inside, so boxes that only touch intersect.
 */
namespace Welremex
{
	public struct BoundsInt
	{
		public Vector3Int min;

		public Vector3Int max;

		public Vector3Int Size
		{
			get
			{
				// A plain difference of the corners, while Contains counts max as inside: min 0
				// and max 2 contain three cells per axis, yet Size gives 2.
				return this.max - this.min;
			}
		}

		public BoundsInt(Vector3Int min, Vector3Int max)
		{
			this.min = min;
			this.max = max;
		}

			public BoundsInt Shift(Vector3Int movement)
			{
				return new BoundsInt(this.min + movement, this.max + movement);
			}

			public bool Contains(Vector3Int v)
			{
				return v >= this.min && v <= this.max;
			}

		public BoundsInt Translate(Vector3Int offset)
		{
			return new BoundsInt(this.min + offset, this.max + offset);
		}

		public static bool Intersects(BoundsInt boxA, BoundsInt boxB)
		{
			// Per axis, the ranges overlap when each max reaches the other's min, and equal values
			// count, so x spans 0..2 and 2..5 intersect.
			return boxA.max.x >= boxB.min.x && boxA.max.y >= boxB.min.y && boxA.max.z >= boxB.min.z && boxA.min.x <= boxB.max.x && boxA.min.y <= boxB.max.y && boxA.min.z <= boxB.max.z;
		}

		public static bool Intersection(BoundsInt boxA, BoundsInt boxB, out BoundsInt boxResult)
		{
			boxResult = default(BoundsInt);
			bool result;
			if (BoundsInt.Intersects(boxA, boxB))
			{
				// The overlap is the larger min and the smaller max; boxes that share only a face
				// give zero size on that axis.
				boxResult.max = Vector3Int.Min(boxA.max, boxB.max);
				boxResult.min = Vector3Int.Max(boxA.min, boxB.min);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public static BoundsInt Union(BoundsInt boxA, BoundsInt boxB)
		{
			// The smallest box enclosing both, which can include cells that belong to neither.
			return new BoundsInt(Vector3Int.Min(boxA.min, boxB.min), Vector3Int.Max(boxA.max, boxB.max));
		}

		public override string ToString()
		{
			return string.Format("[Box {0} to {1}", this.min, this.max);
		}
	}
}
