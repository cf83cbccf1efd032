using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using DrasaNia;
using UnityEngine;
using Xunit;
using Managers = DrasaNia.Managers;

/// <summary>
/// Pub/sub jobs (J18's owner alert, J19, J20, J21): the player's start receives through its scenes,
/// and the other players are stood in for by publishing on the pub/sub stand-in and calling the
/// game API over HTTP, as their devices would, or by a start of their own.
/// </summary>
public class PubsubTests
{
    /// <summary>
    /// The chat channels the server names for the start's location (level_1, level_2, level_3).
    /// </summary>
    const string National = "chat_c10n0e", Regional = "chat_r52n4e_c10n0e", Local = "chat_t523n48e_r52n4e_c10n0e";

    /// <summary>
    /// Zoom-18 areas near the start's location (4.89, 52.37), in its territory, beside the area the
    /// player stands in; the POI is one of the first.
    /// </summary>
    const string NearArea = "120202110131101212", OtherArea = "120202110131101203", NearPoi = "4.89196 52.37106";

    static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseProxy = false });

    [Fact]
    public void OwnerOfTheFirstStoredClaimGetsAMessageBoxWhenAnotherStartRaidsIt()
    {
        using var s = TutorialTests.PlayToSignup(new Session());
        Accounts.SignUp(s.Server, "olga");
        Accounts.SignUp(s.Server, "rolf", "evolved");
        s.SignIn("olga", "secret");
        s.UntilScreenShows("[joinTeamPanel]");
        Reenter(s);
        var home = HomeArea();
        s.Run("tap " + InArea(home));
        s.Run("call PopupButton:Claim OnClick");
        s.Until(() => Managers.GameManager.ClaimedAreaIDs.Contains(home.id), what: "the claim to be stored");
        using (var olga = Accounts.LogIn(s.Server, "olga"))
        {
            olga.PostAsync("api/poi/harvest/" + NearArea + "/" + NearArea + "_1", null).Wait();
            olga.PostAsync("api/area/transferResources/to/" + home.id, null).Wait();
        }
        Reenter(s);

        using var rolf = new OtherStart(s, "rolf", home.geoLocation);
        rolf.Until(s, "map", "no map in scene Debug");
        rolf.Until(s, "call DebugScreen OnGo", "> call DebugScreen OnGo");
        rolf.Until(s, "map", "area " + home.id);
        rolf.Until(s, "tap " + InArea(home), "tapped");
        rolf.Until(s, "screen", "START RAID");
        rolf.Until(s, "call PopupButton:Start_Raid OnClick", "> call PopupButton:Start_Raid OnClick");
        s.UntilScreenShows("messageBox/label: Your area is being raided by rolf!", 30);
    }

    [Fact]
    public void ChatTabsShowHistorySendAndReceiveAndThePanelSlidesOpenAndShut()
    {
        using var s = new Session();
        Accounts.SignUp(s.Server, "nina");
        Publish(s, National, Chat(National, "olaf", "earlier news"));
        s.EnterGame("nina");
        var chat = Managers.GUIManager.chatPanel.chatAreaController;
        var fold = Managers.GUIManager.chatPanel.foldButton.GetComponent<DragButton>();

        s.Run("call DragButton OnClick");
        s.Until(() => Near(fold.transform.position, fold.to.position), what: "the chat to slide open");
        Assert.Equal("C10N0E", chat.channelNameLabel.text);
        s.Until(() => Rows(chat.nationalGridArea) == "olaf: earlier news", what: "the national history");
        s.Run("call GUIManager ShowRegionalChat");
        Assert.Equal("C10N0E, R52N4E", chat.channelNameLabel.text);
        s.Run("call GUIManager ShowLocalChat");
        Assert.Equal("C10N0E, R52N4E, T523N48E", chat.channelNameLabel.text);

        s.Run("call GUIManager SendChatMessage");
        s.Run("type ChatAreaController.inputMessage hello");
        s.Run("call GUIManager SendChatMessage");
        Assert.Equal("", chat.inputMessage.value);
        s.Until(() => Rows(chat.localGridArea) == "nina: hello", what: "the sent message");
        Assert.Equal("hello", (string)Assert.Single(Messages(s, Local))["msg"]);

        Publish(s, Regional, Chat(Regional, "olaf", "anyone near?"));
        s.Run("call GUIManager ShowRegionalChat");
        s.Until(() => Rows(chat.regionalGridArea) == "olaf: anyone near?", what: "the received message");

        s.Run("call DragButton OnClick");
        s.Until(() => Near(fold.transform.position, fold.from.position), what: "the chat to slide shut");

        // A sign-in after a logout: each history message once, and the chat loading ends.
        s.Run("call WWWManager Logout");
        s.UntilScreenShows("[factionSelection]");
        s.SignIn("nina", "secret");
        s.Until(() => Managers.Game.GameStarted && !s.Screen().Contains("[factionSelection]") && !Managers.GUIManager.loadingScreen.activeSelf, what: "the game after the sign-in");
        s.Wait(1);
        Assert.Equal("olaf: anyone near?", Rows(chat.regionalGridArea));
        s.Run("call GUIManager ShowNationalChat");
        Assert.Equal("olaf: earlier news", Rows(chat.nationalGridArea));
        s.Run("call GUIManager ShowLocalChat");
        Assert.Equal("nina: hello", Rows(chat.localGridArea));

        // Opened and shut again while the first slide runs: the second slide alone ends, shut.
        s.Run("call DragButton OnClick");
        s.Run("call DragButton OnClick");
        s.Wait(1);
        Assert.True(Near(fold.transform.position, fold.from.position), "shut after a quick double toggle");
    }

    [Fact]
    public void OwnPositionAndDroneArePublishedAndOthersAppearMoveVanishAndShowTheirName()
    {
        using var s = new Session();
        var pia = Accounts.SignUp(s.Server, "pia", "evolved");
        Accounts.SignUp(s.Server, "tom");
        Claim(s, "tom", NearArea);
        var paul = Accounts.SignUp(s.Server, "paul");
        string tracking;
        // On a device whose locale writes decimal commas, the requests and the positions keep dots.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            s.EnterGame("paul");
            tracking = "tracking_" + PubnubManager.GetTerritoryIdFromAreaId(HomeArea().id);
            s.Until(() => Messages(s, tracking).Any(m => (string)m["id"] == paul && (string)m["drone"] == "0" && At(m, 4.89, 52.37)), what: "the own position");
            s.Run("tap " + NearPoi);
            s.Run("call PopupButton:Harvest_with_Drone OnClick");
            s.Until(() => Messages(s, tracking).Any(m => (string)m["id"] == paul && (string)m["drone"] == "1" && (string)m["faction"] == "Human"), what: "the own drone");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        PublishUntil(s, tracking, Tracking(pia, 4.8905f, 52.3703f), () => OtherPlayer(pia) != null, "pia to appear");
        Assert.Equal("pia", OtherPlayer(pia).PlayerData.nickName);
        Publish(s, tracking, Tracking(pia, 4.8910f, 52.3706f));
        s.Until(() => Near(OtherPlayer(pia).transform.position, Managers.Game.Map[new GeoLocation(4.8910f, 52.3706f)]), what: "pia to move");
        Publish(s, tracking, Tracking(pia, 4.8915f, 52.3708f, Faction.Evolved));
        s.Until(() => OtherDrone(pia) != null, what: "pia's drone");

        s.Run("tap 4.8910 52.3706");
        Assert.Equal("pia", Managers.GUIManager.gameInfoPopupBoxes.playerBox.playerName.text);
        Assert.Contains("[gameInfoPopupBoxes]", s.Screen());

        s.Wait(15);
        Assert.True(OtherPlayer(pia) != null && OtherDrone(pia) != null, "still shown 15 s after the last update");
        s.Wait(6);
        Assert.True(OtherPlayer(pia) == null && OtherDrone(pia) == null, "gone 21 s after the last update\n" + s.Map());
    }

    [Fact]
    public void OtherPlayersClaimsAndRaidsUpdateAreasAndRaidIndicators()
    {
        using var s = new Session();
        var rita = Accounts.SignUp(s.Server, "rita", "evolved");
        Claim(s, "rita", NearArea, NearArea + "_1");
        var ravi = Accounts.SignUp(s.Server, "ravi");
        Accounts.SignUp(s.Server, "una");
        s.EnterGame("una");
        var grid = Managers.Game.GameGrid;
        Assert.Equal((19, 33), (grid[NearArea].coins, grid[NearArea].energy));
        var raids = "raid_" + PubnubManager.GetTerritoryIdFromAreaId(OtherArea);

        Claim(s, "rita", OtherArea);
        var claim = new JsonObject { ["activityType"] = "claim", ["areaId"] = OtherArea, ["claimerId"] = rita, ["faction"] = "Evolved", ["nickname"] = "rita" };
        PublishUntil(s, raids, claim.ToJsonString(), () => grid[OtherArea].Claimed, "rita's claim");
        Assert.Equal(("rita", Faction.Evolved), (grid[OtherArea].ownerNickName, grid[OtherArea].ownerFaction.Value));

        Publish(s, raids, new PubnubRaidData { raiderID = ravi, areaID = NearArea, raidEventType = RaidEventType.Start, coin = 2, energy = 2 }.ToJSONString());
        s.Until(() => grid[NearArea].raidData.isBeingRaided && RaidIndicators() == 1, what: "the raid indicator");
        Publish(s, raids, new PubnubRaidData { raiderID = ravi, areaID = NearArea, raidEventType = RaidEventType.End, coin = 2, energy = 3 }.ToJSONString());
        s.Until(() => !grid[NearArea].raidData.isBeingRaided && RaidIndicators() == 0, what: "the raid to end");
        Assert.Equal((17, 30), (grid[NearArea].coins, grid[NearArea].energy));
    }

    #region Helpers

    static void Reenter(Session s)
    {
        s.Restart();
        s.Until(() => Managers.Game.GameStarted && Managers.GameManager.GameMode == GameMode.Game, what: "the game to start");
    }

    static Area HomeArea() => Managers.Game.GetAreaOfGeoLocation(Managers.GameManager.GetPlayerGeoLocation());

    /// <summary>
    /// A point inside the area near its corner farthest from the player, so no icon takes the tap.
    /// </summary>
    static string InArea(Area area)
    {
        var player = Managers.GameManager.GetPlayerGeoLocation().ToVector2();
        var corner = area.cellGeoVertices.OrderByDescending(v => (v.ToVector2() - player).magnitude).First().ToVector2();
        var point = corner + (area.geoLocation.ToVector2() - corner) * 0.2f;
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", point.x, point.y);
    }

    static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 0.01f;

    static string Rows(UITable grid) =>
        string.Join("\n", grid.GetComponentsInChildren<ChatMessageBox>().Select(b => b.userNameLabel.text + ": " + b.messageLabel.text));

    static PlayerGameIcon OtherPlayer(string id) =>
        UnityEngine.Object.FindObjectsOfType<PlayerGameIcon>().FirstOrDefault(i => i.PlayerData != null && i.PlayerData.ID == id);

    static Drone OtherDrone(string id) => UnityEngine.Object.FindObjectsOfType<Drone>().FirstOrDefault(d => d.ID == id);

    static int RaidIndicators() =>
        UnityEngine.Object.FindObjectsOfType<GameObject>().Count(o => o.name == Managers.GameManager.raidIndicatorPrefab.name + "(Clone)");

    /// <summary>
    /// What another player's device sends: a chat line, a position (a drone when a faction is given).
    /// </summary>
    static string Chat(string channel, string nickname, string text) =>
        new JsonObject { ["channel"] = channel, ["nickname"] = nickname, ["msg"] = text, ["time"] = "12:00" }.ToJsonString();

    static string Tracking(string id, float lon, float lat, Faction? droneOf = null) =>
        new PubnubTrackingData { id = id, lon = lon, lat = lat, isDrone = droneOf != null, faction = droneOf }.ToJSONString();

    static bool At(JsonNode m, double lon, double lat) =>
        Math.Abs(Number(m["lon"]) - lon) < 1e-4 && Math.Abs(Number(m["lat"]) - lat) < 1e-4;

    static double Number(JsonNode node) => double.Parse((string)node, CultureInfo.InvariantCulture);

    static void Publish(Session s, string channel, string text) =>
        Http.PostAsync(s.Server.Url + "pubsub/publish/" + Uri.EscapeDataString(channel), new StringContent(text)).Result.EnsureSuccessStatusCode();

    /// <summary>
    /// A start hears only what is published after it joined a channel, and joining takes a moment:
    /// publishes again each second until the start shows the message.
    /// </summary>
    static void PublishUntil(Session s, string channel, string text, Func<bool> shown, string what)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (true)
        {
            Publish(s, channel, text);
            try
            {
                s.Until(shown, 1, what);
                return;
            }
            catch (TimeoutException) when (DateTime.UtcNow < end)
            {
            }
        }
    }

    /// <summary>
    /// The published messages of a channel, read back through the server's history route.
    /// </summary>
    static List<JsonNode> Messages(Session s, string channel) =>
        JsonNode.Parse(Http.GetStringAsync(s.Server.Url + "pubsub/history/" + Uri.EscapeDataString(channel) + "/100").Result)["messages"].AsArray()
            .Select(m => JsonNode.Parse((string)m["message"])).ToList();

    /// <summary>
    /// Another player claims the area on the server; with a POI, what it harvests there is stored
    /// in the area.
    /// </summary>
    static void Claim(Session s, string name, string areaId, string poiId = null)
    {
        using var client = Accounts.LogIn(s.Server, name);
        Assert.Contains("quadkeyId", client.PostAsync("api/area/claim/" + areaId, null).Result.Content.ReadAsStringAsync().Result);
        if (poiId != null)
        {
            client.PostAsync("api/poi/harvest/" + areaId + "/" + poiId, null).Wait();
            client.PostAsync("api/area/transferResources/to/" + areaId, null).Wait();
        }
    }

    /// <summary>
    /// Another player's device: the start (example/) in a process of its own, with the login a start
    /// keeps after signing in, at the given place; it takes typed commands.
    /// </summary>
    sealed class OtherStart : IDisposable
    {
        readonly Process process;
        readonly string prefs = Path.GetTempFileName();
        readonly StringBuilder output = new StringBuilder();

        public OtherStart(Session s, string name, GeoLocation at)
        {
            File.WriteAllLines(prefs, new[] { "drasania.email\t" + name + "@example.org", "drasania.password\tsecret" });
            var args = string.Format(CultureInfo.InvariantCulture, "\"{0}\" --server {1} --prefs \"{2}\" --location {3},{4} --quiet",
                typeof(Example.Player).Assembly.Location, s.Server.Url, prefs, at.Longitude, at.Lattitude);
            process = Process.Start(new ProcessStartInfo("dotnet", args) { RedirectStandardInput = true, RedirectStandardOutput = true });
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        /// <summary>
        /// Types the command again each second, while the session's frames run in real time, until
        /// the other start has printed the text.
        /// </summary>
        public void Until(Session s, string command, string text)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            lock (output)
            {
                output.Clear();
            }
            while (true)
            {
                process.StandardInput.WriteLine(command);
                for (var next = DateTime.UtcNow.AddSeconds(1); DateTime.UtcNow < next;)
                {
                    s.Frames(1);
                    Thread.Sleep(50);
                }
                lock (output)
                {
                    if (output.ToString().Contains(text))
                    {
                        return;
                    }
                    if (DateTime.UtcNow > end)
                    {
                        throw new TimeoutException("Timed out waiting for '" + text + "' from the other start\n" + output);
                    }
                }
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(prefs);
        }
    }

    #endregion Helpers
}
