using Welremex;

/// <summary>
/// Decides which chunks near the player get close meshes, the layer that terrain reflections
/// render. Until the first position is given no chunk is close.
/// </summary>
public class CloseMeshTracker
{
	/// <summary>
	/// Chunks up to this many blocks from the player's chunk on every axis are close: with 32, a
	/// cube of 5 x 5 x 5 chunks.
	/// </summary>
	private const int Distance = 32;

	private Vector3Int center;
	private bool hasCenter;

	/// <summary>
	/// Takes the player's block position. Only when the player enters another chunk are the
	/// chunks around the old and the new centre given their new state.
	/// </summary>
	public void UpdatePosition(Vector3Int position)
	{
		Vector3Int newCenter = position.ToChunk();
		if (hasCenter && newCenter == center)
		{
			return;
		}
		Vector3Int oldCenter = center;
		bool hadCenter = hasCenter;
		center = newCenter;
		hasCenter = true;
		if (hadCenter)
		{
			UpdateChunksAround(oldCenter);
		}
		UpdateChunksAround(center);
	}

	public bool IsClose(Vector3Int chunkPosition)
	{
		return hasCenter && (chunkPosition - center).MaxPartAbs <= Distance;
	}

	private void UpdateChunksAround(Vector3Int chunkPosition)
	{
		for (int x = -Distance; x <= Distance; x += 16)
		{
			for (int y = -Distance; y <= Distance; y += 16)
			{
				for (int z = -Distance; z <= Distance; z += 16)
				{
					Vector3Int position = chunkPosition.Add(x, y, z);
					Chunk chunk = Data.World.GetChunk(position);
					if (chunk != null)
					{
						chunk.SetCloseMeshState(IsClose(position));
					}
				}
			}
		}
	}
}
