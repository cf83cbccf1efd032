using System;

namespace DrasaNia
{
	// Placeholder with the members the callers use; issue 6 writes the pub/sub manager.
	public class PubnubManager : GameBehaviour
	{
		public string NationalChannel { get; private set; }
		public string RegionalChannel { get; private set; }
		public string LocalChannel { get; private set; }

		public static string GetTerritoryIdFromAreaId(string areaId) { return areaId.Substring(0, 14); }
		public static DateTime FromUnixTime(long timeToken) { return DateTimeOffset.FromUnixTimeMilliseconds(timeToken / 10000).UtcDateTime; }
		public void SetChatChannels(string local, string regional, string national) { LocalChannel = local; RegionalChannel = regional; NationalChannel = national; }
		public void Init() { }
		public void PublishToChatChannel(string channel, PubnubChatData data) { }
		public void PublishToTrackingChannel(string territory, PubnubTrackingData data) { }
		public void SubScribeToTrackingChannels() { }
		public void PublishToRaidChannel(string territory, PubnubRaidData data) { }
		public void PublishAreaClaimToRaidChannel(string areaId) { }
		public void SetAreaOwnerChannel(string areaId) { }
		public void SuscribeToAreaOwnerChannel(Action<string> onMessage) { }
	}
}
