/*
 * Estimates which of the six axis directions a bounding sphere reaches and combines the hits into
 * a flag mask. Each direction is tested on its own. A face is left out when the sphere lies wholly
 * behind it, or when the sideways offset, after pushes scaled from the radius, exceeds the pushed
 * forward distance.
 */
using UnityEngine;

namespace Welremex.Helpers
{
	public static class CubeMapHelper
	{
		[System.Flags]
		public enum FaceMask
		{
			None = 0,
			PositiveX = 1,
			NegativeX = 2,
			PositiveY = 4,
			NegativeY = 8,
			PositiveZ = 16,
			NegativeZ = 32,

			All = PositiveX|NegativeX|PositiveY|NegativeY|PositiveZ|NegativeZ,
		}

		public static FaceMask CoveredByBoundingSphere(BoundingSphere sphere)
		{
			FaceMask faceMask = FaceMask.None;
			faceMask |= CoveredByBoundingSphereDirection(sphere, FaceMask.PositiveX, Vector3.right);
			faceMask |= CoveredByBoundingSphereDirection(sphere, FaceMask.NegativeX, Vector3.left);
			faceMask |= CoveredByBoundingSphereDirection(sphere, FaceMask.PositiveY, Vector3.up);
			faceMask |= CoveredByBoundingSphereDirection(sphere, FaceMask.NegativeY, Vector3.down);
			faceMask |= CoveredByBoundingSphereDirection(sphere, FaceMask.PositiveZ, Vector3.forward);
			faceMask |= CoveredByBoundingSphereDirection(sphere, FaceMask.NegativeZ, Vector3.back);

			return faceMask;
		}

		/// <summary>
		/// dot is the centre's distance along direction. Example: centre (0,0,-5), radius 2 and
		/// direction forward give -5 &lt; -2, so PositiveZ is not set.
		/// </summary>
		private static FaceMask CoveredByBoundingSphereDirection(BoundingSphere sphere, FaceMask mask, Vector3 direction)
		{
			float dot = Vector3.Dot(sphere.position, direction);
			Vector3 posProj = direction * dot;

			if(dot < -sphere.radius)
				return FaceMask.None;
			
			// Both the forward distance and the projected point are pushed along direction by 0.71
			// of the radius, so the sideways vector below is measured from the pushed point.
			float compensation = 0.71f * sphere.radius;
			dot += compensation;
			posProj += compensation * direction;

			Vector3 posPointedTo = (Vector3)sphere.position + compensation * direction;
			posPointedTo += 0.3f * sphere.radius * (posPointedTo - posProj).normalized; //take extra left/right/forward/... based on radius

			Vector3 proj = posPointedTo - posProj;

			if(MathHelper.MaxMagnitudeAbs(proj) - sphere.radius > dot)
				return FaceMask.None;
			else
				return mask;
		}

		private static float CubeCompensation(Vector3 vector, float length)
		{
			return length * 1 / vector.magnitude;
		}
	}
}
