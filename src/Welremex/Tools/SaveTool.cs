/*
 * Saves a box of blocks to a JSON file in two steps. The first SetPosition call stores one corner.
 * The second reads every non-air block strictly inside the box between the two corners, writes
 * them relative to an anchor to a timestamped file under gamedata/structures, and clears the
 * stored corner. While a corner is stored, SetHover marks the same inner blocks with enlarged
 * cubes.
 */
using System;
using System.Runtime.CompilerServices;

using UnityEngine;
using Welremex;
using ColonySurvival.Client.UI.Ingame;
using Welremex.JSON;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;

namespace Welremex.Tools
{
	public static class SaveTool
	{
        private static Mesh mesh;
        private static Material material;
        private static Vector3Int savedPosition = Vector3Int.invalidPos;

        public static void SetPosition(Vector3Int position)
        {
            // A stored corner means this is the second click. The finally block clears the corner
            // on every path, including the early returns for unloaded chunks, so any outcome
            // starts a fresh selection.
            if (savedPosition.IsValid)
            {
                try
                {
					if(Data.World.GetChunk(position.ToChunk()) == null)
					{
						PrintText(String.Format("Ignored savetool; position {0} isn't loaded", position));
						return;
					} 
					if(Data.World.GetChunk(savedPosition.ToChunk()) == null)
					{
						PrintText(String.Format("Ignored savetool; position {0} isn't loaded", savedPosition));
						return;
					}

					JSONNode storage = new JSONNode(NodeType.Array);

					GetBlocks(savedPosition, position, storage);

					// An empty box writes no file.
					if(storage.ChildCount > 0)
					{
						Welremex.JSON.JSON.Serialize(String.Format("gamedata/structures/{0}.json", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")), storage);
						PrintText(String.Format("Saved structure with {0} blocks", storage.ChildCount));
					}
					else
					{
						PrintText("Saved 0 blocks");
					}
                }
                finally
                {
                    Reset();
                }
            }
            else
            {
                savedPosition = position;
                PrintText("Selected first position: " + position);
            }

        }

        public static void SetHover(Vector3Int position)
        {
            if (savedPosition.IsValid)
            {
                if (mesh == null)
                {
                    // The temporary cube object only supplies a cube mesh and is destroyed right
                    // after.
                    GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    mesh = go.GetComponent<MeshFilter>().mesh;
                    material = GameManager.Instance.VoxelSelectionMaterial;
                    UnityEngine.Object.Destroy(go);
                }

                Vector3Int minimumVoxelPoint = Vector3Int.Min(position, savedPosition);
                Vector3Int maximumVoxelPoint = Vector3Int.Max(position, savedPosition);

                // Both corners are exclusive, as in GetBlocks: corners (0, 0, 0) and (3, 3, 3)
                // cover x, y and z from 1 to 2, eight blocks, and corners one apart cover none.
                for(int x = minimumVoxelPoint.x + 1; x < maximumVoxelPoint.x; x++)
                {
                    for(int y = minimumVoxelPoint.y + 1; y < maximumVoxelPoint.y; y++)
                    {
                        for(int z = minimumVoxelPoint.z + 1; z < maximumVoxelPoint.z; z++)
                        {
                            ushort type;
							if(Data.World.TryGetTypeAt(new Vector3Int(x, y, z), out type) && type != BlockTypes.Builtin.BuiltinBlocks.Air)
							{
								// Each block's cube is drawn at 1.1 times its size, slightly
								// larger than the block.
								Matrix4x4 m = Matrix4x4.TRS(FloatingOrigin.RealToFake(new Vector3Int(x,y,z)).Vector, Quaternion.identity, Vector3.one * 1.1f);
								Graphics.DrawMesh(mesh, m, material, 0);
							}
                        }
                    }
                }
			}
        }

        public static void Reset()
        {
            savedPosition = Vector3Int.invalidPos;
        }
		private static void PrintText(string text)
		{
			ChatBox.AddText(text);
		}

        private static void GetBlocks(Vector3Int a, Vector3Int b, JSONNode storage)
        {
			
            Vector3Int minimumVoxelPoint = Vector3Int.Min(a, b);
            Vector3Int maximumVoxelPoint = Vector3Int.Max(a, b);

            // The anchor is the x and z midpoint at the lowest inner layer, so saved offsets start
            // at y 0. The shift halves and rounds down: minimum x -3 and maximum x 0 give -2.
            Vector3Int anchor = new Vector3Int((minimumVoxelPoint.x + maximumVoxelPoint.x) >> 1, minimumVoxelPoint.y + 1, (minimumVoxelPoint.z + maximumVoxelPoint.z) >> 1);

            for(int x = minimumVoxelPoint.x + 1; x < maximumVoxelPoint.x; x++)
            {
                for(int y = minimumVoxelPoint.y + 1; y < maximumVoxelPoint.y; y++)
                {
                    for(int z = minimumVoxelPoint.z + 1; z < maximumVoxelPoint.z; z++)
                    {
						Vector3Int position = new Vector3Int(x, y, z);
                        ushort type;
                        if(Data.World.TryGetTypeAt(position, out type) && type != BlockTypes.Builtin.BuiltinBlocks.Air)
                        {
                            storage.Add(GetNode(position - anchor, type));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Field t holds the block's type name rather than its numeric id.
        /// </summary>
        private static JSONNode GetNode(Vector3Int position, ushort type)
        {
            return new JSONNode(NodeType.Object)
            .SetAs("x", position.x)
            .SetAs("y", position.y)
            .SetAs("z", position.z)
            .SetAs("t", ItemTypes.IndexLookup.GetName(type));
        }
    }
}
