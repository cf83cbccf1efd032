// Stand-in for the Facebook SDK (a sign-in service, not rebuilt): there is no account unless the
// start or a test gives one with SetAccount; login then answers with an error.
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public static class FB
	{
		private class Result : ILoginResult, IGraphResult
		{
			public string Error { get; set; }
			public string RawResult { get; set; }
		}

		private static bool hasAccount;
		private static string accountName;
		private static string accountEmail;

		public static bool IsLoggedIn { get; private set; }

		/// <summary>
		/// Not part of the SDK: the account signed in on this device (email may be null: an account
		/// without one).
		/// </summary>
		public static void SetAccount(string name, string email)
		{
			hasAccount = true;
			accountName = name;
			accountEmail = email;
		}

		public static void ClearAccount()
		{
			hasAccount = false;
			IsLoggedIn = false;
		}

		public static void Init(Action onInitComplete)
		{
			MainThread.Enqueue(onInitComplete);
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			IsLoggedIn = hasAccount;
			var result = new Result { Error = hasAccount ? null : "No Facebook account on this device.", RawResult = "{}" };
			MainThread.Enqueue(() => callback(result));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			var result = new Result();
			if (!IsLoggedIn)
			{
				result.Error = "Not logged in.";
			}
			else
			{
				var me = new JSONClass();
				me["id"] = "fb" + Math.Abs((accountName ?? "").GetHashCode());
				me["name"] = accountName;
				if (!string.IsNullOrEmpty(accountEmail))
				{
					me["email"] = accountEmail;
				}
				result.RawResult = me.ToString();
			}
			MainThread.Enqueue(() => callback(result));
		}
	}
}
