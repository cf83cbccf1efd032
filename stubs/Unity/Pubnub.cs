// Stand-in for the PubNub client plug-in (the hosted pub/sub service's SDK, not rebuilt): only what
// PubnubManager calls, subscribe, unsubscribe, publish and history, over HTTP to the pub/sub part of
// stubs/Server (routes under /pubsub/). One background long-poll loop per client; every callback runs
// on the engine's main thread; a request that fails is logged, never thrown (the loop tries again).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Messaging
{
	/// <summary>
	/// A pub/sub client for one origin ("host:port"). Time tokens are the server's: Unix time in
	/// 100-ns units, increasing with every publish.
	/// </summary>
	public class Pubnub : IDisposable
	{
		private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);

		private readonly string baseUrl;
		private readonly HttpClient http;
		private readonly object sync = new object();
		private readonly Dictionary<string, Subscription> subscriptions = new Dictionary<string, Subscription>();
		private readonly CancellationTokenSource stop = new CancellationTokenSource();
		private CancellationTokenSource poll;
		private Task loop;

		/// <summary>
		/// One subscribed channel: its handlers and the token it joined at (messages up to that token
		/// are not delivered to it).
		/// </summary>
		private class Subscription
		{
			public Action<string, string, long> onMessage;
			public Action<string, long> onConnect;
			public bool joined;
			public long since;
		}

		public Pubnub(string origin)
		{
			var address = origin.Contains("://") ? origin : "http://" + origin;
			baseUrl = address.TrimEnd('/') + "/pubsub/";
			http = new HttpClient(new SocketsHttpHandler { UseProxy = false, ConnectTimeout = TimeSpan.FromSeconds(5) })
			{
				Timeout = TimeSpan.FromSeconds(30)
			};
		}

		#region Public methods

		/// <summary>
		/// Adds the channels to the subscription (a channel already there only gets the new handlers).
		/// onMessage(channel, message, timeToken) gets each message published on a channel after it
		/// joined; onConnect(channel, timeToken) tells when a channel has joined and at which token.
		/// </summary>
		public void Subscribe(string[] channels, Action<string, string, long> onMessage, Action<string, long> onConnect = null)
		{
			lock (sync)
			{
				if (stop.IsCancellationRequested)
				{
					return;
				}
				var added = false;
				foreach (var channel in channels.Where(c => !string.IsNullOrEmpty(c)).Distinct())
				{
					Subscription subscription;
					if (subscriptions.TryGetValue(channel, out subscription))
					{
						subscription.onMessage = onMessage;
						subscription.onConnect = onConnect;
					}
					else
					{
						subscriptions[channel] = new Subscription { onMessage = onMessage, onConnect = onConnect };
						added = true;
					}
				}
				if (added)
				{
					RestartPoll();
				}
			}
		}

		/// <summary>
		/// Leaves the channels; nothing more is delivered for them.
		/// </summary>
		public void Unsubscribe(string[] channels)
		{
			lock (sync)
			{
				var removed = false;
				foreach (var channel in channels)
				{
					removed |= channel != null && subscriptions.Remove(channel);
				}
				if (removed)
				{
					RestartPoll();
				}
			}
		}

		/// <summary>
		/// Publishes the text on the channel; a failure is logged and the message dropped.
		/// </summary>
		public void Publish(string channel, string message)
		{
			var url = baseUrl + "publish/" + Uri.EscapeDataString(channel);
			Task.Run(async () =>
			{
				try
				{
					using (var content = new StringContent(message ?? "", Encoding.UTF8, "text/plain"))
					using (var response = await http.PostAsync(url, content, stop.Token).ConfigureAwait(false))
					{
						response.EnsureSuccessStatusCode();
					}
				}
				catch (Exception e)
				{
					Warn("Pubnub: publish on " + channel + " dropped: " + e.Message);
				}
			});
		}

		/// <summary>
		/// The last count messages of the channel, oldest first, as (message text, time token); a
		/// failure is logged and onDone not called.
		/// </summary>
		public void History(string channel, int count, Action<List<KeyValuePair<string, long>>> onDone)
		{
			var url = baseUrl + "history/" + Uri.EscapeDataString(channel) + "/" + count;
			Task.Run(async () =>
			{
				try
				{
					var text = await http.GetStringAsync(url, stop.Token).ConfigureAwait(false);
					var messages = ReadMessages(text).Select(m => new KeyValuePair<string, long>(m.Item2, m.Item3)).ToList();
					Deliver(() => onDone(messages));
				}
				catch (Exception e)
				{
					Warn("Pubnub: history of " + channel + " failed: " + e.Message);
				}
			});
		}

		/// <summary>
		/// Stops the subscribe loop and the pending requests; no callback runs afterwards.
		/// </summary>
		public void Dispose()
		{
			lock (sync)
			{
				if (stop.IsCancellationRequested)
				{
					return;
				}
				stop.Cancel();
				subscriptions.Clear();
			}
			http.Dispose();
		}

		#endregion Public methods

		#region Subscribe loop

		/// <summary>
		/// Called under the lock when the channel set changes: the poll under way is dropped and a new
		/// one asks for the new set from the same token, so no message of a kept channel is lost.
		/// </summary>
		private void RestartPoll()
		{
			if (poll != null)
			{
				poll.Cancel();
			}
			if (loop == null)
			{
				loop = Task.Run(Loop);
			}
		}

		private async Task Loop()
		{
			long token = 0;
			while (!stop.IsCancellationRequested)
			{
				string[] channels;
				List<Subscription> joining;
				CancellationTokenSource current;
				lock (sync)
				{
					if (stop.IsCancellationRequested)
					{
						return;
					}
					channels = subscriptions.Keys.ToArray();
					joining = subscriptions.Values.Where(s => !s.joined).ToList();
					current = poll = CancellationTokenSource.CreateLinkedTokenSource(stop.Token);
				}

				try
				{
					if (channels.Length == 0)
					{
						await Task.Delay(Timeout.Infinite, current.Token).ConfigureAwait(false);
						continue;
					}

					var path = baseUrl + "subscribe/" + string.Join(",", channels.Select(Uri.EscapeDataString)) + "/";
					if (joining.Count > 0)
					{
						// Token 0 asks for the server's current token: the new channels start there.
						var now = ReadToken(await http.GetStringAsync(path + "0", current.Token).ConfigureAwait(false));
						lock (sync)
						{
							if (token == 0)
							{
								token = now;
							}
							foreach (var subscription in joining)
							{
								subscription.joined = true;
								subscription.since = now;
								var onConnect = subscription.onConnect;
								if (onConnect != null)
								{
									var channel = subscriptions.FirstOrDefault(p => p.Value == subscription).Key;
									if (channel != null)
									{
										Deliver(() => onConnect(channel, now));
									}
								}
							}
						}
						continue;
					}

					var text = await http.GetStringAsync(path + token, current.Token).ConfigureAwait(false);
					var next = ReadToken(text);
					foreach (var entry in ReadMessages(text))
					{
						var channel = entry.Item1;
						var message = entry.Item2;
						var timeToken = entry.Item3;
						Subscription subscription;
						lock (sync)
						{
							subscriptions.TryGetValue(channel, out subscription);
						}
						if (subscription != null && timeToken > subscription.since)
						{
							Deliver(() =>
							{
								Subscription now;
								lock (sync)
								{
									subscriptions.TryGetValue(channel, out now);
								}
								// Left (or left and joined again) since: not for this subscription.
								if (now == subscription)
								{
									subscription.onMessage(channel, message, timeToken);
								}
							});
						}
					}
					token = Math.Max(token, next);
				}
				catch (Exception e)
				{
					if (stop.IsCancellationRequested)
					{
						return;
					}
					if (!current.IsCancellationRequested)
					{
						Warn("Pubnub: subscribe failed, retrying: " + e.Message);
						await Pause().ConfigureAwait(false);
					}
				}
				finally
				{
					lock (sync)
					{
						if (poll == current)
						{
							poll = null;
						}
					}
					current.Dispose();
				}
			}
		}

		#endregion Subscribe loop

		#region Helpers

		private async Task Pause()
		{
			try
			{
				await Task.Delay(RetryDelay, stop.Token).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Runs the callback in a frame, unless the client has been disposed by then.
		/// </summary>
		private void Deliver(Action callback)
		{
			MainThread.Enqueue(() =>
			{
				if (!stop.IsCancellationRequested)
				{
					callback();
				}
			});
		}

		/// <summary>
		/// Logs in a frame, unless the client has been disposed by then (its requests are cancelled).
		/// </summary>
		private void Warn(string text)
		{
			Deliver(() => Debug.LogWarning(text));
		}

		private static long ReadToken(string json)
		{
			using (var document = JsonDocument.Parse(json))
			{
				return long.Parse(document.RootElement.GetProperty("timetoken").GetString());
			}
		}

		/// <summary>
		/// The "messages" of an answer as (channel, message text, time token).
		/// </summary>
		private static List<Tuple<string, string, long>> ReadMessages(string json)
		{
			var result = new List<Tuple<string, string, long>>();
			using (var document = JsonDocument.Parse(json))
			{
				foreach (var entry in document.RootElement.GetProperty("messages").EnumerateArray())
				{
					result.Add(Tuple.Create(entry.GetProperty("channel").GetString(), entry.GetProperty("message").GetString(),
						long.Parse(entry.GetProperty("timetoken").GetString())));
				}
			}
			return result;
		}

		#endregion Helpers
	}
}
