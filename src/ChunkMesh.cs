/*
 * Builds the render meshes for one 16×16×16 chunk and owns the renderers that draw them. FillAll
 * loads the chunk's per-block flags and one border slice from each of the six neighbours, and
 * marks every face that a neighbour covers. It then runs an opaque pass and, when the chunk has
 * water, a water pass, collecting geometry into pooled MeshBuffers. WriteMesh turns those buffers
 * into cached renderers and hands the buffers back to the pool. Clean and ReturnBuffers give
 * pooled objects back, SetCloseMesh and OnNewOrigin update live renderers, and isCloseMesh chooses
 * layer 13 or 8 for them.
 */
using System.Collections.Generic;
using UnityEngine;
using Vector3Int = Welremex.Vector3Int;

public class ChunkMesh
{
    /// <summary>
    /// Per-block flags used while meshing.
    /// The low bits describe the block itself, the side bits tell which neighbouring faces are covered.
    /// </summary>
    [System.Flags]
    public enum BufferData : ushort
    {
        /// <summary>
        /// Only blocks with this bit cover the faces of solid blocks; water faces are also covered
        /// by water.
        /// </summary>
        BlocksSight = 1 << 0,

        IsAir = 1 << 1,
        IsWater = 1 << 2,
        /// <summary>
        /// IsNotSimple is the two bits IsAir | IsWater (2 + 4), so a test against it is true for
        /// air and water alike.
        /// </summary>
        IsNotSimple = 6,

        /// <summary>
        /// FillAll sets a side bit when the neighbour on that side covers the face, so a set bit
        /// means that face is hidden.
        /// </summary>
        XPosExists = 1 << 3,
        XNegExists = 1 << 4,
        YPosExists = 1 << 5,
        YNegExists = 1 << 6,
        ZPosExists = 1 << 7,
        ZNegExists = 1 << 8,

        /// <summary>
        /// AnySideExists is bits 3 to 8 together (8+16+32+64+128+256 = 504). A block whose flags
        /// contain all of them is enclosed, and both mesh passes skip it.
        /// </summary>
        AnySideExists = 504,
    }

    /// <summary>
    /// Scratch arrays for one FillAll call. They hold the chunk's own flags plus one 16×16 slice
    /// per neighbour, and a valid flag tells whether that slice was filled.
    /// </summary>
    public class BufferDataCollection
    {
        /// <summary>
        /// Indexed x*256 + y*16 + z, matching the loop order in FillAll, so 16³ = 4096 entries.
        /// </summary>
        public BufferData[] selfBuffer;

        /// <summary>
        /// Each neighbour slice has 256 entries. The X sides are indexed y*16 + z, the Y sides x*16
        /// + z and the Z sides x*16 + y.
        /// </summary>
        public BufferData[] chunkXP;
        public BufferData[] chunkXM;
        public BufferData[] chunkYP;
        public BufferData[] chunkYM;
        public BufferData[] chunkZP;
        public BufferData[] chunkZM;

        /// <summary>
        /// False when the neighbour chunk was missing or had no data yet; FillAll then leaves the
        /// border faces on that side uncovered.
        /// </summary>
        public bool validXP;
        public bool validXM;
        public bool validYP;
        public bool validYM;
        public bool validZP;
        public bool validZM;

        public BufferDataCollection()
        {
            selfBuffer = new BufferData[4096];

            chunkXP = new BufferData[256];
            chunkXM = new BufferData[256];
            chunkYP = new BufferData[256];
            chunkYM = new BufferData[256];
            chunkZP = new BufferData[256];
            chunkZM = new BufferData[256];
        }
    }

    readonly Chunk parent;
    /// <summary>
    /// Filled by FillAll, and null when a pass produced no geometry. WriteMesh or ReturnBuffers
    /// empties it again.
    /// </summary>
    List<MeshBuffers> meshesTerrain = null;
    List<MeshBuffers> meshesWater = null;
    /// <summary>
    /// Live renderers created by WriteMesh; the list is reused across rebuilds.
    /// </summary>
    List<WorldRenderer.CachedRenderer> Renderers = null;
    bool isCloseMesh;

    public ChunkMesh(Chunk parent)
    {
        this.parent = parent;
        // Decides the starting layer of renderers made later by WriteMesh.
        this.isCloseMesh = Data.World.IsCloseMesh(parent.chunkPosition);
    }

    public void Clean()
    {
        // Pending buffers go back to the pool first, then every live renderer is released.
        ReturnBuffers();
        if (Renderers != null)
            for (int i = 0; i < Renderers.Count; i++)
                Renderers[i].Release();
    }
    /// <summary>
    /// Hands every pending buffer back to the pool and drops both lists, so a later WriteMesh adds
    /// no renderers until FillAll runs again.
    /// </summary>
    public void ReturnBuffers()
    {
        if (meshesTerrain != null)
        {
            for (int i = 0; i < meshesTerrain.Count; i++)
                meshesTerrain[i].ReturnBuffer();
            meshesTerrain = null;
        }
        if (meshesWater != null)
        {
            for (int i = 0; i < meshesWater.Count; i++)
                meshesWater[i].ReturnBuffer();
            meshesWater = null;
        }
    }
    public void SetCloseMesh(bool state)
    {
        // Stored so that renderers made by a later WriteMesh use the same layer; existing
        // renderers move to layer 13 when close and 8 otherwise.
        isCloseMesh = state;
        if (Renderers != null)
            for (int i = 0; i < Renderers.Count; i++)
                Renderers[i].SetLayer(state ? 13 : 8);
    }

    /// <summary>
    /// Fills a collection of BufferData-arrays. The collection includes the arrays for it's siblings.
    /// </summary>
    public void FillAll(BufferDataCollection buffer)
    {
        // Flat-index strides: with i = x*256 + y*16 + z, one step in x moves 256, in y 16 and in z
        // 1. For x=3, y=2, z=5 the index is 805, and the +x neighbour is 1061.
        const int XOffset = 256;
        const int YOffset = 16;
        const int ZOffset = 1;

        parent.MeshingFillBuffer(buffer.selfBuffer);
        // The neighbour sides are fetched with indices 0 to 5, in the order XP, XM, YP, YM, ZP,
        // ZM, each into its matching slice array.
        buffer.validXP = FetchNeighbour(new Vector3Int(16, 0, 0), 0, buffer.chunkXP);
        buffer.validXM = FetchNeighbour(new Vector3Int(-16, 0, 0), 1, buffer.chunkXM);
        buffer.validYP = FetchNeighbour(new Vector3Int(0, 16, 0), 2, buffer.chunkYP);
        buffer.validYM = FetchNeighbour(new Vector3Int(0, -16, 0), 3, buffer.chunkYM);
        buffer.validZP = FetchNeighbour(new Vector3Int(0, 0, 16), 4, buffer.chunkZP);
        buffer.validZM = FetchNeighbour(new Vector3Int(0, 0, -16), 5, buffer.chunkZM);

        // Side bits are ORed into this same array in place. This works because neighbours are only
        // tested on BlocksSight and IsWater, and the loop never changes those bits.
        BufferData[] arrayWorld = buffer.selfBuffer;
        int i = 0; 
        for (int x = 0; x < 16; x++)
            for (int y = 0; y < 16; y++)
                for (int z = 0; z < 16; z++, i++)
                {
                    BufferData t = arrayWorld[i];

                    // Air gets no side bits; both mesh passes skip it anyway.
                    if ((t & BufferData.IsAir) != 0)
                    {
                        continue;
                    }
                    else if ((t & BufferData.IsWater) != 0)
                    {
                        // water is covered by water and by sight-blocking blocks
                        if (x < 15)
                        {
                            BufferData d = arrayWorld[i + XOffset];
                            if ((d & BufferData.IsWater) != 0 || (d & BufferData.BlocksSight) != 0)
                                t |= BufferData.XPosExists;
                        }
                        else if (buffer.validXP)
                        {
                            var d = buffer.chunkXP[y * 16 + z];
                            if (d == BufferData.IsWater || d == BufferData.BlocksSight)
                                t |= BufferData.XPosExists;
                        }

                        if (x > 0)
                        {
                            BufferData d = arrayWorld[i - XOffset];
                            if ((d & BufferData.IsWater) != 0 || (d & BufferData.BlocksSight) != 0)
                                t |= BufferData.XNegExists;
                        }
                        else if (buffer.validXM)
                        {
                            var d = buffer.chunkXM[y * 16 + z];
                            if (d == BufferData.IsWater || d == BufferData.BlocksSight)
                                t |= BufferData.XNegExists;
                        }

                        if (y < 15)
                        {
                            BufferData d = arrayWorld[i + YOffset];
                            if ((d & BufferData.IsWater) != 0 || (d & BufferData.BlocksSight) != 0)
                                t |= BufferData.YPosExists;
                        }
                        else if (buffer.validYP)
                        {
                            var d = buffer.chunkYP[x * 16 + z];
                            if (d == BufferData.IsWater || d == BufferData.BlocksSight)
                                t |= BufferData.YPosExists;
                        }

                        if (y > 0)
                        {
                            BufferData d = arrayWorld[i - YOffset];
                            if ((d & BufferData.IsWater) != 0 || (d & BufferData.BlocksSight) != 0)
                                t |= BufferData.YNegExists;
                        }
                        else if (buffer.validYM)
                        {
                            var d = buffer.chunkYM[x * 16 + z];
                            if (d == BufferData.IsWater || d == BufferData.BlocksSight)
                                t |= BufferData.YNegExists;
                        }

                        if (z < 15)
                        {
                            BufferData d = arrayWorld[i + ZOffset];
                            if ((d & BufferData.IsWater) != 0 || (d & BufferData.BlocksSight) != 0)
                                t |= BufferData.ZPosExists;
                        }
                        else if (buffer.validZP)
                        {
                            var d = buffer.chunkZP[x * 16 + y];
                            if (d == BufferData.IsWater || d == BufferData.BlocksSight)
                                t |= BufferData.ZPosExists;
                        }

                        if (z > 0)
                        {
                            BufferData d = arrayWorld[i - ZOffset];
                            if ((d & BufferData.IsWater) != 0 || (d & BufferData.BlocksSight) != 0)
                                t |= BufferData.ZNegExists;
                        }
                        else if (buffer.validZM)
                        {
                            var d = buffer.chunkZM[x * 16 + y];
                            if (d == BufferData.IsWater || d == BufferData.BlocksSight)
                                t |= BufferData.ZNegExists;
                        }
                    }
                    else
                    {
                        // solid blocks are only covered by sight-blocking blocks
                        if (x < 15)
                        {
                            if ((arrayWorld[i + XOffset] & BufferData.BlocksSight) != 0)
                                t |= BufferData.XPosExists;
                        }
                        else if (buffer.validXP && buffer.chunkXP[y * 16 + z] == BufferData.BlocksSight)
                            t |= BufferData.XPosExists;

                        if (x > 0)
                        {
                            if ((arrayWorld[i - XOffset] & BufferData.BlocksSight) != 0)
                                t |= BufferData.XNegExists;
                        }
                        else if (buffer.validXM && buffer.chunkXM[y * 16 + z] == BufferData.BlocksSight)
                            t |= BufferData.XNegExists;

                        if (y < 15)
                        {
                            if ((arrayWorld[i + YOffset] & BufferData.BlocksSight) != 0)
                                t |= BufferData.YPosExists;
                        }
                        else if (buffer.validYP && buffer.chunkYP[x * 16 + z] == BufferData.BlocksSight)
                            t |= BufferData.YPosExists;

                        if (y > 0)
                        {
                            if ((arrayWorld[i - YOffset] & BufferData.BlocksSight) != 0)
                                t |= BufferData.YNegExists;
                        }
                        else if (buffer.validYM && buffer.chunkYM[x * 16 + z] == BufferData.BlocksSight)
                            t |= BufferData.YNegExists;

                        if (z < 15)
                        {
                            if ((arrayWorld[i + ZOffset] & BufferData.BlocksSight) != 0)
                                t |= BufferData.ZPosExists;
                        }
                        else if (buffer.validZP && buffer.chunkZP[x * 16 + y] == BufferData.BlocksSight)
                            t |= BufferData.ZPosExists;

                        if (z > 0)
                        {
                            if ((arrayWorld[i - ZOffset] & BufferData.BlocksSight) != 0)
                                t |= BufferData.ZNegExists;
                        }
                        else if (buffer.validZM && buffer.chunkZM[x * 16 + y] == BufferData.BlocksSight)
                            t |= BufferData.ZNegExists;
                    }

                    // Store the block's flags together with its covered sides for the mesh passes
                    // below.
                    arrayWorld[i] = t;
                }

        {
            // Shared by both passes. It stays null until a block actually needs geometry, so a
            // chunk with nothing visible takes no buffer from the pool.
            MeshBuffers buffers = null;

            #region render fully blocking blocks

            i = 0;
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 16; y++)
                    for (int z = 0; z < 16; z++, i++)
                    {
                        BufferData t = arrayWorld[i];

                        // Skips enclosed blocks (all six side bits set), air and water, so only
                        // solid blocks with an open face reach the terrain mesh.
                        if ((t & BufferData.AnySideExists) == BufferData.AnySideExists || (t & (BufferData.IsAir | BufferData.IsWater)) != 0)
                            continue;

                        if (buffers == null)
                            buffers = MeshBuffers.GetBuffer();

                        // Passes the flags with their side bits, and true for this opaque pass;
                        // the water pass passes false.
                        Rendering.GetMeshData(parent.GetTypeAtLocalUnchecked(x, y, z), new Vector3(x, y, z), t, buffers, true);

                        // Once the buffer's Triangles list passes 60000 entries it is stored, and
                        // the next block starts a fresh pooled buffer. A dense chunk can therefore
                        // yield several terrain meshes.
                        if (buffers.Triangles.Count > 60000)
                        {
                            if (meshesTerrain == null)
                                meshesTerrain = new List<MeshBuffers>(2);
                            meshesTerrain.Add(buffers);
                            buffers = null;
                        }
                    }

            // Stores the last, partly filled buffer. Setting buffers to null here lets the water
            // pass start with its own buffer.
            if (buffers != null)
            {
                if (meshesTerrain == null)
                    meshesTerrain = new List<MeshBuffers>(1);
                meshesTerrain.Add(buffers);
                buffers = null;
            }

            #endregion

            // The water pass runs only when the chunk reports water; otherwise meshesWater stays
            // null.
            if (parent.HasWater)
            {
                #region render semi-transparent terrain

                i = 0;
                for (int x = 0; x < 16; x++)
                    for (int y = 0; y < 16; y++)
                        for (int z = 0; z < 16; z++, i++)
                        {
                            BufferData t = arrayWorld[i];

                            // Only water blocks with at least one uncovered face get geometry.
                            if (((t & BufferData.IsWater) == 0) || (t & BufferData.AnySideExists) == BufferData.AnySideExists)
                                continue;

                            if (buffers == null)
                                buffers = MeshBuffers.GetBuffer();

                            Rendering.GetMeshData(parent.GetTypeAtLocalUnchecked(x, y, z), new Vector3(x, y, z), t, buffers, false);

                            if (buffers.Triangles.Count > 60000)
                            {
                                if (meshesWater == null)
                                    meshesWater = new List<MeshBuffers>(2);
                                meshesWater.Add(buffers);
                                buffers = null;
                            }
                        }

                if (buffers != null)
                {
                    if (meshesWater == null)
                        meshesWater = new List<MeshBuffers>(1);
                    meshesWater.Add(buffers);
                    buffers = null;
                }
                #endregion
            }
        }


    }

    /// <summary>
    /// Gets the blocks on the specific side of the neighbouring chunk.
    /// Below the world everything counts as sight-blocking.
    /// Returns false if the neighbouring chunk is not available yet.
    /// </summary>
    /// <param name="offset">What neighbouring chunk you want.</param>
    /// <param name="index">Which side of the neighbouring chunk to fetch.</param>
    /// <param name="buffer">Buffer.</param>
    bool FetchNeighbour(Vector3Int offset, int index, ChunkMesh.BufferData[] buffer)
    {
        // Chunk positions step by 16 here, so the offset moves one chunk along an axis.
        Vector3Int newBlockPos = parent.chunkPosition + offset;
        // Anything below y = 0 counts as sight-blocking, so the bottom faces of the lowest chunks
        // are never drawn, and the slice counts as valid.
        if (newBlockPos.y < 0)
        {
            for (int i = 0; i < 256; i++)
                buffer[i] = BufferData.BlocksSight;
            return true;
        }

        Chunk chunk = Data.World.GetChunk(newBlockPos);
        if (chunk != null)
        {
            // The neighbour is locked while its side is read. The finally block releases the lock
            // on every path, including the early return.
            chunk.Lock();
            try
            {
                // Chunks below the Data stage have no block data to copy, so they count as
                // unavailable.
                if (chunk.chunkType >= ChunkType.Data)
                {
                    chunk.FillMeshBufferSide(index, buffer);
                    return true;
                }
            }
            finally
            {
                chunk.Unlock();
            }
        }
        // Missing chunks and chunks without data both end here, and the caller's valid flag stays
        // false.
        return false;
    }

    public void OnNewOrigin()
    {
        // Moves existing renderers after the world origin shifts; no mesh is rebuilt.
        if (Renderers != null)
            for (int i = 0; i < Renderers.Count; i++)
                Renderers[i].UpdatePosition();
    }

    public void WriteMesh()
    {
        // Old renderers are released first, so after this call only the latest meshes are drawn.
        if (Renderers != null)
        {
            for (int i = 0; i < Renderers.Count; i++)
                Renderers[i].Release();
            Renderers.Clear();
        }
        // Skipped when FillAll found nothing to draw or the buffers were already returned.
        if (meshesTerrain != null && meshesTerrain.Count > 0)
            WriteTerrainMeshes();
        if (meshesWater != null && meshesWater.Count > 0)
            WriteWaterMeshes();
    }
    void WriteTerrainMeshes()
    {
        for (int i = 0; i < meshesTerrain.Count; i++)
        {
            WorldRenderer.CachedRenderer renderer = WorldRenderer.GetRenderer();
            // One renderer per MeshBuffers, placed at the chunk position, on layer 13 when close
            // and 8 otherwise.
            renderer.Set(meshesTerrain[i], TerrainMaterial.Get(), parent.chunkPosition, true, true, isCloseMesh ? 13 : 8);

            if (Renderers == null)
                Renderers = new List<WorldRenderer.CachedRenderer>(meshesTerrain.Count);
            Renderers.Add(renderer);
        }
        // Buffers go back to the pool only after every renderer has been set from them. The list
        // is then dropped, so the same buffers are never written twice.
        for (int i = 0; i < meshesTerrain.Count; i++)
            meshesTerrain[i].ReturnBuffer();
        meshesTerrain = null;
    }
    void WriteWaterMeshes()
    {
        for (int i = 0; i < meshesWater.Count; i++)
        {
            WorldRenderer.CachedRenderer renderer = WorldRenderer.GetRenderer();
            // Water uses WaterMaterial and passes false for both flags that terrain sets to true.
            renderer.Set(meshesWater[i], WaterMaterial.Get(), parent.chunkPosition, false, false, isCloseMesh ? 13 : 8);

            if (Renderers == null)
                Renderers = new List<WorldRenderer.CachedRenderer>(meshesWater.Count);
            Renderers.Add(renderer);
        }
        for (int i = 0; i < meshesWater.Count; i++)
            meshesWater[i].ReturnBuffer();
        meshesWater = null;
    }
}
