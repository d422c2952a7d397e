/*
 * Applies block changes to the client's copy of the world. MakeBlock and RemoveBlock write the new
 * type (0 for removal) locally and refresh the six face neighbours. They then send a ChangeBlock
 * message so the server sees the same change. SetBlock sends nothing: it writes under the chunk
 * lock, or queues the change for a chunk not yet at Data, then refreshes the meshes of the chunk
 * and the chunks around it. ItemTypesClient.SpecialLoad and SpecialRemove are called for the
 * incoming and outgoing types around these writes.
 */
using System.Threading;
using General.Networking;
using Welremex;

/// <summary>
/// Contains changes being made to the game, client-side.
/// </summary>
public static class GameAction
{
    /// <summary>
    /// SpecialLoad runs before the type is stored, and the local write happens before the send. The
    /// placement sound plays only when OnAudioPlace returns a clip name. The result is true on
    /// every path.
    /// </summary>
    public static bool MakeBlock(Vector3Int voxel, ushort type)
    {
        ItemTypesClient.SpecialLoad(voxel, type);
        Data.World.SetTypeAt(voxel, type);
        RefreshNearbyBlockSilent(voxel);

        using (ByteBuilder block = ByteBuilder.Get())
        {
            // Layout is ChangeBlock, the voxel, then the type. RemoveBlockSilent sends the same
            // layout with type 0.
            block.Write((ushort)ServerMessageType.ChangeBlock);
            block.Write(voxel);
            block.Write(type);
            ClientWrapper.Send(block.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
        }
        
        string audio = ItemTypes.OnAudioPlace(type);
        if (audio != null)
            AudioManager.Play(voxel.Vector, audio);
        return true;
    }

    /// <summary>
    /// A null chunk is skipped, so SetBlock can pass neighbour GetChunk results straight in without
    /// its own checks.
    /// </summary>
    private static void RefreshSingleChunkAsync(Chunk chunk)
    {
        if (chunk != null)
        {
            chunk.RefreshMeshIfNeeded();
        }
    }
    /// <summary>
    /// Only the six face-adjacent positions are refreshed, not diagonals, and not the position
    /// itself.
    /// </summary>
    public static void RefreshNearbyBlockSilent(Vector3Int position)
    {
        Data.World.TryRefreshBlockSilent(position.Add(1, 0, 0));
        Data.World.TryRefreshBlockSilent(position.Add(-1, 0, 0));
        Data.World.TryRefreshBlockSilent(position.Add(0, 1, 0));
        Data.World.TryRefreshBlockSilent(position.Add(0, -1, 0));
        Data.World.TryRefreshBlockSilent(position.Add(0, 0, 1));
        Data.World.TryRefreshBlockSilent(position.Add(0, 0, -1));
    }
    /// <summary>
    /// The old type is needed for SpecialRemove, so nothing is changed or sent when it cannot be
    /// read; only the error is logged.
    /// </summary>
    public static void RemoveBlock(Vector3Int position)
    {
        ushort type;
        if (Data.World.TryGetTypeAt(position, out type))
        {
            ItemTypesClient.SpecialRemove(position, type);

            RemoveBlockSilent(position);
        }
        else
            Log.WriteError("Failed to remove block at {0}, not loaded", position);
    }

    public static void RemoveBlockSilent(Vector3Int position)
    {
        RemoveBlockSilent(position, true);
    }

    /// <summary>
    /// Passing false keeps the removal local, with no message to the server.
    /// </summary>
    public static void RemoveBlockSilent(Vector3Int position, bool sendToServer)
    {
        Data.World.SetTypeAt(position, 0);
        RefreshNearbyBlockSilent(position);
        if (sendToServer)
        {
            using (ByteBuilder block = ByteBuilder.Get())
            {
                block.Write((ushort)ServerMessageType.ChangeBlock);
                block.Write(position);
                block.Write((ushort)0);

                ClientWrapper.Send(block.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
        }
    }

    /// <summary>
    /// Returns without effect when there is no world or no chunk at pos.
    /// </summary>
    public static void SetBlock(Vector3Int pos, ushort type)
    {
        if (Data.World == null)
        {
            return;
        }
        Chunk chunk = Data.World.GetChunk(pos.ToChunk());
        if (chunk != null)
        {
            // The old type is read and the new one written while the lock is held, so both happen
            // as one step; the finally unlocks even if a Special hook throws.
            chunk.Lock();
            try
            {
                // Chunks at Data or later change in place. Chunks past Empty but not that far
                // queue the change, and chunks at Empty ignore it.
                if (chunk.chunkType >= ChunkType.Data)
                {
                    Vector3Byte p = pos.ToChunkLocal();
                    ushort oldType;
                    if (chunk.TryGetTypeAt(p, out oldType))
                    {
                        ItemTypesClient.SpecialRemove(pos, oldType);
                        ItemTypesClient.SpecialLoad(pos, type);
                        chunk.SetTypeAtSilently(p, type);
                    }
                    else
                        Log.WriteError("Failed to set block at {0}, was not loaded.", pos);
                }
                else if (chunk.chunkType > ChunkType.Empty)
                    chunk.AddPendingUpdate(pos.ToChunkLocal(), type);
            }
            finally
            {
                chunk.Unlock();
            }

            // Meshes are refreshed after unlocking. For a block on a chunk's edge, one offset
            // lands in the next chunk; for an inner block, every offset maps back to this chunk,
            // so it gets several calls.
            RefreshSingleChunkAsync(chunk);
            RefreshSingleChunkAsync(Data.World.GetChunk(pos.Add(1, 0, 0).ToChunk()));
            RefreshSingleChunkAsync(Data.World.GetChunk(pos.Add(-1, 0, 0).ToChunk()));
            RefreshSingleChunkAsync(Data.World.GetChunk(pos.Add(0, 1, 0).ToChunk()));
            RefreshSingleChunkAsync(Data.World.GetChunk(pos.Add(0, -1, 0).ToChunk()));
            RefreshSingleChunkAsync(Data.World.GetChunk(pos.Add(0, 0, 1).ToChunk()));
            RefreshSingleChunkAsync(Data.World.GetChunk(pos.Add(0, 0, -1).ToChunk()));
        }
    }
}
