/*
 * Loads the block textures listed in types.json into four texture arrays (albedo, normal,
 * height/smoothness/specularity and emissive), then binds them to one terrain material. Work
 * happens in two passes: first every referenced name is loaded per folder, then each array is
 * built and only after that can each voxel name's four slot indices be looked up. GetUVs serves
 * those indices together with a 0..1 UV range, and Rendering uses them for block faces.
 */
using UnityEngine;
using System.Collections.Generic;
using Welremex;
using System;
using System.IO;
using Welremex.JSON;

public static class TerrainMaterial
{
	/// <summary>
	/// Keyed by the top-level names in types.json; only Initialize fills it.
	/// </summary>
	private static Dictionary<string, TextureArrayUVs> Lookup = new Dictionary<string, TextureArrayUVs>();
	private static Material material;

	/// <summary>
	/// In textureArrayIndices, x is the albedo slot, y the normal slot, z the height slot and w the
	/// emissive slot; -1 marks a missing texture.
	/// </summary>
	public struct TextureArrayUVs
	{
		public Vector4 textureArrayIndices;
		public Vector2 uvMin;
		public Vector2 uvMax;

		public TextureArrayUVs(Vector4 uvIndex, Vector2 min, Vector2 max)
		{
			textureArrayIndices = uvIndex;
			uvMin = min;
			uvMax = max;
		}

		/// <summary>
		/// -1 in every index slot and a zero UV range; equality compares all three fields.
		/// </summary>
		public static TextureArrayUVs Invalid
		{
			get { return new TextureArrayUVs(Vector4.one * -1, Vector2.zero, Vector2.zero); }
		}

		public static bool operator !=(TextureArrayUVs a, TextureArrayUVs b)
		{
			return a.textureArrayIndices != b.textureArrayIndices || a.uvMax != b.uvMax ||
			       a.uvMin != b.uvMin;
		}

		public static bool operator ==(TextureArrayUVs a, TextureArrayUVs b)
		{
			return !(a != b);
		}

		public override bool Equals(object obj)
		{
			return obj is TextureArrayUVs && this == (TextureArrayUVs) obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	/// <summary>
	/// Collects one folder's textures keyed by name, so a name shared by several voxels loads once
	/// and shares one array slot.
	/// </summary>
	private class TextureArrayPart
	{
		private readonly string folderName;

		private readonly Dictionary<string, Texture2D> LoadedTextures =
			new Dictionary<string, Texture2D>();

		public TextureArrayPart(string folder)
		{
			folderName = folder;
		}

		/// <summary>
		/// Each name is loaded once per folder. A missing or unreadable file is logged and skipped,
		/// and the later GetIndex lookup gives it -1.
		/// </summary>
		public void LoadTexture(string name)
		{
			try
			{
				if (!LoadedTextures.ContainsKey(name))
				{
					var data = File.ReadAllBytes(string.Format(
						"gamedata/textures/materials/blocks/{0}/{1}.png", folderName, name));
					// The array slices are 256x256 ARGB32, so each PNG has to match that size for
					// the later CopyTexture.
					var texture = new Texture2D(256, 256,
						TextureFormat.ARGB32, true, true);
					texture.name = name;
					texture.LoadImage(data);
					LoadedTextures.Add(name, texture);
				}
			}
			catch (Exception e)
			{
				Log.WriteException("Failed loading texture of folder [{0}] and name [{1}]", e, folderName,
					name);
			}
		}

		public TextureArrayWrapper Process(bool linear)
		{
			return new TextureArrayWrapper(LoadedTextures, linear);
		}
	}

	/// <summary>
	/// Slot numbers follow the source dictionary's enumeration order. The source textures are
	/// destroyed after copying, so a TextureArrayPart cannot be processed again.
	/// </summary>
	private class TextureArrayWrapper
	{
		private readonly Texture2DArray textureArray;

		private readonly Dictionary<string, int> textureIndices =
			new Dictionary<string, int>();

		public TextureArrayWrapper(Dictionary<string, Texture2D> textures, bool linear)
		{
			textureArray = new Texture2DArray(256, 256,
				textures.Count, TextureFormat.ARGB32, true, linear);
			textureArray.name = string.Format("Array of {0} textures", textures.Count);
			textureArray.anisoLevel = 16;
			textureArray.filterMode = FilterMode.Trilinear;

			int i = 0;
			foreach (var keyValuePair in textures)
			{
				Graphics.CopyTexture(keyValuePair.Value, 0, 0, textureArray, i, 0);
				textureIndices[keyValuePair.Key] = i;
				UnityEngine.Object.Destroy(keyValuePair.Value);
				i++;
			}
			// Regenerates mipmaps from the copied top level and drops the CPU-side copy.
			textureArray.Apply(true, true);
		}

		public int GetIndex(string name)
		{
			// A texture that failed to load has no slot and gets the Invalid index -1.
			int index;
			return textureIndices.TryGetValue(name, out index) ? index : -1;
		}

		public void SetToMaterial(Material mat, string name)
		{
			material.SetTexture(name, textureArray);
		}
	}

	public static void Initialize()
	{
		Log.Write("Loading Terrain textures...");

		JSONNode textures;
		// If types.json fails to deserialize, no material is built, so Get returns null and every
		// GetUVs call logs an error.
		if (JSON.Deserialize("gamedata/textures/materials/blocks/types.json", out textures, true))
		{
			var albedo = new TextureArrayPart("albedo");
			var normal = new TextureArrayPart("normal");
			var height = new TextureArrayPart("heightSmoothnessSpecularity");
			var emission = new TextureArrayPart("emissiveMaskAlpha");

			foreach (var kvp in textures.LoopObject())
			{
				var value = kvp.Value;
				albedo.LoadTexture(value["albedo"].GetAs<string>());
				normal.LoadTexture(value["normal"].GetAs<string>());
				height.LoadTexture(value["height"].GetAs<string>());
				emission.LoadTexture(value["emissive"].GetAs<string>());
			}

			var albedos = albedo.Process(false);
			// Only the normal array is created linear; the other three use sRGB.
			var normalMaps = normal.Process(true);
			var heightMaps = height.Process(false);
			var emissionMaps = emission.Process(false);

			foreach (var kvp in textures.LoopObject())
			{
				var voxelName = kvp.Key;
				var value = kvp.Value;

				// For example, albedo in slot 3, normal in slot 0, height in slot 2 and an
				// emissive file that failed to load give (3, 0, 2, -1).
				var vector = new Vector4(
					albedos.GetIndex(value["albedo"].GetAs<string>()),
					normalMaps.GetIndex(value["normal"].GetAs<string>()),
					heightMaps.GetIndex(value["height"].GetAs<string>()),
					emissionMaps.GetIndex(value["emissive"].GetAs<string>())
				);
				Lookup.Add(voxelName, new TextureArrayUVs(vector, Vector2.zero, Vector2.one));
			}

			material = new Material(Shader.Find("Custom/TerrainShader2"));
			albedos.SetToMaterial(material, "_MainTex");
			normalMaps.SetToMaterial(material, "_BumpMap");
			heightMaps.SetToMaterial(material, "_SpecialMap1");
			emissionMaps.SetToMaterial(material, "_SpecialMap2");
		}

		Log.Write("Loaded terrain textures");
	}

	public static TextureArrayUVs GetUVs(string type)
	{
		if (Lookup.ContainsKey(type))
		{
			return Lookup[type];
		}
		Log.WriteError("Tried to get non-existent material: {0}", type);
		// An unknown name returns the Invalid value, not a real array slot.
		return TextureArrayUVs.Invalid;
	}

	public static Material Get()
	{
		return material;
	}
}
