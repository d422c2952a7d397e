/*
 * Casts rays through the voxel world and, optionally, against Unity colliders. RayCastType flags
 * choose the targets and which blocks stop a ray. CollisionFree makes that per-block decision for
 * both the axis-aligned stepper and the general grid traversal. RayCast runs the voxel cast first
 * and then limits the Unity raycast to the voxel hit distance, so whichever hit is nearer is
 * returned. Positions that Data.World cannot resolve count as blocking.
 */
using System;
using BlockTypes;
using BlockTypes.Builtin;
using Welremex;

using UnityEngine;

public static class VoxelPhysics
{
    /// <summary>
    /// Flags combine. Voxels and Unity select what is tested, while HitNonSolidVoxel and HitWater
    /// change which blocks CollisionFree lets a ray pass through.
    /// </summary>
    [Flags]
    public enum RayCastType
    {
        Invalid = 0,
        Voxels = 1,
        Unity = 2,
        HitNonSolidVoxel = 4,
        HitWater = 8,
        HitUnity = 16
    }

    public struct VoxelRayCastHit
    {
        public Vector3Int voxelHit;
        public VoxelSide voxelSideHit;
        public bool isVoxelHit;
        /// <summary>
        /// The empty neighbour on the face that was hit, where a block would be placed. Example: a
        /// hit at (5,2,7) on yPlus gives (5,3,7). VoxelSide.All (hit at the start) returns the
        /// voxel itself.
        /// </summary>
        public Vector3Int voxelBuild
        {
            get
            {
                switch (voxelSideHit)
                {
                    case VoxelSide.xMin:
                        return voxelHit.Add(-1, 0, 0);
                    case VoxelSide.xPlus:
                        return voxelHit.Add(1, 0, 0);
                    case VoxelSide.yPlus:
                        return voxelHit.Add(0, 1, 0);
                    case VoxelSide.yMin:
                        return voxelHit.Add(0, -1, 0);
                    case VoxelSide.zPlus:
                        return voxelHit.Add(0, 0, 1);
                    case VoxelSide.zMin:
                        return voxelHit.Add(0, 0, -1);
                    default:
                        return voxelHit;
                }
            }
        }
        public float distanceToHit;
    }

    public struct VoxelRayCastHitAligned
    {
        public Vector3Int voxelHit;
        public float distanceToHit;
    }

    /// <summary>
    /// Steps one voxel at a time along a unit axis. startOff is the position inside the start
    /// voxel, from 0 to 1. Example: direction (1,0,0) with startOff.x 0.3 gives 0.7 to the first
    /// boundary, and each free voxel adds 1. A block in the second voxel out therefore reports 1.7.
    /// A blocked start returns true with distance 0.
    /// </summary>
    public static bool RayCastAxisAligned(Vector3Int startVoxel, Vector3 startOff, Vector3Int direction, float maxDistance, RayCastType type, out VoxelRayCastHitAligned rayHit)
    {
        rayHit = new VoxelRayCastHitAligned();

        rayHit.voxelHit = startVoxel;

        if (!CollisionFree(rayHit.voxelHit, type))
        {
            return true;
        }

        // Components are checked x, then y, then z, and only the first one equal to ±1 is used.
        if (direction.x == 1)
        {
            rayHit.distanceToHit = 1 - startOff.x;
        }
        else if (direction.x == -1)
        {
            rayHit.distanceToHit = startOff.x;
        }
        else if (direction.y == 1)
        {
            rayHit.distanceToHit = 1 - startOff.y;
        }
        else if (direction.y == -1)
        {
            rayHit.distanceToHit = startOff.y;
        }
        else if (direction.z == 1)
        {
            rayHit.distanceToHit = 1 - startOff.z;
        }
        else if (direction.z == -1)
        {
            rayHit.distanceToHit = startOff.z;
        }
        else
        {
            // A zero or non-unit direction matches no branch and reports no hit.
            return false;
        }

        rayHit.voxelHit = rayHit.voxelHit + direction;

        do
        {
            if (CollisionFree(rayHit.voxelHit, type))
            {
                rayHit.distanceToHit += 1;
                rayHit.voxelHit = rayHit.voxelHit + direction;
            }
            else
            {
                // The distance is to the near face of the blocking voxel, and the hit counts only
                // if that face is within maxDistance.
                return rayHit.distanceToHit <= maxDistance;
            }
        }
        while (rayHit.distanceToHit <= maxDistance);

        return false;
    }

    public static bool RayCast(Vector3Double source, Vector3 direction, float maxDistance, RayCastType type, out VoxelRayCastHit returnableHit)
    {
        return RayCast(source, direction, maxDistance, type, -1, out returnableHit);
    }

    /// <summary>
    /// A layer of -1 is Unity's all-layers mask. When the Unity ray hits, isVoxelHit turns false
    /// and distanceToHit takes the Unity distance, but voxelHit and voxelSideHit keep whatever the
    /// voxel cast left.
    /// </summary>
    public static bool RayCast(Vector3Double source, Vector3 direction, float maxDistance, RayCastType type, int layer, out VoxelRayCastHit returnableHit)
    {
        returnableHit = new VoxelRayCastHit();
        bool anyhit = false;
        VoxelRayCastHit voxelHit;
        if (((type & RayCastType.Voxels) != 0 && RayCastVoxel(source, direction, maxDistance, type, out voxelHit)))
        {
            returnableHit = voxelHit;
            returnableHit.isVoxelHit = true;
            anyhit = true;
        }
        if ((type & RayCastType.Unity) != 0)
        {
            // Collider space uses floating-origin coordinates, so the double-precision world
            // position is converted first.
            Vector3 unityAbsPos = FloatingOrigin.RealToFake(source);
            // Limiting the Unity ray to the voxel distance means a collider replaces a voxel hit
            // only if it is nearer.
            float unityMax = returnableHit.isVoxelHit ? returnableHit.distanceToHit : maxDistance;
            RaycastHit unityHit;
            if (UnityEngine.Physics.Raycast(unityAbsPos, direction, out unityHit, unityMax, layer))
            {
                returnableHit.isVoxelHit = false;
                returnableHit.distanceToHit = unityHit.distance;
                anyhit = true;
            }
        }
        return anyhit;
    }

    public static bool RayCastVoxel(Vector3Double source, Vector3 direction, float maxDistance, RayCastType type, out VoxelRayCastHit hit)
    {
        hit = new VoxelRayCastHit();
        Vector3Int voxelPos = new Vector3Int(source);
        // The start voxel is blocked, so the side is All and voxelBuild returns this voxel itself.
        if (!CollisionFree(voxelPos, type))
        {
            //collision at start
            hit.distanceToHit = 0f;
            hit.voxelHit = voxelPos;
            hit.voxelSideHit = VoxelSide.All;
            return true;
        }
        direction = direction.normalized;
        Vector3Int adir = new Vector3Int(direction.x >= 0 ? 1 : -1,
                                         direction.y >= 0 ? 1 : -1,
                                         direction.z >= 0 ? 1 : -1);
        // tDelta is the ray length needed to cross one whole voxel on each axis. Example: a
        // direction of (0.6,0.8,0) gives about 1.667 for x and 1.25 for y. A zero component gets
        // 1e7 so that axis is practically never picked.
        Vector3 tDelta = new Vector3(direction.x != 0 ? adir.x / direction.x : 1e+07f,
                                     direction.y != 0 ? adir.y / direction.y : 1e+07f,
                                     direction.z != 0 ? adir.z / direction.z : 1e+07f);
        // tMax is the ray length from the source to the first voxel boundary on each axis.
        Vector3 tMax = new Vector3(tMaxHelper((float)source.x, direction.x),
                                   tMaxHelper((float)source.y, direction.y),
                                   tMaxHelper((float)source.z, direction.z));
        int lastAxis = 0;
        while (CollisionFree(voxelPos, type))
        {
            // Each pass steps the axis with the smallest tMax. On ties, z or y is chosen over x,
            // and z over y.
            if (tMax.x < tMax.y)
            {
                if (tMax.x < tMax.z)
                {
                    hit.distanceToHit = tMax.x * direction.x * adir.x;
                    // This test only stops the walk early. The reported distance is recomputed
                    // after the loop from the face that was crossed.
                    if (hit.distanceToHit > maxDistance)
                    {
                        return false;
                    }
                    voxelPos.x += adir.x;
                    tMax.x += tDelta.x;
                    lastAxis = 1;
                    continue;
                }
            }
            else if (tMax.y < tMax.z)
            {
                hit.distanceToHit = tMax.y * direction.y * adir.y;
                if (hit.distanceToHit > maxDistance)
                {
                    return false;
                }
                voxelPos.y += adir.y;
                tMax.y += tDelta.y;
                lastAxis = 2;
                continue;
            }
            hit.distanceToHit = tMax.z * direction.z * adir.z;
            if (hit.distanceToHit > maxDistance)
            {
                return false;
            }
            voxelPos.z += adir.z;
            tMax.z += tDelta.z;
            lastAxis = 3;
        }
        // After the loop voxelPos is the blocking voxel, and lastAxis is never 0 because the start
        // was free. A ray moving +x enters through xMin. The face lies at voxelPos ∓ 0.5 because
        // voxels are centred on integers. Example: source.x 0.2, direction x 1, hit at x 3 gives a
        // face at 2.5 and a distance of 2.3.
        if (lastAxis == 1)
        {
            hit.voxelSideHit = adir.x == 1 ? VoxelSide.xMin : VoxelSide.xPlus;
            hit.distanceToHit = Welremex.Math.Abs((float)(voxelPos.x + (adir.x == 1 ? -0.5f : 0.5f) - source.x)) / (adir.x * direction.x);
        }
        else if (lastAxis == 2)
        {
            hit.voxelSideHit = adir.y == 1 ? VoxelSide.yMin : VoxelSide.yPlus;
            hit.distanceToHit = Welremex.Math.Abs((float)(voxelPos.y + (adir.y == 1 ? -0.5f : 0.5f) - source.y)) / (adir.y * direction.y);
        }
        else
        {
            hit.voxelSideHit = adir.z == 1 ? VoxelSide.zMin : VoxelSide.zPlus;
            hit.distanceToHit = Welremex.Math.Abs((float)(voxelPos.z + (adir.z == 1 ? -0.5f : 0.5f) - source.z)) / (adir.z * direction.z);
        }
        hit.voxelHit = voxelPos;
        return hit.distanceToHit <= maxDistance;
    }

    /// <summary>
    /// s becomes the offset from the voxel's low face, from 0 to 1. Example: s 2.3 gives 0.8. With
    /// ds 0.5 the result is 0.2 / 0.5 = 0.4. With ds -0.5 it is -0.8 / -0.5 = 1.6.
    /// </summary>
    static float tMaxHelper(float s, float ds)
    {
        s = s - Mathf.RoundToInt(s) + 0.5f;
        if (ds >= 0)
        {
            return (1 - s) / ds;
        }
        return -s / ds;
    }

    /// <summary>
    /// Returns whether a ray passes through this block. With HitNonSolidVoxel only air passes, or
    /// air and water when HitWater is not set. Otherwise every non-solid block passes, except water
    /// when HitWater is set. Unresolved positions block.
    /// </summary>
    static bool CollisionFree(Vector3Int position, RayCastType type)
    {
        ushort blockType;
        if (!Data.World.TryGetTypeAt(position, out blockType))
        {
            return false;
        }
        if ((type & RayCastType.HitNonSolidVoxel) != 0)
        {
            if ((type & RayCastType.HitWater) != 0)
            {
               return blockType == BuiltinBlocks.Air;
            }
            else
            {
                return blockType == BuiltinBlocks.Air || blockType == BuiltinBlocks.Water;
            }
        }
        else
        {
            if ((type & RayCastType.HitWater) != 0 && blockType == BuiltinBlocks.Water)
            {
                return false;
            }
            return !ItemTypes.Solids[blockType];
        }
    }
}
