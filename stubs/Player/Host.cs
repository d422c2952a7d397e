// Stand-in for the engine's player: starts the first scene and runs the scripts' frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
	/// <summary>
	/// The player loop, callable in-process. The game reads its command-line arguments through
	/// Environment.GetCommandLineArgs(), so they are the arguments of the process that runs the
	/// Player.
	/// </summary>
	public static class Host
	{
		public const string FirstScene = "SceneManagement";

		static bool started;
		static bool quitCalled;

		public static bool Started
		{
			get { return started; }
		}

		public static bool QuitRequested
		{
			get { return EngineHost.QuitRequested; }
		}

		/// <summary>
		/// Hooks the scene table into the engine and loads the first scene; its scripts start on
		/// the first Frame. A second call does nothing.
		/// </summary>
		public static void Start()
		{
			if (started)
			{
				return;
			}
			started = true;
			EngineHost.SceneLoader = SceneTable.Load;
			EngineHost.ResourceLoader = SceneTable.LoadResource;
			SceneManager.LoadScene(FirstScene);
		}

		/// <summary>
		/// One frame: Start for scripts that have not started, then Update, FixedUpdate and
		/// LateUpdate on the running ones, then the end-of-frame destruction.
		/// </summary>
		public static void Frame()
		{
			EngineHost.BeginFrame();
			List<MonoBehaviour> live = EngineHost.LiveBehaviours();
			foreach (MonoBehaviour behaviour in live)
			{
				if (!EngineHost.HasStarted(behaviour) && EngineHost.IsRunning(behaviour))
				{
					EngineHost.MarkStarted(behaviour);
					EngineHost.CallMessage(behaviour, "Start");
				}
			}
			Send(live, "Update");
			Send(live, "FixedUpdate");
			Send(live, "LateUpdate");
			EngineHost.ProcessDestroyed();
		}

		static void Send(List<MonoBehaviour> live, string message)
		{
			foreach (MonoBehaviour behaviour in live)
			{
				if (EngineHost.HasStarted(behaviour) && EngineHost.IsRunning(behaviour))
				{
					EngineHost.CallMessage(behaviour, message);
				}
			}
		}

		/// <summary>
		/// What the engine does when the program closes: OnApplicationQuit on every live script,
		/// once.
		/// </summary>
		public static void Quit()
		{
			if (quitCalled)
			{
				return;
			}
			quitCalled = true;
			foreach (MonoBehaviour behaviour in EngineHost.LiveBehaviours())
			{
				EngineHost.CallMessage(behaviour, "OnApplicationQuit");
			}
		}

		/// <summary>
		/// Runs one typed command and returns what it prints.
		/// </summary>
		public static string Command(string line)
		{
			return Commands.Run(line);
		}
	}
}
