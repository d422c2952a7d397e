/*
 * Builds a flat rectangular frame mesh that lies over the top of a box's x/z extent. Make2DFrame
 * fills a shared 16-corner vertex buffer with an outer and an inner rectangle, each with a bottom
 * and top layer. It pairs them with a fixed triangle index table and uploads the mesh.
 */
using UnityEngine;

namespace Welremex.Meshing
{
    public static class MeshGenerator
    {
        /// <summary>
        /// Index triples into the 16-entry vertices array; they depend on the corner numbering that
        /// Make2DFrame writes.
        /// </summary>
        private static readonly int[] triangles = new int[]{
            0, 1, 2, 3, 2, 1, 2, 4, 0, 4, 2, 6, 6, 5, 4, 5, 6, 7, 1, 5, 3, 7, 3, 5, 10, 9, 8, 9, 10, 11, 8, 12, 10, 14, 10, 12, 12, 13, 14, 15, 14, 13, 11, 13, 9, 13, 11, 15, 3, 10, 2, 10, 3, 11, 2, 10, 6, 14, 6, 10, 6, 15, 7, 15, 6, 14, 7, 15, 3, 11, 3, 15, 0, 8, 1, 9, 1, 8, 4, 8, 0, 8, 4, 12, 5, 13, 4, 12, 4, 13, 9, 13, 1, 5, 1, 13};

        /// <summary>
        /// One buffer is overwritten on every call and then handed to the new mesh.
        /// </summary>
        private static readonly Vector3[] vertices = new Vector3[16];

        public static Mesh Make2DFrame(Bounds box, float width, float margin)
        {
            Vector3 min = box.min;
            Vector3 max = box.max;

            // Example: min (0,0,0), max (2,1,2), margin 0.1 and width 0.2 give x from -0.4 to 2.4
            // and y from 0.5 to 0.7. The frame's height in y is width, starting 0.5 below max.y.
            float xMin = min.x - 0.5f + margin;
            float xMax = max.x + 0.5f - margin;
            float yMin = max.y - 0.5f;
            float yMax = max.y - 0.5f + width;
            float zMin = min.z - 0.5f + margin;
            float zMax = max.z + 0.5f - margin;

            vertices[0] = new Vector3(xMin, yMin, zMin);
            vertices[1] = new Vector3(xMin, yMin, zMax);
            vertices[2] = new Vector3(xMin, yMax, zMin);
            vertices[3] = new Vector3(xMin, yMax, zMax);
            vertices[4] = new Vector3(xMax, yMin, zMin);
            vertices[5] = new Vector3(xMax, yMin, zMax);
            vertices[6] = new Vector3(xMax, yMax, zMin);
            vertices[7] = new Vector3(xMax, yMax, zMax);
			
            // The inner corners are inset by width on x and z, so the band between the rectangles
            // is width wide. In the example the inner x runs from -0.2 to 2.2.
            xMin += width;
            xMax -= width;
            zMin += width;
            zMax -= width;
			
            vertices[8] = new Vector3(xMin, yMin, zMin);
            vertices[9] = new Vector3(xMin, yMin, zMax);
            vertices[10] = new Vector3(xMin, yMax, zMin);
            vertices[11] = new Vector3(xMin, yMax, zMax);
            vertices[12] = new Vector3(xMax, yMin, zMin);
            vertices[13] = new Vector3(xMax, yMin, zMax);
            vertices[14] = new Vector3(xMax, yMax, zMin);
            vertices[15] = new Vector3(xMax, yMax, zMax);

            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();

            // Passing true frees the CPU-side copy, so the returned mesh can't be read back or
            // edited from script.
            mesh.UploadMeshData(true);
            return mesh;
        }
    }
}
