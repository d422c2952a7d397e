/*
 * Splits integer world coordinates into 16-aligned chunk origins and 0–15 local offsets, and adds
 * them back together.
 */
using Welremex;

public static class WelremexExtensions
{
    public static Vector3Int ToChunk(this Vector3Int v)
    {
        // Clearing the low four bits rounds down: x=37 gives chunk 32 and local 5, while x=-1
        // gives chunk -16 and local 15.
        return new Vector3Int(v.x & ~0xF, v.y & ~0xF, v.z & ~0xF);
    }
    public static Vector3Byte ToChunkLocal(this Vector3Int v)
    {
        return new Vector3Byte(v.x & 0xF, v.y & 0xF, v.z & 0xF);
    }
    public static Vector3Byte ToChunkLocal(this Vector3Int v, Vector3Int baseChunk)
    {
        return new Vector3Byte(v - baseChunk);
    }
    public static Vector3Int ToWorld(this Vector3Byte v, Vector3Int chunk)
    {
        return new Vector3Int(v.x + chunk.x, v.y + chunk.y, v.z + chunk.z);
    }
}
