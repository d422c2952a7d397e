namespace Welremex.Helpers
{
    using UnityEngine;

    /// <summary>
    /// <see cref="Abs"/> --
    /// <see cref="MaxMagnitudeAbs"/>
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Get the absolute <see cref="Vector3"/>\ <paramref name="v"/>
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        /// <summary>
        /// Get the max magnitude, absolute <see cref="Vector3"/> <paramref name="v"/>
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float MaxMagnitudeAbs(Vector3 v)
        {
            // Abs first so components are compared by size: (-5,3,1) gives 5.
            v = Abs(v);
            v.x = (v.y > v.x) ? v.y : v.x;
            v.x = (v.z > v.x) ? v.z : v.x;
            return v.x;
        }

        /// <summary>
        /// Only x and y are -1; z is +1.
        /// </summary>
        public static Vector3 minusOneVector = new Vector3(-1, -1, 1);
    }
}
