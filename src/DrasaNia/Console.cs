/*
 * Writes to Unity's Debug log with the message type in brackets before the text, so
 * Log(ConsoleMessageType.Pubnub, "hi") writes "[Pubnub] hi". The optional context object is passed
 * through to Debug unchanged.
 */
using UnityEngine;

namespace DrasaNia
{
	public enum ConsoleMessageType
	{
		Game,
		Flow,
		GUI,
		Input,
		Message,
		WWW,
		Pubnub,
		Facebook
	}

	/// <summary>
	/// The game's log, each line tagged with its message type.
	/// </summary>
	public static class Console
	{
		public static void Log(ConsoleMessageType type, string message, Object context = null)
		{
			Debug.Log("[" + type + "] " + message, context);
		}

		public static void LogWarning(ConsoleMessageType type, string message, Object context = null)
		{
			Debug.LogWarning("[" + type + "] " + message, context);
		}

		public static void LogError(ConsoleMessageType type, string message, Object context = null)
		{
			Debug.LogError("[" + type + "] " + message, context);
		}
	}
}
