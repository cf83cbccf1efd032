// Stand-in for the game engine's player loop (namespace UnityEngine): scenes, frames, object life
// cycle, coroutines, Invoke, Destroy, Instantiate and the main-thread queue. The start (example/)
// and the tests drive it; nothing here renders.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Thread-safe queue whose actions run at the start of the next frame, on the loop's thread.
	/// </summary>
	public static class MainThread
	{
		private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

		/// <summary>
		/// Counts the player's restarts: work begun before one is not delivered after it.
		/// </summary>
		public static int Generation { get; private set; }

		public static void Enqueue(Action action)
		{
			queue.Enqueue(action);
		}

		public static void Enqueue(Action action, int generation)
		{
			if (generation == Generation)
			{
				queue.Enqueue(action);
			}
		}

		internal static void RunPending()
		{
			Action action;
			while (queue.TryDequeue(out action))
			{
				Engine.Safe(action);
			}
		}

		internal static void Clear()
		{
			Generation++;
			Action action;
			while (queue.TryDequeue(out action)) { }
		}
	}

	/// <summary>
	/// The engine player's loop. Not part of the engine's scripting API: the start and the tests use it
	/// to register scenes, load the first one and run frames.
	/// </summary>
	public static class Engine
	{
		private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<Invocation> invocations = new List<Invocation>();
		private static readonly List<Object> toDestroy = new List<Object>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		private static string pendingLevel;
		internal static bool building;

		public static bool QuitRequested { get; internal set; }
		public static string LoadedLevel { get; private set; }

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		/// <summary>
		/// Destroys everything (also objects kept across loads) and clears the loop, as a new player
		/// process would start.
		/// </summary>
		public static void Reset()
		{
			foreach (var go in objects.Where(o => o.transform.parent == null).ToList())
			{
				DestroyNow(go);
			}
			objects.Clear();
			coroutines.Clear();
			invocations.Clear();
			toDestroy.Clear();
			keysDown.Clear();
			MainThread.Clear();
			pendingLevel = null;
			LoadedLevel = null;
			QuitRequested = false;
			Time.time = 0;
			Time.timeSinceLevelLoad = 0;
			Time.frameCount = 0;
		}

		/// <summary>
		/// Unloads the current scene (objects not kept by DontDestroyOnLoad) and builds the one
		/// registered under that name; then wakes its active objects, as a scene load does.
		/// </summary>
		public static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}

			foreach (var go in objects.Where(o => o.transform.parent == null && !o.dontDestroyOnLoad).ToList())
			{
				DestroyNow(go);
			}
			Time.timeSinceLevelLoad = 0;
			LoadedLevel = name;
			int first = objects.Count;
			building = true;
			try
			{
				build();
			}
			finally
			{
				building = false;
			}
			foreach (var go in objects.Skip(first).ToList())
			{
				if (go.activeInHierarchy)
				{
					WakeUp(go);
				}
			}
		}

		internal static void RequestLevel(string name)
		{
			pendingLevel = name;
		}

		/// <summary>
		/// Runs one frame of dt seconds: queued callbacks, Start, Update, Invoke, coroutines, end of
		/// frame, destruction and a requested level load.
		/// </summary>
		public static void Tick(float dt)
		{
			Time.deltaTime = dt;
			Time.time += dt;
			Time.timeSinceLevelLoad += dt;
			Time.frameCount++;

			MainThread.RunPending();

			foreach (var behaviour in Behaviours())
			{
				if (!behaviour.started && behaviour.awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
				{
					behaviour.started = true;
					var result = Call(behaviour, "Start");
					var routine = result as IEnumerator;
					if (routine != null)
					{
						behaviour.StartCoroutine(routine);
					}
				}
			}

			// Only Start and Update are sent in this frame. Unity also calls FixedUpdate and
			// LateUpdate every frame, and this loop sends neither.
			foreach (var behaviour in Behaviours())
			{
				if (behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy && !behaviour.destroyed)
				{
					Call(behaviour, "Update");
				}
			}

			foreach (var invocation in invocations.ToList())
			{
				if (invocation.due <= Time.time)
				{
					invocations.Remove(invocation);
					if (invocation.owner != null)
					{
						Call(invocation.owner, invocation.method);
					}
				}
			}

			foreach (var coroutine in coroutines.ToList())
			{
				if (!coroutine.done && !coroutine.endOfFrame && coroutine.Ready())
				{
					Step(coroutine);
				}
			}

			foreach (var coroutine in coroutines.ToList())
			{
				if (!coroutine.done && coroutine.endOfFrame)
				{
					coroutine.endOfFrame = false;
					Step(coroutine);
				}
			}
			coroutines.RemoveAll(c => c.done);

			foreach (var o in toDestroy.ToList())
			{
				var go = o as GameObject;
				if (go != null)
				{
					DestroyNow(go);
				}
				else if (o is Component)
				{
					var component = (Component)o;
					component.gameObject.components.Remove(component);
					// Only OnDestroy is sent here, even to a behaviour that never woke. Unity
					// first sends OnDisable to an enabled behaviour on an active object, and sends
					// OnDestroy only to one whose object was once active.
					Call(component, "OnDestroy");
					component.destroyed = true;
				}
				else
				{
					o.destroyed = true;
				}
			}
			toDestroy.Clear();
			keysDown.Clear();

			if (pendingLevel != null)
			{
				var level = pendingLevel;
				pendingLevel = null;
				LoadScene(level);
			}
		}

		/// <summary>
		/// Tells every behaviour that the application was paused or resumed.
		/// </summary>
		public static void SendApplicationPause(bool paused)
		{
			foreach (var behaviour in Behaviours())
			{
				if (behaviour.gameObject.activeInHierarchy)
				{
					Call(behaviour, "OnApplicationPause", paused);
				}
			}
		}

		private static List<MonoBehaviour> Behaviours()
		{
			return objects.Where(o => !o.destroyed).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void Safe(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
			}
		}

		/// <summary>
		/// Calls a message method (public or not) by name if the type has it; exceptions are logged.
		/// </summary>
		public static object Call(object target, string method, params object[] args)
		{
			var type = target.GetType();
			var key = (type, method, args.Length);
			MethodInfo info;
			if (!methods.TryGetValue(key, out info))
			{
				for (var t = type; t != null && info == null; t = t.BaseType)
				{
					info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
				}
				methods[key] = info;
			}
			if (info == null)
			{
				return null;
			}
			object result = null;
			Safe(() => result = info.Invoke(target, args));
			return result;
		}

		/// <summary>
		/// Awake and OnEnable for the active components of the hierarchy that have not run them.
		/// </summary>
		internal static void WakeUp(GameObject root)
		{
			if (building || root.IsPrefabPart)
			{
				return;
			}
			foreach (var component in root.components.ToList())
			{
				var behaviour = component as MonoBehaviour;
				if (behaviour == null || behaviour.destroyed)
				{
					continue;
				}
				if (!behaviour.awoken)
				{
					behaviour.awoken = true;
					Call(behaviour, "Awake");
				}
				if (behaviour.enabled && root.activeInHierarchy)
				{
					Call(behaviour, "OnEnable");
				}
			}
			foreach (var child in root.transform.children.ToList())
			{
				if (child.gameObject.activeSelf)
				{
					WakeUp(child.gameObject);
				}
			}
		}

		/// <summary>
		/// A deactivated hierarchy stops its coroutines and gets OnDisable.
		/// </summary>
		internal static void PutToSleep(GameObject root)
		{
			// Inactive children are included, so a behaviour whose own object below root was
			// already inactive gets OnDisable again. Unity sends OnDisable only to behaviours that
			// were active and enabled at that moment.
			foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				StopCoroutines(behaviour, null);
				if (behaviour.awoken && behaviour.enabled)
				{
					Call(behaviour, "OnDisable");
				}
			}
		}

		internal static void ScheduleDestroy(Object o)
		{
			if (o != null && !toDestroy.Contains(o))
			{
				toDestroy.Add(o);
			}
		}

		internal static void DestroyNow(GameObject go)
		{
			if (go.destroyed)
			{
				return;
			}
			if (go.transform.parent != null)
			{
				go.transform.parent.children.Remove(go.transform);
			}
			foreach (var child in go.GetComponentsInChildren<Transform>(true))
			{
				foreach (var behaviour in child.gameObject.components.OfType<MonoBehaviour>())
				{
					StopCoroutines(behaviour, null);
					invocations.RemoveAll(i => i.owner == behaviour);
					if (behaviour.awoken)
					{
						// Unlike Unity, an enabled behaviour on an active object gets no OnDisable
						// here before OnDestroy.
						Call(behaviour, "OnDestroy");
					}
				}
			}
			go.MarkDestroyed();
			objects.RemoveAll(o => o.destroyed);
		}

		#region Coroutines and Invoke

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = owner, routine = routine };
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				coroutine.done = true;
				return coroutine;
			}
			coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (var coroutine in coroutines.Where(c => c.owner == owner && (routine == null || c.routine == routine)))
			{
				coroutine.done = true;
			}
		}

		private static void Step(Coroutine coroutine)
		{
			try
			{
				if (!coroutine.routine.MoveNext())
				{
					coroutine.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				coroutine.done = true;
				Debug.LogException(e);
				return;
			}
			coroutine.Wait(coroutine.routine.Current);
		}

		internal static void Invoke(MonoBehaviour owner, string method, float delay)
		{
			invocations.Add(new Invocation { owner = owner, method = method, due = Time.time + delay });
		}

		private class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
		}

		#endregion

		#region Serialized fields and cloning

		/// <summary>
		/// What the engine's deserializer leaves in a new component: a serializable class field is
		/// created, a string is "", a list or array is empty.
		/// </summary>
		internal static void InitSerializedFields(object target, int depth = 0)
		{
			// Nesting of serializable classes is cut off after five levels here, where Unity's
			// serializer stops at ten.
			if (depth > 5)
			{
				return;
			}
			foreach (var field in SerializedFields(target.GetType()))
			{
				if (field.GetValue(target) != null)
				{
					continue;
				}
				var type = field.FieldType;
				if (type == typeof(string))
				{
					field.SetValue(target, "");
				}
				else if (type.IsArray)
				{
					field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
				}
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					field.SetValue(target, Activator.CreateInstance(type));
				}
				else if (IsSerializableClass(type))
				{
					var value = Activator.CreateInstance(type, true);
					InitSerializedFields(value, depth + 1);
					field.SetValue(target, value);
				}
			}
		}

		private static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && !type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type)
				&& !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		/// <summary>
		/// Public or [SerializeField] instance fields, not readonly, of the type and its bases up to
		/// the engine's own base classes.
		/// </summary>
		public static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					// Any public or [SerializeField] field is taken, whatever its type. Unity
					// serializes only the types it supports, so a field such as a Dictionary or a
					// delegate, which Unity leaves out, is still handed to Clone here.
					if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
					{
						yield return field;
					}
				}
			}
		}

		/// <summary>
		/// Clones the whole hierarchy of the original; references to objects inside it (also in lists)
		/// point at the clones.
		/// </summary>
		internal static Object Clone(Object original)
		{
			var sourceRoot = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>();
			var cloneRoot = CloneObject(sourceRoot, map);
			foreach (var pair in map.ToList())
			{
				var source = pair.Key as Component;
				if (source != null && !(source is Transform))
				{
					var clone = (Component)pair.Value;
					foreach (var field in SerializedFields(source.GetType()))
					{
						field.SetValue(clone, CloneValue(field.GetValue(source), map, 0));
					}
					var behaviour = source as Behaviour;
					if (behaviour != null)
					{
						((Behaviour)clone).enabled = behaviour.enabled;
					}
				}
			}
			cloneRoot.name = sourceRoot.name + "(Clone)";
			cloneRoot.transform.position = sourceRoot.transform.position;
			cloneRoot.transform.rotation = sourceRoot.transform.rotation;
			if (cloneRoot.activeSelf)
			{
				WakeUp(cloneRoot);
			}
			return (Object)map[original];
		}

		private static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
		{
			var clone = new GameObject(source.name);
			clone.activeSelf = source.activeSelf;
			clone.layer = source.layer;
			clone.isStatic = source.isStatic;
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;
			foreach (var component in source.components)
			{
				if (!(component is Transform))
				{
					map[component] = clone.AddComponentUnawake(component.GetType(), false);
				}
			}
			foreach (var child in source.transform.children)
			{
				var childClone = CloneObject(child.gameObject, map);
				childClone.transform.SetParent(clone.transform, false);
			}
			return clone;
		}

		private static object CloneValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			object mapped;
			if (value is Object)
			{
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			var type = value.GetType();
			if (type.IsArray)
			{
				var array = (Array)value;
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value)
				{
					list.Add(CloneValue(item, map, depth + 1));
				}
				return list;
			}
			// Serializable class values nested deeper than this are shared with the original
			// rather than copied, where Unity copies down to its ten-level limit.
			if (depth < 5 && IsSerializableClass(type))
			{
				var copy = Activator.CreateInstance(type, true);
				foreach (var field in SerializedFields(type))
				{
					field.SetValue(copy, CloneValue(field.GetValue(value), map, depth + 1));
				}
				return copy;
			}
			// Values of any other type go across as the same reference, so a clone shares, say, a
			// public Dictionary with its original. Unity does not serialize such a field, and its
			// clone keeps the value its own construction gave it.
			return value;
		}

		#endregion
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal bool endOfFrame;
		private int resumeFrame;
		private float resumeTime;
		private Coroutine inner;
		private CustomYieldInstruction custom;

		internal void Wait(object instruction)
		{
			resumeFrame = Time.frameCount + 1;
			resumeTime = 0;
			inner = null;
			custom = null;
			if (instruction is WaitForSeconds)
			{
				resumeTime = Time.time + ((WaitForSeconds)instruction).seconds;
			}
			else if (instruction is WaitForEndOfFrame)
			{
				endOfFrame = true;
			}
			else if (instruction is Coroutine)
			{
				inner = (Coroutine)instruction;
			}
			else if (instruction is CustomYieldInstruction)
			{
				custom = (CustomYieldInstruction)instruction;
			}
			else if (instruction is IEnumerator)
			{
				inner = owner.StartCoroutine((IEnumerator)instruction);
			}
		}

		internal bool Ready()
		{
			if (owner == null || !owner.gameObject.activeInHierarchy)
			{
				done = true;
				return false;
			}
			if (inner != null)
			{
				return inner.done;
			}
			if (custom != null)
			{
				return !custom.keepWaiting;
			}
			return Time.frameCount >= resumeFrame && Time.time >= resumeTime;
		}
	}
}
