// Stand-in for the sky asset's main component: it keeps its parameters and the sun light, and draws no sky.
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class TOD_Sky : MonoBehaviour
{
	public static TOD_Sky Instance { get; private set; }

	public TOD_Components Components = new TOD_Components();
	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
	public TOD_DayParameters Day = new TOD_DayParameters();
	public TOD_NightParameters Night = new TOD_NightParameters();
	public TOD_ReflectionParameters Reflection = new TOD_ReflectionParameters();

	public bool IsDay
	{
		// Day here is a fixed span from hour 6 up to 18, whereas the sky asset judges day from the
		// sun's position.
		get { return Cycle.Hour >= 6f && Cycle.Hour < 18f; }
	}

	private void Awake()
	{
		Instance = this;
		Components.LightSource = new GameObject("Light").AddComponent<Light>();
		Components.LightSource.transform.SetParent(transform);
	}
}

[Serializable]
public class TOD_Components
{
	public Light LightSource;
}

[Serializable]
public class TOD_CycleParameters
{
	public float Hour = 12f;

	private long ticks;

	public long Ticks
	{
		get { return ticks; }
		set
		{
			ticks = value;
			Hour = (float)(value % TimeSpan.TicksPerDay) / TimeSpan.TicksPerHour;
		}
	}
}

[Serializable]
public class TOD_DayParameters
{
	public float LightIntensity = 1f;
	public float AmbientMultiplier = 1f;
}

[Serializable]
public class TOD_NightParameters
{
	public float LightIntensity = 1f;
	public float AmbientMultiplier = 1f;
}

[Serializable]
public class TOD_ReflectionParameters
{
	public TOD_ReflectionType Mode = TOD_ReflectionType.None;
	public LayerMask CullingMask;
	public ReflectionProbeTimeSlicingMode TimeSlicing = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
	public float UpdateInterval = 1f;
}
