// Stand-in for the engine's scene loading: builds a scene's objects from the Player's scene table and sets their serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
	/// <summary>
	/// One GameObject of a scene: its components, whether it starts active, which field of a
	/// script above it refers to it, and what its widget's value event calls.
	/// </summary>
	public sealed class Node
	{
		public readonly string Name;
		public readonly Type[] Components;
		public readonly List<Node> Children = new List<Node>();
		public readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();
		public bool Active = true;
		public bool IsAsset;
		public string[] Fields = new string[0];
		public string WireMethod;
		public string[] DropdownOptions;

		public Node(string name, Type[] components)
		{
			Name = name;
			Components = components;
		}

		/// <summary>Starts inactive.</summary>
		public Node Off()
		{
			Active = false;
			return this;
		}

		/// <summary>A prefab: an asset outside the scene, cloned by the scripts.</summary>
		public Node Asset()
		{
			IsAsset = true;
			return this;
		}

		/// <summary>The fields (of the nearest script above that has them) that refer to this object.</summary>
		public Node As(params string[] fields)
		{
			Fields = fields;
			return this;
		}

		/// <summary>The method (on this object or above) its widget's value event calls.</summary>
		public Node Wire(string method)
		{
			WireMethod = method;
			return this;
		}

		public Node Options(params string[] options)
		{
			DropdownOptions = options;
			return this;
		}

		/// <summary>A serialized value: a field or property of one of its components.</summary>
		public Node Set(string member, object value)
		{
			Values.Add(new KeyValuePair<string, object>(member, value));
			return this;
		}

		public Node With(params Node[] children)
		{
			Children.AddRange(children);
			return this;
		}
	}

	/// <summary>
	/// Builds nodes into GameObjects the way the engine loads a scene: every object is made and
	/// its fields set while the roots are inactive, then the roots are activated, which runs
	/// Awake and OnEnable.
	/// </summary>
	public sealed class SceneBuilder
	{
		const int MaxBlankDepth = 3;
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		sealed class Built
		{
			public Node Node;
			public GameObject GameObject;
			public Built Parent;
		}

		readonly List<Built> built = new List<Built>();
		readonly List<Component> components = new List<Component>();

		public List<GameObject> Build(IEnumerable<Node> roots)
		{
			List<Built> rootObjects = new List<Built>();
			foreach (Node root in roots)
			{
				rootObjects.Add(Make(root, null));
			}
			foreach (Built item in built.ToArray())
			{
				SetValues(item);
				Link(item);
			}
			foreach (Component component in components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if ((object)behaviour != null)
				{
					Fill(behaviour, 0);
				}
			}
			foreach (Built item in built)
			{
				Wire(item);
			}
			List<GameObject> result = new List<GameObject>();
			foreach (Built root in rootObjects)
			{
				if (!root.Node.IsAsset)
				{
					root.GameObject.SetActive(root.Node.Active);
				}
				result.Add(root.GameObject);
			}
			return result;
		}

		Built Make(Node node, Built parent)
		{
			GameObject go;
			if (node.IsAsset)
			{
				go = EngineHost.NewAsset(node.Name);
			}
			else
			{
				go = new GameObject(node.Name);
				if (parent == null)
				{
					go.SetActive(false);
				}
				else
				{
					go.transform.SetParent(parent.GameObject.transform, false);
					go.SetActive(node.Active);
				}
			}
			Built item = new Built { Node = node, GameObject = go, Parent = parent };
			built.Add(item);
			foreach (Type type in node.Components)
			{
				components.Add(go.AddComponent(type));
			}
			foreach (Node child in node.Children)
			{
				Make(child, item);
			}
			return item;
		}

		void SetValues(Built item)
		{
			foreach (KeyValuePair<string, object> value in item.Node.Values)
			{
				bool done = false;
				foreach (Component component in ComponentsOf(item.GameObject))
				{
					if (SetMember(component, value.Key, value.Value))
					{
						done = true;
						break;
					}
				}
				if (!done)
				{
					Debug.LogError("Scene table: no member " + value.Key + " on " + item.Node.Name);
				}
			}
			if (item.Node.DropdownOptions != null)
			{
				Dropdown dropdown = item.GameObject.GetComponent<Dropdown>();
				dropdown.ClearOptions();
				dropdown.AddOptions(new List<string>(item.Node.DropdownOptions));
			}
		}

		static bool SetMember(object target, string name, object value)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, InstanceFields);
				if (field != null)
				{
					field.SetValue(target, Commands.ConvertTo(value, field.FieldType));
					return true;
				}
				PropertyInfo property = type.GetProperty(name, InstanceFields);
				if (property != null && property.CanWrite)
				{
					property.SetValue(target, Commands.ConvertTo(value, property.PropertyType));
					return true;
				}
			}
			return false;
		}

		void Link(Built item)
		{
			foreach (string fieldName in item.Node.Fields)
			{
				bool linked = false;
				for (Built owner = item.Parent; owner != null && !linked; owner = owner.Parent)
				{
					foreach (Component component in ComponentsOf(owner.GameObject))
					{
						FieldInfo field = FindField(component.GetType(), fieldName);
						if (field == null)
						{
							continue;
						}
						AssignTo(component, field, item.GameObject);
						linked = true;
					}
				}
				if (!linked)
				{
					Debug.LogError("Scene table: no field " + fieldName + " above " + item.Node.Name);
				}
			}
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, InstanceFields);
				if (field != null)
				{
					return field;
				}
			}
			return null;
		}

		/// <summary>
		/// Sets the field to the object or the matching component on it; a list or array field
		/// gets it added.
		/// </summary>
		static void AssignTo(Component owner, FieldInfo field, GameObject target)
		{
			Type fieldType = field.FieldType;
			Type elementType = ElementType(fieldType);
			object value = ObjectAs(target, elementType ?? fieldType);
			if (elementType == null)
			{
				field.SetValue(owner, value);
			}
			else if (fieldType.IsArray)
			{
				Array old = (Array)field.GetValue(owner);
				int length = old == null ? 0 : old.Length;
				Array grown = Array.CreateInstance(elementType, length + 1);
				if (old != null)
				{
					Array.Copy(old, grown, length);
				}
				grown.SetValue(value, length);
				field.SetValue(owner, grown);
			}
			else
			{
				IList list = (IList)field.GetValue(owner);
				if (list == null)
				{
					list = (IList)Activator.CreateInstance(fieldType);
					field.SetValue(owner, list);
				}
				list.Add(value);
			}
		}

		static Type ElementType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetElementType();
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return type.GetGenericArguments()[0];
			}
			return null;
		}

		static object ObjectAs(GameObject go, Type type)
		{
			if (type == typeof(GameObject))
			{
				return go;
			}
			if (type == typeof(RectTransform))
			{
				go.AddComponent<RectTransform>();
			}
			return Commands.FindComponent(go, type);
		}

		internal static List<Component> ComponentsOf(GameObject go)
		{
			List<Component> list = new List<Component>();
			foreach (Component component in go.GetComponentsInChildren<Component>(true))
			{
				if (component.gameObject == go)
				{
					list.Add(component);
				}
			}
			return list;
		}

		/// <summary>
		/// Gives every serialized field of an engine object type that is still empty what the
		/// scene would have set: the scene's own script of that type, or a blank instance.
		/// </summary>
		void Fill(MonoBehaviour behaviour, int depth)
		{
			for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				if (IsWidgetOrCore(type))
				{
					continue;
				}
				foreach (FieldInfo field in type.GetFields(InstanceFields))
				{
					if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
					{
						continue;
					}
					if (!typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
					{
						continue;
					}
					if ((object)(field.GetValue(behaviour) as UnityEngine.Object) != null)
					{
						continue;
					}
					object value = SceneScript(field.FieldType) ?? Blank(field.FieldType, behaviour, field.Name, depth);
					if (value != null)
					{
						field.SetValue(behaviour, value);
					}
				}
			}
		}

		static bool IsWidgetOrCore(Type type)
		{
			if (type.Assembly != typeof(UnityEngine.Object).Assembly)
			{
				return false;
			}
			string space = type.Namespace ?? "";
			return space == "UnityEngine" || space == "UnityEngine.UI" || space == "UnityEngine.EventSystems";
		}

		internal static bool IsScript(Type type)
		{
			return typeof(MonoBehaviour).IsAssignableFrom(type) && !IsWidgetOrCore(type);
		}

		object SceneScript(Type type)
		{
			if (!IsScript(type))
			{
				return null;
			}
			foreach (Component component in components)
			{
				if (type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		/// <summary>
		/// A blank instance: a component on a new child object of the owner, a new child object,
		/// or an empty asset.
		/// </summary>
		object Blank(Type type, Component owner, string name, int depth)
		{
			if (type == typeof(GameObject))
			{
				return Child(owner, name);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject child = Child(owner, name);
				if (typeof(Transform).IsAssignableFrom(type))
				{
					if (type == typeof(RectTransform))
					{
						child.AddComponent<RectTransform>();
					}
					return child.transform;
				}
				Type concrete = Concrete(type);
				if (concrete.IsAbstract)
				{
					return null;
				}
				Component component = child.AddComponent(concrete);
				components.Add(component);
				MonoBehaviour behaviour = component as MonoBehaviour;
				if ((object)behaviour != null && depth < MaxBlankDepth)
				{
					Fill(behaviour, depth + 1);
				}
				return component;
			}
			UnityEngine.Object asset = BlankAsset(type, name);
			return asset;
		}

		static GameObject Child(Component owner, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(owner.transform, false);
			return child;
		}

		static Type Concrete(Type type)
		{
			if (type == typeof(Renderer))
			{
				return typeof(MeshRenderer);
			}
			if (type == typeof(Collider))
			{
				return typeof(BoxCollider);
			}
			if (type == typeof(Graphic) || type == typeof(MaskableGraphic))
			{
				return typeof(Image);
			}
			if (type == typeof(Selectable))
			{
				return typeof(Button);
			}
			if (type == typeof(LayoutGroup) || type == typeof(HorizontalOrVerticalLayoutGroup))
			{
				return typeof(VerticalLayoutGroup);
			}
			return type;
		}

		internal static UnityEngine.Object BlankAsset(Type type, string name)
		{
			UnityEngine.Object asset;
			if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				asset = new Texture2D(1, 1);
			}
			else if (type == typeof(RenderTexture))
			{
				asset = new RenderTexture(1, 1, 0);
			}
			else if (type == typeof(Texture3D))
			{
				asset = new Texture3D(1, 1, 1, TextureFormat.RGBA32, false);
			}
			else if (type == typeof(Texture2DArray))
			{
				asset = new Texture2DArray(1, 1, 1, TextureFormat.RGBA32, false, false);
			}
			else if (type == typeof(Material))
			{
				asset = new Material(Shader.Find(name));
			}
			else if (type == typeof(Shader))
			{
				asset = Shader.Find(name);
			}
			else if (!type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
			}
			else
			{
				return null;
			}
			asset.name = name;
			return asset;
		}

		/// <summary>
		/// Gives the widget its event entry, as the scene's event entries do.
		/// </summary>
		static void Wire(Built item)
		{
			if (item.Node.WireMethod != null)
			{
				EventEntry.Add(item.GameObject, item.Node.WireMethod);
			}
		}
	}

	/// <summary>
	/// A widget's event entry as a scene stores it: the method that its value event calls on the
	/// nearest script at or above it. It is part of the widget's object, so a copy of that object
	/// (Instantiate) calls the method on the copy's own scripts.
	/// </summary>
	public sealed class EventEntry : MonoBehaviour
	{
		[SerializeField]
		string method;

		bool hooked;

		internal static void Add(GameObject go, string method)
		{
			EventEntry entry = go.AddComponent<EventEntry>();
			entry.method = method;
			entry.Hook();
		}

		// A copy's entry, whose events start empty, hooks its own widget.
		void Awake()
		{
			Hook();
		}

		void Hook()
		{
			if (hooked || method == null)
			{
				return;
			}
			hooked = true;
			Slider slider = GetComponent<Slider>();
			Toggle toggle = GetComponent<Toggle>();
			Dropdown dropdown = GetComponent<Dropdown>();
			InputField input = GetComponent<InputField>();
			Type argType = (object)slider != null ? typeof(float) : (object)toggle != null ? typeof(bool) : (object)dropdown != null ? typeof(int) : typeof(string);
			object target = null;
			MethodInfo found = null;
			for (Transform owner = transform; (object)owner != null && found == null; owner = owner.parent)
			{
				foreach (Component component in SceneBuilder.ComponentsOf(owner.gameObject))
				{
					if (!SceneBuilder.IsScript(component.GetType()))
					{
						continue;
					}
					found = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { argType }, null);
					if (found != null)
					{
						target = component;
						break;
					}
				}
			}
			if (found == null)
			{
				Debug.LogError("Scene table: no method " + method + "(" + argType.Name + ") for " + name);
				return;
			}
			if ((object)slider != null)
			{
				slider.onValueChanged.AddListener(delegate(float value) { Invoke(found, target, value); });
			}
			else if ((object)toggle != null)
			{
				toggle.onValueChanged.AddListener(delegate(bool value) { Invoke(found, target, value); });
			}
			else if ((object)dropdown != null)
			{
				dropdown.onValueChanged.AddListener(delegate(int value) { Invoke(found, target, value); });
			}
			else if ((object)input != null)
			{
				input.onEndEdit.AddListener(delegate(string value) { Invoke(found, target, value); });
			}
		}

		static void Invoke(MethodInfo method, object target, object value)
		{
			try
			{
				method.Invoke(target, new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}
	}
}
