// Stand-in for the Unity engine (not Unity's code): the UI components, UnityEvent and the
// EventSystem's selected object. Nothing is drawn; the components hold what the screen would show.
using System;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		Action _calls;

		public void AddListener (Action call) { _calls += call; }
		public void Invoke () { _calls?.Invoke (); }
	}

	public class UnityEvent<T0>
	{
		Action<T0> _calls;

		public void AddListener (Action<T0> call) { _calls += call; }
		public void Invoke (T0 value) { _calls?.Invoke (value); }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem
	{
		public static EventSystem current { get; } = new EventSystem ();
		public GameObject currentSelectedGameObject;
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent ();
	}

	public class Slider : Selectable
	{
		float _value;
		public float minValue = 0, maxValue = 1;
		public UnityEvent<float> onValueChanged = new UnityEvent<float> ();

		// Clamped to [minValue, maxValue]; a change fires onValueChanged.
		public float value
		{
			get { return _value; }
			set
			{
				float v = Math.Clamp (value, minValue, maxValue);
				if (v != _value)
				{
					_value = v;
					onValueChanged.Invoke (v);
				}
			}
		}
	}

	public class CanvasScaler : Behaviour
	{
		public Vector2 referenceResolution;
	}

	public class GridLayoutGroup : Behaviour
	{
		public Vector2 cellSize;
	}

	public class HorizontalLayoutGroup : Behaviour
	{
	}
}
