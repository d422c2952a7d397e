/*
 * Pools sets of mesh data lists so mesh building can reuse allocations. GetBuffer hands out a
 * pooled or new set, the caller fills it and uploads it with SetTo, and ReturnBuffer puts it back.
 * The pool is locked, so buffers can be taken and returned from different threads.
 */
using System;
using System.Collections.Generic;
using Welremex;
using UnityEngine;


public class MeshBuffers
{
    public readonly List<Vector3> Vertices;
    public readonly List<Vector2> UV1;
    public readonly List<Vector4> UV2;
    public readonly List<int> Triangles;

    private static readonly Stack<MeshBuffers> PooledBuffers = new Stack<MeshBuffers>();

    private static int CreatedBufferCount = 0;

    public MeshBuffers(int bufferSize)
    {
        this.Vertices = new List<Vector3>(bufferSize);
        this.UV1 = new List<Vector2>(bufferSize);
        this.UV2 = new List<Vector4>(bufferSize);
        this.Triangles = new List<int>(bufferSize);
    }

    [ThreadStatic]
    private static Vector3[] TempTanA;

    [ThreadStatic]
    private static Vector3[] TempTanB;

    /// <summary>
    /// Uploads the vertices, the first UV set, optionally the second UV set, and the triangles as
    /// submesh 0. A failure is logged with the list lengths and not rethrown, so the mesh may be
    /// left partly set.
    /// </summary>
    public void SetTo(Mesh mesh, bool useUV2)
    {
        try
        {
            mesh.SetVertices(this.Vertices);
            mesh.SetUVs(0, this.UV1);
            if (useUV2)
            {
                mesh.SetUVs(1, this.UV2);
            }
            mesh.SetTriangles(this.Triangles, 0);
        }
        catch (Exception)
        {
            Log.WriteError("Error settings mesh data; lengths where:");
            Log.WriteError("Vertices: {0}", this.Vertices.Count);
            Log.WriteError("UVs: {0}, {1}", this.UV1.Count, this.UV2.Count);
            Log.WriteError("Triangles: {0}", this.Triangles.Count);
        }
    }

    /// <summary>
    /// The lists are cleared on the next GetBuffer rather than here. The caller must stop using the
    /// buffer after returning it and must return it only once.
    /// </summary>
    public void ReturnBuffer()
    {
        lock (PooledBuffers)
        {
            PooledBuffers.Push(this);
        }
    }

    private void Clear()
    {
        Vertices.DirtyClear();
        UV1.DirtyClear();
        UV2.DirtyClear();
        Triangles.DirtyClear();
    }

    /// <summary>
    /// Reuses the most recently returned buffer if one exists. Otherwise it creates one whose lists
    /// each start with a capacity of 65535.
    /// </summary>
    public static MeshBuffers GetBuffer()
    {
        lock (PooledBuffers)
        {
            if (PooledBuffers.Count > 0)
            {
                MeshBuffers buffer = PooledBuffers.Pop();
                buffer.Clear();
                return buffer;
            }
            ++CreatedBufferCount;
            return new MeshBuffers(65535);
        }
    }

    public static int SpareBuffers
    {
        get
        {
            return PooledBuffers.Count;
        }
    }

    /// <summary>
    /// Counts every buffer ever created and never decreases, so it includes buffers currently
    /// sitting in the pool.
    /// </summary>
    public static int AliveBufferCount
    {
        get
        {
            return CreatedBufferCount;
        }
    }
}
