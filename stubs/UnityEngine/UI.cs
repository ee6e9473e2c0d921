// Stand-in for the Unity engine (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events, Canvas): the uGUI
// components keep their values (nothing is drawn or hit); EventSystem.current is the last one enabled, and no pointer is
// ever over one of its objects; UnityEvent calls the listeners added to it. A button submitted while active and
// interactable calls its onClick; a slider clamps its value and calls onValueChanged when the value changes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}
}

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
		private List<UnityAction> mListeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			mListeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in mListeners.ToArray()) { call(); }
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		private List<UnityAction<T0>> mListeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			mListeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in mListeners.ToArray()) { call(arg0); }
		}
	}
}

namespace UnityEngine.EventSystems
{
	using UnityEngine.Events;

	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public abstract class AbstractEventData
	{
	}

	public class BaseEventData : AbstractEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}

		public GameObject selectedObject { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public int pixelDragThreshold { get; set; } = 10;

		private void OnEnable()
		{
			current = this;
		}

		private void OnDisable()
		{
			// Becomes null even if another event system is still enabled; Unity keeps a list of
			// enabled ones and falls back to another.
			if (current == this) { current = null; }
		}

		/// <summary>
		/// Always false, so pointer input never counts as over the UI; Unity raycasts the current
		/// pointer against UI objects.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			return false;
		}
	}

	public class EventTrigger : MonoBehaviour
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData>
		{
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public void OnSubmit(BaseEventData eventData)
		{
			if (enabled && gameObject.activeInHierarchy && interactable) { onClick.Invoke(); }
		}
	}

	public class Toggle : Selectable
	{
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float mValue;

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float value
		{
			get { return mValue; }
			set
			{
				float newValue = Mathf.Clamp(value, minValue, maxValue);
				if (mValue == newValue) { return; }
				mValue = newValue;
				onValueChanged.Invoke(newValue);
			}
		}
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = "";
	}

	public class ScrollRect : UIBehaviour
	{
		public float verticalNormalizedPosition { get; set; }
	}
}
