using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using General.Networking;
using UnityEngine;
using Welremex;
using Welremex.Threading;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

namespace Game.Tests;

public class ChunkManagerTests
{
	[Fact]
	public void ReceivedChunksAreMeshedAndABlockChangeRemeshesItsChunk()
	{
		ushort dirt = LoadTypes();
		var listener = new TcpListener(IPAddress.Loopback, 42060);
		listener.Start();
		Welremex.Networking.TcpClient server = null;
		ChunkManager.Initialize();
		try
		{
			Assert.True(ClientWrapper.InitializeAsLocal());
			server = new Welremex.Networking.TcpClient(listener.AcceptTcpClient(), () => { });
			// What ReceiveWorldData does with the player's position.
			var spawn = new UnityEngine.Vector3(8, 20, 8);
			FloatingOrigin.SetOriginTo(spawn);
			Data.World = new World(spawn);

			// Two chunks with a dirt slab at y = 0, side by side and ringed by all-air chunks. The
			// first one's neighbours all arrive after it; the second arrives last.
			var b1 = new Vector3Int(0, 0, 0);
			var b2 = new Vector3Int(16, 0, 0);
			var air = new[] { new Vector3Int(-16, 0, 0), new Vector3Int(0, 0, 16), new Vector3Int(0, 0, -16), new Vector3Int(0, 16, 0),
				new Vector3Int(32, 0, 0), new Vector3Int(16, 0, 16), new Vector3Int(16, 0, -16), new Vector3Int(16, 16, 0) };
			ushort[] slab = new ushort[4096];
			for (int i = 0; i < 4096; i++)
				slab[i] = (i / 16) % 16 == 0 ? dirt : (ushort)0;
			SendChunk(server, b1, slab);
			foreach (Vector3Int position in air)
				SendChunk(server, position, new ushort[4096]);
			SendChunk(server, b2, slab);

			Pump(() => Vertices(b1) > 0 && Vertices(b2) > 0);
			// Each slab shows its 256 top faces and 16 faces on each of its three sides that face
			// air; the bottom (below the world) and the side where the slabs meet are hidden.
			Assert.Equal(304 * 4, Vertices(b1));
			Assert.Equal(304 * 4, Vertices(b2));
			Assert.All(air.Append(b1).Append(b2), p => Assert.Equal(ChunkType.Full, Data.World.GetChunk(p).chunkType));
			Assert.All(air, p => Assert.Equal(0, Vertices(p)));

			// A block placed on the slab hides one top face and shows five faces of its own.
			using (ByteBuilder change = ByteBuilder.Get())
			{
				change.Write((ushort)ClientMessageType.BlockChange);
				change.Write(new Vector3Int(5, 1, 5));
				change.Write(dirt);
				server.TrySendPacket(change.ToArray());
			}
			Pump(() => Vertices(b1) != 304 * 4);
			Assert.Equal(308 * 4, Vertices(b1));
			Assert.Equal(304 * 4, Vertices(b2));
		}
		finally
		{
			ChunkManager.Release();
			ClientWrapper.Release();
			server?.Dispose();
			listener.Stop();
			Data.World?.Release();
			Data.World = null;
			ThreadManager.Clear();
			// WorldRenderer.Release keeps the renderers' GameObjects (in the game, leaving the scene
			// destroys them); this test made them outside any world, so it destroys them itself.
			Transform renderers = (Transform)typeof(WorldRenderer).GetField("ParentObject", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			if (renderers != null)
				UnityEngine.Object.DestroyImmediate(renderers.gameObject);
			WorldRenderer.Release();
		}
	}

	// Loads gamedata/types.json with air registered as 0, as the server's type table does, and the
	// hooks the loading screen adds.
	static ushort LoadTypes()
	{
		ItemTypes.OnBeforeLoadingTypes.Add(ItemTypesClient.Clear);
		ItemTypes.OnAfterLoadingTypes.Add(ItemTypesClient.InitializeActionTable);
		try
		{
			using ByteBuilder table = ByteBuilder.Get();
			table.Write("{\"air\": 0}");
			using ByteReader reader = ByteReader.Get(table.ToArray());
			ItemTypes.ReadTypes(reader);
		}
		finally
		{
			ItemTypes.OnBeforeLoadingTypes.Remove(ItemTypesClient.Clear);
			ItemTypes.OnAfterLoadingTypes.Remove(ItemTypesClient.InitializeActionTable);
		}
		return ItemTypes.IndexLookup.GetIndex("dirt");
	}

	static void SendChunk(Welremex.Networking.TcpClient server, Vector3Int position, ushort[] blocks)
	{
		using ByteBuilder message = ByteBuilder.Get();
		ChunkManager.WriteNetworkChunk(message, position, blocks);
		Assert.True(server.TrySendPacket(message.ToArray()));
	}

	// What the Player's frames run: GameManager.Update handles messages (flushing the meshing queue)
	// and the main-thread work, which writes finished meshes.
	static void Pump(Func<bool> done)
	{
		var clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed < TimeSpan.FromSeconds(20))
		{
			ThreadManager.ExecuteMainThread();
			ClientWrapper.Update();
			ThreadManager.ExecuteMainThread();
			Thread.Sleep(5);
		}
	}

	// Vertices of the active chunk renderers placed at this chunk.
	static int Vertices(Vector3Int chunk)
	{
		Transform parent = GameObject.Find("WorldRenderer Cached renderers")?.transform;
		int count = 0;
		for (int i = 0; parent != null && i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.gameObject.activeSelf && child.position == FloatingOrigin.RealToFake(chunk).Vector)
				count += child.GetComponent<MeshFilter>().sharedMesh.vertices.Length;
		}
		return count;
	}
}
