/*
 * Builds a 32×32×32 shadow mask for each light on the CPU and hands it to rendering. Create
 * registers a light with CustomLightSystem and marks it dirty. UpdateIfNeeded, called by the
 * renderer, lazily makes a Texture3D and a VoxelVolume. Once every surrounding chunk is loaded,
 * the volume copies solid voxels from the world, traces shadows from the cube's centre with ray
 * tables built once and shared by all lights, and writes white texels for lit open cells. The
 * renderer then draws the light through GetBounds, GetTRS and GetPropertyBlock, and resets
 * renderedThisFrame so each light attempts at most one rebuild per frame.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System;
using Welremex;
using Math = System.Math;
using Vector3Int = Welremex.Vector3Int;
using T = System.UInt16;

[ExecuteInEditMode]
public class CustomLight : MonoBehaviour
{
    #region Public fields
    /// <summary>
    /// Set by UpdateIfNeeded once it has tried a pending rebuild, and cleared by
    /// CustomLightRenderer.LateUpdate, so a light tries at most once per frame.
    /// </summary>
    public bool renderedThisFrame = false;
    #endregion

    #region Private fields
    /// <summary>
    /// Create overwrites this default; it feeds the shader falloff, the fallback bounds and the
    /// gizmo sphere.
    /// </summary>
    private float range = 0x10;
    private UnityEngine.Color color = UnityEngine.Color.white;
    private float intensity = 1.0f;

    /// <summary>
    /// Reused by GetPropertyBlock, which clears it on each call instead of allocating a new block.
    /// </summary>
    private MaterialPropertyBlock properties;
    /// <summary>
    /// Made on the first UpdateIfNeeded and marked DontSave, so OnDestroy has to free it by hand.
    /// </summary>
    private Texture3D renderTexture;
    /// <summary>
    /// Set by Create and CheckUpdate and cleared only after a successful Recalculate, so a light in
    /// an unloaded area stays pending.
    /// </summary>
    private bool toUpdate = false;
    /// <summary>
    /// Null until the first UpdateIfNeeded; while null, GetBounds falls back to a range-sized cube
    /// and CheckUpdate always marks the light dirty.
    /// </summary>
    private VoxelVolume voxelVolume = null;

    /// <summary>
    /// Voxel position in real, unshifted coordinates and the centre cell of the volume; it goes
    /// through FloatingOrigin.RealToFake before any rendering use.
    /// </summary>
    private Vector3Int positionVoxel;
    /// <summary>
    /// Shader property IDs shared by all lights; Create fills them in, so GetPropertyBlock relies
    /// on Create having run at least once.
    /// </summary>
    private static int
        prop_PipLightShadowTexture,
        prop_LightColor,
        prop_LightPos,
        prop_LightPositionRange,
        prop_PipLightPosition;
    #endregion

    #region Static construction
    public static CustomLight Create(Vector3Int positionVoxel, UnityEngine.Color color, float intensity, float range)
    {
        prop_PipLightShadowTexture = Shader.PropertyToID("_PipLightShadowTexture");
        prop_LightColor = Shader.PropertyToID("_LightColor");
        prop_LightPos = Shader.PropertyToID("_LightPos");
        prop_LightPositionRange = Shader.PropertyToID("_LightPositionRange");
        prop_PipLightPosition = Shader.PropertyToID("_PipLightPosition");
        GameObject gameObject = new GameObject("Pip Light");

        CustomLight lightObj = gameObject.AddComponent<CustomLight>();

        lightObj.positionVoxel = positionVoxel;
        lightObj.color = color;
        lightObj.intensity = intensity;
        lightObj.range = range;

        // Registering puts the light in the set the renderer walks each LateUpdate, and toUpdate
        // makes the first UpdateIfNeeded build the mask.
        CustomLightSystem.instance.Add(lightObj);
        lightObj.toUpdate = true;
        return lightObj;
    }
    #endregion

    #region Public calls (either from here or from `CustomLightRenderer`)
    /// <summary>
    /// The volume's bounds are relative to the light's voxel, so they are shifted to positionVoxel
    /// and moved into the floating-origin frame. Expand adds 1.01 to the size, about half a unit
    /// per side, as a margin.
    /// </summary>
    public Bounds GetBounds()
    {
        if (voxelVolume == null)
            return new Bounds(transform.position, UnityEngine.Vector3.one * range * 2); // Shouldn't happen, but whatever
        Bounds bounds = voxelVolume.GetBounds().Shift(positionVoxel.Vector);
        bounds.center = FloatingOrigin.RealToFake(bounds.center);
        bounds.Expand(1.01f);
        return bounds;
    }
    /// <summary>
    /// Pads the bounds by another 1.01 and builds an unrotated transform that puts a mesh at the
    /// box centre, scaled to the box size.
    /// </summary>
    public Matrix4x4 GetTRS()
    {
        Bounds bounds = GetBounds();
        bounds.Expand(1.01f);
        return Matrix4x4.TRS(bounds.center, Quaternion.identity, bounds.size);
    }
    /// <summary>
    /// _LightColor is the linear colour times intensity. _LightPositionRange carries the transform
    /// position with w = 1/range, and _LightPos carries the same with w = 1/range²; range 16 gives
    /// 0.0625 and 0.00390625.
    /// </summary>
    public MaterialPropertyBlock GetPropertyBlock()
    {
        if (properties == null)
            properties = new MaterialPropertyBlock();
        else
            properties.Clear();
        UnityEngine.Vector3 fakedPositionVoxel = FloatingOrigin.RealToFake(positionVoxel.Vector);
        properties.SetVector(prop_PipLightPosition, fakedPositionVoxel);
        properties.SetVector(prop_LightColor, color.linear * intensity);
        properties.SetTexture(prop_PipLightShadowTexture, renderTexture);
        Vector4 lightPositionRange = transform.position;
        lightPositionRange.w = 1.0f / range;
        properties.SetVector(prop_LightPositionRange, lightPositionRange);
        lightPositionRange.w /= range;
        properties.SetVector(prop_LightPos, lightPositionRange);
        return properties;
    }
    /// <summary>
    /// Marks the light dirty when it has no volume yet or its padded bounds overlap the given
    /// region, so only lights near a change rebuild.
    /// </summary>
    public void CheckUpdate(Bounds bounds)
    {
        if (voxelVolume == null || GetBounds().Intersects(bounds))
            toUpdate = true;
    }
    public void UpdateIfNeeded()
    {
        if (renderedThisFrame)
            return;
        // The texture and the volume are created together, so the volume is also recreated
        // whenever the texture has been destroyed.
        if (!renderTexture)
        {
            renderTexture = new Texture3D(32, 32, 32, TextureFormat.Alpha8, false);
            renderTexture.name = "CustomLight at " + positionVoxel;
            voxelVolume = new VoxelVolume();
            renderTexture.hideFlags = HideFlags.DontSave;
        }
        if (toUpdate)
        {
            // With a chunk missing, toUpdate stays true and the rebuild waits for a later frame;
            // renderedThisFrame is still set, so there is no second try this frame.
            if (voxelVolume.IsLoaded(positionVoxel))
            {
                voxelVolume.Recalculate(positionVoxel, renderTexture);
                toUpdate = false;
            }
            renderedThisFrame = true;
        }
    }
    #endregion

    #region Magic methods
    /// <summary>
    /// Unregisters first so the renderer stops drawing this light, then frees the DontSave texture,
    /// which Unity does not unload by itself.
    /// </summary>
    void OnDestroy()
    {
        CustomLightSystem.instance.Remove(this);
        voxelVolume = null;
        if (renderTexture)
        {
            DestroyImmediate(renderTexture);
            renderTexture = null;
        }
    }
    [SerializeField]
    private void OnDrawGizmos()
    {
        Gizmos.color = new UnityEngine.Color(0.4f, 0.4f, 0.4f, 0.4f);
        Gizmos.DrawSphere(transform.position, range / 64);
        Bounds bounds = GetBounds();
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }
    [SerializeField]
    private void OnDrawGizmosSelected()
    {
        // Draws each of the 32³ texels as a small wire cube tinted by its value, with cell (0,0,0)
        // placed 16 voxels below the light on each axis.
        Gizmos.color = color;
        Bounds bounds = GetBounds();
        Gizmos.DrawWireCube(bounds.center, bounds.size);

        Color32[] pixels = renderTexture.GetPixels32();
        UnityEngine.Vector3 start = FloatingOrigin.RealToFake(positionVoxel.Add(-0x10, -0x10, -0x10).Vector);
        for (int y = 0; y < 32; y++)
        {
            for (int z = 0; z < 32; z++)
            {
                for (int x = 0; x < 32; x++)
                {
                    int index = z * 32 * 32 + y * 32 + x;
                    Gizmos.color = pixels[index];
                    Gizmos.DrawWireCube(new UnityEngine.Vector3(x, y, z) + start, UnityEngine.Vector3.one * 0.5f);
                }
            }
        }
    }
    #endregion

    #region Internal functions
    /// <summary>
    /// Volume 32 cells wide centred on the light's voxel. It owns the bounds of the lit area, while
    /// the ray tables are static and built once for every light.
    /// </summary>
    private class VoxelVolume
    {
        #region Inner structs
        /// <summary>
        /// Packs a 15-bit cell index with a flag in the top bit; adding 0x8000 sets the flag, which
        /// tells TraceShadows to shadow that cell fully rather than partially.
        /// </summary>
        private struct OccludedBlock
        {
            public T payload;
            public OccludedBlock(T index, bool isOccluded)
            {
                payload = index;
                if (isOccluded)
                    payload += 0x8000;
            }
        }
        /// <summary>
        /// Packs a start offset into OccludedBlocks above a 12-bit count. Offset 5 with 3 entries
        /// gives (5 &lt;&lt; 12) | 3 = 20483, and a count must stay below 4096 to keep out of the
        /// offset bits.
        /// </summary>
        private struct OccludedIndexer
        {
            public const int LENGTH_MASK = 0x0FFF;
            public const int INDEX_MASK = ~LENGTH_MASK;
            public const int INDEX_SHIFT = 12;
            public int payload;
            public OccludedIndexer(int index, int length)
            {
                payload = (index << INDEX_SHIFT) | length;
            }
        }
        /// <summary>
        /// A cleared cell (0) means solid; IsShadowedFully also stops a cell from casting shadows
        /// of its own.
        /// </summary>
        [Flags]
        private enum BufferFlags : byte
        {
            IsNonSolid = 1 << 0,
            IsShadowedPartially = 1 << 1,
            IsShadowedFully = 1 << 2,
        }
        /// <summary>
        /// Scratch space for one Recalculate: 32³ output colours, 32³ cell flags and the solidity
        /// of one 16³ chunk.
        /// </summary>
        private struct VolumeData
        {
            public Color32[] colors;
            public BufferFlags[] lightBuffer;
            public byte[] chunkSolidsBuffer;
        }

        /// <summary>
        /// Pooled so repeated rebuilds reuse these large buffers instead of allocating them each
        /// time.
        /// </summary>
        private static ThreadedObjectPool<VolumeData> volumeDataPool = new ThreadedObjectPool<VolumeData>(() => new VolumeData
        {
            colors = new Color32[32768],
            lightBuffer = new BufferFlags[32768],
            chunkSolidsBuffer = new byte[4096],
        }, 3, null, null);
        #endregion

        #region Static functions
        /// <summary>
        /// Builds the shared shadow tables. For each cell within radius 16 of the centre (squared
        /// distance at most 256), a grid walk traces the ray from the centre to that cell, and each
        /// cell on the way, except the two ends, is recorded as occluding that target. The sets are
        /// then flattened into OccludedBlocks, with OccludedIndices pointing into them. The cells
        /// that occlude something are gathered into DistanceOrderedIndices through a heap keyed by
        /// Manhattan distance.
        /// </summary>
        private static void PrecalculateRays()
        {
            // Set of occluded indices per occluding index
            var occludedLists = new Dictionary<T, HashSet<T>>(18000);
            // Ordered list of indices per source
            var ordering = new List<T>();
            for (int z = 0; z < 32; z++)
            {
                for (int y = 0; y < 32; y++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        int dx = x - 0x10, dy = y - 0x10, dz = z - 0x10;
                        if (dx * dx + dy * dy + dz * dz > 0x100) // Block is too far away
                            continue;
                        if (x == 0x10 && y == 0x10 && z == 0x10) // We are here
                            continue;
                        var point = new Vector3Byte(0x10, 0x10, 0x10);
                        var previousPoint = point;
                        var step = new Vector3Int(x < 0x10 ? -1 : 1, y < 0x10 ? -1 : 1, z < 0x10 ? -1 : 1);
                        UnityEngine.Vector3 targetPoint = new UnityEngine.Vector3(x - 0x10, y - 0x10, z - 0x10);
                        // Gives the parametric distance of a one-cell step on each axis; an axis
                        // with zero delta gets a huge rate so it is never chosen. Timings start at
                        // half a step because the ray leaves from the middle of the start cell.
                        // For target (18,16,16), rates.x = 0.5, so the ray is centre, (17,16,16),
                        // (18,16,16).
                        UnityEngine.Vector3 rates = new UnityEngine.Vector3(targetPoint.x != 0 ? 1 / Math.Abs(targetPoint.x) : 10000000, targetPoint.y != 0 ? 1 / Math.Abs(targetPoint.y) : 10000000, targetPoint.z != 0 ? 1 / Math.Abs(targetPoint.z) : 10000000);
                        UnityEngine.Vector3 timings = rates * 0.5f;
                        ordering.Clear();
                        while (true)
                        {
                            // The ray holds the start cell first and the target last, and
                            // AddRayOcclusions relies on that to skip both.
                            ordering.Add((T)(point.x + point.y * 32 + point.z * 1024));
                            if (point.x == x && point.y == y && point.z == z)
                                break;
                            // Steps along the axis that reaches its next cell boundary first; on
                            // an x/y tie the y/z branch is taken.
                            if (timings.x < timings.y)
                            {
                                if (timings.x < timings.z)
                                {
                                    point = previousPoint.Add(step.x, 0, 0);
                                    timings.x += rates.x;
                                }
                                else
                                {
                                    point = previousPoint.Add(0, 0, step.z);
                                    timings.z += rates.z;
                                }
                            }
                            else if (timings.y < timings.z)
                            {
                                point = previousPoint.Add(0, step.y, 0);
                                timings.y += rates.y;
                            }
                            else
                            {
                                point = previousPoint.Add(0, 0, step.z);
                                timings.z += rates.z;
                            }
                            previousPoint = point;
                        }
                        // Core comparison now
                        AddRayOcclusions(ordering, occludedLists);
                    }
                }
            }

            int OccludedCount = 0;
            foreach (var tuple in occludedLists)
                OccludedCount += tuple.Value.Count;
            // Slot 0 stays unused, so an OccludedIndexer payload of 0 means that a cell occludes
            // nothing.
            OccludedBlocks = new OccludedBlock[OccludedCount + 1];
            OccludedIndices = new OccludedIndexer[0x7AB3];
            int occludedArrayIndex = 1;
            foreach (var tuple in occludedLists)
            {
                OccludedIndices[tuple.Key] = new OccludedIndexer(occludedArrayIndex, tuple.Value.Count);
                foreach (T target in tuple.Value)
                {
                    // If we are equally or more occluded than the original set of our target, then we don't need to include it in the total result since it can just extent the existing one.
                    bool isRedundant = occludedLists.TryGetValue(target, out var targetOcclusions) && targetOcclusions.IsSubsetOf(tuple.Value);
                    // Flagged targets become fully shadowed in TraceShadows and cast nothing
                    // themselves, because their own set is already contained in this one.
                    OccludedBlocks[occludedArrayIndex++] = new OccludedBlock(target, isRedundant);
                }
            }

            // Finally, fill in our ordered list of indices.
            ValidIndexLookup = new byte[0x8000];
            Welremex.Collections.BinaryHeap<T, T> heap = new Welremex.Collections.BinaryHeap<T, T>(0x4650, (a, b) => a < b);
            for (int y = 0; y < 32; y++)
            {
                for (int z = 0; z < 32; z++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        int dx = x - 0x10, dy = y - 0x10, dz = z - 0x10;
                        if (dx * dx + dy * dy + dz * dz > 0x100) // Block is too far away
                            continue;
                        if (x == 0x10 && y == 0x10 && z == 0x10) // We are here
                            continue;
                        T index = (T)(y * 32 * 32 + z * 32 + x);
                        // Marks the cell as inside the sphere; TraceShadows lights only cells with
                        // this mark, apart from the centre.
                        ValidIndexLookup[index] = 0xFF; // Cheeky "-1"
                        // Cells that occlude nothing stay out of the heap, so TraceShadows never
                        // visits them.
                        if (index >= OccludedIndices.Length || OccludedIndices[index].payload == 0)
                            continue; // Sanity check is cheap!
                        // The heap priority is the Manhattan distance from the centre; cell
                        // (18,15,16) gets 3.
                        T distance = (T)(Math.Abs(y - 0x10) + Math.Abs(z - 0x10) + Math.Abs(x - 0x10));
                        heap.Add(distance, index);
                    }
                }
            }
            DistanceOrderedIndices = new T[heap.Count];
            // Entries are copied out in the heap's storage order through PeekAtIndex, without
            // popping.
            for (int i = 0; i < heap.Count; i++)
            {
                T priority, id;
                heap.PeekAtIndex(i, out priority, out id);
                DistanceOrderedIndices[i] = id;
            }
        }
        /// <summary>
        /// Maps each interior cell of a ray to the ray's target. A ray of centre, A, B, target adds
        /// the target to the sets of A and B; a two-cell ray adds nothing.
        /// </summary>
        static void AddRayOcclusions(List<T> ray, Dictionary<T, HashSet<T>> occludedLists)
        {
            for (int i = 1; i + 1 < ray.Count; i++)
            {
                if (!occludedLists.TryGetValue(ray[i], out HashSet<T> list))
                {
                    list = new HashSet<T>();
                    occludedLists.Add(ray[i], list);
                }
                list.Add(ray[ray.Count - 1]);
            }
        }
        #endregion

        #region Member functions
        public VoxelVolume()
        {

        }
        #endregion

        #region Unity calls
        /// <summary>
        /// Needs every chunk covering 16 voxels either side of the centre; the chunk y never starts
        /// below 0, so chunks under zero are never required.
        /// </summary>
        public bool IsLoaded(Vector3Int center)
        {
            // [-0x10, 0x10]
            var start = center.Add(-0x10, -0x10, -0x10).ToChunk();
            var end = center.Add(0x10, 0x10, 0x10).ToChunk();
            for (int x = start.x; x <= end.x; x += 0x10)
                for (int y = start.y.Max(0); y <= end.y; y += 0x10)
                    for (int z = start.z; z <= end.z; z += 0x10)
                    {
                        var chunk = Data.World.GetChunk(new Vector3Int(x, y, z));
                        // A missing chunk, or one whose type ranks below Data, makes the whole
                        // light wait for a later frame.
                        if (chunk == null || chunk.chunkType < ChunkType.Data)
                            return false;
                    }
            return true;
        }
        public Bounds GetBounds()
        {
            return bounds;
        }
        /// <summary>
        /// Runs the three passes over pooled buffers; the finally block returns them to the pool
        /// even when a pass throws.
        /// </summary>
        public void Recalculate(Vector3Int center, Texture3D texture)
        {
            var data = volumeDataPool.Get();
            try
            {
                FindSolids(data, center);
                TraceShadows(data);
                OutputColors(data, texture);
            }
            finally
            {
                volumeDataPool.Return(data);
            }
        }
        #endregion

        #region Internal functions
        /// <summary>
        /// Marks the open cells of the window from centre−16 (inclusive) to centre+16 (exclusive)
        /// as IsNonSolid and leaves solid cells at 0. Each chunk is clipped to the window: for a
        /// chunk starting at x=16 and a window starting at 24, localStart 8 and localEnd 16 take
        /// chunk cells 8..15, and localOffset −8 puts them at window cells 0..7.
        /// </summary>
        private void FindSolids(VolumeData data, Vector3Int centerVoxel)
        {
            var start = centerVoxel.Add(-0x10, -0x10, -0x10);
            var end = centerVoxel.Add(0x10, 0x10, 0x10);

            Array.Clear(data.lightBuffer, 0, data.lightBuffer.Length);
            var startChunk = start.ToChunk();
            var endChunk = end.ToChunk();
            for (int x = startChunk.x; x <= endChunk.x; x += 0x10)
                for (int y = startChunk.y; y <= endChunk.y; y += 0x10)
                    for (int z = startChunk.z; z <= endChunk.z; z += 0x10)
                    {
                        var chunkStart = new Vector3Int(x, y, z);
                        var chunk = Data.World.GetChunk(chunkStart);
                        var localStart = Vector3Int.Max(start, chunkStart) - chunkStart;
                        var localEnd = Vector3Int.Min(end, chunkStart.Add(0x10, 0x10, 0x10)) - chunkStart;
                        var localOffset = chunkStart - start;
                        // A missing chunk counts as fully solid, so nothing in it is lit.
                        if (chunk != null)
                            chunk.FillLightBuffer(data.chunkSolidsBuffer);
                        else
                            for (int i = 0; i < data.chunkSolidsBuffer.Length; i++)
                                data.chunkSolidsBuffer[i] = 1;
                        for (int z2 = localStart.z; z2 < localEnd.z; z2++)
                        {
                            int ind = (z2 + localOffset.z) * 1024;
                            for (int y2 = localStart.y; y2 < localEnd.y; y2++)
                            {
                                int ind2 = (y2 + localOffset.y) * 32;
                                for (int x2 = localStart.x; x2 < localEnd.x; x2++)
                                {
                                    if (data.chunkSolidsBuffer[x2 * 16 * 16 + y2 * 16 + z2] == 0)
                                        data.lightBuffer[ind + ind2 + x2 + localOffset.x] = BufferFlags.IsNonSolid;
                                }
                            }
                        }
                    }
        }
        /// <summary>
        /// Visits the occluding cells in DistanceOrderedIndices. An open or fully shadowed cell
        /// casts nothing; any other cell ORs a shadow flag into every cell it occludes. Only cells
        /// that are exactly IsNonSolid, with no shadow bit, and inside the sphere are then lit
        /// white, and the lit area sets the bounds.
        /// </summary>
        private void TraceShadows(VolumeData data)
        {
            // The shared tables are built lazily, on the first rebuild of any light.
            if (OccludedBlocks == null)
                PrecalculateRays();

            Array.Clear(data.colors, 0, data.colors.Length);
            // Apply rays
            for (int i = 0; i < DistanceOrderedIndices.Length; i++)
            {
                T index = DistanceOrderedIndices[i];
                if (((byte)data.lightBuffer[index] & (byte)(BufferFlags.IsNonSolid | BufferFlags.IsShadowedFully)) == 0)
                {
                    var occluders = OccludedIndices[index];
                    int arrayIndex = (occluders.payload & OccludedIndexer.INDEX_MASK) >> OccludedIndexer.INDEX_SHIFT;
                    int arrayLength = (occluders.payload & OccludedIndexer.LENGTH_MASK);
                    for (int a = arrayIndex, b = arrayIndex + arrayLength; a < b; a++)
                    {
                        OccludedBlock block = OccludedBlocks[a];
                        // The top bit picks the flag, and the low 15 bits name the occluded cell.
                        var isOccluded = block.payload >= 0x8000 ? BufferFlags.IsShadowedFully : BufferFlags.IsShadowedPartially;
                        data.lightBuffer[block.payload & 0x7FFF] = (BufferFlags)((byte)data.lightBuffer[block.payload & 0x7FFF] | (byte)isOccluded);
                    }
                }
            }
            // Show occluded points and determine boundaries
            var col = new Color32(255, 255, 255, 255);
            // The light's own cell is always lit and seeds the bounds, so the box covers at least
            // that cell.
            data.colors[0x4210] = col; // 0x10, 0x10, 0x10
            boundsMin = new Vector3Int(0x10, 0x10, 0x10);
            boundsMax = new Vector3Int(0x10, 0x10, 0x10);
            for (T i = 0x0000; i < 0x8000; i++)
            {
                if (data.lightBuffer[i] == BufferFlags.IsNonSolid && ValidIndexLookup[i] == 0xFF)
                {
                    data.colors[i] = col;
                    // The index holds x in bits 0–4, y in bits 5–9 and z in bits 10–14.
                    int x = i & 0b000_00000_11111;
                    boundsMin.x = x < boundsMin.x ? x : boundsMin.x;
                    boundsMax.x = x > boundsMax.x ? x : boundsMax.x;
                    int y = (i & 0b000_11111_00000) >> 5;
                    boundsMin.y = y < boundsMin.y ? y : boundsMin.y;
                    boundsMax.y = y > boundsMax.y ? y : boundsMax.y;
                    int z = (i & 0b11111_00000_00000) >> 10;
                    boundsMin.z = z < boundsMin.z ? z : boundsMin.z;
                    boundsMax.z = z > boundsMax.z ? z : boundsMax.z;
                }
            }
            // Adds half a cell on each side, then shifts by −16 so the box is relative to the
            // light's voxel; with only the centre lit it spans −0.5 to 0.5.
            bounds.SetMinMax(boundsMin.Vector - new UnityEngine.Vector3(0.5f, 0.5f, 0.5f), boundsMax.Vector + new UnityEngine.Vector3(0.5f, 0.5f, 0.5f));
            bounds = bounds.Shift(new UnityEngine.Vector3(-0x10, -0x10, -0x10));
        }
        private void OutputColors(VolumeData data, Texture3D tex)
        {
            // Apply uploads the 32768 colours to the GPU texture.
            tex.SetPixels32(data.colors);
            tex.Apply();
        }
        #endregion

        #region Private fields
        private Vector3Int boundsMin, boundsMax;
        private Bounds bounds;
        /// <summary>
        /// Shared ray tables, null until PrecalculateRays runs.
        /// </summary>
        private static OccludedBlock[] OccludedBlocks;
        private static OccludedIndexer[] OccludedIndices;
        private static T[] DistanceOrderedIndices;
        private static byte[] ValidIndexLookup;
        #endregion
    }

    #endregion
}
