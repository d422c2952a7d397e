// Stand-in for the engine's UI: events, the event system, and widgets that keep their state and raise their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction listener in listeners.ToArray())
			{
				listener();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> listener in listeners.ToArray())
			{
				listener(arg0);
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		internal bool IsActive()
		{
			return EngineHost.IsRunning(this);
		}
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		GameObject m_CurrentSelected;

		public static EventSystem current
		{
			get
			{
				// Unity's EventSystem.current gives null when no event system is registered; this
				// stub instead creates a GameObject named EventSystem, adds a new EventSystem to
				// it and then reads systems[0].
				if (systems.Count == 0)
				{
					new GameObject("EventSystem").AddComponent<EventSystem>();
				}
				return systems[0];
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			m_CurrentSelected = selected;
		}

		void OnEnable()
		{
			systems.Add(this);
		}

		void OnDisable()
		{
			systems.Remove(this);
		}
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerEnterHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public class PointerEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem)
		{
		}

		public InputButton button { get; set; }
	}
}

namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public Material material { get; set; }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";

		public Font font { get; set; }
		public bool supportRichText { get; set; } = true;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		internal bool IsInteractable()
		{
			return interactable;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		UnityEvent m_OnClick = new UnityEvent();

		public UnityEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				m_OnClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		bool m_IsOn;

		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}
	}

	public class Slider : Selectable
	{
		float m_MinValue;
		float m_MaxValue = 1f;
		float m_Value;

		public UnityEvent<float> onValueChanged = new UnityEvent<float>();

		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				if (m_MinValue != value)
				{
					m_MinValue = value;
					Set(m_Value);
				}
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				if (m_MaxValue != value)
				{
					m_MaxValue = value;
					Set(m_Value);
				}
			}
		}

		public float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		void Set(float input)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == newValue)
			{
				return;
			}
			m_Value = newValue;
			onValueChanged.Invoke(newValue);
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public OptionData()
			{
			}

			public OptionData(string text)
			{
				this.text = text;
			}

			public string text { get; set; }
		}

		List<OptionData> m_Options = new List<OptionData>();
		int m_Value;

		public UnityEvent<int> onValueChanged = new UnityEvent<int>();

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || m_Options.Count == 0)
				{
					return;
				}
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				onValueChanged.Invoke(m_Value);
			}
		}

		public void AddOptions(List<OptionData> options)
		{
			m_Options.AddRange(options);
		}

		public void AddOptions(List<string> options)
		{
			foreach (string option in options)
			{
				m_Options.Add(new OptionData(option));
			}
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
		}
	}

	public class InputField : Selectable
	{
		string m_Text = "";
		[NonSerialized]
		bool m_AllowInput;

		public UnityEvent<string> onValueChanged = new UnityEvent<string>();
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();

		public string text
		{
			get { return m_Text; }
			set
			{
				string newText = value ?? "";
				if (m_Text == newText)
				{
					return;
				}
				m_Text = newText;
				onValueChanged.Invoke(newText);
			}
		}

		public void ActivateInputField()
		{
			if (IsActive() && IsInteractable())
			{
				m_AllowInput = true;
			}
		}

		public void DeactivateInputField()
		{
			if (!m_AllowInput)
			{
				return;
			}
			m_AllowInput = false;
			if (IsInteractable())
			{
				onEndEdit.Invoke(m_Text);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public float preferredHeight
		{
			get
			{
				// Unity computes a layout group's preferredHeight during layout from each child's
				// preferred height plus padding and spacing; this stub only adds up the current
				// rect heights of the direct children that are active themselves, with no padding
				// or spacing, so three active children 20 units tall give 60.
				float height = 0f;
				Transform parent = transform;
				for (int i = 0; i < parent.childCount; i++)
				{
					RectTransform child = parent.GetChild(i) as RectTransform;
					if ((object)child != null && child.gameObject.activeSelf)
					{
						height += child.rect.height;
					}
				}
				return height;
			}
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}
