// Stand-in for the BestHTTP plug-in: only the members the game's scripts call, over real HTTP.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	/// <summary>
	/// Holds the one HTTP client of the process and its cookie jar, which keeps the server's session.
	/// </summary>
	public static class HTTPManager
	{
		private static readonly object sync = new object();
		private static HttpClient client;

		/// <summary>
		/// Forgets every cookie (the session): later requests go through a new client with an empty
		/// jar. Requests already under way finish on the old one.
		/// </summary>
		public static void ClearCookies()
		{
			lock (sync)
			{
				client = null;
			}
		}

		internal static HttpClient Client
		{
			get
			{
				lock (sync)
				{
					if (client == null)
					{
						SocketsHttpHandler handler = new SocketsHttpHandler
						                             {
							                             CookieContainer = new CookieContainer(),
							                             UseCookies = true,
							                             UseProxy = false,
							                             AllowAutoRedirect = true,
							                             ConnectTimeout = TimeSpan.FromSeconds(20)
						                             };
						client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) };
					}

					return client;
				}
			}
		}
	}

	/// <summary>
	/// One request. Send runs it in the background; the callback is delivered on the engine's main
	/// thread, with a null response (and Exception set) when no answer came.
	/// </summary>
	public class HTTPRequest
	{
		private readonly HTTPMethods method;
		private readonly OnRequestFinishedDelegate callback;
		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		private volatile Uri currentUri;
		private volatile Exception exception;

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			currentUri = uri;
			this.method = method;
			this.callback = callback;
		}

		/// <summary>
		/// The address the request was made for.
		/// </summary>
		public Uri Uri { get; private set; }

		/// <summary>
		/// The address asked last: the request's own, or where a redirect led.
		/// </summary>
		public Uri CurrentUri
		{
			get { return currentUri; }
		}

		/// <summary>
		/// Why no response came (connection refused, time-out ...); null otherwise.
		/// </summary>
		public Exception Exception
		{
			get { return exception; }
		}

		public void SetHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		/// <summary>
		/// Adds a form field; the fields are sent as application/x-www-form-urlencoded.
		/// </summary>
		public void AddField(string name, string value)
		{
			fields.Add(new KeyValuePair<string, string>(name, value));
		}

		public void Send()
		{
			HttpRequestMessage message = BuildMessage();
			HttpClient client = HTTPManager.Client;
			int generation = UnityEngine.MainThread.Generation;
			Task.Run(() => Run(client, message, generation));
		}

		private HttpRequestMessage BuildMessage()
		{
			HttpRequestMessage message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, Uri);

			if (method == HTTPMethods.Post || fields.Count > 0)
			{
				message.Content = new FormUrlEncodedContent(fields.ToArray());
			}

			foreach (KeyValuePair<string, string> header in headers)
			{
				message.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}

			return message;
		}

		private async Task Run(HttpClient client, HttpRequestMessage message, int generation)
		{
			HTTPResponse response = null;

			try
			{
				using (HttpResponseMessage answer = await client.SendAsync(message).ConfigureAwait(false))
				{
					if (answer.RequestMessage != null && answer.RequestMessage.RequestUri != null)
					{
						currentUri = answer.RequestMessage.RequestUri;
					}

					response = new HTTPResponse(answer.IsSuccessStatusCode, await answer.Content.ReadAsStringAsync().ConfigureAwait(false));
				}
			}
			catch (Exception e)
			{
				exception = e;
				response = null;
			}
			finally
			{
				message.Dispose();
			}

			if (callback != null)
			{
				HTTPResponse finalResponse = response;
				UnityEngine.MainThread.Enqueue(() => callback(this, finalResponse), generation);
			}
		}
	}

	/// <summary>
	/// The server's answer to a request.
	/// </summary>
	public class HTTPResponse
	{
		internal HTTPResponse(bool isSuccess, string text)
		{
			IsSuccess = isSuccess;
			DataAsText = text;
		}

		/// <summary>
		/// True for a 2xx status.
		/// </summary>
		public bool IsSuccess { get; private set; }

		public string DataAsText { get; private set; }
	}
}
