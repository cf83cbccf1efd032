// Stand-in for the game engine's object model (namespace UnityEngine): Object with the engine's
// null, GameObject, Component, Behaviour, MonoBehaviour and Transform. Only what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		private static int nextId;
		private readonly int id = ++nextId;
		private string objectName = "";

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		/// <summary>
		/// The engine's null: a destroyed object compares equal to null.
		/// </summary>
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public override bool Equals(object other)
		{
			return other is Object ? this == (Object)other : (other == null && destroyed);
		}

		public override int GetHashCode()
		{
			return id;
		}

		/// <summary>
		/// Only the short type name follows the object's name here, as in "Cube (GameObject)",
		/// where Unity prints the full name, "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static void Destroy(Object o)
		{
			Engine.ScheduleDestroy(o);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Clone(original);
		}

		/// <summary>
		/// A child object marks its whole hierarchy from the root in this stub, where Unity keeps
		/// only root objects (or components on them) across loads and logs a warning for others.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var active = Engine.objects.Where(o => !o.destroyed && o.activeInHierarchy);
			if (type == typeof(GameObject))
			{
				return active.Cast<Object>().ToArray();
			}
			return active.SelectMany(o => o.components).Where(c => type.IsInstanceOfType(c) && !c.destroyed).Cast<Object>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool dontDestroyOnLoad;
		internal bool isPrefab;
		private bool active = true;

		public int layer;
		public bool isStatic;

		public GameObject(string name, params Type[] componentTypes)
		{
			this.name = name;
			AddComponentUnawake(typeof(Transform), false);
			Engine.Register(this);
			foreach (var type in componentTypes)
			{
				AddComponent(type);
			}
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return active; }
			internal set { active = value; }
		}

		/// <summary>
		/// Prefabs (objects the start builds only to be cloned) never count as active in the scene.
		/// </summary>
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.parent)
				{
					if (!t.gameObject.active || t.gameObject.isPrefab)
					{
						return false;
					}
				}
				return true;
			}
		}

		internal bool IsPrefabPart
		{
			get
			{
				for (var t = transform; t != null; t = t.parent)
				{
					if (t.gameObject.isPrefab)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Marks the object as a prefab: it is only cloned, never run. Not part of the engine's API.
		/// </summary>
		public void MarkAsPrefab()
		{
			isPrefab = true;
		}

		public void SetActive(bool value)
		{
			if (active == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			active = value;
			if (!wasActive && activeInHierarchy)
			{
				Engine.WakeUp(this);
			}
			else if (wasActive && !activeInHierarchy)
			{
				Engine.PutToSleep(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			return AddComponentUnawake(type, true);
		}

		internal Component AddComponentUnawake(Type type, bool wake)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			Engine.InitSerializedFields(component);
			components.Add(component);
			var behaviour = component as MonoBehaviour;
			if (wake && behaviour != null && activeInHierarchy && !Engine.building)
			{
				behaviour.awoken = true;
				Engine.Call(behaviour, "Awake");
				if (behaviour.enabled)
				{
					Engine.Call(behaviour, "OnEnable");
				}
			}
			return component;
		}

		public T GetComponent<T>()
		{
			return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>(false).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(transform, includeInactive, found);
			return found.ToArray();
		}

		private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy)
			{
				return;
			}
			found.AddRange(t.gameObject.GetComponents<T>());
			foreach (var child in t.children)
			{
				Collect(child, includeInactive, found);
			}
		}

		internal void MarkDestroyed()
		{
			destroyed = true;
			foreach (var component in components)
			{
				component.destroyed = true;
			}
			foreach (var child in transform.children.ToList())
			{
				child.gameObject.MarkDestroyed();
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
				{
					return;
				}
				isEnabled = value;
				var behaviour = this as MonoBehaviour;
				if (behaviour != null && behaviour.awoken && gameObject.activeInHierarchy)
				{
					Engine.Call(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.StopCoroutines(this, routine);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this, null);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.Invoke(this, methodName, time);
		}
	}

	/// <summary>
	/// Position, rotation and scale relative to the parent; world values compose the parents'
	/// positions and rotations (scale is kept but not applied to children).
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			var position = this.position;
			var rotation = this.rotation;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}
			if (worldPositionStays)
			{
				this.position = position;
				this.rotation = rotation;
			}
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetSiblingIndex(int index)
		{
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
				parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition; }
			set { localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var turn = Quaternion.AngleAxis(angle, axis);
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}
	}
}
