namespace Welremex
{
	/// <summary>
	/// Position inside a 16x16x16 chunk. The parts are signed, so a step out of the chunk (to -1
	/// or 16) stays a true offset that ToWorld turns into the neighbour's block.
	/// </summary>
	public struct Vector3Byte
	{
		public readonly sbyte x;

		public readonly sbyte y;

		public readonly sbyte z;

		public Vector3Byte(int x, int y, int z)
		{
			this.x = (sbyte)x;
			this.y = (sbyte)y;
			this.z = (sbyte)z;
		}

		public Vector3Byte(Vector3Int v) : this(v.x, v.y, v.z)
		{
		}

		public bool IsInBounds
		{
			get
			{
				return this.x >= 0 && this.x < 16 && this.y >= 0 && this.y < 16 && this.z >= 0 && this.z < 16;
			}
		}

		public Vector3Byte Add(int x, int y, int z)
		{
			return new Vector3Byte(this.x + x, this.y + y, this.z + z);
		}
	}
}
