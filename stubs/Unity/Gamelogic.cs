// Stand-in for the Gamelogic plug-in's engine-side helpers: GLMonoBehaviour, Singleton, GLPlayerPrefs,
// GLDebug and the extension methods the scripts call.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gamelogic
{
	/// <summary>
	/// Thin wrappers over Unity engine calls. PlayerPrefs keys become "scope.key", and a string
	/// array is kept as one entry per item plus a count under the bare key, written after the
	/// items: two names under "names" give "s.names[0]", "s.names[1]" and "s.names" = 2. A missing
	/// singleton, or a failed assertion, only logs an error; the singleton then gives null.
	/// </summary>
	public class GLMonoBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Clones the prefab under parent, keeping the prefab's local position.
		/// </summary>
		public static T Instantiate<T>(T prefab, GameObject parent) where T : Component
		{
			var clone = Instantiate(prefab);
			clone.transform.SetParent(parent.transform, false);
			return clone;
		}
	}

	/// <summary>
	/// The one active instance of T in the scene, found when first asked for (and again after a
	/// scene load destroyed it).
	/// </summary>
	public class Singleton<T> : GLMonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						Debug.LogError("No instance of " + typeof(T).Name + " in the scene.");
					}
				}
				return instance;
			}
		}
	}

	/// <summary>
	/// PlayerPrefs under a scope; a string array is stored as its length and one key per item.
	/// </summary>
	public static class GLPlayerPrefs
	{
		private static string Key(string scope, string key)
		{
			return scope + "." + key;
		}

		public static bool HasKey(string scope, string key) { return PlayerPrefs.HasKey(Key(scope, key)); }
		public static int GetInt(string scope, string key, int defaultValue = 0) { return PlayerPrefs.GetInt(Key(scope, key), defaultValue); }
		public static void SetInt(string scope, string key, int value) { PlayerPrefs.SetInt(Key(scope, key), value); }
		public static string GetString(string scope, string key, string defaultValue = "") { return PlayerPrefs.GetString(Key(scope, key), defaultValue); }
		public static void SetString(string scope, string key, string value) { PlayerPrefs.SetString(Key(scope, key), value); }
		public static bool GetBool(string scope, string key, bool defaultValue = false) { return PlayerPrefs.GetInt(Key(scope, key), defaultValue ? 1 : 0) != 0; }
		public static void SetBool(string scope, string key, bool value) { PlayerPrefs.SetInt(Key(scope, key), value ? 1 : 0); }
		public static void DeleteAll() { PlayerPrefs.DeleteAll(); }

		public static string[] GetStringArray(string scope, string key)
		{
			var count = GetInt(scope, key);
			return Enumerable.Range(0, count).Select(i => GetString(scope, key + "[" + i + "]")).ToArray();
		}

		public static void SetStringArray(string scope, string key, string[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				SetString(scope, key + "[" + i + "]", values[i]);
			}
			SetInt(scope, key, values.Length);
		}
	}

	public static class GLExtensions
	{
		public static void TranslateX(this Transform transform, float x)
		{
			transform.position += new Vector3(x, 0, 0);
		}

		public static void SetRotationY(this Transform transform, float angle)
		{
			var euler = transform.eulerAngles;
			transform.eulerAngles = new Vector3(euler.x, angle, euler.z);
		}

		public static void ResetLocal(this Transform transform)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		public static Vector2 To2DXZ(this Vector3 vector)
		{
			return new Vector2(vector.x, vector.z);
		}

		public static bool IsEmpty<T>(this IEnumerable<T> collection)
		{
			return !collection.Any();
		}

		public static string ToCommaSeparateList<T>(this IEnumerable<T> collection)
		{
			return string.Join(",", collection);
		}
	}
}

namespace Gamelogic.Diagnostics
{
	public static class GLDebug
	{
		public static void Log(string channel, object message)
		{
			Debug.Log("[" + channel + "] " + message);
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				Debug.LogError("Assertion failed: " + message);
			}
		}
	}
}

namespace Gamelogic.Extensions
{
}
