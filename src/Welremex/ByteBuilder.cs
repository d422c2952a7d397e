/*
 * A pooled binary writer: Get takes a builder from a shared pool, the Write overloads append
 * little-endian-on-this-machine bytes to one MemoryStream, ToArray copies them out, and Dispose
 * hands the builder back. Composite values are written component by component in the order
 * ByteReader reads them, and strings carry the 7-bit length prefix that ByteReader decodes. A
 * builder must not be touched after Dispose, since another caller may already hold it.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Welremex
{
	public class ByteBuilder : IDisposable
	{
		/// <summary>
		/// Passed to the pool as its size limit.
		/// </summary>
		private const int MAX_POOL_SIZE = 10;

		/// <summary>
		/// A single pool shared by all threads; the first callback truncates the stream and the
		/// second disposes it.
		/// </summary>
		private static ThreadedObjectPool<ByteBuilder> instancePool = new ThreadedObjectPool<ByteBuilder>(() => new ByteBuilder(), MAX_POOL_SIZE, delegate(ByteBuilder builder)
		{
			builder.Reset();
		}, delegate(ByteBuilder builder)
		{
			builder.UsedMemoryStream.Dispose();
		});

		/// <summary>
		/// One-element arrays reused so Buffer.BlockCopy can take a float's or double's raw bytes
		/// without allocating on each call; floatCopyBytes is 8 bytes, so both share it.
		/// </summary>
		private float[] floatCopyBuffer;

		private double[] doubleCopyBuffer;

		private byte[] floatCopyBytes;

		public MemoryStream UsedMemoryStream
		{
			get;
			private set;
		}

		public BinaryWriter UsedBinaryWriter
		{
			get;
			private set;
		}

		/// <summary>
		/// Private, so instances come only from the pool through Get.
		/// </summary>
		private ByteBuilder()
		{
			this.UsedMemoryStream = new MemoryStream();
			this.UsedBinaryWriter = new BinaryWriter(this.UsedMemoryStream, Encoding.UTF8);
		}

		public void Dispose()
		{
			ByteBuilder.Return(this);
		}

		/// <summary>
		/// Returns a new copy of everything written so far, which is unaffected by later writes or
		/// by Reset.
		/// </summary>
		public byte[] ToArray()
		{
			return this.UsedMemoryStream.ToArray();
		}

		public void Write(bool b)
		{
			this.UsedBinaryWriter.Write(b);
		}

		/// <summary>
		/// Writes the reader's whole backing array, including bytes before its Index, with no
		/// length prefix.
		/// </summary>
		public void Write(ByteReader v)
		{
			this.UsedBinaryWriter.Write(v.GetBuffer());
		}

		public void Write(byte[] b)
		{
			this.UsedBinaryWriter.Write(b);
		}

		public void Write(byte b)
		{
			this.UsedBinaryWriter.Write(b);
		}

		public void Write(ushort v)
		{
			this.UsedBinaryWriter.Write(v);
		}

		/// <summary>
		/// Copies the float's 4 bytes in machine byte order, the order BitConverter.ToSingle
		/// expects in ByteReader.ReadF32.
		/// </summary>
		public void Write(float v)
		{
			if (this.floatCopyBuffer == null)
			{
				this.floatCopyBuffer = new float[1];
			}
			this.floatCopyBuffer[0] = v;
			if (this.floatCopyBytes == null)
			{
				this.floatCopyBytes = new byte[8];
			}
			Buffer.BlockCopy(this.floatCopyBuffer, 0, this.floatCopyBytes, 0, 4);
			this.UsedBinaryWriter.Write(this.floatCopyBytes, 0, 4);
		}

		public void Write(double v)
		{
			if (this.doubleCopyBuffer == null)
			{
				this.doubleCopyBuffer = new double[1];
			}
			this.doubleCopyBuffer[0] = v;
			if (this.floatCopyBytes == null)
			{
				this.floatCopyBytes = new byte[8];
			}
			Buffer.BlockCopy(this.doubleCopyBuffer, 0, this.floatCopyBytes, 0, 8);
			this.UsedBinaryWriter.Write(this.floatCopyBytes, 0, 8);
		}

		public void Write(int v)
		{
			this.UsedBinaryWriter.Write(v);
		}

		public void Write(long v)
		{
			this.UsedBinaryWriter.Write(v);
		}

		public void Write(ulong v)
		{
			this.UsedBinaryWriter.Write(v);
		}

		/// <summary>
		/// BinaryWriter prefixes the UTF-8 byte count in 7-bit groups, which ByteReader.ReadString
		/// decodes before reading the text.
		/// </summary>
		public void Write(string v)
		{
			this.UsedBinaryWriter.Write(v);
		}

		public void Write(Vector3Double v)
		{
			this.Write(v.x);
			this.Write(v.y);
			this.Write(v.z);
		}

		public void Write(Vector3Int v)
		{
			this.Write(v.x);
			this.Write(v.y);
			this.Write(v.z);
		}

		/// <summary>
		/// Three floats, 12 bytes, in x, y, z order, as ByteReader.ReadVector3Single reads them.
		/// </summary>
		public void Write(Vector3 v)
		{
			this.Write(v.x);
			this.Write(v.y);
			this.Write(v.z);
		}

		/// <summary>
		/// Written x, y, z, w, the order in which ByteReader.ReadQuaternion passes them to the
		/// constructor.
		/// </summary>
		public void Write(Quaternion v)
		{
			this.Write(v.x);
			this.Write(v.y);
			this.Write(v.z);
			this.Write(v.w);
		}

		/// <summary>
		/// Cutting the length to zero also pulls the stream position back to 0, so the next write
		/// starts at the beginning.
		/// </summary>
		public void Reset()
		{
			this.UsedMemoryStream.SetLength(0L);
		}

		public static ByteBuilder Get()
		{
			return ByteBuilder.instancePool.Get();
		}

		public static void Return(ByteBuilder builder)
		{
			ByteBuilder.instancePool.Return(builder);
		}
	}
}
