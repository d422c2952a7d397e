/*
 * Keeps an integer world origin with a float copy and converts between real coordinates and the
 * shifted rendering coordinates by adding or subtracting it. SetOriginTo places the origin
 * directly, and ShiftOrigin moves it and notifies listeners.
 */
using System;
using Welremex;
using UnityEngine;
using Vector3Int = Welremex.Vector3Int;

public static class FloatingOrigin
{
    private static Vector3Int origin = Vector3Int.zero;
    private static Vector3 originFloats = Vector3.zero;

    public static Vector3Int Origin => origin;
    // A transform is required, due to the issues that raw floats will exhibit
    public static Vector3Int FakeToReal(Vector3Int floatingPoint) => floatingPoint + origin;
    public static Vector3Double FakeToReal(Vector3 floatingPoint) => new Vector3Double((double)floatingPoint.x + originFloats.x, (double)floatingPoint.y + originFloats.y, (double)floatingPoint.z + originFloats.z);
    // Apparently it doesn't result in horrible imprecisions like this does
    public static Vector3Int RealToFake(Vector3Int worldPoint) => worldPoint - origin;
    public static Vector3 RealToFake(Vector3Double worldPoint) => (worldPoint - originFloats).ToVector3;
    public static Vector3 RealToFake(Vector3 worldPoint) => new Vector3(worldPoint.x - originFloats.x, worldPoint.y - originFloats.y, worldPoint.z - originFloats.z);
    /// <summary>
    /// Snaps each axis to a multiple of 16 so the leftover lies in (0, 16]: x = 35 gives origin 32,
    /// x = −5 gives −16, and x = 16 gives 0 with leftover 16. Unlike ShiftOrigin, it raises no
    /// event and does not notify the world.
    /// </summary>
    public static void SetOriginTo(Vector3 position)
    {
        origin = Vector3Int.zero;
        // Not the way Unity does it, but should be as precise.
        while (position.x >= 0x10)
        {
            origin.x += 0x10;
            position.x -= 0x10;
        }
        while (position.x <= 0)
        {
            origin.x -= 0x10;
            position.x += 0x10;
        }
        while (position.y >= 0x10)
        {
            origin.y += 0x10;
            position.y -= 0x10;
        }
        while (position.y <= 0)
        {
            origin.y -= 0x10;
            position.y += 0x10;
        }
        while (position.z >= 0x10)
        {
            origin.z += 0x10;
            position.z -= 0x10;
        }
        while (position.z <= 0)
        {
            origin.z -= 0x10;
            position.z += 0x10;
        }
        originFloats = origin.Vector;
        Log.Write("[Floating Origin] Set origin to {0}", origin);
    }
    /// <summary>
    /// Subscribers receive the shift before the world is told about the new origin.
    /// </summary>
    public static void ShiftOrigin(Vector3Int shift)
    {
        origin += shift;
        originFloats = origin.Vector;
        if(OnOriginShift != null)
            OnOriginShift(shift);
        if(Data.World != null)
            Data.World.OnNewOrigin();
    }

    public static event Action<Vector3Int> OnOriginShift;
}
