/*
 * Keeps a fixed-size ring of chunks covering a box 256 units to each side of a center chunk, with
 * y clamped at 0, and requests their contents from the server. ChunkToIndex masks each axis, so
 * when the player crosses into a neighbouring chunk, MoveX, MoveY or MoveZ reuse the slots of the
 * slice leaving the box for the slice entering it and request only that slice. A jump of more than
 * one chunk recentres the whole box and sends a masked request. UpdatePosition drives this and
 * also shifts the floating origin.
 */
using System;
using General.Networking;
using Steamworks;

public class World
{
	private readonly Chunk[] worldArray;
	private Welremex.Vector3Int center;
	private Welremex.Vector3Int chunks;
	private Welremex.Vector3Int wrap;
	private Welremex.Vector3Int minimumCorner;
	private Welremex.Vector3Int maximumCorner;
	/// <summary>
	/// Half the box size per axis; it must be a power of two for the index masking to wrap
	/// correctly.
	/// </summary>
	private Welremex.Vector3Int vision = new Welremex.Vector3Int(256, 256, 256);

	private CloseMeshTracker closeMeshTracker;

	public World(UnityEngine.Vector3 position)
	{
		if (!Welremex.Math.IsPowerOfTwo(vision.x)
			|| !Welremex.Math.IsPowerOfTwo(vision.y)
			|| !Welremex.Math.IsPowerOfTwo(vision.z))
		{
			UnityEngine.Debug.LogError("Viewing distance not power of two");
		}

		// With 256 per axis this gives 256 / 16 * 2 = 32 chunks per axis, wrap 31, and an array of
		// 32768 slots.
		chunks = vision / 16 * 2;
		wrap = chunks - Welremex.Vector3Int.one;

		SetCenter(new Welremex.Vector3Int(position).ToChunk());

		worldArray = new Chunk[chunks.x * chunks.y * chunks.z];
		for (Int32 x = minimumCorner.x; x < maximumCorner.x; x += 16)
		{
			for (Int32 y = minimumCorner.y; y < maximumCorner.y; y += 16)
			{
				for (Int32 z = minimumCorner.z; z < maximumCorner.z; z += 16)
				{
					worldArray[ChunkToIndex(new Welremex.Vector3Int(x, y, z))] = new Chunk(x, y, z);
				}
			}
		}
		// Slots the loop above did not reach, such as those below y 0 when the box is clamped, get
		// an empty Chunk, so every slot is non-null from here on.
		for (Int32 i = 0; i < worldArray.Length; i++)
		{
			if (worldArray[i] == null)
			{
				worldArray[i] = new Chunk();
			}
		}

		using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
		{
			builder.Write((UInt16)ServerMessageType.RequestChunkBox);
			builder.Write(minimumCorner);
			builder.Write(maximumCorner);
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}

		closeMeshTracker = new CloseMeshTracker();
	}

	public void UpdateCloseMeshes()
	{
		if (PlayerBody.Exists)
		{
			closeMeshTracker.UpdatePosition(PlayerBody.PositionReal.ToVector3Int);
		}
	}

	public void OnNewOrigin()
	{
		for (Int32 i = 0; i < worldArray.Length; i++)
		{
			worldArray[i].OnNewOrigin();
		}
	}

	public void Release()
	{
		foreach (var chunk in worldArray)
		{
			if (chunk != null)
			{
				chunk.Destroy();
			}
		}
	}

	public Chunk GetChunk(Welremex.Vector3Int chunkPosition)
	{
		return InRange(chunkPosition) ? worldArray[ChunkToIndex(chunkPosition)] : null;
	}

	public Boolean TryGetTypeAt(Welremex.Vector3Int position, out UInt16 type)
	{
		// Below y 0 the method reports type 1 and success. A position outside the loaded box
		// returns false with type still 1.
		type = 1;
		if (position.y < 0)
		{
			return true;
		}
		Chunk chunk = GetChunk(position.ToChunk());
		return chunk != null && chunk.TryGetTypeAt(position.ToChunkLocal(), out type);
	}

	public Boolean InRange(Welremex.Vector3Int chunkPosition)
	{
		return chunkPosition >= minimumCorner && chunkPosition < maximumCorner;
	}

	public Boolean TryIsSolid(Welremex.Vector3Int position, out Boolean result)
	{
		// When the type cannot be read, result stays true, so callers that ignore the return value
		// treat unknown space as solid.
		result = true;
		UInt16 type;
		if (!TryGetTypeAt(position, out type))
		{
			return false;
		}
		result = ItemTypes.Solids[type];
		return true;
	}

	public Boolean TryRefreshBlockSilent(Welremex.Vector3Int position)
	{
		if (position.y < 0)
		{
			return false;
		}
		Chunk chunk = GetChunk(position.ToChunk());
		if (chunk != null)
		{
			// Only queues the chunk; ChunkManager.FlushMakingBuffer, run at the end of
			// ClientWrapper.Update, handles the queue.
			ChunkManager.AddToMakingBuffered(chunk);
			return true;
		}
		return false;
	}

	public void SetTypeAt(Welremex.Vector3Int position, UInt16 type)
	{
		if (position.y < 0)
		{
			return;
		}
		GetChunk(position.ToChunk()).SetTypeAt(position.ToChunkLocal(), type);
	}

	public void SetTypeAtSilently(Welremex.Vector3Int position, UInt16 type)
	{
		if (position.y < 0)
		{
			return;
		}
		GetChunk(position.ToChunk()).SetTypeAtSilently(position.ToChunkLocal(), type);
	}

	public void UpdatePosition(UnityEngine.Vector3 p)
	{
		Welremex.Vector3Int chunk = FloatingOrigin.FakeToReal(new Welremex.Vector3Int(p)) - center;

		MoveCenter(chunk.ToChunk());

		Welremex.Vector3Int pos = new Welremex.Vector3Int(p);
		// In C#, % keeps the sign. So x 300 gives a move of 256 and shifts, x -300 gives -256 and
		// does not shift, and x -600 gives -512 and shifts.
		Welremex.Vector3Int move = pos - pos % 256;
		if (move.x > 0 || move.y > 0 || move.z > 0 ||
		    move.x < -256 || move.y < -256 || move.z < -256)
		{
			FloatingOrigin.ShiftOrigin(move);
		}
	}

	public Boolean IsCloseMesh(Welremex.Vector3Int chunk)
	{
		return closeMeshTracker.IsClose(chunk);
	}

	private void SetCenter(Welremex.Vector3Int position)
	{
		center = position;
		minimumCorner = center - vision;
		maximumCorner = center + vision;
		// Clamping y at 0 means the box can hold fewer than 32 layers; near y 0 only the layers
		// from 0 upward are loaded.
		minimumCorner.y = Welremex.Math.Max(0, minimumCorner.y);
		maximumCorner.y = Welremex.Math.Max(0, maximumCorner.y);
	}

	private Int32 ChunkToIndex(Welremex.Vector3Int chunkPosition)
	{
		// Dividing by 16 gives the chunk coordinate, and ANDing with wrap takes it modulo 32,
		// negatives included. For example, chunk (48, 0, -16) becomes (3, 0, 31) and index 3*1024
		// + 0*32 + 31 = 3103.
		Welremex.Vector3Int bitwise = Welremex.Vector3Int.AndBitwise(chunkPosition / 16, wrap);
		return bitwise.x * chunks.y * chunks.z + bitwise.y * chunks.z + bitwise.z;
	}

	private void MoveCenter(Welremex.Vector3Int movement)
	{
		if (movement == Welremex.Vector3Int.zero)
		{
			return;
		}

		// Offsets of at most 16 per axis are handled one slice at a time. An x of 16 moves the
		// center by +16, any negative x moves it by -16, and 0 to 15 leaves that axis alone.
		if (movement.MaxPartAbs <= 16)
		{
			if (movement.x >= 16)
			{
				MoveX(16);
			}
			else if (movement.x < 0)
			{
				MoveX(-16);
			}
			if (movement.y >= 16)
			{
				MoveY(16);
			}
			else if (movement.y < 0)
			{
				MoveY(-16);
			}
			if (movement.z >= 16)
			{
				MoveZ(16);
			}
			else if (movement.z < 0)
			{
				MoveZ(-16);
			}
		}
		else
		{
			// The old box, with an inclusive max, is kept so each chunk of the new box can be
			// flagged as new or already loaded.
			Welremex.BoundsInt oldB = new Welremex.BoundsInt(minimumCorner, maximumCorner - Welremex.Vector3Int.one);

			SetCenter(center + movement);
			using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
			{
				builder.Write((UInt16)ServerMessageType.RequestChunkBoxMasked);
				builder.Write(minimumCorner);
				builder.Write(maximumCorner);

				for (Int32 x = minimumCorner.x; x < maximumCorner.x; x += 16)
				{
					for (Int32 y = minimumCorner.y; y < maximumCorner.y; y += 16)
					{
						for (Int32 z = minimumCorner.z; z < maximumCorner.z; z += 16)
						{
							Welremex.Vector3Int newPosition = new Welremex.Vector3Int(x, y, z);
							Boolean notContains = !oldB.Contains(newPosition);
							// One bool is written per chunk, in x, y, z loop order.
							builder.Write(notContains);
							if (notContains)
							{
								worldArray[ChunkToIndex(newPosition)].Clean(newPosition);
							}
						}
					}
				}
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}
	}

	private void MoveX(Int32 movement)
	{
		// For +16, from is the lowest slice and to is the slice just past the old max; for -16,
		// from is the highest slice and to is the one just below the old min. from and to differ
		// by 512, so they share a slot and Clean re-targets it. For example, with center x 0
		// moving +16, the slot of x -256 is reused for x 256.
		Int32 from = center.x + (movement > 0 ? -vision.x : vision.x - 16);
		Int32 to = center.x + (movement > 0 ? vision.x : -vision.x - 16);

		for (Int32 y = minimumCorner.y; y < maximumCorner.y; y += 16)
		{
			for (Int32 z = minimumCorner.z; z < maximumCorner.z; z += 16)
			{
				worldArray[ChunkToIndex(new Welremex.Vector3Int(from, y, z))].Clean(new Welremex.Vector3Int(to, y, z));
			}
		}

		using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
		{
			builder.Write((UInt16)ServerMessageType.RequestChunkBox);
			builder.Write(to);
			builder.Write(minimumCorner.y);
			builder.Write(minimumCorner.z);
			builder.Write(to + 16);
			builder.Write(maximumCorner.y);
			builder.Write(maximumCorner.z);
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}

		// The center moves last because from, to and the request all use the old center and
		// corners.
		SetCenter(center.Add(movement, 0, 0));
	}

	private void MoveY(Int32 movement)
	{
		Int32 from = center.y + (movement > 0 ? -vision.y : vision.y - 16);
		Int32 to = center.y + (movement > 0 ? vision.y : -vision.y - 16);

		for (Int32 x = minimumCorner.x; x < maximumCorner.x; x += 16)
		{
			for (Int32 z = minimumCorner.z; z < maximumCorner.z; z += 16)
			{
				worldArray[ChunkToIndex(new Welremex.Vector3Int(x, from, z))].Clean(new Welremex.Vector3Int(x, to, z));
			}
		}

		// Slices below y 0 are never requested, matching the clamped box.
		if (to >= 0)
		{
			using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
			{
				builder.Write((UInt16)ServerMessageType.RequestChunkBox);
				builder.Write(minimumCorner.x);
				builder.Write(to);
				builder.Write(minimumCorner.z);
				builder.Write(maximumCorner.x);
				builder.Write(to + 16);
				builder.Write(maximumCorner.z);
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}

		SetCenter(center.Add(0, movement, 0));
	}

	private void MoveZ(Int32 movement)
	{
		Int32 from = center.z + (movement > 0 ? -vision.z : vision.z - 16);
		Int32 to = center.z + (movement > 0 ? vision.z : -vision.z - 16);

		for (Int32 x = minimumCorner.x; x < maximumCorner.x; x += 16)
		{
			for (Int32 y = minimumCorner.y; y < maximumCorner.y; y += 16)
			{
				worldArray[ChunkToIndex(new Welremex.Vector3Int(x, y, from))].Clean(new Welremex.Vector3Int(x, y, to));
			}
		}

		using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
		{
			builder.Write((UInt16)ServerMessageType.RequestChunkBox);
			builder.Write(minimumCorner.x);
			builder.Write(minimumCorner.y);
			builder.Write(to);
			builder.Write(maximumCorner.x);
			builder.Write(maximumCorner.y);
			builder.Write(to + 16);
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}

		SetCenter(center.Add(0, 0, movement));
	}
}
