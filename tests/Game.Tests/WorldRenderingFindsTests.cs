using System.Collections;
using System.Reflection;
using General.Networking;
using UnityEngine;
using Welremex;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

namespace Game.Tests;

// Issue 25's finds in chunk data, custom lights, material textures and audio.
public class WorldRenderingFindsTests
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	static object Field(object owner, string name) => owner.GetType().GetField(name, Private).GetValue(owner);

	// A whole stone section, then new data for it: its first run is stone again, but only for x = 0.
	[Fact]
	public void NewDataForASingleTypeSectionKeepsItsOtherRuns()
	{
		using ChunkStateTests world = new ChunkStateTests();
		Chunk chunk = Data.World.GetChunk(new Vector3Int(0, 0, 0));
		foreach (ushort[] runs in new[] { new ushort[] { 1, 4096 }, new ushort[] { 1, 256, 2, 3840 } })
		{
			using ByteBuilder bb = ByteBuilder.Get();
			bb.Write(new Vector3Int(0, 0, 0));
			foreach (ushort value in runs)
				bb.Write(value);
			using ByteReader reader = ByteReader.Get(bb.ToArray());
			ClientWrapper.ProcessMessage(ClientMessageType.ReceiveChunk, reader);
		}
		Assert.Equal(1, chunk.GetTypeAtLocalUnchecked(0, 5, 5));
		Assert.Equal(2, chunk.GetTypeAtLocalUnchecked(3, 4, 5));
	}

	[Fact]
	public void LightsAreDrawnAgainAfterTheRendererIsEnabledAgain()
	{
		GameObject cameraObject = new GameObject("Main Camera");
		Camera camera = cameraObject.AddComponent<Camera>();
		CustomLightRenderer lightRenderer = cameraObject.AddComponent<CustomLightRenderer>();
		CustomLight light = new GameObject("Pip Light").AddComponent<CustomLight>();
		CustomLightSystem.instance.Add(light);
		try
		{
			IList buffers = (IList)Field(camera, "commandBuffers");
			lightRenderer.LateUpdate();
			Assert.Single(buffers);
			lightRenderer.enabled = false;
			Assert.Empty(buffers);
			lightRenderer.enabled = true;
			lightRenderer.LateUpdate();
			Assert.Single(buffers);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(light.gameObject);
			UnityEngine.Object.DestroyImmediate(cameraObject);
		}
	}

	// A material taller than wide, its albedo and its packed special map from an image file, loaded
	// as the loading screen does and kept in the texture cache.
	[Fact]
	public void ATallMaterialLoadsItsAlbedoAndPackedMap()
	{
		PlayerStartTests.Start();
		const string folder = "gamedata/textures/materials/tall";
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(folder + "/tall.png", new Texture2D(4, 8).EncodeToPNG());
		File.WriteAllText(folder + "/material_tall.json", "{\"Name\": \"TallTest\", \"Width\": 4, \"Height\": 8, \"AlbedoMap\": \"tall.png\", \"SpecularityMap\": \"tall.png\", \"SmoothnessMap\": 64}");
		MaterialCache.Initialize();
		try
		{
			Materials.LoadMaterials();
			object description = ((IDictionary)typeof(Materials).GetField("database", Private).GetValue(null))["TallTest"];
			description.GetType().GetMethod("LoadAlbedo", Private).Invoke(description, null);
			description.GetType().GetMethod("LoadSpecial1", Private).Invoke(description, null);
			foreach (string texture in new[] { "AlbedoTexture", "SpecialTexture1" })
			{
				Texture2D loaded = (Texture2D)Field(description, texture);
				Assert.Equal((4, 8), (loaded.width, loaded.height));
			}
		}
		finally
		{
			MaterialCache.Clear();
			Directory.Delete(folder, true);
		}
	}

	// A collection whose only file is missing has no clips; playing it is logged, as an unknown name is.
	[Fact]
	public void PlayingACollectionWithoutClipsDoesNotThrow()
	{
		string work = Directory.GetCurrentDirectory();
		string other = Path.Combine(Path.GetTempPath(), "game-tests-audio-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(other, "gamedata/audio"));
		File.WriteAllText(Path.Combine(other, "gamedata/audio/noclips.json"), "{\"clipCollectionName\": \"noClipsTest\", \"fileList\": [{\"path\": \"missing.ogg\"}]}");
		Directory.SetCurrentDirectory(other);
		try
		{
			AudioManager.Initialize();
		}
		finally
		{
			Directory.SetCurrentDirectory(work);
			Directory.Delete(other, true);
		}
		AudioManager.Play("noClipsTest");
	}
}
