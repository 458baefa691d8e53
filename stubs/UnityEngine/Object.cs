// Stand-in for the Unity engine: objects, hierarchy and components. Not Unity; only what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = string.Empty;
		internal bool destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return base.Equals(o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static T Instantiate<T>(T original) where T : Object
		{
			// An Object that is neither a GameObject nor a Component fails this cast. Unity can
			// clone any Object.
			GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
			GameObject clone = Engine.Clone(source);
			if (original is Component) return (T)(Object)clone.GetComponent(original.GetType());
			return (T)(Object)clone;
		}

		public static void Destroy(Object obj) { Engine.DestroyLater(obj); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool m_Active = true;

		public Transform transform { get; private set; }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			transform.gameObject = this;
			this.components.Add(transform);
			Engine.roots.Add(this);
			foreach (Type type in components)
			{
				if (type != typeof(RectTransform)) AddComponent(type);
			}
		}

		public bool activeSelf { get { return m_Active; } }
		public bool activeInHierarchy { get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			bool before = activeInHierarchy;
			m_Active = value;
			if (before != activeInHierarchy) Engine.ActiveChanged(this, value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			Engine.FillEvents(component);
			components.Add(component);
			Engine.Added(component);
			return component;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		}

		public T GetComponentInChildren<T>()
		{
			T found = GetComponent<T>();
			if (found != null) return found;
			// This also searches inactive children. Unity's GetComponentInChildren without an
			// argument only looks at active objects.
			foreach (Transform child in transform)
			{
				found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour) Engine.Send(c, methodName, value);
			}
		}

		/// <summary>An active object by name, or by a path of names ("System/NetworkObject_Api").</summary>
		public static GameObject Find(string name)
		{
			// A leading '/' is trimmed off. In Unity it would limit the match to a root object;
			// here it does not.
			string[] path = name.Trim('/').Split('/');
			return Engine.AllObjects().FirstOrDefault(o => o.activeInHierarchy && Engine.EndsWith(o.transform, path));
		}
	}

	public class Component : Object
	{
		internal bool awoken, enabledCalled, started;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutine(this, routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;

		public Transform parent { get { return m_Parent; } }
		public int childCount { get { return children.Count; } }
		/// <summary>
		/// Only parent offsets are added up. Unity also applies rotation and scale.
		/// </summary>
		public Vector3 position { get { return m_Parent == null ? localPosition : m_Parent.position + localPosition; } }
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.Translate(position); } }

		/// <summary>
		/// worldPositionStays is ignored and localPosition is kept, so the world position moves
		/// with the new parent. Unity adjusts localPosition by default so the object stays in
		/// place.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			bool before = gameObject.activeInHierarchy;
			if (m_Parent != null) m_Parent.children.Remove(this); else Engine.roots.Remove(gameObject);
			m_Parent = parent;
			if (parent != null) parent.children.Add(this); else Engine.roots.Add(gameObject);
			if (before != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !before);
		}

		/// <summary>A child by name or by a path of names below this one, active or not.</summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				current = current.children.FirstOrDefault(c => c.gameObject.name == part);
				if (current == null) return null;
			}
			return current;
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	/// <summary>Pivot in the centre and anchors together, so anchoredPosition is the local position.</summary>
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector2 offsetMin { get { return anchoredPosition - sizeDelta * 0.5f; } }
		public Vector2 offsetMax { get { return anchoredPosition + sizeDelta * 0.5f; } }

		public void GetWorldCorners(Vector3[] corners)
		{
			Vector3 p = position;
			float w = sizeDelta.x * 0.5f, h = sizeDelta.y * 0.5f;
			corners[0] = new Vector3(p.x - w, p.y - h, p.z);
			corners[1] = new Vector3(p.x - w, p.y + h, p.z);
			corners[2] = new Vector3(p.x + w, p.y + h, p.z);
			corners[3] = new Vector3(p.x + w, p.y - h, p.z);
		}
	}
}
