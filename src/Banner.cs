/*
 * Exposes one static Vector3Int location that any code can read or overwrite.
 */
using Welremex;

public class Banner
{
    public static Vector3Int Location;
}
