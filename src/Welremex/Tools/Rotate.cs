/*
 * Hovering.Update raycasts from the player body, counting non-solid voxels as hits, and passes the
 * hit and the selected inventory type to OnHover. OnHover routes the job and construction tools to
 * their own hover handlers. For any other type it highlights the aimed voxel and gives the save
 * tool its hover position. For rotatable types whose base condition holds, it also draws a
 * rotation marker. Rotating keeps the single current facing, which Rotate cycles and which both
 * the marker and GetRotatedType read.
 */
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;
using Welremex;
using Welremex.AI.Areas;
using UnityEngine;

namespace Welremex.Tools
{
    public static class Hovering
    {
        public static void Update()
        {
            VoxelPhysics.VoxelRayCastHit hit;
            if (PlayerBody.TryRaycast(VoxelPhysics.RayCastType.Voxels | VoxelPhysics.RayCastType.HitNonSolidVoxel, out hit))
            {
                OnHover(Inventory.GetSelectedType(), hit);
            }
        }

        private static void OnHover(ushort type, VoxelPhysics.VoxelRayCastHit hit)
        {
            // Nothing is shown when the ray hit something other than a voxel.
            if (!hit.isVoxelHit)
            {
                return;
            }
            if (type == BlockTypes.Builtin.BuiltinBlocks.CommandTool) //jobtool
            {
                ToolJobs.OnHover(hit.voxelBuild);
            }
            else if (type == BlockTypes.Builtin.BuiltinBlocks.ConstructionTool) //construct tool
            {
                ToolConstruction.OnHover(hit.voxelHit, hit.voxelBuild);
            }
            else
            {
                ManagementObject.SetVoxelSelection(hit.voxelHit);
                if (type == BlockTypes.Builtin.BuiltinBlocks.ToolSaving)
                {
                    SaveTool.SetHover(hit.voxelBuild);
                }
                Vector3Int buildPosition = hit.voxelBuild;
                bool solidBelow;
                // Checks the block below the build position; solidBelow is true when that block is
                // solid. If the block is unloaded, an error is logged and no rotation preview is
                // drawn.
                if (Data.World.TryIsSolid(buildPosition.Add(0, -1, 0), out solidBelow))
                {
                    if (ItemTypesClient.Rotatable[type])
                    {
                        // Types that need a base get a marker only when the block under the build
                        // position is solid; other rotatable types always get one.
                        if (!ItemTypes.NeedsBase(type) || solidBelow)
                        {
                            Rotating.OnHoverRotatable(type, hit);
                        }
                    }
                }
                else
                {
                    Log.WriteError("OnHover checking needsBase ran into unloaded block @ {0}", buildPosition.Add(0, -1, 0));
                }
            }
        }
    }

    public static class Rotating
    {
        public static void Rotate()
        {
            // Steps through the enum order XPositive, ZPositive, XNegative, ZNegative and wraps:
            // ZNegative is 3, and (3 + 1) % 4 = 0 gives XPositive. Reordering the enum changes the
            // cycle.
            rotationSide = (RotationSide)(((int)rotationSide + 1) % 4);
        }

        public static ushort GetRotatedType(ushort type)
        {
            // Looks up the four facing variants of the type and returns the one for the current
            // side.
            ItemTypesClient.RotatableSubTypes rotatableSubTypes = ItemTypesClient.RotatableData[type];
            switch (rotationSide)
            {
                case RotationSide.XNegative:
                    return rotatableSubTypes.typeXMinus;
                case RotationSide.XPositive:
                    return rotatableSubTypes.typeXPlus;
                case RotationSide.ZNegative:
                    return rotatableSubTypes.typeZMinus;
                case RotationSide.ZPositive:
                    return rotatableSubTypes.typeZPlus;
                default:
                    return type;
            }
        }

        public static void OnHoverRotatable(ushort type, VoxelPhysics.VoxelRayCastHit hit)
        {
            // The marker mesh and its green material are set up once, on the first hover that
            // needs them.
            if (markerMesh == null)
            {
                markerMesh = GameManager.Instance.RotationMesh;
                markerMaterial = new Material(Shader.Find("Custom/PBSSimple"));
                markerMaterial.SetColor("_SelectionAlbedo", Color.green.gamma);
            }
            Quaternion rot;
            // The marker faces along the chosen axis; ZPositive falls to the default forward
            // rotation.
            switch (rotationSide)
            {
                case RotationSide.XNegative:
                    rot = Quaternion.LookRotation(Vector3.left, Vector3.up);
                    break;
                case RotationSide.XPositive:
                    rot = Quaternion.LookRotation(Vector3.right, Vector3.up);
                    break;
                case RotationSide.ZNegative:
                    rot = Quaternion.LookRotation(Vector3.back, Vector3.up);
                    break;
                default:
                    rot = Quaternion.LookRotation(Vector3.forward, Vector3.up);
                    break;
            }

            // Draws at the build voxel in origin-relative coordinates on layer 9, for the current
            // frame only.
            Graphics.DrawMesh(markerMesh, FloatingOrigin.RealToFake(hit.voxelBuild.Vector), rot, markerMaterial, 9);
        }

        /// <summary>
        /// Shared facing, kept between hovers and changed only by Rotate.
        /// </summary>
        private static RotationSide rotationSide = RotationSide.XPositive;

        private static Mesh markerMesh;

        private static Material markerMaterial;

        private enum RotationSide
        {
            XPositive,
            ZPositive,
            XNegative,
            ZNegative
        }
    }
}
