/*
 * A sphere with a double-precision center but only a float radius.
 */
namespace Welremex
{
	public struct BoundingSphereDouble
	{
		public Vector3Double center;

		public float radius;

		public BoundingSphereDouble(Vector3Double center, float radius)
		{
			this.center = center;
			this.radius = radius;
		}
	}
}
