// Stands in for Unity: UnityEngine.Events, UnityEngine.EventSystems and UnityEngine.UI (components holding their values, no drawing).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal List<Delegate> listeners = new List<Delegate>();
		public void RemoveAllListeners() => listeners.Clear();
	}
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => listeners.Add(call);
		public void RemoveListener(UnityAction call) => listeners.Remove(call);
		/// <summary>
		/// Only listeners added in code are called, while Unity also calls listeners set in the
		/// Inspector.
		/// </summary>
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	// always there: made on first use and kept across scenes
	public class EventSystem : UIBehaviour
	{
		internal static EventSystem s_current;
		public static EventSystem current
		{
			get
			{
				if (s_current == null)
				{
					var go = new GameObject("EventSystem");
					DontDestroyOnLoad(go);
					s_current = go.AddComponent<EventSystem>();
				}
				return s_current;
			}
			set { s_current = value; }
		}
		GameObject selected;
		public GameObject currentSelectedGameObject => selected;
		public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => this.selected = selected;
		// the mouse stays where it last clicked: over the UI when that was a UI object
		internal bool pointerOverUI;
		public bool IsPointerOverGameObject() => pointerOverUI;
	}

	public class BaseEventData
	{
		readonly EventSystem system;
		public BaseEventData(EventSystem eventSystem) { system = eventSystem; }
		public GameObject selectedObject => system?.currentSelectedGameObject;
	}
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public GameObject pointerPress { get; set; }
		public bool dragging { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public Material material;
		public RectTransform rectTransform => go.ensureRect();
	}
	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public Font font;
		public int fontSize = 14;
		public TextAnchor alignment;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
		// a rough measure: half the font size a character, one line a row
		public float preferredWidth => (text ?? "").Split('\n').Max(l => l.Length) * fontSize * 0.5f;
		public float preferredHeight => (text ?? "").Split('\n').Length * fontSize;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Type type;
		public float fillAmount = 1f;
		public bool preserveAspect;
		public void SetNativeSize()
		{
			// Anchors are left as they are and pixels per unit is ignored, while Unity sets
			// anchorMax to anchorMin and scales the size by pixels per unit.
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public virtual bool IsInteractable() => interactable && isActiveAndEnabled;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>
		/// A click with any pointer button fires onClick here, while Unity's Button responds only
		/// to the left button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool m_IsOn = true;
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
		/// <summary>
		/// This ignores which button was pressed, unlike Unity's Toggle, which flips only on a left
		/// click.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
	}

	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public ContentType contentType;
		string m_Text = "";
		public string text
		{
			get { return m_Text; }
			// The value is stored as given and contentType is never applied, while Unity's setter
			// validates the characters for the content type.
			set { value = value ?? ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue, maxValue = 1f;
		float m_Value;
		public float value
		{
			get { return m_Value; }
			set { float v = Mathf.Clamp(value, minValue, maxValue); if (m_Value == v) return; m_Value = v; onValueChanged.Invoke(v); }
		}
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public RectTransform content;
		public bool horizontal = true, vertical = true;
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData)
		{
			// Content moves by the raw delta with no bounds, elasticity or inertia, and for any
			// button, unlike Unity's ScrollRect.
			if (content != null) content.anchoredPosition += new Vector2(horizontal ? eventData.delta.x : 0, vertical ? eventData.delta.y : 0);
		}
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}

	public class BaseMeshEffect : UIBehaviour { }
	public class Shadow : BaseMeshEffect
	{
		public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance = new Vector2(1f, -1f);
	}
	public class Outline : Shadow { }
}
