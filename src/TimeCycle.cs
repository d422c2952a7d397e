/*
 * Smooths the server's time of day. UpdateTime records the latest tick and keeps the previous one,
 * and each frame Update blends between the two by the seconds since that call and writes the
 * result into TOD_Sky. The shadow setters apply their value immediately when TOD_Sky exists;
 * otherwise they store it, and the next Update applies all three stored values.
 */
using Welremex;
using UnityEngine;

public class TimeCycle : MonoBehaviour
{
	public TimeCycle()
	{
	}

	private static long TicksNow = 0;


	private static float TimeSinceUpdate;

	private static Material activeSkybox;


	static bool ShouldUpdateSettings;
	static UnityEngine.Rendering.LightShadowResolution NewShadowResolution;
	static UnityEngine.LightShadows NewShadowsState;
	static float NewShadowBias = 0f;

	private static bool IsSun
	{
		get { return TOD_Sky.Instance.IsDay; }
	}

	public static void SetShadowResolution(UnityEngine.Rendering.LightShadowResolution shadowRes)
	{
		if (TOD_Sky.Instance == null)
		{
			ShouldUpdateSettings = true;
			NewShadowResolution = shadowRes;

		}
		else
		{
			TOD_Sky.Instance.Components.LightSource.shadowResolution = shadowRes;
		}
	}
	public static void SetShadows(UnityEngine.LightShadows state)
	{
		if (TOD_Sky.Instance == null)
		{
			ShouldUpdateSettings = true;
			NewShadowsState = state;
		}
		else
		{
			TOD_Sky.Instance.Components.LightSource.shadows = state;
		}
	}
	public static void SetShadowBias(float bias)
	{
		if (TOD_Sky.Instance == null)
		{
			ShouldUpdateSettings = true;
			NewShadowBias = bias;

		}
		else
		{
			TOD_Sky.Instance.Components.LightSource.shadowBias = bias;
		}
	}


	public static void UpdateTime(long ticks)
	{
		// On the first call both ticks become the same, so no blend runs up from zero.
		if (TicksPrevious == 0)
		{
			TicksPrevious = ticks;
		}
		else
		{
			// Later calls shift the last latest value into the previous slot.
			TicksPrevious = TicksNow;
		}
		TicksNow = ticks;

		// This ensures after a long break that the clients doesn't skip through a succession of days
		// or cause any weirdness if the system time of the client and server desync too much.
		if (TicksNow - TicksPrevious > 108000000000)
		{
			TicksPrevious = TicksNow;
		}

		// Restarts the blend at the previous tick.
		TimeSinceUpdate = 0;
	}

	private static long TicksPrevious;
	private const float MoonRise = 23f;

	private const float MoonSet = 4f;

	private const float MoonTop = 1.5f;

	private const float SunRise = 4f;

	private const float SunSet = 23f;

	private const float SunTop = 13.5f;

	private void Update()
	{
		// Unscaled time keeps the blend independent of Time.timeScale.
		TimeSinceUpdate += UnityEngine.Time.unscaledDeltaTime;

		if (ShouldUpdateSettings)
		{
			TOD_Sky.Instance.Components.LightSource.shadowResolution = NewShadowResolution;
			TOD_Sky.Instance.Components.LightSource.shadows = NewShadowsState;
			TOD_Sky.Instance.Components.LightSource.shadowBias = NewShadowBias;
			ShouldUpdateSettings = false;
		}

		// With previous 1000 and now 2000, a frame 0.25 s after UpdateTime writes 1250.
		var ticks = (long) Math.Lerp(TicksPrevious, TicksNow, TimeSinceUpdate);
		TOD_Sky.Instance.Cycle.Ticks = ticks;

		DebugStats.SetStat(DebugStats.NumberType.DayTime, TOD_Sky.Instance.Cycle.Hour);
	}
}
