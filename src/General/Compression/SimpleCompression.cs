/*
 * Run-length encodes a 4096-entry ushort array as (value, count) pairs written to a ByteBuilder,
 * and expands such pairs back into a 4096-entry array. The decoder keeps reading pairs until that
 * array is full.
 */
namespace General.Compression
{
	using Welremex;

	public static class SimpleCompression
	{
		public static void CompressChunkData(ByteBuilder writer, ushort[] input)
		{
			const int ArraySize = 16 * 16 * 16;
			ushort currentWrite = input[0];
			ushort currentCount = 1;
			for (int i = 1; i < ArraySize; i++)
			{
				if (input[i] != currentWrite)
				{
					writer.Write(currentWrite);
					writer.Write(currentCount);
					currentWrite = input[i];
					// Reset to 0 because the increment below counts the element at i. For input
					// 5,5,5,7 this writes (5,3) at i=3 and leaves 7 with a count of 1.
					currentCount = 0;
				}
				currentCount++;
			}
			writer.Write(currentWrite);
			writer.Write(currentCount);
		}

		public static void DecompressChunkData(ByteReader input, ref ushort[] output)
		{
			const int ArraySize = 16 * 16 * 16;
			if (output == null || output.Length != ArraySize)
			{
				output = new ushort[ArraySize];
			}
			int i = 0;
			while (i < ArraySize)
			{
				ushort itemId = input.ReadU16();
				ushort itemCount = input.ReadU16();
				while (itemCount-- > 0)
				{
					output[i++] = itemId;
				}
			}
		}
	}
}
