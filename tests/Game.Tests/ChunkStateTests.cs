using System.Reflection;
using General.Networking;
using Welremex;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

namespace Game.Tests;

public class ChunkStateTests : IDisposable
{
	class CaptureNetwork : NetworkAbstracter
	{
		public readonly List<byte[]> Sent = new();
		public override void Send(byte[] data, NetworkMessageReliability reliability) => Sent.Add(data);
	}

	static readonly FieldInfo actionTable = typeof(ItemTypesClient).GetField("ActionTable", BindingFlags.NonPublic | BindingFlags.Static);
	readonly object oldActionTable = actionTable.GetValue(null);
	readonly CaptureNetwork net = new();

	// What ReceiveWorldData does: the world is made around the player's position and asks for it.
	public ChunkStateTests()
	{
		ClientWrapper.Release();
		ClientWrapper.GetManager();
		object wrapper = typeof(ClientWrapper).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		typeof(ClientWrapper).GetField("manager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wrapper, net);
		typeof(ItemTypes).GetMethod("Reset", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		actionTable.SetValue(null, Array.CreateInstance(actionTable.FieldType.GetElementType(), 65535));
		Data.World = new World(UnityEngine.Vector3.zero);
	}

	public void Dispose()
	{
		Data.World.Release();
		Data.World = null;
		ClientWrapper.Release();
		actionTable.SetValue(null, oldActionTable);
	}

	static void Receive(ClientMessageType type, Action<ByteBuilder> write)
	{
		using ByteBuilder bb = ByteBuilder.Get();
		write(bb);
		using ByteReader reader = ByteReader.Get(bb.ToArray());
		ClientWrapper.ProcessMessage(type, reader);
	}

	// One run of type 1 fills the chunk at the origin.
	static void ReceiveStoneChunk() => Receive(ClientMessageType.ReceiveChunk, bb =>
	{
		bb.Write(new Vector3Int(0, 0, 0));
		bb.Write((ushort)1);
		bb.Write((ushort)4096);
	});

	[Fact]
	public void NewWorldRequestsItsBoxAsRequestChunkBox()
	{
		using ByteReader sent = ByteReader.Get(net.Sent.Single());
		Assert.Equal((ushort)ServerMessageType.RequestChunkBox, sent.ReadU16());
		Assert.True(sent.ReadVector3Int() == new Vector3Int(-256, 0, -256));
		Assert.True(sent.ReadVector3Int() == new Vector3Int(256, 256, 256));
	}

	// A changed block shows at once in a chunk that has its data, waits in one that is still
	// waiting for it (and lands when the data comes), and is dropped by an empty chunk.
	[Theory]
	[InlineData(ChunkType.Empty, 1, 1)]
	[InlineData(ChunkType.RequestedData, 1, 2)]
	[InlineData(ChunkType.RawData, 1, 2)]
	[InlineData(ChunkType.Data, 2, 1)]
	[InlineData(ChunkType.MakingMesh, 2, 1)]
	[InlineData(ChunkType.Full, 2, 1)]
	public void BlockChangeIsAppliedQueuedOrIgnoredByChunkState(ChunkType state, int rightAfter, int afterNewData)
	{
		Chunk chunk = Data.World.GetChunk(new Vector3Int(0, 0, 0));
		ReceiveStoneChunk();
		Assert.Equal(ChunkType.Data, chunk.chunkType);
		chunk.chunkType = state;

		Receive(ClientMessageType.BlockChange, bb =>
		{
			bb.Write(new Vector3Int(3, 4, 5));
			bb.Write((ushort)2);
		});
		Assert.Equal(rightAfter, chunk.GetTypeAtLocalUnchecked(3, 4, 5));
		Assert.Equal(state >= ChunkType.Data, chunk.IsUsable);

		// New data replaces the chunk's blocks, then queued changes are laid over it.
		chunk.chunkType = ChunkType.RequestedData;
		ReceiveStoneChunk();
		Assert.Equal(afterNewData, chunk.GetTypeAtLocalUnchecked(3, 4, 5));
	}
}
