/*
 * Clips one frame's movement against the voxel world and works out water state and drag for
 * PlayerBody. CheckCollisions passes the same deltaPos by reference through two passes over the
 * body points. First come short axis-aligned probes, then rays along the remaining step, and each
 * point's clipping narrows the step seen by the next. The returned VoxelSide flags tell Update
 * which axes touched something and whether the body is grounded.
 */
using UnityEngine;
using Welremex;

public partial class PlayerBody : MonoBehaviour
{
    /// <summary>
    /// Returns the OR of every blocked side found. The adjusted deltaPos is what Update actually
    /// adds to the transform.
    /// </summary>
    VoxelSide CheckCollisions(Vector3Double position, ref Vector3 deltaPos)
    {
        VoxelSide result = VoxelSide.None;

        //first snap all tiny values
        for (int i = 0; i < variables.BodyPoints.Count; i++)
        {
            // The snap runs before every point because earlier clipping can leave tiny remainders.
            // A component snapped to zero takes no probe, since the aligned checks test only for
            // greater or less than zero.
            const float snapThreshold = 0.0001f;
            if (Math.Abs(deltaPos.x) < snapThreshold)
                deltaPos.x = 0f;

            if (Math.Abs(deltaPos.y) < snapThreshold)
                deltaPos.y = 0f;

            if (Math.Abs(deltaPos.z) < snapThreshold)
                deltaPos.z = 0f;
            result |= CheckDirectionAligned(position, ref deltaPos, variables.BodyPoints[i]);
        }

        // The second pass casts along the whole remaining step, which can catch blocks farther
        // than the 0.01 reach of the aligned probes.
        for (int i = 0; i < variables.BodyPoints.Count; i++)
        {
            const float snapThreshold = 0.0001f;
            if (Math.Abs(deltaPos.x) < snapThreshold)
                deltaPos.x = 0f;

            if (Math.Abs(deltaPos.y) < snapThreshold)
                deltaPos.y = 0f;
            
            if (Math.Abs(deltaPos.z) < snapThreshold)
                deltaPos.z = 0f;
            result |= CheckDirectionDirect(position, ref deltaPos, variables.BodyPoints[i]);
        }
        return result;
    }

    private void AddDrag()
    {
        float multiplierHorizontal;
        float multiplierVertical;

        // The order picks the first match: head in water, then feet in water, then grounded and
        // not rising, then air. Flying makes ToMoveAny false, so grounded drag then uses the
        // not-moving value.
        if (hasHeadUnderWater)
        {
            multiplierHorizontal = variables.DragPowerHeadWater;
            multiplierVertical = variables.DragPowerWaterVertical;
        }
        else if (hasFeetUnderWater)
        {
            multiplierHorizontal = variables.DragPowerFeetWater;
            multiplierVertical = variables.DragPowerWaterVertical;
        }
        else
        {
            if(isGrounded && velocity.y <= 0)
            {
                if(lastInputs.ToMoveAny)
                {
                    multiplierHorizontal = variables.DragPowerGrounded;
                }
                else
                {
                    multiplierHorizontal = variables.DragPowerGroundedNotMoving;
                }
            }
            else
            {
                multiplierHorizontal = variables.DragPowerUngrounded;
            }
            multiplierVertical = variables.DragPowerVertical;
        }

        // Raising the per-second factor to deltaTime makes drag frame-rate independent. Example: a
        // factor of 0.1 over two frames of 0.5 s gives about 0.316 each, and 0.1 in total.
        multiplierHorizontal = Mathf.Pow(multiplierHorizontal, UnityEngine.Time.deltaTime);
        multiplierVertical = Mathf.Pow(multiplierVertical, UnityEngine.Time.deltaTime);

        velocity.x *= multiplierHorizontal;
        velocity.y *= multiplierVertical;
        velocity.z *= multiplierHorizontal;
    }

    private void AddForce(Vector3 v, ForceMode mode)
    {
        // Only Acceleration is scaled by frame time; every other mode adds v as it is.
        if (mode == ForceMode.Acceleration)
            v *= UnityEngine.Time.deltaTime;
        velocity += v;
    }

    private void CheckWaterSplashing(Vector3Double originalPos)
    {
        bool hadHeadUnderWater = hasHeadUnderWater;
        ushort blocktype;
        // If the lookup fails, both flags keep their old values and no sound plays; the feet check
        // is skipped too.
        if (!Data.World.TryGetTypeAt(originalPos.ToVector3Int, out blocktype))
            return;
        hasHeadUnderWater = blocktype == BlockTypes.Builtin.BuiltinBlocks.Water;
        if (hadHeadUnderWater != hasHeadUnderWater)
        {
            if (hasHeadUnderWater)
            {
                AudioManager.SetUnderWaterWeight(0.85f);
                AudioManager.Play(originalPos.ToVector3, "waterSubmergeHead");
            }
            else
            {
                AudioManager.SetUnderWaterWeight(0f);
                AudioManager.Play(originalPos.ToVector3, "waterEmergeHead");
            }
        }
        bool hadFeetUnderWater = hasFeetUnderWater;
        // Feet are sampled LengthFeetToEyes below the position, and the head at the position
        // itself.
        if (!Data.World.TryGetTypeAt((new Vector3Int(originalPos - Vector3.up * variables.LengthFeetToEyes)), out blocktype))
            return;
        hasFeetUnderWater = blocktype == BlockTypes.Builtin.BuiltinBlocks.Water;
        if (hadFeetUnderWater != hasFeetUnderWater)
        {
            AudioManager.Play(originalPos.ToVector3, "waterSplashFeet");
        }
    }

    /// <summary>
    /// Probes 0.01 from the offset body point along each axis the step moves on. On a hit, that
    /// component becomes the hit distance less 0.008 padding. A hit at 0.005 moving +x gives
    /// -0.003, which pushes the point slightly away from the block.
    /// </summary>
    private static VoxelSide CheckDirectionAligned(Vector3Double start, ref Vector3 deltaPos, Vector3Double offset)
    {
        VoxelSide resultingSide = VoxelSide.None;

        const float digitalPadding = 0.008f;
        const float checkDistance = 0.01f;
    
        start += offset;

        VoxelPhysics.VoxelRayCastHitAligned hit;

        Vector3Int startVoxel = new Vector3Int(start);
        // The point's offset from startVoxel plus 0.5 on each axis; it is passed to the
        // axis-aligned cast along with the voxel.
        Vector3 clippingDistance = (start - startVoxel.VectorD).ToVector3 + new Vector3(0.5f, 0.5f, 0.5f);
        const VoxelPhysics.RayCastType raytype = VoxelPhysics.RayCastType.Voxels;
        if (deltaPos.x > 0)
        {
            if (VoxelPhysics.RayCastAxisAligned(startVoxel, clippingDistance, Vector3Int.right, checkDistance, raytype, out hit))
            {
                deltaPos.x = hit.distanceToHit - digitalPadding;
                resultingSide |= VoxelSide.xPlus;
            }
        }
        else if (deltaPos.x < 0)
        {
            if (VoxelPhysics.RayCastAxisAligned(startVoxel, clippingDistance, Vector3Int.left, checkDistance, raytype, out hit))
            {
                deltaPos.x = digitalPadding - hit.distanceToHit;
                resultingSide |= VoxelSide.xMin;
            }
        }

        if (deltaPos.y > 0)
        {
            if (VoxelPhysics.RayCastAxisAligned(startVoxel, clippingDistance, Vector3Int.up, checkDistance, raytype, out hit))
            {
                deltaPos.y = hit.distanceToHit - digitalPadding;
                resultingSide |= VoxelSide.yPlus;
            }
        }
        else if (deltaPos.y < 0)
        {
            if (VoxelPhysics.RayCastAxisAligned(startVoxel, clippingDistance, Vector3Int.down, checkDistance, raytype, out hit))
            {
                deltaPos.y = digitalPadding - hit.distanceToHit;
                resultingSide |= VoxelSide.yMin;
            }
        }

        if (deltaPos.z > 0)
        {
            if (VoxelPhysics.RayCastAxisAligned(startVoxel, clippingDistance, Vector3Int.forward, checkDistance, raytype, out hit))
            {
                deltaPos.z = hit.distanceToHit - digitalPadding;
                resultingSide |= VoxelSide.zPlus;
            }
        }
        else if (deltaPos.z < 0)
        {
            if (VoxelPhysics.RayCastAxisAligned(startVoxel, clippingDistance, Vector3Int.back, checkDistance, raytype, out hit))
            {
                deltaPos.z = digitalPadding - hit.distanceToHit;
                resultingSide |= VoxelSide.zMin;
            }
        }
        return resultingSide;
    }

    private static VoxelSide CheckDirectionDirect(Vector3Double start, ref Vector3 deltaPos, Vector3Double offset)
    {
        const float checkDistanceMinusDigitalPadding = 0.01f;
    
        VoxelSide resultingSide = VoxelSide.None;
        start += offset;

        float distToCheck = deltaPos.magnitude;
        if (distToCheck == 0)
            return VoxelSide.None;

        VoxelPhysics.VoxelRayCastHit hit;
        // Casts one ray along the full step; only the first hit face is handled, and only its axis
        // is adjusted.
        if (VoxelPhysics.RayCastVoxel(start, deltaPos, distToCheck, VoxelPhysics.RayCastType.Voxels, out hit))
        {
            // The step vector cut to the hit distance, measured from the point's start.
            Vector3 distBeyondMin = hit.distanceToHit * (deltaPos / distToCheck);
            switch (hit.voxelSideHit)
            {
                case VoxelSide.xMin:
                    // A block face's min side means the body was moving toward plus. Example: step
                    // x 0.5 and a hit at 0.3 give max(0, 0.29), then min(0.29, 0.5), which is
                    // 0.29. The result never turns the step around or makes it longer.
                    deltaPos.x = Math.Min(Math.Max(0, distBeyondMin.x - checkDistanceMinusDigitalPadding), deltaPos.x);
                    resultingSide = VoxelSide.xPlus;
                    break;
                case VoxelSide.xPlus:
                    deltaPos.x = Math.Max(Math.Min(0, distBeyondMin.x + checkDistanceMinusDigitalPadding), deltaPos.x);
                    resultingSide = VoxelSide.xMin;
                    break;
                case VoxelSide.yMin:
                    deltaPos.y = Math.Min(Math.Max(0, distBeyondMin.y - checkDistanceMinusDigitalPadding), deltaPos.y);
                    resultingSide = VoxelSide.yPlus;
                    break;
                case VoxelSide.yPlus:
                    deltaPos.y = Math.Max(Math.Min(0, distBeyondMin.y + checkDistanceMinusDigitalPadding), deltaPos.y);
                    resultingSide = VoxelSide.yMin;
                    break;
                case VoxelSide.zMin:
                    deltaPos.z = Math.Min(Math.Max(0, distBeyondMin.z - checkDistanceMinusDigitalPadding), deltaPos.z);
                    resultingSide = VoxelSide.zPlus;
                    break;
                case VoxelSide.zPlus:
                    deltaPos.z = Math.Max(Math.Min(0, distBeyondMin.z + checkDistanceMinusDigitalPadding), deltaPos.z);
                    resultingSide = VoxelSide.zMin;
                    break;
            }
            // The side of the body that met the block, as CheckDirectionAligned reports it.
            return resultingSide;
        }
        return VoxelSide.None;
    }
}
