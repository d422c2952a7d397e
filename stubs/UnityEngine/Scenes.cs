// Stand-in for the engine's scene management and resource loading; the host creates each scene's objects.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal string m_Name;

		public string name
		{
			get { return m_Name; }
		}
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		/// <summary>
		/// Unlike Unity, where the scene loads on the next frame, the host's loader runs before
		/// this call returns.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				EngineHost.DestroyScene(null);
				EngineHost.loadedScenes.Clear();
				EngineHost.ActiveScene = sceneName;
			}
			EngineHost.loadedScenes.Add(sceneName);
			string previous = EngineHost.LoadingScene;
			EngineHost.LoadingScene = sceneName;
			try
			{
				if (EngineHost.SceneLoader != null)
				{
					EngineHost.SceneLoader(sceneName, mode);
				}
			}
			finally
			{
				EngineHost.LoadingScene = previous;
			}
		}

		public static void UnloadSceneAsync(string sceneName)
		{
			string loaded = EngineHost.FindLoadedScene(sceneName);
			if (loaded == null)
			{
				Debug.LogError("Scene to unload is invalid: " + sceneName);
				return;
			}
			EngineHost.loadedScenes.Remove(loaded);
			if (EngineHost.SceneUnloader != null)
			{
				EngineHost.SceneUnloader(loaded);
			}
			EngineHost.DestroyScene(loaded);
			if (EngineHost.ActiveScene == loaded)
			{
				EngineHost.ActiveScene = EngineHost.loadedScenes.Count > 0 ? EngineHost.loadedScenes[0] : null;
			}
		}

		public static Scene GetSceneByName(string name)
		{
			Scene scene = new Scene();
			scene.m_Name = EngineHost.FindLoadedScene(name);
			return scene;
		}

		public static void SetActiveScene(Scene scene)
		{
			if (scene.m_Name != null)
			{
				EngineHost.ActiveScene = scene.m_Name;
			}
		}
	}
}

namespace UnityEngine
{
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			return EngineHost.ResourceLoader == null ? null : EngineHost.ResourceLoader(path, typeof(T)) as T;
		}

		public static void UnloadUnusedAssets()
		{
		}
	}
}
