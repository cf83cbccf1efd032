using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Messaging;
using SimpleJSON;
using UnityEngine;

namespace DrasaNia
{
	/// <summary>
	/// The game's pub/sub traffic. Channels: the three chat channels the server names (local,
	/// regional, national); per territory (the zoom-14 tile holding an area: the first 14 digits of
	/// the area's quadkey) "tracking_" + territory for positions of players and drones, and
	/// "raid_" + territory for raid events and claims; per area "owner_" + areaId for messages to the
	/// area's owner. Messages are the JSON of PubnubChatData, PubnubTrackingData, PubnubRaidData
	/// (activityType "raid"), a claim ({"activityType":"claim","areaId","claimerId","faction",
	/// "nickname"}) and PubnubAreaOwnerData. Nothing is published before Init (menus, tutorial).
	/// </summary>
	public class PubnubManager : GameBehaviour
	{
		#region Public fields

		[Header("Server")]
		public string origin = "127.0.0.1:3000";

		[Header("Channels")]
		public string trackingChannelPrefix = "tracking_";
		public string raidChannelPrefix = "raid_";
		public string areaOwnerChannelPrefix = "owner_";
		public int chatHistoryCount = 20;

		#endregion Public fields

		#region Private fields

		/// <summary>
		/// Zoom of a territory; areas are zoom-18 tiles, so a territory holds 16 x 16 areas.
		/// </summary>
		private const int TerritoryZoom = 14;
		private const string RaidActivity = "raid";
		private const string ClaimActivity = "claim";
		private const int KeptBlocks = 20;
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private Pubnub client;
		private bool initialised;
		private int chatHistoriesPending;
		private readonly List<string> joinedChatChannels = new List<string>();
		private List<string> territoryChannels = new List<string>();
		private string areaOwnerChannel;
		private string subscribedAreaOwnerChannel;
		private Action<string> onAreaOwnerMessage;
		// A block is published by the defender and must reach the raider, so the defender knows
		// its own block messages by their text.
		private readonly List<string> publishedBlocks = new List<string>();

		#endregion Private fields

		#region Properties

		public string NationalChannel { get; private set; }
		public string RegionalChannel { get; private set; }
		public string LocalChannel { get; private set; }

		private Pubnub Client
		{
			// Made on first use, so an origin set after Awake (by the start) is the one used.
			get { return client ?? (client = new Pubnub(origin)); }
		}

		private string OwnID
		{
			get { return GameManager.PlayerData != null ? GameManager.PlayerData.ID : null; }
		}

		#endregion Properties

		#region Static

		public static string GetTerritoryIdFromAreaId(string areaId)
		{
			return areaId == null || areaId.Length <= TerritoryZoom ? areaId : areaId.Substring(0, TerritoryZoom);
		}

		/// <summary>
		/// A time token is Unix time in 100-ns units; the result is UTC.
		/// </summary>
		public static DateTime FromUnixTime(long timeToken)
		{
			return UnixEpoch.AddTicks(timeToken);
		}

		#endregion Static

		#region Unity callbacks

		public void OnDestroy()
		{
			if (client != null)
			{
				client.Dispose();
				client = null;
			}
		}

		#endregion Unity callbacks

		#region Chat

		public void SetChatChannels(string local, string regional, string national)
		{
			LocalChannel = local;
			RegionalChannel = regional;
			NationalChannel = national;
		}

		/// <summary>
		/// Game mode only: subscribes the chat channels not joined yet and, once each has joined, loads
		/// its recent messages (those up to the joining token; later ones come live) into its grid. Chat
		/// loading stops when their histories are in, at once when there are none.
		/// </summary>
		public void Init()
		{
			initialised = true;
			var chatChannels = new[] { NationalChannel, RegionalChannel, LocalChannel }.Where(c => !string.IsNullOrEmpty(c) && !joinedChatChannels.Contains(c)).Distinct().ToArray();
			joinedChatChannels.AddRange(chatChannels);
			chatHistoriesPending = chatChannels.Length;
			if (chatHistoriesPending == 0)
			{
				GUIManager.LoadingManager.StopChatLoading();
				return;
			}
			Client.Subscribe(chatChannels, OnChatMessage, LoadChatHistory);
		}

		public void PublishToChatChannel(string channel, PubnubChatData data)
		{
			if (!initialised || string.IsNullOrEmpty(channel))
			{
				return;
			}
			Client.Publish(channel, data.ToJSONString());
		}

		private void LoadChatHistory(string channel, long joinedAt)
		{
			Client.History(channel, chatHistoryCount, messages =>
			{
				// Key: the message text, Value: its time token.
				var chatMessages = messages.Where(m => m.Value <= joinedAt).Select(m => ToChatMessage(m.Key, m.Value)).Where(m => m != null).ToList();
				foreach (var grid in ChatGrids(channel))
				{
					GUIManager.chatPanel.chatAreaController.UpdateChatHistory(grid, chatMessages);
				}
				if (--chatHistoriesPending == 0)
				{
					GUIManager.LoadingManager.StopChatLoading();
				}
			});
		}

		private void OnChatMessage(string channel, string message, long timeToken)
		{
			var chatMessage = ToChatMessage(message, timeToken);
			if (chatMessage == null)
			{
				return;
			}
			foreach (var grid in ChatGrids(channel))
			{
				GUIManager.chatPanel.chatAreaController.UpdateChatMessage(grid, chatMessage);
			}
		}

		private IEnumerable<UITable> ChatGrids(string channel)
		{
			var chatArea = GUIManager.chatPanel.chatAreaController;
			if (channel == NationalChannel) yield return chatArea.nationalGridArea;
			if (channel == RegionalChannel) yield return chatArea.regionalGridArea;
			if (channel == LocalChannel) yield return chatArea.localGridArea;
		}

		private static ChatMessageData ToChatMessage(string message, long timeToken)
		{
			var json = Parse(message);
			if (json == null)
			{
				return null;
			}
			return new ChatMessageData { nickName = (string)json["nickname"], message = (string)json["msg"], timeToken = timeToken };
		}

		#endregion Chat

		#region Tracking and raids

		public void PublishToTrackingChannel(string territory, PubnubTrackingData data)
		{
			if (!initialised)
			{
				return;
			}
			Client.Publish(trackingChannelPrefix + territory, data.ToJSONString());
		}

		/// <summary>
		/// Subscribes the tracking and raid channels of the territories covering the block around
		/// the camera, and leaves those of territories no longer covered.
		/// </summary>
		public void SubscribeToTrackingChannels()
		{
			var block = Game.settings.GetBlock(GameManager.GetCameraGeoLocation());
			var bbox = new List<double> { block.xMin, block.yMin, block.xMax, block.yMax };
			var territories = new TileCover().getTiles(bbox, TerritoryZoom, TerritoryZoom).Select(t => t.QuadKey()).Distinct();
			var channels = territories.SelectMany(t => new[] { trackingChannelPrefix + t, raidChannelPrefix + t }).ToList();

			Client.Unsubscribe(territoryChannels.Except(channels).ToArray());
			Client.Subscribe(channels.Except(territoryChannels).ToArray(), OnTerritoryMessage);
			territoryChannels = channels;
			Console.Log(ConsoleMessageType.Pubnub, "Territory channels: " + string.Join(", ", channels.ToArray()));
		}

		/// <summary>
		/// A raid start also tells the area's owner, if it has one, on the area's owner channel.
		/// </summary>
		public void PublishToRaidChannel(string territory, PubnubRaidData data)
		{
			if (!initialised)
			{
				return;
			}
			var message = data.ToJSONString();
			if (data.raidEventType == RaidEventType.Block)
			{
				publishedBlocks.Add(message);
				if (publishedBlocks.Count > KeptBlocks)
				{
					publishedBlocks.RemoveAt(0);
				}
			}
			Client.Publish(raidChannelPrefix + territory, message);

			if (data.raidEventType == RaidEventType.Start && Game.GameGrid.HasArea(data.areaID) && Game.GameGrid[data.areaID].Claimed)
			{
				var ownerData = new PubnubAreaOwnerData { message = "Your area is being raided by " + GameManager.PlayerData.nickName + "!" };
				Client.Publish(areaOwnerChannelPrefix + data.areaID, ownerData.ToJSONString());
			}
		}

		public void PublishAreaClaimToRaidChannel(string areaId)
		{
			if (!initialised)
			{
				return;
			}
			var player = GameManager.PlayerData;
			JSONNode json = new JSONClass();
			json["activityType"] = ClaimActivity;
			json["areaId"] = areaId;
			json["claimerId"] = player.ID;
			json["faction"] = player.Faction.ToString();
			json["nickname"] = player.nickName;
			Client.Publish(raidChannelPrefix + GetTerritoryIdFromAreaId(areaId), json.ToString(string.Empty));
		}

		private void OnTerritoryMessage(string channel, string message, long timeToken)
		{
			var json = Parse(message);
			if (json == null)
			{
				return;
			}
			if (channel.StartsWith(trackingChannelPrefix))
			{
				OnTrackingMessage(json);
			}
			else if ((string)json["activityType"] == ClaimActivity)
			{
				OnClaimMessage(json);
			}
			else if ((string)json["activityType"] == RaidActivity)
			{
				OnRaidMessage(json, message);
			}
		}

		/// <summary>
		/// Reads back what PubnubTrackingData writes; numbers written with a decimal comma are read
		/// too.
		/// </summary>
		private void OnTrackingMessage(JSONNode json)
		{
			var data = new PubnubTrackingData { id = (string)json["id"], isDrone = (string)json["drone"] == "1" };
			if (string.IsNullOrEmpty(data.id) || data.id == OwnID)
			{
				return;
			}
			if (!ParseFloat(json["lon"], out data.lon) || !ParseFloat(json["lat"], out data.lat) || !ParseFloat(json["rotation"], out data.rotation))
			{
				Console.LogWarning(ConsoleMessageType.Pubnub, "Tracking message with unreadable numbers: " + json.ToString(string.Empty));
				return;
			}
			Faction faction;
			if (json.HasKey("faction") && Enum.TryParse((string)json["faction"], true, out faction))
			{
				data.faction = faction;
			}
			GameManager.UpdatePointerLocation(data);
		}

		/// <summary>
		/// Start and end are published by the raider and skipped when that is this player; a block
		/// is published by the defender and reaches the raider, skipped only by its publisher.
		/// </summary>
		private void OnRaidMessage(JSONNode json, string message)
		{
			RaidEventType eventType;
			if (!Enum.TryParse((string)json["status"], true, out eventType))
			{
				return;
			}
			var data = new PubnubRaidData
			{
				raiderID = (string)json["raiderId"] ?? string.Empty,
				areaID = (string)json["areaId"],
				raidEventType = eventType,
				coin = json["resources"]["coin"].AsInt,
				energy = json["resources"]["energy"].AsInt
			};
			var own = eventType == RaidEventType.Block ? publishedBlocks.Remove(message) : data.raiderID == OwnID;
			if (own || string.IsNullOrEmpty(data.areaID) || !Game.GameGrid.HasArea(data.areaID))
			{
				return;
			}
			Game.UpdateRaidData(data);
		}

		private void OnClaimMessage(JSONNode json)
		{
			var areaId = (string)json["areaId"];
			var claimerId = (string)json["claimerId"];
			Faction faction;
			if (string.IsNullOrEmpty(claimerId) || claimerId == OwnID || string.IsNullOrEmpty(areaId) || !Game.GameGrid.HasArea(areaId)
			    || !Enum.TryParse((string)json["faction"], true, out faction))
			{
				return;
			}
			Game.UpdateClaimedArea(areaId, new PlayerData { ID = claimerId, Faction = faction, nickName = (string)json["nickname"] ?? string.Empty });
		}

		#endregion Tracking and raids

		#region Area owner

		public void SetAreaOwnerChannel(string areaId)
		{
			areaOwnerChannel = areaOwnerChannelPrefix + areaId;
		}

		/// <summary>
		/// Listens on the channel set by SetAreaOwnerChannel (leaving an earlier one); each message's
		/// "msg" goes to the callback.
		/// </summary>
		public void SubscribeToAreaOwnerChannel(Action<string> onMessage)
		{
			onAreaOwnerMessage = onMessage;
			if (subscribedAreaOwnerChannel != null && subscribedAreaOwnerChannel != areaOwnerChannel)
			{
				Client.Unsubscribe(new[] { subscribedAreaOwnerChannel });
			}
			subscribedAreaOwnerChannel = areaOwnerChannel;
			if (areaOwnerChannel != null)
			{
				Client.Subscribe(new[] { areaOwnerChannel }, OnAreaOwnerMessage);
			}
		}

		private void OnAreaOwnerMessage(string channel, string message, long timeToken)
		{
			var json = Parse(message);
			if (json != null && onAreaOwnerMessage != null)
			{
				onAreaOwnerMessage((string)json["msg"]);
			}
		}

		#endregion Area owner

		#region Helpers

		private static JSONNode Parse(string message)
		{
			try
			{
				return JSON.Parse(message);
			}
			catch (FormatException e)
			{
				Console.LogWarning(ConsoleMessageType.Pubnub, "Message is not JSON: " + e.Message);
				return null;
			}
		}

		private static bool ParseFloat(string text, out float value)
		{
			value = 0;
			return text != null && float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		#endregion Helpers
	}
}
