// Stand-in for the engine's object model: objects, game objects, components, transforms and scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public enum PrimitiveType
	{
		Cube = 3
	}

	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// Holds only one required type, unlike Unity's attribute, which can also take a second and
		/// a third type.
		/// </summary>
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
	}

	public class Object
	{
		internal bool m_Destroyed;
		internal string m_Name = "";

		public string name
		{
			get
			{
				Component component = this as Component;
				if ((object)component != null && (object)component.m_GameObject != null)
				{
					return component.m_GameObject.m_Name;
				}
				return m_Name;
			}
			set
			{
				Component component = this as Component;
				if ((object)component != null && (object)component.m_GameObject != null)
				{
					component.m_GameObject.m_Name = value;
					return;
				}
				m_Name = value;
			}
		}

		public HideFlags hideFlags { get; set; }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x.m_Destroyed;
			bool yNull = (object)y == null || y.m_Destroyed;
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return (object)exists != null && !exists.m_Destroyed;
		}

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if ((object)otherObject == null && other != null)
			{
				return false;
			}
			return this == otherObject;
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		public static void Destroy(Object obj)
		{
			if ((object)obj == null)
			{
				return;
			}
			EngineHost.pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj == null)
			{
				return;
			}
			EngineHost.DestroyNow(obj);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			// Only components of active game objects are searched, so a GameObject or
			// ScriptableObject type is never found here, unlike Unity, which searches all loaded
			// objects of the type.
			foreach (GameObject go in EngineHost.gameObjects)
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component component in go.m_Components)
				{
					T found = component as T;
					if ((object)found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Clone(original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Clone(original, parent, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Clone(original, null, true, position, rotation);
		}

		static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
		{
			if ((object)original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject originalRoot = original as GameObject;
			Component originalComponent = original as Component;
			if ((object)originalComponent != null)
			{
				originalRoot = originalComponent.m_GameObject;
			}
			if ((object)originalRoot == null)
			{
				Object copy = (Object)NewInstance(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.m_Name = original.m_Name + "(Clone)";
				copy.hideFlags = original.hideFlags;
				return (T)copy;
			}

			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneHierarchy(originalRoot, map, pairs);
			root.m_Name = originalRoot.m_Name + "(Clone)";
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				CopyFields(pair.Key, pair.Value, map);
			}
			Transform rootTransform = root.m_Transform;
			if ((object)parent != null)
			{
				rootTransform.SetParent(parent, false);
			}
			if (placed)
			{
				rootTransform.SetPositionAndRotation(position, rotation);
			}
			else if ((object)parent == null)
			{
				rootTransform.SetPositionAndRotation(originalRoot.m_Transform.position, originalRoot.m_Transform.rotation);
			}
			root.SetActive(originalRoot.m_ActiveSelf);
			return (T)map[original];
		}

		static GameObject CloneHierarchy(GameObject original, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(original.m_Name);
			copy.m_ActiveSelf = false;
			copy.layer = original.layer;
			if (original.m_Transform is RectTransform)
			{
				copy.UseRectTransform();
			}
			map[original] = copy;
			map[original.m_Transform] = copy.m_Transform;
			pairs.Add(new KeyValuePair<Component, Component>(original.m_Transform, copy.m_Transform));
			copy.m_Transform.m_LocalPosition = original.m_Transform.m_LocalPosition;
			copy.m_Transform.m_LocalRotation = original.m_Transform.m_LocalRotation;
			copy.m_Transform.m_LocalScale = original.m_Transform.m_LocalScale;
			foreach (Component component in original.m_Components)
			{
				if (component is Transform)
				{
					continue;
				}
				Component componentCopy = copy.NewComponent(component.GetType());
				Behaviour behaviour = component as Behaviour;
				if ((object)behaviour != null)
				{
					((Behaviour)componentCopy).m_Enabled = behaviour.m_Enabled;
				}
				map[component] = componentCopy;
				pairs.Add(new KeyValuePair<Component, Component>(component, componentCopy));
			}
			foreach (Transform child in original.m_Transform.m_Children)
			{
				GameObject childCopy = CloneHierarchy(child.m_GameObject, map, pairs);
				childCopy.m_Transform.SetParent(copy.m_Transform, false);
				childCopy.m_ActiveSelf = child.m_GameObject.m_ActiveSelf;
			}
			return copy;
		}

		static bool IsCoreType(Type type)
		{
			return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)
				|| type == typeof(Transform) || type == typeof(GameObject) || type == typeof(ScriptableObject);
		}

		static bool IsEngineType(Type type)
		{
			return type.Assembly == typeof(Object).Assembly;
		}

		internal static bool IsSerializedField(FieldInfo field)
		{
			return (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializedType(field.FieldType);
		}

		static bool IsSerializedType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && IsSerializedType(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializedType(type.GetGenericArguments()[0]);
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
				|| typeof(Events.UnityEventBase).IsAssignableFrom(type) || (type.IsValueType && IsEngineType(type)))
			{
				return true;
			}
			if (type.IsGenericType || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type))
			{
				return false;
			}
			return type.IsDefined(typeof(SerializableAttribute), false) && (type.Namespace == null || !type.Namespace.StartsWith("System"));
		}

		internal static object NewInstance(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(type, true);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			for (Type type = source.GetType(); type != null && !IsCoreType(type); type = type.BaseType)
			{
				bool engine = IsEngineType(type);
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine ? field.IsDefined(typeof(NonSerializedAttribute), false) : !IsSerializedField(field))
					{
						continue;
					}
					field.SetValue(target, CloneValue(field.GetValue(source), map));
				}
			}
		}

		static object CloneValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
			{
				return null;
			}
			Object obj = value as Object;
			if ((object)obj != null)
			{
				object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			if (type.IsValueType || value is string || value is Delegate)
			{
				return value;
			}
			object done;
			if (map.TryGetValue(value, out done))
			{
				return done;
			}
			if (value is Events.UnityEventBase)
			{
				// Gives a new empty event, unlike Unity's Instantiate, which copies the persistent
				// listeners set up on the original event.
				return Activator.CreateInstance(type);
			}
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
				{
					return array.Clone();
				}
				Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					arrayCopy.SetValue(CloneValue(array.GetValue(i), map), i);
				}
				return arrayCopy;
			}
			if (type.IsGenericType)
			{
				Type definition = type.GetGenericTypeDefinition();
				if (definition == typeof(List<>))
				{
					IList listCopy = (IList)Activator.CreateInstance(type);
					foreach (object item in (IList)value)
					{
						listCopy.Add(CloneValue(item, map));
					}
					return listCopy;
				}
				if (definition == typeof(Dictionary<,>) || definition == typeof(HashSet<>))
				{
					return Activator.CreateInstance(type, value);
				}
			}
			if (IsEngineType(type) || IsSerializedType(type))
			{
				object copy = NewInstance(type);
				map[value] = copy;
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}

		internal static void InitSerializedFields(Component component)
		{
			for (Type type = component.GetType(); type != null && !IsCoreType(type); type = type.BaseType)
			{
				if (IsEngineType(type))
				{
					continue;
				}
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerializedField(field) || field.GetValue(component) != null)
					{
						continue;
					}
					Type fieldType = field.FieldType;
					if (fieldType == typeof(string))
					{
						field.SetValue(component, "");
					}
					else if (fieldType.IsArray)
					{
						field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
					}
					else if (!fieldType.IsValueType && !fieldType.IsAbstract && !typeof(Object).IsAssignableFrom(fieldType))
					{
						field.SetValue(component, NewInstance(fieldType));
					}
				}
			}
		}
	}

	public class ScriptableObject : Object
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public sealed class GameObject : Object
	{
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal string m_Scene;
		internal Transform m_Transform;
		internal readonly List<Component> m_Components = new List<Component>();

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			m_Name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			m_Scene = EngineHost.LoadingScene ?? EngineHost.ActiveScene;
			EngineHost.gameObjects.Add(this);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		/// <summary>
		/// Any integer is accepted here, unlike Unity, which rejects a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf)
				{
					return false;
				}
				Transform parent = m_Transform.m_Parent;
				return (object)parent == null ? !m_IsAsset : parent.m_GameObject.activeInHierarchy;
			}
		}

		internal GameObject Root
		{
			get
			{
				Transform transform = m_Transform;
				while ((object)transform.m_Parent != null)
				{
					transform = transform.m_Parent;
				}
				return transform.m_GameObject;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			bool isActive = activeInHierarchy;
			if (wasActive != isActive)
			{
				if (isActive)
				{
					EngineHost.Activate(this);
				}
				else
				{
					EngineHost.Deactivate(this);
				}
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform))
				{
					UseRectTransform();
				}
				return m_Transform;
			}
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (required.m_Type0 == typeof(RectTransform))
				{
					UseRectTransform();
				}
				else if ((object)GetComponent(required.m_Type0) == null)
				{
					AddComponent(required.m_Type0);
				}
			}
			Component component = NewComponent(componentType);
			InitSerializedFields(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if ((object)behaviour != null && activeInHierarchy)
			{
				EngineHost.Awaken(behaviour);
			}
			return component;
		}

		internal Component NewComponent(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType);
			component.m_GameObject = this;
			m_Components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if ((object)behaviour != null)
			{
				EngineHost.behaviours.Add(behaviour);
			}
			return component;
		}

		internal void UseRectTransform()
		{
			Transform old = m_Transform;
			if (old is RectTransform)
			{
				return;
			}
			RectTransform rect = new RectTransform();
			rect.m_GameObject = this;
			rect.m_LocalPosition = old.m_LocalPosition;
			rect.m_LocalRotation = old.m_LocalRotation;
			rect.m_LocalScale = old.m_LocalScale;
			rect.m_Parent = old.m_Parent;
			if ((object)old.m_Parent != null)
			{
				List<Transform> siblings = old.m_Parent.m_Children;
				siblings[siblings.IndexOf(old)] = rect;
			}
			rect.m_Children.AddRange(old.m_Children);
			foreach (Transform child in rect.m_Children)
			{
				child.m_Parent = rect;
			}
			m_Components[m_Components.IndexOf(old)] = rect;
			m_Transform = rect;
			old.m_Destroyed = true;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component component in m_Components)
			{
				if (type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in m_Components)
			{
				if (component is T)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive, false);
			return found.ToArray();
		}

		/// <summary>
		/// As the engine documents it: the object searched from is always searched, and below it
		/// only the children that are active themselves, unless inactive ones are included.
		/// </summary>
		bool CollectInChildren<T>(List<T> found, bool includeInactive, bool firstOnly)
		{
			foreach (Component component in m_Components)
			{
				if (component is T)
				{
					found.Add((T)(object)component);
					if (firstOnly)
					{
						return true;
					}
				}
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				if ((includeInactive || child.m_GameObject.activeSelf) && child.m_GameObject.CollectInChildren(found, includeInactive, firstOnly))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches the whole name only, unlike Unity, which reads a name containing '/' as a path
		/// through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.gameObjects)
			{
				if (!go.m_Destroyed && go.m_Name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			// The type argument is ignored and a cube is always built, unlike Unity, which builds
			// the primitive that was asked for.
			GameObject go = new GameObject("Cube");
			Vector3[] vertices = new Vector3[24];
			int[] triangles = new int[36];
			Vector3[] normals = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
			for (int face = 0; face < 6; face++)
			{
				Vector3 n = normals[face];
				Vector3 u = new Vector3(n.y, n.z, n.x);
				Vector3 v = new Vector3(n.z, n.x, n.y);
				vertices[face * 4] = (n - u - v) * 0.5f;
				vertices[face * 4 + 1] = (n - u + v) * 0.5f;
				vertices[face * 4 + 2] = (n + u + v) * 0.5f;
				vertices[face * 4 + 3] = (n + u - v) * 0.5f;
				bool flip = n.x + n.y + n.z < 0f;
				triangles[face * 6] = face * 4;
				triangles[face * 6 + 1] = face * 4 + (flip ? 2 : 1);
				triangles[face * 6 + 2] = face * 4 + (flip ? 1 : 2);
				triangles[face * 6 + 3] = face * 4;
				triangles[face * 6 + 4] = face * 4 + (flip ? 3 : 2);
				triangles[face * 6 + 5] = face * 4 + (flip ? 2 : 3);
			}
			Mesh mesh = new Mesh();
			mesh.name = "Cube";
			mesh.vertices = vertices;
			mesh.triangles = triangles;
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject.m_Transform; }
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Transform : Component
	{
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws ArgumentOutOfRangeException from the list here, unlike
			// Unity, which throws UnityException.
			return m_Children[index];
		}

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { m_LocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		internal Vector3 lossyScale
		{
			get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 inParent = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + m_LocalPosition;
			return (object)m_Parent == null ? inParent : m_Parent.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 inParent = (object)m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
			Vector3 local = Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition);
			return Divide(local, m_LocalScale);
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction != Vector3.zero)
			{
				rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent))
			{
				return;
			}
			GameObject go = m_GameObject;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = go.activeInHierarchy;
			if ((object)m_Parent != null)
			{
				go.m_Scene = go.Root.m_Scene;
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = parent;
			if ((object)parent != null)
			{
				parent.m_Children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				m_LocalScale = (object)parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
			}
			bool isActive = go.activeInHierarchy;
			if (wasActive != isActive)
			{
				if (isActive)
				{
					EngineHost.Activate(go);
				}
				else
				{
					EngineHost.Deactivate(go);
				}
			}
		}

		public void SetAsLastSibling()
		{
			if ((object)m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
				m_Parent.m_Children.Add(this);
			}
		}

		public void SetSiblingIndex(int index)
		{
			if ((object)m_Parent != null)
			{
				List<Transform> siblings = m_Parent.m_Children;
				siblings.Remove(this);
				siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
			}
		}
	}

	public sealed class RectTransform : Transform
	{
		/// <summary>
		/// This rect never changes here, unlike Unity, where it follows the anchors, pivot and
		/// size; it is the value Unity gives for the default 100 by 100 size with a centred pivot.
		/// </summary>
		Rect m_Rect = new Rect(-50f, -50f, 100f, 100f);

		internal RectTransform()
		{
		}

		public Vector2 anchoredPosition
		{
			// Read straight from the local position, unlike Unity, which measures it from the
			// anchor reference point, so the two agree only for some anchor layouts.
			get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
			set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
		}

		public Rect rect
		{
			get { return m_Rect; }
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				MonoBehaviour behaviour = this as MonoBehaviour;
				if ((object)behaviour == null || !m_GameObject.activeInHierarchy)
				{
					return;
				}
				if (value)
				{
					EngineHost.Awaken(behaviour);
				}
				else
				{
					EngineHost.Disable(behaviour);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Running;
		internal bool m_Started;
	}
}
