/*
 * Builds block geometry into shared mesh buffers, either as a whole imported mesh or as the
 * unit-cube faces whose neighbour flag bit is clear. Per-type texture data goes into BlockUVs
 * through AddUV, which needs ClearItemTypes to have created the dictionary first. Initialize reads
 * .obj files from disk, and ResolveImports then maps them onto item type indices and fills the
 * triangle, vertex and UV tables. GetMeshData reads those tables, so it must run after both steps
 * for custom-mesh types. Types without registered UVs fall back to the "error" terrain texture.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Welremex;
using System.IO;

public static class Rendering
{
	/// <summary>
	/// Keyed by the file name without extension; ResolveImports looks each key up as an item type
	/// name, and a later file with the same base name replaces an earlier one.
	/// </summary>
	private static Dictionary<string, ObjImporter.ObjImporterResult> ImportedFiles = new Dictionary<string, ObjImporter.ObjImporterResult>();

	/// <summary>
	/// Each face has four corners of a unit cube centred on the origin (every coordinate ±0.5) and
	/// six indices that make two triangles. The XDown and ZUp corner lists run in mirrored order,
	/// so their index order is reversed to keep the triangles' front side facing away from the
	/// cube.
	/// </summary>
	static int[] XDownTris = new int[] {2, 1, 0, 0, 3, 2};
	static Vector3[] vertsXDown = new Vector3[]
	{
		new Vector3(-0.5f, 0.5f, 0.5f),
		new Vector3(-0.5f, -0.5f, 0.5f),
		new Vector3(-0.5f, -0.5f, -0.5f),
		new Vector3(-0.5f, 0.5f, -0.5f)
	};
	static int[] XUpTris = new int[] {0, 1, 2, 2, 3, 0};
	static Vector3[] vertsXUp = new Vector3[]
	{
		new Vector3(0.5f, 0.5f, 0.5f),
		new Vector3(0.5f, -0.5f, 0.5f),
		new Vector3(0.5f, -0.5f, -0.5f),
		new Vector3(0.5f, 0.5f, -0.5f)
	};

	static int[] YDownTris = new int[] {0, 1, 2, 2, 3, 0};
	static Vector3[] vertsYDown = new Vector3[]
	{
		new Vector3(0.5f, -0.5f, 0.5f),
		new Vector3(-0.5f, -0.5f, 0.5f),
		new Vector3(-0.5f, -0.5f, -0.5f),
		new Vector3(0.5f, -0.5f, -0.5f)
	};
	static int[] YUpTris = new int[] {0, 1, 2, 2, 3, 0};
	static Vector3[] vertsYUp = new Vector3[]
	{
		new Vector3(0.5f, 0.5f, 0.5f),
		new Vector3(0.5f, 0.5f, -0.5f),
		new Vector3(-0.5f, 0.5f, -0.5f),
		new Vector3(-0.5f, 0.5f, 0.5f)
	};

	static int[] ZDownTris = new int[] {0, 1, 2, 2, 3, 0};
	static Vector3[] vertsZDown = new Vector3[]
	{
		new Vector3(0.5f, 0.5f, -0.5f),
		new Vector3(0.5f, -0.5f, -0.5f),
		new Vector3(-0.5f, -0.5f, -0.5f),
		new Vector3(-0.5f, 0.5f, -0.5f)
	};
	static int[] ZUpTris = new int[] {2, 1, 0, 0, 3, 2};
	static Vector3[] vertsZUp = new Vector3[]
	{
		new Vector3(0.5f, 0.5f, 0.5f),
		new Vector3(0.5f, -0.5f, 0.5f),
		new Vector3(-0.5f, -0.5f, 0.5f),
		new Vector3(-0.5f, 0.5f, 0.5f)
	};


	/// <summary>
	/// Twelve entries per type, two per side: slot 2*side holds the min corner and slot 2*side+1
	/// holds the max, with sides in BlockSide order. The dictionary stays null until ClearItemTypes
	/// runs.
	/// </summary>
	private static Dictionary<ushort, UVCombo[]> BlockUVs;
	/// <summary>
	/// The three tables below are rebuilt by ResolveImports and keyed by item type index.
	/// </summary>
	private static Dictionary<ushort, int[]> TriList;
	private static Dictionary<ushort, Vector2[]> UVList;
	private static Dictionary<ushort, Vector3[]> VectorList;

	/// <summary>
	/// Appends one block at posOffset to buffers that already hold other blocks, so every new index
	/// is shifted by the current vertex count.
	/// </summary>
	public static void GetMeshData(ushort type, Vector3 posOffset, ChunkMesh.BufferData flags, MeshBuffers buffers, bool useUV2)
	{
		var Vertices = buffers.Vertices;
		var Tris = buffers.Triangles;
		var UV = buffers.UV1;
		var UV2 = buffers.UV2;

		// An imported mesh ignores the face flags and is always added whole.
		if (ItemTypesClient.HasCustomMesh[type])
		{
			var vertsOtherMesh = VectorList[type];
			var trisOtherMesh = TriList[type];
			// For example, if the buffers already hold 40 vertices, the mesh's index 0 becomes 40.
			int offset = Vertices.Count;
			for (int i = 0; i < trisOtherMesh.Length; i++)
			{
				Tris.Add(trisOtherMesh[i] + offset);
			}
			// The imported UV array is appended as it is, so its length has to equal the vertex
			// count to keep UV and Vertices in step.
			UV.AddRange(UVList[type]);
			for (int i = 0; i < vertsOtherMesh.Length; i++)
			{
				Vertices.Add(vertsOtherMesh[i] + posOffset);
			}

			if (useUV2)
			{
				// Every vertex of an imported mesh takes the texture-array indices of the type's
				// first UV slot.
				var uv = GetUV(type);
				for (int i = 0; i < vertsOtherMesh.Length; i++)
				{
					UV2.Add(uv[0].Indices);
				}
			}

			return;
		}

		// Each face below is emitted only when its flag bit is clear. It adds 6 indices, 4
		// vertices and 4 UVs, plus 4 UV2 entries when useUV2 is set.
		var UVs = GetUV(type);

		//x
		if ((flags & ChunkMesh.BufferData.XPosExists) == 0)
		{
			int indexOffset = Vertices.Count;
			for (int i = 0; i < 6; i++)
			{
				Tris.Add(XUpTris[i] + indexOffset);
			}
			for (int i = 0; i < 4; i++)
			{
				Vertices.Add(vertsXUp[i] + posOffset);
			}
			// The corners take their u and v from the side's max and min slots. With the default
			// 0..1 range this +X face gets (1,1), (1,0), (0,0) and (0,1).
			UV.Add(new Vector2(UVs[1].UV.x, UVs[1].UV.y));
			UV.Add(new Vector2(UVs[1].UV.x, UVs[0].UV.y));
			UV.Add(new Vector2(UVs[0].UV.x, UVs[0].UV.y));
			UV.Add(new Vector2(UVs[0].UV.x, UVs[1].UV.y));

			if (useUV2)
			{
				// UV2 carries the same Vector4 of texture-array indices on all four corners, so
				// the whole face samples one set of array slices.
				UV2.Add(UVs[0].Indices);
				UV2.Add(UVs[0].Indices);
				UV2.Add(UVs[0].Indices);
				UV2.Add(UVs[0].Indices);
			}
		}

		//-x
		if ((flags & ChunkMesh.BufferData.XNegExists) == 0)
		{
			int indexOffset = Vertices.Count;
			for (int i = 0; i < 6; i++)
			{
				Tris.Add(XDownTris[i] + indexOffset);
			}
			for (int i = 0; i < 4; i++)
			{
				Vertices.Add(vertsXDown[i] + posOffset);
			}
			// The -X face uses slot pair 2/3; the following faces use 4/5, 6/7, 8/9 and 10/11,
			// matching the 2*side layout.
			UV.Add(new Vector2(UVs[2].UV.x, UVs[3].UV.y));
			UV.Add(new Vector2(UVs[2].UV.x, UVs[2].UV.y));
			UV.Add(new Vector2(UVs[3].UV.x, UVs[2].UV.y));
			UV.Add(new Vector2(UVs[3].UV.x, UVs[3].UV.y));

			if (useUV2)
			{
				UV2.Add(UVs[2].Indices);
				UV2.Add(UVs[2].Indices);
				UV2.Add(UVs[2].Indices);
				UV2.Add(UVs[2].Indices);
			}
		}

		//y
		if ((flags & ChunkMesh.BufferData.YPosExists) == 0)
		{
			int indexOffset = Vertices.Count;
			for (int i = 0; i < 6; i++)
			{
				Tris.Add(YUpTris[i] + indexOffset);
			}
			for (int i = 0; i < 4; i++)
			{
				Vertices.Add(vertsYUp[i] + posOffset);
			}
			UV.Add(new Vector2(UVs[5].UV.x, UVs[5].UV.y));
			UV.Add(new Vector2(UVs[5].UV.x, UVs[4].UV.y));
			UV.Add(new Vector2(UVs[4].UV.x, UVs[4].UV.y));
			UV.Add(new Vector2(UVs[4].UV.x, UVs[5].UV.y));

			if (useUV2)
			{
				UV2.Add(UVs[4].Indices);
				UV2.Add(UVs[4].Indices);
				UV2.Add(UVs[4].Indices);
				UV2.Add(UVs[4].Indices);
			}
		}

		//-y
		if ((flags & ChunkMesh.BufferData.YNegExists) == 0)
		{
			int indexOffset = Vertices.Count;
			for (int i = 0; i < 6; i++)
			{
				Tris.Add(YDownTris[i] + indexOffset);
			}
			for (int i = 0; i < 4; i++)
			{
				Vertices.Add(vertsYDown[i] + posOffset);
			}
			// The -Y face assigns min and max to its corners in its own order to line up with its
			// corner list.
			UV.Add(new Vector2(UVs[7].UV.x, UVs[6].UV.y));
			UV.Add(new Vector2(UVs[6].UV.x, UVs[6].UV.y));
			UV.Add(new Vector2(UVs[6].UV.x, UVs[7].UV.y));
			UV.Add(new Vector2(UVs[7].UV.x, UVs[7].UV.y));

			if (useUV2)
			{
				UV2.Add(UVs[6].Indices);
				UV2.Add(UVs[6].Indices);
				UV2.Add(UVs[6].Indices);
				UV2.Add(UVs[6].Indices);
			}
		}


		//z
		if ((flags & ChunkMesh.BufferData.ZPosExists) == 0)
		{
			int indexOffset = Vertices.Count;
			for (int i = 0; i < 6; i++)
			{
				Tris.Add(ZUpTris[i] + indexOffset);
			}
			for (int i = 0; i < 4; i++)
			{
				Vertices.Add(vertsZUp[i] + posOffset);
			}
			UV.Add(new Vector2(UVs[8].UV.x, UVs[9].UV.y));
			UV.Add(new Vector2(UVs[8].UV.x, UVs[8].UV.y));
			UV.Add(new Vector2(UVs[9].UV.x, UVs[8].UV.y));
			UV.Add(new Vector2(UVs[9].UV.x, UVs[9].UV.y));

			if (useUV2)
			{
				UV2.Add(UVs[8].Indices);
				UV2.Add(UVs[8].Indices);
				UV2.Add(UVs[8].Indices);
				UV2.Add(UVs[8].Indices);
			}
		}

		//-z
		if ((flags & ChunkMesh.BufferData.ZNegExists) == 0)
		{
			int indexOffset = Vertices.Count;
			for (int i = 0; i < 6; i++)
			{
				Tris.Add(ZDownTris[i] + indexOffset);
			}
			for (int i = 0; i < 4; i++)
			{
				Vertices.Add(vertsZDown[i] + posOffset);
			}
			UV.Add(new Vector2(UVs[11].UV.x, UVs[11].UV.y));
			UV.Add(new Vector2(UVs[11].UV.x, UVs[10].UV.y));
			UV.Add(new Vector2(UVs[10].UV.x, UVs[10].UV.y));
			UV.Add(new Vector2(UVs[10].UV.x, UVs[11].UV.y));

			if (useUV2)
			{
				UV2.Add(UVs[10].Indices);
				UV2.Add(UVs[10].Indices);
				UV2.Add(UVs[10].Indices);
				UV2.Add(UVs[10].Indices);
			}
		}
	}

	/// <summary>
	/// Writes the min and max slots for one side, or all six pairs for All. The first call for a
	/// type creates the array, and later calls overwrite only their own pair. For example, side
	/// YMinus (3) writes slots 6 and 7.
	/// </summary>
	public static void AddUV(ushort type, BlockSide side, TerrainMaterial.TextureArrayUVs uvCombo)
	{
		var uvMin = uvCombo.uvMin;
		var uvMax = uvCombo.uvMax;
		var uvIndex = uvCombo.textureArrayIndices;

		UVCombo[] uvs;
		if (BlockUVs.TryGetValue(type, out uvs))
		{
			if (side == BlockSide.All)
			{
				for (int i = 0; i < 6; i++)
				{
					uvs[i * 2] = new UVCombo(uvMin, uvIndex);
					uvs[i * 2 + 1] = new UVCombo(uvMax, uvIndex);
				}
			}
			else
			{
				uvs[(int)side * 2] = new UVCombo(uvMin, uvIndex);
				uvs[(int)side * 2 + 1] = new UVCombo(uvMax, uvIndex);
			}
		}
		else
		{
			// Sides that have not been set yet keep the default UVCombo, which has zero UV and
			// zero indices.
			uvs = new UVCombo[12];
			if (side == BlockSide.All)
			{
				for (int i = 0; i < 6; i++)
				{
					uvs[i * 2] = new UVCombo(uvMin, uvIndex);
					uvs[i * 2 + 1] = new UVCombo(uvMax, uvIndex);
				}
			}
			else
			{
				uvs[(int)side * 2] = new UVCombo(uvMin, uvIndex);
				uvs[(int)side * 2 + 1] = new UVCombo(uvMax, uvIndex);
			}
			BlockUVs.Add(type, uvs);
		}
	}

	/// <summary>
	/// Types without AddUV data share one lazily built array: every side spans 0..1 and uses the
	/// "error" texture's indices. Those indices are -1 if "error" is not a known material.
	/// </summary>
	private static UVCombo[] defaultUV = null;
	private static UVCombo[] GetUV(ushort type)
	{
		UVCombo[] uvs;
		if (BlockUVs.TryGetValue(type, out uvs))
		{
			return uvs;
		}

		if (defaultUV == null)
		{
			var index = TerrainMaterial.GetUVs("error").textureArrayIndices;
			defaultUV = new UVCombo[] {
				new UVCombo(Vector2.zero, index), new UVCombo(Vector2.one, index),
				new UVCombo(Vector2.zero, index), new UVCombo(Vector2.one, index),
				new UVCombo(Vector2.zero, index), new UVCombo(Vector2.one, index),
				new UVCombo(Vector2.zero, index), new UVCombo(Vector2.one, index),
				new UVCombo(Vector2.zero, index), new UVCombo(Vector2.one, index),
				new UVCombo(Vector2.zero, index), new UVCombo(Vector2.one, index)
			};
		}
		return defaultUV;
	}

	/// <summary>
	/// Loads every .obj under gamedata/meshes; ResolveImports must run afterwards before the meshes
	/// can be drawn.
	/// </summary>
	public static void Initialize()
	{
		var files = Directory.GetFiles("gamedata/meshes");
		foreach (var file in files)
		{
			if (Path.GetExtension(file) == ".obj")
			{
				ImportedFiles[Path.GetFileNameWithoutExtension(file)] = ObjImporter.ImportFile(file);
			}
		}
		Log.Write("Imported {0} meshes.", files.Length);
	}

	public static void ClearItemTypes()
	{
		BlockUVs = new Dictionary<ushort, UVCombo[]>();
	}

	/// <summary>
	/// Rebuilds the three mesh tables and fills the client-side per-type flags and counts. If one
	/// file's lookup or insert throws, that file is logged and skipped, and the loop continues with
	/// the rest.
	/// </summary>
	public static void ResolveImports()
	{
		UVList = new Dictionary<ushort, Vector2[]>();
		VectorList = new Dictionary<ushort, Vector3[]>();
		TriList = new Dictionary<ushort, int[]>();
		foreach (var kvp in ImportedFiles)
		{
			try
			{
				var index = ItemTypes.IndexLookup.GetIndex(kvp.Key);
				ItemTypesClient.HasCustomMesh[index] = true;
				// Triangle and vertex counts are stored as ushort.
				ItemTypesClient.TriCounts[index] = (ushort)kvp.Value.triangles.Length;
				ItemTypesClient.VerticeCounts[index] = (ushort)kvp.Value.verts.Length;
				UVList.Add(index, kvp.Value.uv);
				VectorList.Add(index, kvp.Value.verts);
				TriList.Add(index, kvp.Value.triangles);
			}
			catch (Exception e)
			{
				Log.WriteException("Failed to resolve mesh import of file [{0}]", e, kvp.Key);
			}
		}

	}

	/// <summary>
	/// The ordinal of each side picks its slot pair in the UV array; All never indexes the array
	/// and is expanded by AddUV.
	/// </summary>
	public enum BlockSide
	{
		XPlus, XMinus, YPlus, YMinus, ZPlus, ZMinus, All
	}

	/// <summary>
	/// One corner of a side's texture rectangle, paired with the texture-array indices that the
	/// side uses.
	/// </summary>
	private struct UVCombo
	{
		public Vector2 UV;
		public Vector4 Indices;

		public UVCombo(Vector2 uv, Vector4 indices)
		{
			UV = uv;
			Indices = indices;
		}
	}
}
