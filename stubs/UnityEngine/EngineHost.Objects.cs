// Stand-in for the engine host's object bookkeeping: live scripts, their messages, end-of-frame destruction, scenes and pointer events.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<string> loadedScenes = new List<string>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static bool anyDestroyed;

		public static Action<string, LoadSceneMode> SceneLoader;
		public static Action<string> SceneUnloader;
		public static Func<string, Type, Object> ResourceLoader;

		public static string ActiveScene { get; set; }
		public static string LoadingScene { get; set; }

		public static IReadOnlyList<string> LoadedScenes
		{
			get { return loadedScenes; }
		}

		public static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (!behaviour.m_Destroyed && !behaviour.m_GameObject.Root.m_IsAsset)
				{
					live.Add(behaviour);
				}
			}
			return live;
		}

		public static string SceneOf(GameObject go)
		{
			return go.Root.m_Scene;
		}

		public static bool IsRunning(Behaviour behaviour)
		{
			return behaviour && behaviour.m_Enabled && behaviour.m_GameObject.activeInHierarchy;
		}

		public static bool HasStarted(MonoBehaviour behaviour)
		{
			return behaviour.m_Started;
		}

		public static void MarkStarted(MonoBehaviour behaviour)
		{
			behaviour.m_Started = true;
		}

		public static bool CallMessage(MonoBehaviour target, string methodName)
		{
			MethodInfo method = FindMessage(target.GetType(), methodName);
			if (method == null)
			{
				return false;
			}
			try
			{
				// The return value is dropped, so a message written as an IEnumerator never runs
				// its body here, unlike Unity, which starts such a Start as a coroutine.
				method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
			return true;
		}

		static MethodInfo FindMessage(Type type, string methodName)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, methodName);
			MethodInfo method;
			if (messages.TryGetValue(key, out method))
			{
				return method;
			}
			for (Type declaring = type; declaring != null && declaring != typeof(MonoBehaviour); declaring = declaring.BaseType)
			{
				method = declaring.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null)
				{
					break;
				}
			}
			messages[key] = method;
			return method;
		}

		public static GameObject NewAsset(string name)
		{
			GameObject asset = new GameObject(name);
			asset.m_IsAsset = true;
			asset.m_Scene = null;
			return asset;
		}

		internal static void Awaken(MonoBehaviour behaviour)
		{
			if (!behaviour.m_Awoken)
			{
				behaviour.m_Awoken = true;
				CallMessage(behaviour, "Awake");
			}
			if (behaviour.m_Enabled && !behaviour.m_Running && !behaviour.m_Destroyed && behaviour.m_GameObject.activeInHierarchy)
			{
				behaviour.m_Running = true;
				CallMessage(behaviour, "OnEnable");
			}
		}

		internal static void Disable(MonoBehaviour behaviour)
		{
			if (behaviour.m_Running)
			{
				behaviour.m_Running = false;
				CallMessage(behaviour, "OnDisable");
			}
		}

		internal static void Activate(GameObject go)
		{
			foreach (Component component in go.m_Components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if ((object)behaviour != null && !behaviour.m_Destroyed && go.activeInHierarchy)
				{
					Awaken(behaviour);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.m_GameObject.activeInHierarchy)
				{
					Activate(child.m_GameObject);
				}
			}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component component in go.m_Components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if ((object)behaviour != null)
				{
					Disable(behaviour);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
				{
					Deactivate(child.m_GameObject);
				}
			}
		}

		public static void ProcessDestroyed()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] pending = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object obj in pending)
				{
					DestroyNow(obj);
				}
			}
			if (anyDestroyed)
			{
				anyDestroyed = false;
				gameObjects.RemoveAll(go => go.m_Destroyed);
				behaviours.RemoveAll(behaviour => behaviour.m_Destroyed);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
			{
				return;
			}
			anyDestroyed = true;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				List<GameObject> hierarchy = new List<GameObject>();
				CollectHierarchy(go, hierarchy);
				foreach (GameObject member in hierarchy)
				{
					foreach (Component component in member.m_Components.ToArray())
					{
						MonoBehaviour behaviour = component as MonoBehaviour;
						if ((object)behaviour != null)
						{
							Disable(behaviour);
						}
					}
				}
				foreach (GameObject member in hierarchy)
				{
					foreach (Component component in member.m_Components.ToArray())
					{
						MonoBehaviour behaviour = component as MonoBehaviour;
						if ((object)behaviour != null && behaviour.m_Awoken && !behaviour.m_Destroyed)
						{
							CallMessage(behaviour, "OnDestroy");
						}
					}
				}
				Transform parent = go.m_Transform.m_Parent;
				if ((object)parent != null)
				{
					parent.m_Children.Remove(go.m_Transform);
					go.m_Transform.m_Parent = null;
				}
				foreach (GameObject member in hierarchy)
				{
					foreach (Component component in member.m_Components)
					{
						component.m_Destroyed = true;
					}
					member.m_Destroyed = true;
				}
				return;
			}
			Component destroyed = obj as Component;
			if ((object)destroyed != null)
			{
				// A Transform is left in place and nothing is logged; Unity also refuses to
				// destroy a Transform but logs an error.
				if (destroyed is Transform)
				{
					return;
				}
				MonoBehaviour behaviour = destroyed as MonoBehaviour;
				if ((object)behaviour != null)
				{
					Disable(behaviour);
					if (behaviour.m_Awoken)
					{
						CallMessage(behaviour, "OnDestroy");
					}
				}
				destroyed.m_GameObject.m_Components.Remove(destroyed);
			}
			obj.m_Destroyed = true;
		}

		static void CollectHierarchy(GameObject go, List<GameObject> hierarchy)
		{
			hierarchy.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
			{
				CollectHierarchy(child.m_GameObject, hierarchy);
			}
		}

		internal static string FindLoadedScene(string sceneName)
		{
			foreach (string loaded in loadedScenes)
			{
				if (loaded == sceneName || loaded.EndsWith("/" + sceneName))
				{
					return loaded;
				}
			}
			return null;
		}

		internal static void DestroyScene(string sceneName)
		{
			foreach (GameObject go in gameObjects)
			{
				if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && go.m_Scene != null && (sceneName == null || go.m_Scene == sceneName))
				{
					Object.Destroy(go);
				}
			}
		}

		public static void SendPointerClick(GameObject target, PointerEventData.InputButton button)
		{
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			eventData.button = button;
			for (Transform transform = target.m_Transform; (object)transform != null; transform = transform.m_Parent)
			{
				List<IPointerClickHandler> handlers = Handlers<IPointerClickHandler>(transform.m_GameObject);
				if (handlers.Count > 0)
				{
					foreach (IPointerClickHandler handler in handlers)
					{
						handler.OnPointerClick(eventData);
					}
					return;
				}
			}
		}

		public static void SendPointerEnter(GameObject target)
		{
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			// Every active ancestor up to the root gets the event on each call, while Unity's
			// event system skips ancestors the pointer was already over.
			for (Transform transform = target.m_Transform; (object)transform != null; transform = transform.m_Parent)
			{
				foreach (IPointerEnterHandler handler in Handlers<IPointerEnterHandler>(transform.m_GameObject))
				{
					handler.OnPointerEnter(eventData);
				}
			}
		}

		public static void SendPointerExit(GameObject target)
		{
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			for (Transform transform = target.m_Transform; (object)transform != null; transform = transform.m_Parent)
			{
				foreach (IPointerExitHandler handler in Handlers<IPointerExitHandler>(transform.m_GameObject))
				{
					handler.OnPointerExit(eventData);
				}
			}
		}

		static List<T> Handlers<T>(GameObject go) where T : class
		{
			List<T> handlers = new List<T>();
			if (!go.activeInHierarchy)
			{
				return handlers;
			}
			foreach (Component component in go.m_Components)
			{
				T handler = component as T;
				Behaviour behaviour = component as Behaviour;
				if (handler != null && ((object)behaviour == null || behaviour.m_Enabled))
				{
					handlers.Add(handler);
				}
			}
			return handlers;
		}
	}
}
