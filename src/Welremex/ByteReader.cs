/*
 * A pooled read cursor over a byte array: Get binds an array and a start index, each Read decodes
 * at the cursor with BitConverter or UTF-8 and moves the cursor past what it consumed, and Dispose
 * returns the reader to the pool, which clears it. Nothing checks the remaining length, so a read
 * past the end fails inside array indexing or BitConverter. The widths match what ByteBuilder
 * writes.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Welremex
{
	public class ByteReader : IDisposable
	{
		private const int MAX_POOL_SIZE = 10;

		/// <summary>
		/// The reset callback drops the array and position; no disposal callback is given.
		/// </summary>
		private static ThreadedObjectPool<ByteReader> instancePool = new ThreadedObjectPool<ByteReader>(() => new ByteReader(), MAX_POOL_SIZE, delegate(ByteReader obj)
		{
			obj.Reset();
		}, null);

		private byte[] data;

		/// <summary>
		/// Offset of the next unread byte.
		/// </summary>
		private int index;

		public bool AtEnd
		{
			get
			{
				// Exact equality, so this is true only once every byte has been consumed.
				return this.data.Length == this.index;
			}
		}

		public int Index
		{
			get
			{
				return this.index;
			}
		}

		public void Dispose()
		{
			ByteReader.Return(this);
		}

		public bool ReadBool()
		{
			// The index moves first, so the value comes from index - 1; any nonzero byte reads as
			// true.
			this.index++;
			return BitConverter.ToBoolean(this.data, this.index - 1);
		}

		public byte ReadU8()
		{
			return this.data[this.index++];
		}

		public sbyte ReadS8()
		{
			// Stored with an offset of 128: byte 0 reads as -128, 128 as 0 and 255 as 127.
			return (sbyte)(this.data[this.index++] - 128);
		}

		public ushort ReadU16()
		{
			this.index += 2;
			return BitConverter.ToUInt16(this.data, this.index - 2);
		}

		public short ReadS16()
		{
			this.index += 2;
			return BitConverter.ToInt16(this.data, this.index - 2);
		}

		public uint ReadU32()
		{
			this.index += 4;
			return BitConverter.ToUInt32(this.data, this.index - 4);
		}

		public int ReadS32()
		{
			this.index += 4;
			return BitConverter.ToInt32(this.data, this.index - 4);
		}

		public ulong ReadU64()
		{
			this.index += 8;
			return BitConverter.ToUInt64(this.data, this.index - 8);
		}

		public long ReadS64()
		{
			this.index += 8;
			return BitConverter.ToInt64(this.data, this.index - 8);
		}

		public float ReadF32()
		{
			this.index += 4;
			return BitConverter.ToSingle(this.data, this.index - 4);
		}

		public double ReadF64()
		{
			this.index += 8;
			return BitConverter.ToDouble(this.data, this.index - 8);
		}

		public Vector3Int ReadVector3Int()
		{
			// C# evaluates arguments left to right, so x, y and z are read in that order; the same
			// holds for the other composite reads.
			return new Vector3Int(this.ReadS32(), this.ReadS32(), this.ReadS32());
		}

		public Vector3Double ReadVector3Double()
		{
			return new Vector3Double(this.ReadF64(), this.ReadF64(), this.ReadF64());
		}

		public Vector3 ReadVector3Single()
		{
			return new Vector3(this.ReadF32(), this.ReadF32(), this.ReadF32());
		}

		public Bounds ReadBounds()
		{
			// Reads the center and then the size, the order of Unity's Bounds constructor.
			return new Bounds(this.ReadVector3Single(), this.ReadVector3Single());
		}

		public Quaternion ReadQuaternion()
		{
			return new Quaternion(this.ReadF32(), this.ReadF32(), this.ReadF32(), this.ReadF32());
		}

		public string ReadString()
		{
			// The length is a ULEB128 byte count, for example a prefix of 5 followed by five UTF-8
			// bytes; the index moves past them before decoding.
			int length = (int)this.ReadULEB128();
			this.index += length;
			return Encoding.UTF8.GetString(this.data, this.index - length, length);
		}

		public StreamReader ReadStringAsReader()
		{
			int count = (int)this.ReadULEB128();
			// The MemoryStream is a read-only view over the same array, so the text bytes are not
			// copied.
			return new StreamReader(new MemoryStream(this.data, this.index, count, false), Encoding.UTF8);
		}

		/// <summary>
		/// Returns the backing array itself, not a copy, and not trimmed to the unread part.
		/// </summary>
		public byte[] GetBuffer()
		{
			return this.data;
		}

		/// <summary>
		/// Each byte adds its low 7 bits at a shift that grows by 7, and a byte of 127 or less ends
		/// the number; bytes 172 and 2 give 44 + (2 &lt;&lt; 7) = 300.
		/// </summary>
		private uint ReadULEB128()
		{
			uint value = 0u;
			int shift = 0;
			for (;;)
			{
				byte b = this.data[this.index++];
				value |= (uint)(b & 127) << shift;
				if (b <= 127)
				{
					break;
				}
				shift += 7;
			}
			return value;
		}

		/// <summary>
		/// Returns this so Get can chain it; a null array only logs a warning, and any later read
		/// will fail.
		/// </summary>
		private ByteReader SetData(byte[] data, int index)
		{
			this.data = data;
			this.index = index;
			if (data == null)
			{
				Log.WriteWarning("SetData with null data");
			}
			return this;
		}

		/// <summary>
		/// Dropping the array keeps a pooled reader from holding the caller's data alive.
		/// </summary>
		private void Reset()
		{
			this.data = null;
			this.index = 0;
		}

		public static ByteReader Get(byte[] data, int index = 0)
		{
			return ByteReader.instancePool.Get().SetData(data, index);
		}

		public static void Return(ByteReader reader)
		{
			ByteReader.instancePool.Return(reader);
		}
	}
}
