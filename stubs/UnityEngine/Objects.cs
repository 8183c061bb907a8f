// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform, a real hierarchy of local poses. Engine.cs runs the behaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value; }

		/// <summary>
		/// Only this conversion treats a destroyed object as gone; == and != are not overloaded, so
		/// obj == null is a plain reference test here, unlike Unity, where == null is also true for
		/// destroyed objects.
		/// </summary>
		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

		public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original);

		/// <summary>Marks the object destroyed, so it tests false from then on; null is ignored.</summary>
		public static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null))
			{
				// Destruction takes effect at once and touches only this object, unlike Unity,
				// which destroys at the end of the frame and takes a GameObject's components and
				// children with it.
				obj.destroyed = true;
			}
		}

		internal Object CopyFields() => (Object)MemberwiseClone();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		/// <summary>
		/// Any string can be set, unlike Unity, which throws when the tag is not defined in the
		/// project.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			AddComponentInternal(new Transform());
			Engine.Register(this);
		}

		public GameObject() : this("New Game Object") { }

		public Transform transform => (Transform)components[0];
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) => Engine.SetActive(this, value);
		public bool CompareTag(string t) => tag == t;

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
			{
				if (c is T t)
				{
					return t;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() where T : class => components.FindAll(c => c is T).ConvertAll(c => c as T).ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
		{
			List<T> found = new List<T>();
			Collect(this, found, includeInactive);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found, bool includeInactive) where T : class
		{
			foreach (Component c in go.components)
			{
				if (c is T t)
				{
					found.Add(t);
				}
			}
			foreach (Transform child in go.transform.children)
			{
				if (includeInactive || child.gameObject.active)
				{
					Collect(child.gameObject, found, includeInactive);
				}
			}
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			AddComponentInternal(c);
			Engine.Added(c);
			return c;
		}

		internal void AddComponentInternal(Component c)
		{
			c.owner = this;
			components.Add(c);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject => owner;
		public Transform transform => owner.transform;
		public override string name { get => owner.name; set => owner.name = value; }
		public string tag { get => owner.tag; set => owner.tag = value; }
		public bool CompareTag(string t) => owner.tag == t;
		public T GetComponent<T>() where T : class => owner.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => owner.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		bool enabledField = true;
		// Engine state: Awake called, OnEnable sent and not yet undone by OnDisable, Start called.
		internal bool awoken, enableSent, started;

		public bool enabled
		{
			get => enabledField;
			set
			{
				enabledField = value;
				Engine.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled => enabledField && owner.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) => Console.WriteLine(message);

		public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

		public void CancelInvoke() => Engine.CancelInvoke(this);
	}

	public sealed class Transform : Component
	{
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get => parentField;
			set => SetParent(value, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 p = position;
			Quaternion r = rotation;
			bool wasActive = owner.activeInHierarchy;
			parentField?.children.Remove(this);
			parentField = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
			}
			Engine.ActivationChanged(owner, wasActive);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentField == null ? local : parentField.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentField == null ? p : parentField.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public Vector3 position
		{
			get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
			set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentField == null ? localRotation : parentField.rotation * localRotation;
			set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
		}

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 localEulerAngles
		{
			get => localRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		public Vector3 forward => rotation * Vector3.forward;

		public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

		/// <summary>Turns the transform about a world axis through its own position.</summary>
		public void RotateAround(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle, axis) * rotation;
	}
}
