/*
 * Loads three water textures in Initialize and builds the water material on the first Get, binding
 * the textures at that moment. Initialize therefore has to run before the first Get, because a
 * later Initialize does not rebind them.
 */
using UnityEngine;
using System.IO;

public static class WaterMaterial
{
	private static Material material;
	private static Texture2D albedoMap;
	private static Texture2D normalMap;
	private static Texture2D specialMap;

	public static Material Get()
	{
		if (material == null)
		{
			material = new Material(Shader.Find("Custom/WaterShader2"));
			material.SetTexture("_NormalMap", normalMap);
			material.SetTexture("_MainTex", albedoMap);
			material.SetTexture("_SpecialMap", specialMap);
		}
		return material;
	}

	public static void Initialize()
	{
		// Only the normal map is created linear. Apply(true, true) regenerates each texture's
		// mipmaps and drops its CPU copy.
		normalMap = new Texture2D(256, 256, TextureFormat.ARGB32, true, true);
		normalMap.LoadImage(File.ReadAllBytes("gamedata/textures/materials/water/normal.png"));
		normalMap.filterMode = FilterMode.Trilinear;
		normalMap.anisoLevel = 16;
		normalMap.Apply(true, true);

		albedoMap = new Texture2D(256, 256, TextureFormat.ARGB32, true);
		albedoMap.LoadImage(File.ReadAllBytes("gamedata/textures/materials/water/albedo.png"));
		albedoMap.filterMode = FilterMode.Trilinear;
		albedoMap.anisoLevel = 16;
		albedoMap.Apply(true, true);

		specialMap = new Texture2D(256, 256, TextureFormat.ARGB32, true);
		specialMap.LoadImage(File.ReadAllBytes("gamedata/textures/materials/water/HeightSmoothnessSpecularity.png"));
		specialMap.filterMode = FilterMode.Trilinear;
		specialMap.anisoLevel = 16;
		specialMap.Apply(true, true);
	}
}
