// Stand-in for Unity's UI, events and event system: only what the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Persistent listeners come from the scene and are cloned with it; runtime listeners are not.</summary>
	public abstract class UnityEventBase
	{
		internal List<Tuple<Object, string, object>> persistent = new List<Tuple<Object, string, object>>();

		/// <summary>Host: wires target.method(argument) as the scene editor does.</summary>
		public void AddPersistentListener(Object target, string method, object argument = null)
		{
			persistent.Add(Tuple.Create(target, method, argument));
		}

		protected void InvokePersistent()
		{
			foreach (var p in persistent.ToArray())
			{
				var m = p.Item1.GetType().GetMethod(p.Item2);
				m.Invoke(p.Item1, m.GetParameters().Length == 0 ? null : new[] { p.Item3 });
			}
		}

		internal UnityEventBase CloneFor(Func<Object, Object> remap)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType());
			copy.persistent = persistent.Select(p => Tuple.Create(remap(p.Item1), p.Item2, p.Item3)).ToList();
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke()
		{
			InvokePersistent();
			foreach (UnityAction call in listeners.ToArray()) call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0)
		{
			InvokePersistent();
			foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
	}

	public interface IEventSystemHandler
	{
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}
}

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Text : Behaviour
	{
		public string text = string.Empty;
	}

	public class Button : Behaviour
	{
		public UnityEvent onClick = new UnityEvent();
		public bool interactable = true;

		/// <summary>A tap: only an active, interactable button answers.</summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
		}
	}

	/// <summary>Moving content is left to the host; a change of its position is reported through onValueChanged.</summary>
	public class ScrollRect : Behaviour, IBeginDragHandler
	{
		public RectTransform content;
		public Vector2 velocity;
		public float decelerationRate = 0.135f;
		/// <summary>
		/// Invoked with content.anchoredPosition, whereas Unity's ScrollRect passes
		/// normalizedPosition, which runs from 0 to 1.
		/// </summary>
		public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();
		Vector2 lastPosition;

		protected virtual void OnEnable() { }
		/// <summary>
		/// Empty here, and velocity and decelerationRate are never applied; Unity's ScrollRect
		/// drags and moves the content itself.
		/// </summary>
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }

		protected virtual void LateUpdate()
		{
			if (content == null || content.anchoredPosition == lastPosition) return;
			lastPosition = content.anchoredPosition;
			onValueChanged.Invoke(lastPosition);
		}
	}
}
