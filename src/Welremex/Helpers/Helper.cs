namespace Welremex.Helpers
{
    using UnityEngine;

    /// <summary>
    /// <see cref="ForceGarbageCollect"/> --
    /// <see cref="SetShaderKeyword"/> --
    /// <see cref="DrawDebugWireCubeMinMax"/> --
    /// <see cref="DrawDebugWireCubeOne"/> --
    /// <see cref="DrawDebugWireCubePosSize"/>
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Forces a full garbage collection and logs the amount of memory freed
        /// </summary>
        public static void ForceGarbageCollect()
        {
            // GetTotalMemory(true) collects before measuring, so the difference is the freed
            // amount. Other threads allocating meanwhile can shrink it or make it negative.
            long initialMem = System.GC.GetTotalMemory(false);
            Log.Write("Collected {0} forcibly", Welremex.Helpers.StringHelper.ReadableByteString(initialMem - System.GC.GetTotalMemory(true)));
        }

        /// <summary>
        /// Changes the shaderkeyword <paramref name="keyword"/> state
        /// based on the <paramref name="state"/> boolean
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="state"></param>
        public static void SetShaderKeyword(string keyword, bool state)
        {
            if (state)
            {
                // Unity global shader keyword, so it affects every shader that uses it.
                Shader.EnableKeyword(keyword);
            }
            else
            {
                Shader.DisableKeyword(keyword);
            }
        }

        /// <summary>
        /// Draws a debug cube with <paramref name="boundsA"/> a min bounds and <paramref name="boundsB"/> as the max bounds with the given <paramref name="color"/>
        /// </summary>
        /// <param name="boundsA">Can either be max or min bounds</param>
        /// <param name="boundsB">Can either be max or min bounds</param>
        /// <param name="color"></param>
        public static void DrawDebugWireCubeMinMax(Vector3 boundsA, Vector3 boundsB, Color color)
        {
            // Componentwise Min and Max let the corners come in any order: (1,0,5) and (0,2,3)
            // give min (0,0,3) and max (1,2,5).
            Vector3 min = Vector3.Min(boundsA, boundsB);
            Vector3 max = Vector3.Max(boundsA, boundsB);
            // The four edges of the min.y face. The next group draws the max.y face, and the last
            // group draws the four vertical edges.
            Debug.DrawLine(new Vector3(min.x, min.y, min.z), new Vector3(min.x, min.y, max.z), color);
            Debug.DrawLine(new Vector3(min.x, min.y, max.z), new Vector3(max.x, min.y, max.z), color);
            Debug.DrawLine(new Vector3(max.x, min.y, max.z), new Vector3(max.x, min.y, min.z), color);
            Debug.DrawLine(new Vector3(max.x, min.y, min.z), new Vector3(min.x, min.y, min.z), color);

            Debug.DrawLine(new Vector3(min.x, max.y, min.z), new Vector3(min.x, max.y, max.z), color);
            Debug.DrawLine(new Vector3(min.x, max.y, max.z), new Vector3(max.x, max.y, max.z), color);
            Debug.DrawLine(new Vector3(max.x, max.y, max.z), new Vector3(max.x, max.y, min.z), color);
            Debug.DrawLine(new Vector3(max.x, max.y, min.z), new Vector3(min.x, max.y, min.z), color);

            Debug.DrawLine(new Vector3(min.x, min.y, min.z), new Vector3(min.x, max.y, min.z), color);
            Debug.DrawLine(new Vector3(min.x, min.y, max.z), new Vector3(min.x, max.y, max.z), color);
            Debug.DrawLine(new Vector3(max.x, min.y, min.z), new Vector3(max.x, max.y, min.z), color);
            Debug.DrawLine(new Vector3(max.x, min.y, max.z), new Vector3(max.x, max.y, max.z), color);
        }

        /// <summary>
        /// Draws a debug wire cube with the given <paramref name="position"/> and <paramref name="size"/>` with the given <paramref name="color"/>
        /// </summary>
        /// <param name="position"></param>
        /// <param name="size"></param>
        /// <param name="color"></param>
        public static void DrawDebugWireCubePosSize(Vector3 position, Vector3 size, Color color)
        {
            // position is the centre: position (0,0,0) and size (2,4,2) span (-1,-2,-1) to
            // (1,2,1). A negative size still works through Min and Max.
            DrawDebugWireCubeMinMax(position - .5f*size, position + .5f*size, color);
        }

        /// <summary>
        /// <see cref="DrawDebugWireCubePosSize"/> with size <see cref="Vector3"/>.One
        /// </summary>
        /// <param name="position"></param>
        /// <param name="color"></param>
        public static void DrawDebugWireCubeOne(Vector3 position, Color color)
        {
            DrawDebugWireCubePosSize(position, Vector3.one, color);
        }
    }
}
