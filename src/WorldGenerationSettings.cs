/*
 * Holds static world-creation options; GetWorldName falls back to a timestamp when Name is null or
 * empty, and GetSeed draws a new random seed on every call.
 */
using System;

public static class WorldGenerationSettings
{
	public static int GetSeed()
	{
		return Welremex.Random.Next(0, Int32.MaxValue);
	}

	public static string GetWorldName()
	{
		return String.IsNullOrEmpty(Name) ? Welremex.Time.FullTimeStamp() : Name;
	}

	public static string Name;
	public static string InitialSettings;
	public static Boolean MonstersEnabled = true;
	public static Boolean MonstersDayTime = false;
	public static Boolean MonstersDoubled = false;
}
