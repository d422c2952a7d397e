/*
 * Holds the cell types of one 16×16×16 block of the client world in one of two stores: a single
 * type for the whole chunk, or sixteen run-length-encoded x-slices. SetData fills the store from a
 * message, applies edits that arrived early, registers special blocks, and queues meshing for this
 * chunk and for any neighbour that now has all sides loaded. Meshing and lighting expand the store
 * into flat buffers. MakeBlocks builds the mesh under the lock, and CompleteMakeBlocks finishes it
 * on the main thread and then runs queued light updates. Edits outside the chunk's bounds are
 * forwarded to the world.
 */
using System.Collections.Generic;
using BlockTypes;
using BlockTypes.Builtin;
using Welremex;
using Welremex.Threading;
using General.Compression;
using System;
using System.Collections;
using Welremex.Collections;

public class Chunk : IEquatable<Chunk>
{
	/// <summary>
	/// Storage contract for the 4096 cell types. Set and SetAt return the store to keep, which may
	/// be a new object when the data no longer fits the current form, so callers must reassign
	/// their reference.
	/// </summary>
	private interface IChunkData
	{
		bool HasWater { get; }
		bool IsAir { get; }
		void Clear();
		void FillLightBuffer(byte[] buffer);
		void FillMeshBufferSide(int index, ChunkMesh.BufferData[] buffer);
		ushort GetAt(Vector3Byte location);
		ushort GetAt(int index);
		ushort GetAt(int x, int y, int z);
		void MeshingFillBuffer(ChunkMesh.BufferData[] buffer);
		void OnDataAdded(Chunk chunk);
		IChunkData Set(ByteReader data);
		IChunkData SetAt(Vector3Byte position, ushort type);
	}

	/// <summary>
	/// Stores a chunk whose every cell has the same type. The field is -1 until Set accepts data,
	/// and every read before that throws.
	/// </summary>
	private class ChunkDataSimplest : IChunkData
	{
		private int type = -1;
		public bool HasWater
		{
			get
			{
				if (type == -1)
				{
					throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
				}
				return type == BuiltinBlocks.Water;
			}
		}
		public bool IsAir
		{
			get
			{
				if (type == -1)
				{
					throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
				}
				return type == 0;
			}
		}
		public void Clear()
		{
			this.type = -1;
		}
		public void FillLightBuffer(byte[] buffer)
		{
			if (type == -1)
			{
				throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
			}
			// The light value is 1 for solid or water cells and 0 otherwise, written for all 4096
			// cells.
			byte value = ItemTypes.Solids[type] ? (byte)1 : (byte)0;
			if (type == BuiltinBlocks.Water)
			{
				value = 1;
			}
			for (int i = 0; i < 4096; i++)
			{
				buffer[i] = value;
			}
		}
		public void FillMeshBufferSide(int index, ChunkMesh.BufferData[] buffer)
		{
			if (type == -1)
			{
				throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
			}
			ChunkMesh.BufferData bufferData;
			if (type == 0)
			{
				bufferData = ChunkMesh.BufferData.IsAir;
			}
			else if (type == BuiltinBlocks.Water)
			{
				bufferData = ChunkMesh.BufferData.IsWater;
			}
			else
			{
				bufferData = (ItemTypes.Solids[type] ? ChunkMesh.BufferData.BlocksSight : default(ChunkMesh.BufferData));
			}
			// Every face has 256 cells and all of them share the one type, so the face index makes
			// no difference here.
			for (int i = 0; i < 256; i++)
			{
				buffer[i] = bufferData;
			}
		}
		public ushort GetAt(int index)
		{
			if (type == -1)
			{
				throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
			}
			return (ushort)type;
		}
		public ushort GetAt(Vector3Byte location)
		{
			if (type == -1)
			{
				throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
			}
			return (ushort)type;
		}
		public ushort GetAt(int x, int y, int z)
		{
			if (type == -1)
			{
				throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
			}
			return (ushort)type;
		}
		public void MeshingFillBuffer(ChunkMesh.BufferData[] buffer)
		{
			if (type == -1)
			{
				throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
			}
			ChunkMesh.BufferData bufferData;
			if (type == 0)
			{
				bufferData = ChunkMesh.BufferData.IsAir;
			}
			else if (type == BuiltinBlocks.Water)
			{
				bufferData = ChunkMesh.BufferData.IsWater;
			}
			else
			{
				bufferData = (ItemTypes.Solids[type] ? ChunkMesh.BufferData.BlocksSight : default(ChunkMesh.BufferData));
			}
			for (int i = 0; i < 4096; i++)
			{
				buffer[i] = bufferData;
			}
		}
		public void OnDataAdded(Chunk chunk)
		{
			if (type == -1)
			{
				throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
			}
			ushort typeCopy = (ushort)type;
			// Special types need ItemTypesClient.SpecialLoad at every cell, and those loads are
			// queued to the main thread.
			if (ItemTypesClient.RequiresSpecialLoad(typeCopy))
			{
				if (chunk.specialLocations == null)
				{
					// Capacity is 4096 because every cell of a uniform chunk will be pushed.
					chunk.specialLocations = new Stack<Vector3Byte>(4096);
				}
				for (int x = 0; x < 16; x++)
				{
					for (int y = 0; y < 16; y++)
					{
						for (int z = 0; z < 16; z++)
						{
							// Each iteration declares its own worldPosition, so every queued
							// delegate loads its own cell rather than the last one.
							Vector3Byte position = new Vector3Byte(x, y, z);
							chunk.specialLocations.Push(position);
							Vector3Int worldPosition = position.ToWorld(chunk.chunkPosition);
							ThreadManager.InvokeOnMainThread(delegate
							{
								ItemTypesClient.SpecialLoad(worldPosition, typeCopy);
							});
						}
					}
				}
				return;
			}
		}
		public IChunkData Set(ByteReader data)
		{
			// Peeks at the first type and run-length pair straight from the reader's buffer at its
			// current index, without moving the reader, so the compressed path below can still
			// decompress from the same start.
			ushort firstType = BitConverter.ToUInt16(data.GetBuffer(), data.Index);
			int firstRunLength = BitConverter.ToUInt16(data.GetBuffer(), data.Index + 2);
			// The store stays uniform only when the first run covers all 4096 cells and either no
			// type is set yet or the type matches. For example, type 5 with length 4096 keeps this
			// object, while any shorter first run switches to the compressed store.
			if (firstRunLength == 4096 && (type == -1 || type == firstType))
			{
				type = firstType;
				return this;
			}
			return new ChunkDataCompressed().Set(data);
		}
		public IChunkData SetAt(Vector3Byte position, ushort type)
		{
			if (this.type == -1)
			{
				throw new InvalidOperationException("ChunkDataSimplest not initialized yet");
			}
			// Writing the type already present changes nothing. Any other type splits the chunk,
			// so the data is expanded into a compressed store with one full run per slice, and the
			// write is applied there.
			if (this.type == type)
			{
				return this;
			}
			return new ChunkDataCompressed(this).SetAt(position, type);
		}
	}

	/// <summary>
	/// Stores the chunk as 16 slices along x. Slice i is a run list of alternating type and count
	/// over the 256 cells indexed y*16+z, and the counts of each slice sum to 256.
	/// </summary>
	private class ChunkDataCompressed : IChunkData
	{
		/// <summary>
		/// Pooled scratch arrays for a whole chunk (4096 cells), one slice (256) and the longest
		/// run list of a slice (512). Each pool is given a delegate that zeroes an array.
		/// </summary>
		private static ThreadedObjectPool<ushort[]> arrBuffer4096 = new ThreadedObjectPool<ushort[]>(() => new ushort[16 * 16 * 16], 3, delegate(ushort[] obj)
		{
			Array.Clear(obj, 0, obj.Length);
		});
		private static ThreadedObjectPool<ushort[]> arrBuffer256 = new ThreadedObjectPool<ushort[]>(() => new ushort[16 * 16], 3, delegate(ushort[] obj)
		{
			Array.Clear(obj, 0, obj.Length);
		});
		/// <summary>
		/// 512 is the longest possible run list: 256 cells that each differ from the one before
		/// give 256 pairs of two ushorts.
		/// </summary>
		private static ThreadedObjectPool<ushort[]> arrBuffer512 = new ThreadedObjectPool<ushort[]>(() => new ushort[512], 3, delegate(ushort[] obj)
		{
			Array.Clear(obj, 0, obj.Length);
		});
		private ushort[][] storage;
		public bool IsAir
		{
			get
			{
				// Only even indices hold types, and odd ones hold counts. The chunk is air when
				// every run in every slice has type 0.
				for (int i = 0; i < 16; i++)
				{
					ushort[] array = storage[i];
					for (int j = 0; j < array.Length; j += 2)
					{
						if (array[j] != 0)
						{
							return false;
						}
					}
				}
				return true;
			}
		}
		public bool HasWater
		{
			get
			{
				for (int i = 0; i < 16; i++)
				{
					ushort[] array = storage[i];
					for (int j = 0; j < array.Length; j += 2)
					{
						if (array[j] == BuiltinBlocks.Water)
						{
							return true;
						}
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Builds an all-air store in which every slice is a single run of type 0 covering 256
		/// cells.
		/// </summary>
		public ChunkDataCompressed()
		{
			storage = new ushort[16][];
			for (int i = 0; i < 16; i++)
			{
				storage[i] = new ushort[2]
				{
					0,
					256
				};
			}
		}
		/// <summary>
		/// Expands a uniform store so that every slice becomes one run of its type covering 256
		/// cells.
		/// </summary>
		public ChunkDataCompressed(ChunkDataSimplest data)
		{
			storage = new ushort[16][];
			for (int i = 0; i < 16; i++)
			{
				storage[i] = new ushort[2]
				{
					data.GetAt(0),
					256
				};
			}
		}

		public void Clear()
		{
			storage = null;
		}

		public IChunkData Set(ByteReader data)
		{
			// Decompresses the message into a pooled 4096-cell array, then re-encodes each
			// 256-cell block as one slice. The array goes back to the pool once every slice owns
			// its own copy.
			ushort[] array = arrBuffer4096.Get();
			SimpleCompression.DecompressChunkData(data, ref array);
			for (int i = 0; i < 16; i++)
			{
				storage[i] = CompressSlice(array, i * 256);
			}
			arrBuffer4096.Return(array);
			return this;
		}
		public IChunkData SetAt(Vector3Byte position, ushort type)
		{
			// Edits one cell by expanding only its slice, writing at y*16+z and re-encoding, so
			// the other 15 slices stay untouched. The expanded array comes from the 256 pool and
			// is returned after use.
			ushort[] array = DecompressSlice(storage[position.x]);
			array[position.y * 16 + position.z] = type;
			storage[position.x] = CompressSlice(array, 0);
			arrBuffer256.Return(array);
			return this;
		}
		private static ushort[] DecompressSlice(ushort[] compressed)
		{
			ushort[] array = arrBuffer256.Get();
			// Writes each run's value count times, in order. A well-formed slice fills exactly 256
			// entries.
			int index = 0;
			for (int i = 0; i < compressed.Length; i += 2)
			{
				ushort value = compressed[i];
				int count = compressed[i + 1];
				for (int j = 0; j < count; j++)
				{
					array[index++] = value;
				}
			}
			return array;
		}
		private static ushort[] CompressSlice(ushort[] decompressed, int decompressedIndex)
		{
			ushort[] array = arrBuffer512.Get();
			int length = 0;
			// Encodes the 256 cells that start at decompressedIndex, so the same method serves a
			// full-chunk array (offset i*256) and a single slice (offset 0).
			int end = decompressedIndex + 256;
			while (decompressedIndex < end)
			{
				ushort type = decompressed[decompressedIndex];
				ushort count = 0;
				// Counts equal neighbours. For example, cells 7,7,7,0 followed by 252 zeros encode
				// as [7,3,0,253].
				while (decompressedIndex < end && type == decompressed[decompressedIndex])
				{
					decompressedIndex++;
					count += 1;
				}
				array[length++] = type;
				array[length++] = count;
			}
			// Copies into an array of exact length, so the pooled 512 buffer can be reused and the
			// slice keeps only the result.
			ushort[] result = new ushort[length];
			Array.Copy(array, 0, result, 0, length);
			arrBuffer512.Return(array);
			return result;
		}
		public ushort GetAt(Vector3Byte location)
		{
			// Sums run counts until they pass the cell index. For example, slice [3,10,0,246] with
			// y=0 and z=12 gives cell 12: the first run ends at 10 and the second at 256, so type
			// 0 is returned. The throw is reached only if the counts add up to no more than the
			// cell index.
			ushort[] array = storage[location.x];
			int cell = location.y * 16 + location.z;
			int runEnd = 0;
			for (int i = 0; i < array.Length; i += 2)
			{
				runEnd += array[i + 1];
				if (runEnd > cell)
				{
					return array[i];
				}
			}
			throw new ApplicationException(string.Format("Unreachable code reached, x:{0},y:{1},z:{2}", new object[]
			{
				location.x,
				location.y,
				location.z
			}));
		}
		public ushort GetAt(int x, int y, int z)
		{
			ushort[] array = storage[x];
			int cell = y * 16 + z;
			int runEnd = 0;
			for (int i = 0; i < array.Length; i += 2)
			{
				runEnd += array[i + 1];
				if (runEnd > cell)
				{
					return array[i];
				}
			}
			throw new ApplicationException(string.Format("Unreachable code reached, x:{0},y:{1},z:{2}", new object[]
			{
				x,
				y,
				z
			}));
		}
		public ushort GetAt(int index)
		{
			// The flat index is x*256 + y*16 + z. For example, 600 gives slice 2 and cell 88,
			// which is y=5 and z=8.
			int x = index / 256;
			ushort[] array = storage[x];
			int cell = index % 256;
			int runEnd = 0;
			for (int i = 0; i < array.Length; i += 2)
			{
				runEnd += array[i + 1];
				if (runEnd > cell)
				{
					return array[i];
				}
			}
			throw new ApplicationException(string.Format("Unreachable code reached, index:{0}", index));
		}
		/// <summary>
		/// Walks each slice run by run, with j as the first cell of the current run. For each run
		/// whose type needs special loading, every cell it covers is pushed and a main-thread load
		/// is queued.
		/// </summary>
		public void OnDataAdded(Chunk chunk)
		{
			for (int i = 0; i < 16; i++)
			{
				ushort[] slice = storage[i];
				int j = 0;
				int runIndex = 0;
				while (j < 256)
				{
					ushort type = slice[runIndex];
					if (ItemTypesClient.RequiresSpecialLoad(type))
					{
						for (int k = 0; k < slice[runIndex + 1]; k++)
						{
							// Cell j+k in the slice maps back to y=(j+k)/16 and z=(j+k)%16.
							Vector3Byte position = new Vector3Byte(i, (j + k) / 16, (j + k) % 16);
							if (chunk.specialLocations == null)
							{
								chunk.specialLocations = new Stack<Vector3Byte>(3);
							}
							chunk.specialLocations.Push(position);
							Vector3Int worldPosition = position.ToWorld(chunk.chunkPosition);
							// Fresh locals in each iteration give every queued delegate its own
							// cell and type.
							ushort typeCopy = type;
							ThreadManager.InvokeOnMainThread(delegate
							{
								ItemTypesClient.SpecialLoad(worldPosition, typeCopy);
							});
						}
					}
					j += slice[runIndex + 1];
					runIndex += 2;
				}
			}
		}
		public void FillLightBuffer(byte[] buffer)
		{
			// Writes the light buffer run by run, in the same x*256 + y*16 + z order as the store:
			// 1 for solid or water and 0 otherwise.
			BitArray solids = ItemTypes.Solids;
			for (int i = 0; i < 16; i++)
			{
				ushort[] slice = storage[i];
				int j = 0;
				int runIndex = 0;
				int sliceStart = i * 256;
				while (j < 256)
				{
					ushort type = slice[runIndex];
					int count = slice[runIndex + 1];
					byte value = solids[type] ? (byte)1 : (byte)0;
					if (type == BuiltinBlocks.Water)
					{
						value = 1;
					}
					int index = sliceStart + j;
					for (int k = 0; k < count; k++)
					{
						buffer[index++] = value;
					}
					j += count;
					runIndex += 2;
				}
			}
		}
		/// <summary>
		/// Air and water are tested before solidity, so they get their own flags whatever the solid
		/// table says. Other types block sight only when solid.
		/// </summary>
		private static ChunkMesh.BufferData GetBufferData(ushort type, BitArray solids)
		{
			if (type == 0)
			{
				return ChunkMesh.BufferData.IsAir;
			}
			if (type == BuiltinBlocks.Water)
			{
				return ChunkMesh.BufferData.IsWater;
			}
			return solids[type] ? ChunkMesh.BufferData.BlocksSight : default(ChunkMesh.BufferData);
		}
		/// <summary>
		/// Fills a 256-entry buffer with one outer face. Faces 0 and 1 are x=0 and x=15, indexed
		/// y*16+z. Faces 2 and 3 are y=0 and y=15, indexed x*16+z. Faces 4 and 5 are z=0 and z=15,
		/// indexed x*16+y. Any other index writes nothing.
		/// </summary>
		public void FillMeshBufferSide(int index, ChunkMesh.BufferData[] buffer)
		{
			BitArray solids = ItemTypes.Solids;
			switch (index)
			{
			case 0:
			{
				// An x face is one whole slice, so its runs are copied straight into the buffer in
				// slice order.
				int faceX = 0;
				ushort[] slice = storage[faceX];
				int i = 0;
				int runIndex = 0;
				while (i < 256)
				{
					ushort type = slice[runIndex];
					int count = slice[runIndex + 1];
					ChunkMesh.BufferData bufferData = GetBufferData(type, solids);
					for (int j = 0; j < count; j++)
					{
						buffer[i++] = bufferData;
					}
					runIndex += 2;
				}
				return;
			}
			case 2:
			{
				int faceY = 0;
				// A y or z face takes one row from every slice, so each slice is walked cell by
				// cell. count holds the cells left in the current run, and when it reaches zero
				// the next run is loaded before the cell is consumed. Only cells on the face row
				// are written.
				for (int x = 0; x < 16; x++)
				{
					ushort[] slice = storage[x];
					int runIndex = 0;
					ushort type = slice[runIndex];
					int count = slice[runIndex + 1];
					ChunkMesh.BufferData bufferData = GetBufferData(type, solids);
					for (int y = 0; y < 16; y++)
					{
						for (int z = 0; z < 16; z++)
						{
							if (count == 0)
							{
								runIndex += 2;
								type = slice[runIndex];
								count = slice[runIndex + 1];
								bufferData = GetBufferData(type, solids);
							}
							count--;
							if (y == faceY)
							{
								buffer[x * 16 + z] = bufferData;
							}
						}
					}
				}
				return;
			}
			case 4:
			{
				int faceZ = 0;
				for (int x = 0; x < 16; x++)
				{
					ushort[] slice = storage[x];
					int runIndex = 0;
					ushort type = slice[runIndex];
					int count = slice[runIndex + 1];
					ChunkMesh.BufferData bufferData = GetBufferData(type, solids);
					for (int y = 0; y < 16; y++)
					{
						for (int z = 0; z < 16; z++)
						{
							if (count == 0)
							{
								runIndex += 2;
								type = slice[runIndex];
								count = slice[runIndex + 1];
								bufferData = GetBufferData(type, solids);
							}
							count--;
							if (z == faceZ)
							{
								buffer[x * 16 + y] = bufferData;
							}
						}
					}
				}
				return;
			}
			case 1:
			{
				int faceX = 15;
				ushort[] slice = storage[faceX];
				int i = 0;
				int runIndex = 0;
				while (i < 256)
				{
					ushort type = slice[runIndex];
					int count = slice[runIndex + 1];
					ChunkMesh.BufferData bufferData = GetBufferData(type, solids);
					for (int j = 0; j < count; j++)
					{
						buffer[i++] = bufferData;
					}
					runIndex += 2;
				}
				return;
			}
			case 3:
			{
				int faceY = 15;
				for (int x = 0; x < 16; x++)
				{
					ushort[] slice = storage[x];
					int runIndex = 0;
					ushort type = slice[runIndex];
					int count = slice[runIndex + 1];
					ChunkMesh.BufferData bufferData = GetBufferData(type, solids);
					for (int y = 0; y < 16; y++)
					{
						for (int z = 0; z < 16; z++)
						{
							if (count == 0)
							{
								runIndex += 2;
								type = slice[runIndex];
								count = slice[runIndex + 1];
								bufferData = GetBufferData(type, solids);
							}
							count--;
							if (y == faceY)
							{
								buffer[x * 16 + z] = bufferData;
							}
						}
					}
				}
				return;
			}
			case 5:
			{
				int faceZ = 15;
				for (int x = 0; x < 16; x++)
				{
					ushort[] slice = storage[x];
					int runIndex = 0;
					ushort type = slice[runIndex];
					int count = slice[runIndex + 1];
					ChunkMesh.BufferData bufferData = GetBufferData(type, solids);
					for (int y = 0; y < 16; y++)
					{
						for (int z = 0; z < 16; z++)
						{
							if (count == 0)
							{
								runIndex += 2;
								type = slice[runIndex];
								count = slice[runIndex + 1];
								bufferData = GetBufferData(type, solids);
							}
							count--;
							if (z == faceZ)
							{
								buffer[x * 16 + y] = bufferData;
							}
						}
					}
				}
				return;
			}
			}
		}
		/// <summary>
		/// Expands the whole store into a 4096-entry buffer in x*256 + y*16 + z order, classifying
		/// each run the same way GetBufferData does.
		/// </summary>
		public void MeshingFillBuffer(ChunkMesh.BufferData[] buffer)
		{
			BitArray solids = ItemTypes.Solids;
			for (int i = 0; i < 16; i++)
			{
				ushort[] slice = storage[i];
				int j = 0;
				int runIndex = 0;
				while (j < 256)
				{
					ushort type = slice[runIndex];
					int count = slice[runIndex + 1];
					ChunkMesh.BufferData bufferData;
					if (type == 0)
					{
						bufferData = ChunkMesh.BufferData.IsAir;
					}
					else if (type == BuiltinBlocks.Water)
					{
						bufferData = ChunkMesh.BufferData.IsWater;
					}
					else
					{
						bufferData = (ItemTypes.Solids[type] ? ChunkMesh.BufferData.BlocksSight : default(ChunkMesh.BufferData));
					}
					int index = i * 256 + j;
					for (int k = 0; k < count; k++)
					{
						buffer[index++] = bufferData;
					}
					j += count;
					runIndex += 2;
				}
			}
		}
	}

	/// <summary>
	/// An edit received before the chunk's data, kept until SetData can apply it.
	/// </summary>
	private struct PendingUpdate
	{
		public Vector3Byte position;
		public ushort type;

		public PendingUpdate(Vector3Byte position, ushort type)
		{
			this.position = position;
			this.type = type;
		}
	}

	public ChunkType chunkType;
	/// <summary>
	/// A chunk made with the parameterless constructor keeps this int.MaxValue position and gets no
	/// data store.
	/// </summary>
	public Vector3Int chunkPosition = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
	private IChunkData data;
	private SpinLock chunkLock;
	private ChunkMesh meshes;
	/// <summary>
	/// Local positions of cells registered with ItemTypesClient.SpecialLoad, kept so Clean can call
	/// SpecialRemove for each one.
	/// </summary>
	private Stack<Vector3Byte> specialLocations;
	/// <summary>
	/// Local positions whose change needs a light update once the next mesh is written.
	/// </summary>
	private Stack<Vector3Byte> queuedTorchUpdates;
	private List<Chunk.PendingUpdate> pendingUpdates;
	/// <summary>
	/// When set, the next ProcessTorchUpdate also updates lighting near the whole chunk. SetData
	/// sets it on each load that is not all air.
	/// </summary>
	private bool queuedAll = true;

	public Chunk()
	{
	}

	/// <summary>
	/// Starts in RequestedData with an uninitialized uniform store, whose reads throw until SetData
	/// succeeds.
	/// </summary>
	public Chunk(int x, int y, int z)
	{
		this.chunkPosition = new Vector3Int(x, y, z);
		this.chunkType = ChunkType.RequestedData;
		this.data = new ChunkDataSimplest();
	}

	public bool HasWater
	{
		get
		{
			return this.data.HasWater;
		}
	}

	public bool IsUsable
	{
		get
		{
			// Relies on the numeric order of ChunkType: Data and every later state count as
			// usable.
			return this.chunkType >= ChunkType.Data;
		}
	}

	public void Lock()
	{
		this.chunkLock.Enter();
	}

	public void Unlock()
	{
		this.chunkLock.Exit();
	}

	/// <summary>
	/// Collects edits that arrive while the chunk waits for data. SetData applies them in arrival
	/// order right after the message, then drops the list.
	/// </summary>
	public void AddPendingUpdate(Vector3Byte location, ushort type)
	{
		if (this.pendingUpdates == null) {
			this.pendingUpdates = new List<Chunk.PendingUpdate> (3);
		}

		this.pendingUpdates.Add(new Chunk.PendingUpdate(location, type));
	}

	public void SetCloseMeshState(bool state)
	{
		if (this.meshes != null)
		{
			this.meshes.SetCloseMesh(state);
		}
	}

	/// <summary>
	/// Releases the store and the mesh buffers without calling SpecialRemove for registered cells,
	/// unlike Clean.
	/// </summary>
	public void Destroy()
	{
		if (this.data != null)
		{
			this.data.Clear();
		}
		if (this.meshes != null)
		{
			this.meshes.ReturnBuffers();
			this.meshes = null;
		}
		this.specialLocations = null;
		this.queuedTorchUpdates = null;
	}

	public void OnNewOrigin()
	{
		if (this.meshes != null)
		{
			this.meshes.OnNewOrigin();
		}
	}

	/// <summary>
	/// Recycles the chunk for another position under the lock. Special cells are removed before the
	/// store is replaced, because SpecialRemove needs the old type at each position and the old
	/// chunk position to build world coordinates.
	/// </summary>
	public void Clean(Vector3Int newPosition)
	{
		this.chunkLock.Enter();
		try
		{
			while (this.specialLocations != null && this.specialLocations.Count > 0)
			{
				Vector3Byte position = this.specialLocations.Pop();
				ItemTypesClient.SpecialRemove(position.ToWorld(this.chunkPosition), this.data.GetAt(position));
			}
			if (this.meshes != null)
			{
				this.meshes.Clean();
				this.meshes = null;
			}
			this.chunkPosition = newPosition;
			this.data = new ChunkDataSimplest();
			this.chunkType = ChunkType.RequestedData;
		}
		finally
		{
			this.chunkLock.Exit();
		}
	}

	public void SetData(ByteReader message)
	{
		DebugStats.StartGraph(DebugStats.GraphType.ChunkManager);
		this.chunkLock.Enter();
		Vector3Int position = this.chunkPosition;

		try
		{
			// Set may return a different store object, so the result replaces data. The same holds
			// for each pending edit.
			this.data = this.data.Set(message);
			this.chunkType = ChunkType.Data;
			if (this.pendingUpdates != null)
			{
				for (int i = 0; i < this.pendingUpdates.Count; i++)
				{
					this.data = this.data.SetAt(this.pendingUpdates[i].position, this.pendingUpdates[i].type);
				}
				this.pendingUpdates = null;
			}
			// An all-air chunk has nothing to mesh or load, so it is marked Full at once and skips
			// special loading and mesh queuing.
			if (this.data.IsAir)
			{
				this.chunkType = ChunkType.Full;
			}
			else
			{
				this.data.OnDataAdded(this);        
				this.queuedAll = true;
				// Mesh building waits until every face neighbour has data, since the border faces
				// need their cells.
				if (this.HasNeighbours())
				{
					ChunkManager.AddToMakingBuffered(this);
				}
			}
		}
		finally
		{
			this.chunkLock.Exit();
		}
		// Outside the lock, each neighbour still in the Data state that now has all its own
		// neighbours is queued, because this chunk may have been the last one it was waiting for.
		// The chunk below is checked only when y >= 16, matching HasNeighbours.
		Chunk chunk = Data.World.GetChunk(position.Add(16, 0, 0));
		if (chunk != null && chunk.chunkType == ChunkType.Data && chunk.HasNeighbours())
		{
			ChunkManager.AddToMakingBuffered(chunk);
		}
		chunk = Data.World.GetChunk(position.Add(-16, 0, 0));
		if (chunk != null && chunk.chunkType == ChunkType.Data && chunk.HasNeighbours())
		{
			ChunkManager.AddToMakingBuffered(chunk);
		}
		chunk = Data.World.GetChunk(position.Add(0, 16, 0));
		if (chunk != null && chunk.chunkType == ChunkType.Data && chunk.HasNeighbours())
		{
			ChunkManager.AddToMakingBuffered(chunk);
		}
		if (this.chunkPosition.y >= 16)
		{
			chunk = Data.World.GetChunk(position.Add(0, -16, 0));
			if (chunk != null && chunk.chunkType == ChunkType.Data && chunk.HasNeighbours())
			{
				ChunkManager.AddToMakingBuffered(chunk);
			}
		}
		chunk = Data.World.GetChunk(position.Add(0, 0, 16));
		if (chunk != null && chunk.chunkType == ChunkType.Data && chunk.HasNeighbours())
		{
			ChunkManager.AddToMakingBuffered(chunk);
		}
		chunk = Data.World.GetChunk(position.Add(0, 0, -16));
		if (chunk != null && chunk.chunkType == ChunkType.Data && chunk.HasNeighbours())
		{
			ChunkManager.AddToMakingBuffered(chunk);
		}
		DebugStats.StopGraph(DebugStats.GraphType.ChunkManager);
	}

	public void RefreshMeshIfNeeded()
	{
		if (this.chunkType >= ChunkType.Data && this.HasNeighbours())
		{
			ChunkManager.AddToMakingBuffered(this);
		}
	}

	public void MeshingFillBuffer(ChunkMesh.BufferData[] buffer)
	{
		this.data.MeshingFillBuffer(buffer);
	}

	public bool Equals(Chunk other)
	{
		return this.chunkPosition.Equals(other.chunkPosition);
	}

	public bool TryGetTypeAt(Vector3Byte localPosition, out ushort type)
	{
		// If the chunk has no data yet, the result is false with type 1. Positions outside the
		// bounds are passed to the world, so a position one step past the edge reads the
		// neighbouring chunk.
		type = 1;
		if (this.chunkType < ChunkType.Data)
		{
			return false;
		}
		if (localPosition.IsInBounds)
		{
			type = this.data.GetAt(localPosition);
			return true;
		}
		return Data.World.TryGetTypeAt(localPosition.ToWorld(this.chunkPosition), out type);
	}

	/// <summary>
	/// Skips the state and bounds checks, so callers must pass coordinates from 0 to 15 on a chunk
	/// whose data is set.
	/// </summary>
	public ushort GetTypeAtLocalUnchecked(int x, int y, int z)
	{
		return this.data.GetAt(x, y, z);
	}

	/// <summary>
	/// Returns true only when every checked face neighbour exists and has data. Chunks with y below
	/// 0 always fail, and chunks with y below 16 skip the neighbour beneath.
	/// </summary>
	public bool HasNeighbours()
	{
		if (chunkPosition.y < 0) {
			return false;
		}

		Chunk chunk = Data.World.GetChunk(this.chunkPosition.Add(16, 0, 0));
		if (chunk == null || chunk.chunkType < ChunkType.Data)
		{
			return false;
		}
		chunk = Data.World.GetChunk(this.chunkPosition.Add(-16, 0, 0));
		if (chunk == null || chunk.chunkType < ChunkType.Data)
		{
			return false;
		}
		chunk = Data.World.GetChunk(this.chunkPosition.Add(0, 16, 0));
		if (chunk == null || chunk.chunkType < ChunkType.Data)
		{
			return false;
		}
		if (this.chunkPosition.y >= 16)
		{
			chunk = Data.World.GetChunk(this.chunkPosition.Add(0, -16, 0));
			if (chunk == null || chunk.chunkType < ChunkType.Data)
			{
				return false;
			}
		}
		chunk = Data.World.GetChunk(this.chunkPosition.Add(0, 0, 16));
		if (chunk == null || chunk.chunkType < ChunkType.Data)
		{
			return false;
		}
		chunk = Data.World.GetChunk(this.chunkPosition.Add(0, 0, -16));
		if (chunk == null || chunk.chunkType < ChunkType.Data)
		{
			return false;
		}
		return true;
	}

	private bool TryIsSolid(Vector3Byte localPosition, out bool result)
	{
		// A neighbour that can't be read returns false with result left true, so IsVisible treats
		// it as not exposing the cell.
		result = true;
		ushort type;
		if (this.TryGetTypeAt(localPosition, out type))
		{
			result = ItemTypes.Solids[type];
			return true;
		}
		return false;
	}

	/// <summary>
	/// Builds the mesh data under the lock, creating the ChunkMesh on first use, then hands the
	/// finishing step to the main thread.
	/// </summary>
	public void MakeBlocks (ChunkMesh.BufferDataCollection buffer)
	{
		this.Lock ();
		try {
			if (this.meshes == null) {
				this.meshes = new ChunkMesh (this);
			}

			this.meshes.FillAll (buffer);
		} finally {
			this.Unlock ();
		}
		ThreadManager.InvokeOnMainThread (new Action (this.CompleteMakeBlocks));
	}

	public void FillMeshBufferSide(int index, ChunkMesh.BufferData[] buffer)
	{
		this.data.FillMeshBufferSide(index, buffer);
	}

	/// <summary>
	/// An edit inside the bounds replaces the stored type. When some face neighbour can be read and
	/// is not solid, a mesh rebuild is queued, and a light update is queued too if solidity changed
	/// or water is involved. Positions outside the bounds go to the world.
	/// </summary>
	public void SetTypeAt(Vector3Byte localPosition, ushort type)
	{
		if (localPosition.IsInBounds)
		{
			ushort oldType = this.data.GetAt(localPosition);
			this.data = this.data.SetAt(localPosition, type);

            bool updateMesh;
			if (this.ShouldUpdateTorch(oldType, type, localPosition, out updateMesh))
			{
                if (this.queuedTorchUpdates == null)
				{
					this.queuedTorchUpdates = new Stack<Vector3Byte>(3);
				}
				this.queuedTorchUpdates.Push(localPosition);                
			}

            if (updateMesh)
            {
                ChunkManager.AddToMakingBuffered(this);
            }
			return;
		}
		Data.World.SetTypeAt(localPosition.ToWorld(this.chunkPosition), type);
	}

	/// <summary>
	/// updateMesh is true exactly when the cell is visible. The return value asks for a light
	/// update: replacing one solid non-water type with another returns false, while a change
	/// between solid and non-solid, or any change to or from water, returns true.
	/// </summary>
	private bool ShouldUpdateTorch (ushort oldType, ushort newType, Vector3Byte position, out bool updateMesh)
	{

        if (!this.IsVisible(position)) {
            updateMesh = false;
            return false;
        }

        updateMesh = true;


		if (ItemTypes.Solids [oldType] == ItemTypes.Solids [newType]) {
			if (oldType == BuiltinBlocks.Water || newType == BuiltinBlocks.Water) {
				return true;
			}
			return false;
		}

		return true;
	}

	/// <summary>
	/// Works like SetTypeAt but never queues a mesh rebuild. Light updates are still queued and run
	/// after the next mesh is written.
	/// </summary>
	public void SetTypeAtSilently(Vector3Byte localPosition, ushort type)
	{
		if (localPosition.IsInBounds)
		{
			ushort oldType = this.data.GetAt(localPosition);
			bool updateMesh;
			if (this.ShouldUpdateTorch(oldType, type, localPosition, out updateMesh))
			{
				if (this.queuedTorchUpdates == null)
				{
					this.queuedTorchUpdates = new Stack<Vector3Byte>(3);
				}
				this.queuedTorchUpdates.Push(localPosition);
			}
			this.data = this.data.SetAt(localPosition, type);
			return;
		}
		Data.World.SetTypeAtSilently(localPosition.ToWorld(this.chunkPosition), type);
	}

	/// <summary>
	/// Runs on the main thread from CompleteMakeBlocks. Each queued cell updates the lights
	/// covering its world position, and queuedAll is cleared before the chunk-wide update so that
	/// update runs once per load.
	/// </summary>
	private void ProcessTorchUpdate()
	{
		if (this.queuedTorchUpdates != null)
		{
			while (this.queuedTorchUpdates.Count > 0)
			{
				LightWrappers.UpdateLightsCovering(this.queuedTorchUpdates.Pop().ToWorld(this.chunkPosition));
			}
		}
		if (this.queuedAll)
		{
			this.queuedAll = false;
			LightWrappers.UpdateNearChunk(this.chunkPosition);
		}
	}
	/// <summary>
	/// Expands the store into a 4096-byte light buffer under the lock, so a concurrent SetData
	/// cannot swap the store in the middle of the read.
	/// </summary>
	public void FillLightBuffer(byte[] buffer)
	{
		this.Lock();
		try
		{
			this.data.FillLightBuffer(buffer);
		}
		finally
		{
			this.Unlock();
		}
	}

	/// <summary>
	/// Main-thread half of MakeBlocks. The mesh is written and queued light updates run only when
	/// chunkType has reached Full or later; otherwise the mesh buffers are returned. When the mesh
	/// is null, as Destroy or Clean leave it, nothing is done.
	/// </summary>
	private void CompleteMakeBlocks ()
	{
		this.chunkLock.Enter();

		try
		{
			if (this.meshes != null) {
				if (this.chunkType >= ChunkType.Full)
				{
					this.meshes.WriteMesh();
					this.chunkType = ChunkType.Full;
					this.ProcessTorchUpdate();
				}
				else {
					this.meshes.ReturnBuffers();
				}
			}
		}
		finally
		{
			this.chunkLock.Exit();
		}
	}

	/// <summary>
	/// A cell counts as visible when at least one face neighbour can be read and is not solid.
	/// Neighbours outside the chunk are read through the world.
	/// </summary>
	private bool IsVisible(Vector3Byte localPosition)
	{
		bool result;
		return (TryIsSolid(localPosition.Add(1, 0, 0), out result) && !result)
					|| (TryIsSolid(localPosition.Add(-1, 0, 0), out result) && !result)
					|| (TryIsSolid(localPosition.Add(0, 1, 0), out result) && !result)
					|| (TryIsSolid(localPosition.Add(0, -1, 0), out result) && !result)
					|| (TryIsSolid(localPosition.Add(0, 0, 1), out result) && !result)
					|| (TryIsSolid(localPosition.Add(0, 0, -1), out result) && !result);
	}

}
