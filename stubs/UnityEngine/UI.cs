// Stand-in for Unity's UI module (UnityEngine.UI): Text, Image, Button and Toggle, with their events.
// A click from Engine.Click presses a Selectable.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		readonly List<Action> listeners = new List<Action>();
		public void AddListener(Action call) => listeners.Add(call);
		public void Invoke() => Array.ForEach(listeners.ToArray(), l => l());
	}

	public class UnityEvent<T>
	{
		readonly List<Action<T>> listeners = new List<Action<T>>();
		public void AddListener(Action<T> call) => listeners.Add(call);
		public void Invoke(T value) => Array.ForEach(listeners.ToArray(), l => l(value));
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic { }

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		internal virtual void Press() { }
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();

		/// <summary>
		/// Only interactable is checked here; Unity's Button also ignores a press while the button
		/// is not active and enabled in the scene.
		/// </summary>
		internal override void Press()
		{
			if (interactable)
			{
				onClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable
	{
		bool on = true;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		/// <summary>A change of value invokes onValueChanged.</summary>
		public bool isOn
		{
			get => on;
			set
			{
				if (on != value)
				{
					on = value;
					onValueChanged.Invoke(value);
				}
			}
		}

		internal override void Press()
		{
			if (interactable)
			{
				isOn = !isOn;
			}
		}
	}
}
