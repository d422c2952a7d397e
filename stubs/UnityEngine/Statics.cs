// Stand-in for the engine's static services: math, random, time, input, cursor, application, screen, debug and settings.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / Math.PI);

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static int Abs(int value)
		{
			return Math.Abs(value);
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		public static float Exp(float power)
		{
			return (float)Math.Exp(power);
		}

		public static int FloorToInt(float f)
		{
			return (int)Math.Floor(f);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static float Pow(float f, float p)
		{
			return (float)Math.Pow(f, p);
		}

		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}

		public static float Sign(float f)
		{
			return f >= 0f ? 1f : -1f;
		}

		public static float Sqrt(float f)
		{
			return (float)Math.Sqrt(f);
		}
	}

	public static class Random
	{
		/// <summary>
		/// NextDouble stays below 1, so max itself is never returned, while Unity's float Range can
		/// return max.
		/// </summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * (float)System.Random.Shared.NextDouble();
		}

		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return System.Random.Shared.Next(min, max);
			}
			if (min == max)
			{
				return min;
			}
			return min - System.Random.Shared.Next(0, min - max);
		}
	}

	public static class Time
	{
		const double maximumDeltaTime = 1.0 / 3.0;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double frameStart;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance()
		{
			double now = clock.Elapsed.TotalSeconds;
			double delta = now - frameStart;
			frameStart = now;
			unscaledDeltaTime = (float)delta;
			deltaTime = (float)Math.Min(delta, maximumDeltaTime);
			time += deltaTime;
			frameCount++;
			renderedFrameCount++;
		}
	}

	public static class Input
	{
		static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysDownThisFrame = new HashSet<KeyCode>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static bool anyKey
		{
			get { return keysDown.Count > 0; }
		}

		public static Vector3 mousePosition { get; private set; }

		/// <summary>
		/// An axis name the host never sent gives 0 here; Unity throws for an axis not set up in
		/// its input manager.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			float value;
			axes.TryGetValue(axisName, out value);
			return value;
		}

		/// <summary>
		/// Gives the same value as GetAxis, where Unity applies smoothing to GetAxis only.
		/// </summary>
		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		public static bool GetKey(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDownThisFrame.Contains(key);
		}

		internal static void NextFrame(HashSet<KeyCode> held, HashSet<KeyCode> pressed, Dictionary<string, float> hostAxes, Vector3 hostMousePosition)
		{
			HashSet<KeyCode> previous = keysDown;
			keysDown = new HashSet<KeyCode>(held);
			keysDown.UnionWith(pressed);
			keysDownThisFrame = new HashSet<KeyCode>(pressed);
			foreach (KeyCode key in held)
			{
				if (!previous.Contains(key))
				{
					keysDownThisFrame.Add(key);
				}
			}
			axes = new Dictionary<string, float>(hostAxes);
			mousePosition = hostMousePosition;
		}
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public static class Application
	{
		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
				{
					return RuntimePlatform.WindowsPlayer;
				}
				if (OperatingSystem.IsMacOS())
				{
					return RuntimePlatform.OSXPlayer;
				}
				return RuntimePlatform.LinuxPlayer;
			}
		}

		/// <summary>
		/// Always true, while Unity reports whether the player window has focus.
		/// </summary>
		public static bool isFocused
		{
			get { return true; }
		}

		public static void Quit()
		{
			EngineHost.QuitRequested = true;
		}

		/// <summary>
		/// Only prints the URL; Unity opens it in the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
		}

		/// <summary>
		/// Writes an all-black PNG the size of Screen times superSize, where Unity saves the
		/// rendered frame.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int scale = Math.Max(1, superSize);
			int width = Screen.width * scale;
			int height = Screen.height * scale;
			using (FileStream stream = File.Create(filename))
			{
				new ImageWriter().WritePng(new byte[width * height * 3], width, height, ColorComponents.RedGreenBlue, stream);
			}
		}
	}

	public static class Screen
	{
		static readonly Resolution[] commonResolutions = new Resolution[]
		{
			new Resolution { width = 1024, height = 768 },
			new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1280, height = 1024 },
			new Resolution { width = 1366, height = 768 },
			new Resolution { width = 1600, height = 900 },
			new Resolution { width = 1920, height = 1080 }
		};

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;

		public static Resolution[] resolutions
		{
			get { return (Resolution[])commonResolutions.Clone(); }
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public class Display
	{
		public static Display main { get; } = new Display();

		/// <summary>
		/// Fixed at 1920 by 1080, whereas Unity reports the monitor's native resolution.
		/// </summary>
		public int systemWidth
		{
			get { return 1920; }
		}

		public int systemHeight
		{
			get { return 1080; }
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}
	}

	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1
	}

	public static class QualitySettings
	{
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static int shadowCascades { get; set; } = 4;
		public static float shadowCascade2Split { get; set; } = 1f / 3f;
		public static Vector3 shadowCascade4Split { get; set; } = new Vector3(0.06666667f, 0.2f, 0.46666667f);
		public static float shadowDistance { get; set; } = 150f;
		public static int vSyncCount { get; set; } = 1;
	}

	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
	}

	public static class SystemInfo
	{
		public static Rendering.GraphicsDeviceType graphicsDeviceType
		{
			get { return Rendering.GraphicsDeviceType.Null; }
		}
	}

	public enum ForceMode
	{
		VelocityChange = 2,
		Acceleration = 5
	}

	public static class Physics
	{
		/// <summary>
		/// Never hits and returns an empty hit; Unity casts against the scene's colliders.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}

	public static class ColorUtility
	{
		static readonly Dictionary<string, string> namedColors = new Dictionary<string, string>
		{
			{ "red", "ff0000" }, { "cyan", "00ffff" }, { "blue", "0000ff" }, { "darkblue", "0000a0" },
			{ "lightblue", "add8e6" }, { "purple", "800080" }, { "yellow", "ffff00" }, { "lime", "00ff00" },
			{ "fuchsia", "ff00ff" }, { "white", "ffffff" }, { "silver", "c0c0c0" }, { "grey", "808080" },
			{ "black", "000000" }, { "orange", "ffa500" }, { "brown", "a52a2a" }, { "maroon", "800000" },
			{ "green", "008000" }, { "olive", "808000" }, { "navy", "000080" }, { "teal", "008080" },
			{ "aqua", "00ffff" }, { "magenta", "ff00ff" }
		};

		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color();
			if (string.IsNullOrEmpty(htmlString))
			{
				return false;
			}
			string hex;
			if (htmlString[0] == '#')
			{
				hex = htmlString.Substring(1);
			}
			else if (!namedColors.TryGetValue(htmlString.ToLowerInvariant(), out hex))
			{
				return false;
			}
			if (hex.Length == 3 || hex.Length == 4)
			{
				string expanded = "";
				foreach (char c in hex)
				{
					expanded += new string(c, 2);
				}
				hex = expanded;
			}
			if (hex.Length != 6 && hex.Length != 8)
			{
				return false;
			}
			uint value;
			if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
			{
				return false;
			}
			if (hex.Length == 6)
			{
				value = (value << 8) | 0xff;
			}
			color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			return true;
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		Null = 4,
		OpenGLCore = 17,
		Vulkan = 21
	}
}
