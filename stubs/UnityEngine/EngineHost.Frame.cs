// Stand-in for the engine host's frame loop and input devices, driven by the Player.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		static readonly object inputLock = new object();
		static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> hostAxes = new Dictionary<string, float>();
		static Vector3 hostMousePosition;

		public static bool QuitRequested { get; internal set; }

		public static void BeginFrame()
		{
			Time.Advance();
			lock (inputLock)
			{
				Input.NextFrame(heldKeys, pressedKeys, hostAxes, hostMousePosition);
				pressedKeys.Clear();
				foreach (string axisName in new List<string>(hostAxes.Keys))
				{
					if (axisName.StartsWith("Mouse "))
					{
						hostAxes.Remove(axisName);
					}
				}
			}
		}

		public static void HoldKey(KeyCode key)
		{
			lock (inputLock)
			{
				heldKeys.Add(key);
			}
		}

		public static void ReleaseKey(KeyCode key)
		{
			lock (inputLock)
			{
				heldKeys.Remove(key);
			}
		}

		public static void PressKey(KeyCode key)
		{
			lock (inputLock)
			{
				pressedKeys.Add(key);
			}
		}

		public static void SetAxis(string axisName, float value)
		{
			lock (inputLock)
			{
				hostAxes[axisName] = value;
			}
		}

		public static void SetMousePosition(Vector3 position)
		{
			lock (inputLock)
			{
				hostMousePosition = position;
			}
		}
	}
}
