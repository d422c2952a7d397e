using System.Collections.Generic;
using General.Compression;
using General.Networking;
using Welremex;
using Welremex.Threading;

/// <summary>
/// Hands received chunk data to the world and has chunk meshes built on a background thread. The
/// finished mesh of a chunk is written on the main thread by Chunk.CompleteMakeBlocks.
/// </summary>
public static class ChunkManager
{
	/// <summary>
	/// Chunks queued since the last FlushMakingBuffer; only touched on the main thread.
	/// </summary>
	private static readonly HashSet<Chunk> makingBuffer = new HashSet<Chunk>();
	/// <summary>
	/// Chunks handed to the meshing thread whose mesh has not been written yet. A chunk in here is
	/// not handed on again, because a second build before the first is written would add to the
	/// same buffers.
	/// </summary>
	private static readonly HashSet<Chunk> making = new HashSet<Chunk>();
	private static readonly ChunkMesh.BufferDataCollection meshingBuffer = new ChunkMesh.BufferDataCollection();
	private static ThreadWrapper<Chunk> meshingThread;

	public static void Initialize()
	{
		meshingThread = new ThreadWrapper<Chunk>(MakeMesh, "ChunkManager meshing");
	}

	/// <summary>
	/// Drops every queued chunk; chunks the meshing thread has not reached yet are skipped.
	/// </summary>
	public static void Release()
	{
		makingBuffer.Clear();
		lock (making)
		{
			making.Clear();
		}
	}

	/// <summary>
	/// The layout of a ReceiveChunk message: the message type, the chunk position, then the 4096
	/// block types (index x * 256 + y * 16 + z) as SimpleCompression run-length pairs.
	/// </summary>
	public static void WriteNetworkChunk(ByteBuilder builder, Vector3Int chunkPosition, ushort[] blocks)
	{
		builder.Write((ushort)ClientMessageType.ReceiveChunk);
		builder.Write(chunkPosition);
		SimpleCompression.CompressChunkData(builder, blocks);
	}

	/// <summary>
	/// Reads a ReceiveChunk message after its type. Chunks outside the loaded area are ignored.
	/// </summary>
	public static void AddNetworkChunk(ByteReader data)
	{
		Chunk chunk = Data.World.GetChunk(data.ReadVector3Int());
		if (chunk != null)
		{
			chunk.SetData(data);
		}
	}

	/// <summary>
	/// Queues the chunk for meshing at the next FlushMakingBuffer.
	/// </summary>
	public static void AddToMakingBuffered(Chunk chunk)
	{
		makingBuffer.Add(chunk);
	}

	/// <summary>
	/// Called once per Update. A chunk whose previous mesh is still on its way stays queued for a
	/// later flush.
	/// </summary>
	public static void FlushMakingBuffer()
	{
		if (makingBuffer.Count == 0)
		{
			return;
		}
		lock (making)
		{
			makingBuffer.RemoveWhere(StartMaking);
		}
		DebugStats.SetStat(DebugStats.NumberType.ChunkUpdatesQueued, meshingThread.QueuedItems);
	}

	private static bool StartMaking(Chunk chunk)
	{
		if (!making.Add(chunk))
		{
			return false;
		}
		meshingThread.AddItem(chunk);
		return true;
	}

	/// <summary>
	/// Runs on the meshing thread. A chunk without data (not received yet, or reset by Clean) is
	/// skipped. The chunk is Full while its mesh is built, so CompleteMakeBlocks writes it unless
	/// Clean resets the chunk in the meantime.
	/// </summary>
	private static void MakeMesh(Chunk chunk)
	{
		lock (making)
		{
			if (!making.Contains(chunk))
			{
				return;
			}
		}
		try
		{
			chunk.Lock();
			try
			{
				if (chunk.chunkType < ChunkType.Data)
				{
					return;
				}
				chunk.chunkType = ChunkType.Full;
			}
			finally
			{
				chunk.Unlock();
			}
			chunk.MakeBlocks(meshingBuffer);
		}
		finally
		{
			// Queued after MakeBlocks queued CompleteMakeBlocks, so it runs once the mesh is
			// written.
			ThreadManager.InvokeOnMainThread(delegate
			{
				lock (making)
				{
					making.Remove(chunk);
				}
			});
		}
	}
}
