/*
 * Drives the game end to end through a Session, checking how the map, its popups, drones, raids
 * and the HUD behave. Each test first uses Device accounts to sign up, claim, harvest, store or
 * raid through the server, then enters the game as one player and acts through Gps, Tap, Popup and
 * Press, which send console commands to the session. Tiles turns the server's grid answer into
 * Tile and Poi records ordered by distance from the fixed player location, so the tests can pick
 * areas and POIs relative to the player. Most of this setup happens before EnterGame, so the
 * loaded map already shows it; later changes reach the game through raid announcements or the
 * player's own presses.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using DrasaNia;
using UnityEngine;
using Xunit;
using Managers = DrasaNia.Managers;
using Object = UnityEngine.Object;

/// <summary>
/// Map jobs against the server stand-in (J13, J15, J16, J17, J18, J23) and the choice of popup.
/// What other devices did (claims, stock in bases, raids) is put in place through the server, as
/// their games would have done it; areas and POIs are picked from the server's grid around the player.
/// </summary>
public class MapTests
{
	/// <summary>
	/// POI category that Tiles.Pois(Bank) uses to pick banks; Harvestable takes every other
	/// category.
	/// </summary>
	private const int Bank = 46;

	[Fact]
	public void MapShowsGridOwnBaseNearestPoisFirstBankDetailsAndHud()
	{
		// The session is disposed when the test leaves this scope, even after a failed assertion.
		using var session = new Session();
		var ann = new Device(session, "ann");
		var tiles = ann.Tiles();
		var bank = tiles.Pois(Bank).First();
		// These POIs yield both coin and energy, so every amount below has two nonzero parts;
		// both[1] requires at least two such POIs in the grid.
		var both = tiles.Harvestable.Where(p => p.Coin > 0 && p.Energy > 0).ToList();
		ann.Claim(tiles.Home);
		// The first harvest goes to the bank and only the second stays carried, so the deposit and
		// the bars show different amounts.
		var banked = ann.Harvest(both[0]);
		ann.Post("poi/transferToBank/" + bank.AreaId + "/" + bank.Id);
		var carried = ann.Harvest(both[1]);
		session.EnterGame("ann");
		var gui = Managers.GUIManager;
		// The bars open on what the player carries, as every later update shows it.
		Assert.Equal(carried.coin.ToString(), gui.coinsBar.valueLabel.text);

		var game = Managers.Game;
		var areas = game.GameGrid.Areas.ToList();
		// The game holds exactly as many areas as the server's grid answer had tiles.
		Assert.Equal(tiles.All.Count, areas.Count);
		var mesh = game.gridOverlay.GetComponent<MeshFilter>().mesh;
		// Four vertices per area, with area i's quad starting at vertex 4*i; the next lines read
		// each area's tint from that first UV.
		Assert.Equal(4 * areas.Count, mesh.vertexCount);
		var tints = areas.Select((a, i) => mesh.uv[4 * i]).ToList();
		// The tint of the first unclaimed area serves as the unclaimed tint, and an area must
		// differ from it exactly when claimed; FindIndex gives -1 when every area is claimed, so
		// the grid needs at least one unclaimed area.
		Assert.Equal(areas.Select(a => a.Claimed), tints.Select(t => t != tints[areas.FindIndex(a => !a.Claimed)]));
		Assert.Equal("ann", game.GameGrid[tiles.Home.Id].ownerNickName);
		// Only ann's base exists, so there is exactly one base icon, placed at the home area's
		// Unity position.
		Assert.Equal(game.GetUnityPosition(tiles.Home.Id), Assert.Single(Icons<PlayerBase>()).transform.position);

		var pois = areas.SelectMany(a => a.PointsOfInterest).ToDictionary(p => p.id);
		// Icons appear over several frames, so the count has to match before their order is read.
		session.Until(() => Icons<PointOfInterest>().Count == pois.Count, what: "every POI icon");
		var camera = Managers.GameManager.GetCameraGeoLocation();
		// Distances follow the icons' child order under the icon root, which must already run
		// nearest to the camera first.
		var distances = Icons<PointOfInterest>().Select(p => GeoLocation.DistanceBetween(pois[p.PointOfInterestID].geoLocation, camera)).ToList();
		Assert.Equal(distances.OrderBy(d => d), distances);

		// ann is the bank's only account holder, and her balance is exactly the first harvest.
		var holder = Assert.Single(game.BankDetails[bank.Id].accountHolders);
		Assert.Equal(("ann", banked.coin, banked.energy), (holder.userName, holder.coin, holder.energy));
		// With bank id B and a first harvest of (12, 7) this reads "depositsLabel: B: 12 coins, 7
		// energy".
		var deposits = string.Format("depositsLabel: {0}: {1} coins, {2} energy", bank.Id, banked.coin, banked.energy);
		session.UntilScreenShows(deposits);
		// Toggling twice hides the deposits line and then shows it again, checked through the
		// screen text.
		session.Run("call GUIManager ToggleDepositPopup");
		Assert.DoesNotContain(deposits, session.Screen());
		session.Run("call GUIManager ToggleDepositPopup");
		Assert.Contains(deposits, session.Screen());

		// After a second the bars still show what is carried, with power at 100.
		session.Wait(1);
		Assert.Equal(new[] { carried.coin, carried.energy, 100 }.Select(v => v.ToString()), new[] { gui.coinsBar, gui.energyBar, gui.powerBar }.Select(b => b.valueLabel.text));
		// Both harvests count toward experience, banked or not: (5, 3) banked and (4, 6) carried
		// give 18.
		var experience = banked.coin + banked.energy + carried.coin + carried.energy;
		Assert.Equal(new[] { "ann", experience.ToString(), "1" }, new[] { gui.experienceBar.nameLabel.text, gui.experienceBar.experienceLabel.text, gui.experienceBar.levelLabel.text });
	}

	[Fact]
	public void AreaTapShowsInfoClaimsTakesStockToBaseAndHarvestsItBack()
	{
		using var session = new Session();
		var ann = new Device(session, "ann");
		var tiles = ann.Tiles();
		// Harvestable runs nearest first, so Last takes a POI from the farthest tile, and ann
		// enters carrying its load.
		var carried = ann.Harvest(tiles.Harvestable.Last());
		session.EnterGame("ann");
		// A point inside the home tile clear of its POIs, so the tap hits the area rather than a
		// POI.
		var home = tiles.Home.Corner(0);
		var area = Managers.Game.GameGrid[tiles.Home.Id];

		// The player stands in the unclaimed home area, so only INFO and CLAIM are offered.
		Assert.Equal("INFO, CLAIM", Popup(session, home));
		Press(session, home, "INFO");
		Assert.Equal("#" + area.id, Managers.GUIManager.gameInfoPopupBoxes.areaBox.areaId.text);
		// Dismisses the info boxes before the next press.
		session.Run("call DisableGameInfoPopupBoxes OnClick");

		Press(session, home, "CLAIM");
		session.Until(() => area.Claimed, what: "the claim");
		Assert.Equal("ann", area.ownerNickName);
		Assert.Equal("THE AREA HAS BEEN CLAIMED!", Notice());

		// Once the area is owned, its menu turns to harvesting from the base and storing in it.
		Assert.Equal("INFO, HARVEST, TRANSFER TO BASE", Popup(session, home));
		Press(session, home, "TRANSFER TO BASE");
		// The whole carried load ends up in the area and nothing is carried any more.
		session.Until(() => (area.coins, area.energy) == carried && Carried() == (0, 0), what: "the transfer to the base");

		Press(session, home, "HARVEST");
		session.Until(() => (area.coins, area.energy) == (0, 0) && Carried() == carried, what: "the harvest from the base");
	}

	[Fact]
	public void PoiTapHarvestsInUnclaimedAreaBanksInOwnAreaAndOnlyInformsInEnemyArea()
	{
		using var session = new Session();
		var ann = new Device(session, "ann");
		// eve plays for the "evolved" faction; a Device without a faction argument is "human".
		var eve = new Device(session, "eve", "evolved");
		var tiles = ann.Tiles();
		var bank = tiles.Pois(Bank).First();
		// The POI to harvest and the enemy POI lie outside the bank's area and outside each
		// other's, so each area plays a single role.
		var poi = tiles.Harvestable.First(p => p.AreaId != bank.AreaId);
		var enemy = tiles.Harvestable.First(p => p.AreaId != bank.AreaId && p.AreaId != poi.AreaId);
		ann.Claim(tiles[bank.AreaId]);
		eve.Claim(tiles[enemy.AreaId]);
		session.EnterGame("ann");

		// Corner(2) lies inside the POI's unclaimed area, so the player is on the spot and HARVEST
		// is offered.
		Gps(session, tiles[poi.AreaId].Corner(2));
		Assert.Equal("INFO, HARVEST", Popup(session, poi.At));
		Press(session, poi.At, "HARVEST");
		session.Until(() => Carried() == (poi.Coin, poi.Energy), what: "the harvest");
		var harvested = Managers.Game.GetAreaPOIs(poi.AreaId).Single(p => p.id == poi.Id);
		// The game's own copy of the POI drops to zero once harvested.
		Assert.Equal((0, 0), (harvested.coins, harvested.energy));

		Gps(session, tiles[bank.AreaId].Corner(2));
		// In the player's own area the bank offers transfers in both directions.
		Assert.Equal("INFO, TRANSFER TO BANK, TRANSFER FROM BANK", Popup(session, bank.At));
		Press(session, bank.At, "TRANSFER TO BANK");
		// A non-null result from CheckBankDeposit marks the deposit as recorded in the game.
		session.Until(() => Managers.GameManager.CheckBankDeposit(bank.Id) != null, what: "the deposit");
		Assert.Equal((0, 0), Carried());
		Press(session, bank.At, "INFO");
		var box = Managers.GUIManager.gameInfoPopupBoxes.bankBox;
		Assert.Equal((poi.Coin.ToString(), poi.Energy.ToString()), (box.coinAmount.text, box.energyAmount.text));
		session.Run("call DisableGameInfoPopupBoxes OnClick");
		// Nothing is carried now, so a second deposit only raises a message box, which must be
		// closed with OnOK before the next tap.
		Press(session, bank.At, "TRANSFER TO BANK");
		session.UntilScreenShows("messageBox/label: Nothing to transfer");
		session.Run("call MessageBox OnOK");
		Press(session, bank.At, "TRANSFER FROM BANK");
		session.Until(() => Carried() == (poi.Coin, poi.Energy), what: "the withdrawal");

		// The enemy POI offers only INFO, while the player stands in the bank's area.
		Assert.Equal("INFO", Popup(session, enemy.At));
	}

	[Fact]
	public void DroneFromAfarHarvestsDepositsAndEmptiesBaseRefusesWhileBusyAndFliesBack()
	{
		using var session = new Session();
		var ann = new Device(session, "ann");
		var tiles = ann.Tiles();
		var poi = tiles.Harvestable.First();
		var bank = tiles.Pois(Bank).First();
		// The POI's area is claimed with stock from the farthest POI kept in its base; stock is
		// added to the drone's harvest later.
		var stock = ann.Claim(tiles[poi.AreaId], tiles.Harvestable.Last());
		ann.Claim(tiles[bank.AreaId]);
		session.EnterGame("ann");
		// The player stands in a third tile, away from both the POI's area and the bank's area, so
		// both can be reached only by drone.
		Gps(session, tiles.All.First(t => t.Id != poi.AreaId && t.Id != bank.AreaId).Corner(2));
		var drone = Managers.Game.localDrone;

		Assert.Equal("INFO, HARVEST WITH DRONE", Popup(session, poi.At));
		// While the drone is out on this harvest, a second drone job is refused with a notice.
		Press(session, poi.At, "HARVEST WITH DRONE");
		Assert.Equal("INFO, DRONE TO BANK, DRONE FROM BANK", Popup(session, bank.At));
		Press(session, bank.At, "DRONE TO BANK");
		Assert.Equal("DRONE ALREADY IN USE", Notice());
		session.Until(() => !drone.IsBusy, what: "the drone back");
		Assert.Equal((poi.Coin, poi.Energy), Carried());

		Press(session, bank.At, "DRONE TO BANK");
		// The drone must be back and the deposit recorded; either alone can hold too early.
		session.Until(() => !drone.IsBusy && Managers.GameManager.CheckBankDeposit(bank.Id) != null, what: "the deposit by drone");
		Assert.Equal((0, 0), Carried());
		Press(session, bank.At, "DRONE FROM BANK");
		session.Until(() => !drone.IsBusy && Carried() == (poi.Coin, poi.Energy), what: "the withdrawal by drone");

		var home = tiles[poi.AreaId].Corner(0);
		Assert.Equal("INFO, HARVEST WITH DRONE", Popup(session, home));
		Press(session, home, "HARVEST WITH DRONE");
		// The drone's harvest adds the base's stock to what is carried: carried (5, 3) plus stock
		// (4, 6) gives (9, 9).
		var both = (poi.Coin + stock.coin, poi.Energy + stock.energy);
		session.Until(() => !drone.IsBusy && Carried() == both, what: "the harvest from the base by drone");

		// A base harvested on foot leaves the drone at its work.
		Press(session, bank.At, "DRONE TO BANK");
		// The drone is flying to the bank with the carried load while the player walks into the
		// POI's area.
		Gps(session, tiles[poi.AreaId].Corner(2));
		Press(session, home, "HARVEST");
		// The drone has already emptied the base, so the harvest on foot reports zero of both.
		session.Until(() => Notice() == "0 COINS AND 0 ENERGY HAVE BEEN TRANSFERED FROM BASE.", what: "the harvest on foot");
		Assert.True(drone.IsBusy, "the drone still out");
		// When the drone is done, its load lies in the bank and nothing is carried.
		session.Until(() => !drone.IsBusy && Carried() == (0, 0), what: "the drone's deposit");
	}

	[Fact]
	public void RaidRefusedOnEmptyAreaCountsDownWithTicksAndEndsOnLeavingFinishOrResume()
	{
		using var session = new Session();
		var ann = new Device(session, "ann");
		var tiles = ann.Tiles();
		// Two tiles without POIs, so a raid there can take only base stock; bare[1] gets no stock
		// at all.
		var bare = tiles.All.Where(t => t.Pois.Count == 0).Take(2).ToList();
		var target = bare[0];
		// Picks the POI whose larger amount is smallest, keeping the raid short; stock is what
		// ended up in the target's base.
		var stock = ann.Claim(target, tiles.Harvestable.OrderBy(p => Math.Max(p.Coin, p.Energy)).First());
		ann.Claim(bare[1]);
		var eve = new Device(session, "eve", "evolved");
		// eve's only harvest lies outside the target; her experience is checked against it later.
		var earned = eve.Harvest(tiles.Harvestable.First(p => p.AreaId != target.Id));
		session.EnterGame("eve");
		var gui = Managers.GUIManager;
		int ticks = 0, details = 0;
		// Counts, from the debug log, tickRaid calls and logged success answers carrying user
		// data; the handler is removed in finally so it never outlives the test.
		Action<LogType, string> onLog = (type, message) =>
		{
			ticks += message.Contains("api/area/tickRaid/") ? 1 : 0;
			details += message.Contains("----------{\"success\":true,\"users\"") ? 1 : 0;
		};
		Debug.Logged += onLog;
		try
		{
			Gps(session, bare[1].Corner(2));
			Assert.Equal("INFO, START RAID", Popup(session, bare[1].Corner(0)));
			// bare[1] is ann's area with an empty base, so eve's raid is refused at once.
			Press(session, bare[1].Corner(0), "START RAID");
			Assert.Equal("NO RESOURCES TO RAID IN THE AREA.", Notice());

			// The target holds only the stock (no POIs): the raid lasts until it is taken at 2 a minute,
			// and the bar shows whole minutes and seconds left (just under 2 minutes as 1:59).
			Gps(session, target.Corner(2));
			Press(session, target.Corner(0), "START RAID");
			session.Until(() => gui.raidBarGameObject.activeSelf, what: "the raid bar");
			// Starting the raid sends exactly one tick.
			Assert.Equal(1, ticks);
			// Integer division: stock (7, 3) gives 7 / 2 = 3 minutes.
			var minutes = Math.Max(stock.coin, stock.energy) / 2;
			// Leaves 119.8 s of the raid; with 3 minutes that is 60.2 s after the start.
			session.Wait(minutes * 60 - 119.8f);
			Assert.Equal("1:59", gui.raidBarGameObject.GetComponent<RaidBar>().raidLabel.text);
			// Now 85 s remain, 60 * minutes - 85 seconds after the start; the count matches a tick
			// at the start and one every 30 s, e.g. 95 s in with 3 minutes gives ticks at 0, 30,
			// 60 and 90, which is 2 * 3 - 2.
			session.Wait(34.8f);
			Assert.Equal(2 * minutes - 2, ticks);

			// While eve raids it, the target offers FINISH RAID in place of START RAID.
			Assert.Equal("INFO, FINISH RAID", Popup(session, target.Corner(0)));
			Press(session, target.Corner(0), "FINISH RAID");
			session.Until(() => Notice().StartsWith("RAID FINISHED!"), what: "the finished raid");
			Assert.False(gui.raidBarGameObject.activeSelf);

			Press(session, target.Corner(0), "START RAID");
			session.Until(() => gui.raidBarGameObject.activeSelf, what: "the second raid");
			// Leaving the target: after 9.5 s the warning shows, and one more second later the bar
			// is gone.
			Gps(session, bare[1].Corner(2));
			session.Wait(9.5f);
			Assert.Equal("YOU ARE LEAVING THE AREA. YOUR RAID WILL END IN 10 SECONDS.", Notice());
			session.Wait(1);
			Assert.False(gui.raidBarGameObject.activeSelf);
			session.Until(() => Notice().StartsWith("RAID FINISHED!"), what: "the raid ended by leaving");

			// A block the owner's game announces stops the bar, and the raider keeps their experience.
			Gps(session, target.Corner(2));
			Press(session, target.Corner(0), "START RAID");
			session.Until(() => gui.raidBarGameObject.activeSelf, what: "the third raid");
			// ann's device posts the block and announces it on the raid channel, as the owner's
			// game does.
			ann.Block(target.Id, eve.Id);
			session.Until(() => !gui.raidBarGameObject.activeSelf && details > 0, what: "the announced block and the raider's data");
			// e.g. an earlier harvest of (5, 3) leaves 8 experience, with nothing added by the
			// blocked raid.
			Assert.Equal(earned.coin + earned.energy, Managers.GameManager.PlayerData.experience);

			Press(session, target.Corner(0), "START RAID");
			session.Until(() => gui.raidBarGameObject.activeSelf, what: "the fourth raid");
			// This block is only posted, never announced, so the game learns of it through the
			// resume command and its last-raid message.
			ann.Post("area/blockRaid/" + target.Id);
			session.Run("resume");
			session.UntilScreenShows("from your last raid");
			Assert.False(gui.raidBarGameObject.activeSelf);
		}
		finally
		{
			Debug.Logged -= onLog;
		}
	}

	[Fact]
	public void OwnerBlocksARaidTheRaiderAnnounced()
	{
		using var session = new Session();
		var ann = new Device(session, "ann");
		var eve = new Device(session, "eve", "evolved");
		var tiles = ann.Tiles();
		// ann's home base gets stock, so a raid on it has something to take.
		ann.Claim(tiles.Home, tiles.Harvestable.Last());
		session.EnterGame("ann");
		var area = Managers.Game.GameGrid[tiles.Home.Id];

		// Raid returns once ann's game marks the area as raided.
		eve.Raid(session, area.id);
		// While it is raided, ann's own area adds BLOCK RAID to its menu.
		Assert.Equal("INFO, HARVEST, BLOCK RAID", Popup(session, tiles.Home.Corner(0)));
		Press(session, tiles.Home.Corner(0), "BLOCK RAID");
		session.Until(() => !area.raidData.isBeingRaided, what: "the block");
		Assert.Equal("YOU BLOCKED THE RAID IN TIME AND NO RESOURCES WERE STOLEN.", Notice());
		// The server no longer has a raid there to finish, showing the block reached it.
		Assert.Equal("No raid in progress", (string)eve.Post("area/finishRaid/" + area.id)["error"]);
	}

	[Fact]
	public void PowerRegeneratesOnTheHudEveryInterval()
	{
		// The game and the server both give power back every 5 s rather than every minute.
		using var session = new Session();
		// The game's interval is set to the same 5 s below, so the server's and the HUD's steps
		// keep pace.
		session.Server.PowerInterval = TimeSpan.FromSeconds(5);
		var ann = new Device(session, "ann");
		var eve = new Device(session, "eve", "evolved");
		var tiles = ann.Tiles();
		ann.Claim(tiles.Home, tiles.Harvestable.Last());
		// A raid costs power, so the bar has room to show it coming back.
		var spent = DateTime.UtcNow;
		eve.Post("area/startRaid/" + tiles.Home.Id);
		session.EnterGame("eve");
		var manager = Managers.GameManager;
		manager.powerIntervalDuration = 5;
		var bar = Managers.GUIManager.powerBar;
		var label = bar.valueLabel;

		var before = label.text;
		// The first change of the label is exactly one regeneration step above where it started.
		session.Until(() => label.text != before, what: "a power step");
		var power = int.Parse(label.text);
		Assert.Equal(int.Parse(before) + manager.powerRegenerationPerInterval, power);

		// The server steps too, an interval of real time after the raid's cost (the game stands still
		// meanwhile); the answer to a harvest then keeps the step on the HUD.
		var end = spent.AddSeconds(manager.powerIntervalDuration + 10);
		while ((int)eve.Get("user/me?select=power")["user"]["power"] < power && DateTime.UtcNow < end)
		{
			Thread.Sleep(500);
		}
		var poi = tiles.Harvestable.First(p => p.AreaId != tiles.Home.Id);
		Gps(session, tiles[poi.AreaId].Corner(2));
		var data = manager.PlayerData;
		Press(session, poi.At, "HARVEST");
		// A different PlayerData than the one held before the press is taken as the server's
		// answer.
		session.Until(() => manager.PlayerData != data, what: "the server's answer");
		// The bar animates toward the new value, so the label is read only after the animation has
		// run.
		session.Wait(bar.animationDuration);
		Assert.Equal(power.ToString(), label.text);

		// Timing starts from a fresh step: one second before the next interval the label is
		// unchanged, and a second after it has risen by one step.
		session.Until(() => label.text != power.ToString(), what: "the next power step");
		power = int.Parse(label.text);
		session.Wait(manager.powerIntervalDuration - 1);
		Assert.Equal(power.ToString(), label.text);
		session.Wait(2);
		Assert.Equal((power + manager.powerRegenerationPerInterval).ToString(), label.text);
	}

	/// <summary>
	/// The popups that no job's own test reaches: away from an enemy or unclaimed area, its POI or its
	/// bank, and away from an own area being raided (labels as shown).
	/// </summary>
	[Fact]
	public void PopupFitsPlaceOwnerAndRaid()
	{
		using var session = new Session();
		var ann = new Device(session, "ann");
		var eve = new Device(session, "eve", "evolved");
		var tiles = ann.Tiles();
		var own = tiles.Home;
		// enemy is the nearest tile other than home; free is another tile with a POI that is not a
		// bank.
		var enemy = tiles.All.First(t => t != own);
		var free = tiles.All.First(t => t != own && t != enemy && t.Pois.Any(p => p.Category != Bank));
		// The bank lies outside both the own and the enemy area; the player stands in the own area
		// for the first checks.
		var bank = tiles.Pois(Bank).First(p => p.AreaId != own.Id && p.AreaId != enemy.Id);
		ann.Claim(own, tiles.Harvestable.Last());
		eve.Claim(enemy);
		session.EnterGame("ann");

		Assert.Equal("INFO", Popup(session, enemy.Corner(0)));
		Assert.Equal("INFO", Popup(session, free.Corner(0)));
		Assert.Equal("INFO", Popup(session, free.Pois.First(p => p.Category != Bank).At));
		Assert.Equal("INFO", Popup(session, bank.At));

		// Standing in the free area, the player is away from ann's own area when eve raids it.
		Gps(session, free.Corner(2));
		eve.Raid(session, own.Id);
		Assert.Equal("BLOCK RAID", Popup(session, own.Corner(0)));
	}

	#region Helpers

	/// <summary>
	/// Gathers components of type T from the direct children of the map icon root, in child order,
	/// skipping children without one.
	/// </summary>
	private static List<T> Icons<T>() where T : Component
	{
		var root = Managers.Game.mapIconRoot.transform;
		return Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).GetComponent<T>()).Where(c => c != null).ToList();
	}

	private static (int, int) Carried()
	{
		// What the player carries as (coins, energy), read from the game's current PlayerData.
		return (Managers.GameManager.PlayerData.carriedCoins, Managers.GameManager.PlayerData.carriedEnergy);
	}

	private static string Notice()
	{
		// Whatever text the message notification label currently shows.
		return Managers.GUIManager.messageNotification.GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Longitude comes before latitude, and the invariant culture keeps a point as the decimal
	/// separator; one frame then lets the game take in the new position.
	/// </summary>
	private static void Gps(Session session, GeoLocation at)
	{
		session.Run(string.Format(CultureInfo.InvariantCulture, "gps {0} {1}", at.Longitude, at.Lattitude));
		session.Frames(1);
	}

	/// <summary>
	/// A touch on the map, once the last popup has gone (the map takes no touch while one shows).
	/// </summary>
	private static void Tap(Session session, GeoLocation at)
	{
		session.Until(() => !Managers.GUIManager.popupMenu.gameObject.activeSelf, what: "the popup to close");
		session.Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", at.Longitude, at.Lattitude));
	}

	/// <summary>
	/// The popup's buttons there, as shown; then the popup is dismissed.
	/// </summary>
	private static string Popup(Session session, GeoLocation at)
	{
		Tap(session, at);
		// Labels of every PopupButton found, joined by ", "; the DisableOnClick command then
		// closes the popup.
		var buttons = string.Join(", ", Object.FindObjectsOfType<PopupButton>().Select(b => b.label.text));
		session.Run("call DisableOnClick OnClick");
		return buttons;
	}

	private static void Press(Session session, GeoLocation at, string button)
	{
		Tap(session, at);
		// Spaces become underscores in the object name, e.g. "START RAID" is called as
		// PopupButton:START_RAID; the command must return an empty string.
		Assert.Equal("", session.Run("call PopupButton:" + button.Replace(' ', '_') + " OnClick"));
	}

	/// <summary>
	/// Another device signed in with its own account: the calls its game makes to the server.
	/// </summary>
	private sealed class Device
	{
		private readonly HttpClient client;
		public readonly string Id;

		/// <summary>
		/// Signs the account up on the session's server, keeps its id, and logs in the client used
		/// for every later call.
		/// </summary>
		public Device(Session session, string name, string faction = "human")
		{
			Id = Accounts.SignUp(session.Server, name, faction);
			client = Accounts.LogIn(session.Server, name);
		}

		/// <summary>
		/// Fields come as name, value pairs, e.g. Post(call, "bbox", "[...]"); an odd count leaves
		/// fields[i + 1] out of range.
		/// </summary>
		public JsonNode Post(string call, params string[] fields)
		{
			var form = new Dictionary<string, string>();
			for (int i = 0; i < fields.Length; i += 2)
			{
				form[fields[i]] = fields[i + 1];
			}
			// Blocks until the answer arrives and parses its body as JSON.
			return JsonNode.Parse(client.PostAsync("api/" + call, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
		}

		public JsonNode Get(string call)
		{
			return JsonNode.Parse(client.GetStringAsync("api/" + call).Result);
		}

		public (int coin, int energy) Harvest(Poi poi)
		{
			// The gapCovered amounts of the answer are returned as the amounts harvested.
			var gap = Post("poi/harvest/" + poi.AreaId + "/" + poi.Id)["gapCovered"];
			return ((int)gap["coin"], (int)gap["energy"]);
		}

		/// <summary>
		/// Claims the tile and stores in its base what it harvests from the POI (if any).
		/// </summary>
		public (int coin, int energy) Claim(Tile tile, Poi stock = null)
		{
			// Claims first, harvests the POI if one is given, then posts a transfer into the tile;
			// without a POI it returns (0, 0).
			Post("area/claim/" + tile.Id);
			var harvested = stock == null ? (0, 0) : Harvest(stock);
			Post("area/transferResources/to/" + tile.Id);
			return harvested;
		}

		/// <summary>
		/// Starts a raid and announces it on the territory's raid channel, as the raider's game does,
		/// once the player's game has joined its channels (the loading overlay waits for that).
		/// </summary>
		public void Raid(Session session, string areaId)
		{
			session.Until(() => !Managers.GUIManager.loadingScreen.activeSelf, what: "the channels");
			Post("area/startRaid/" + areaId);
			// The announcement carries coin 2 and energy 2.
			Announce(new PubnubRaidData { raiderID = Id, areaID = areaId, raidEventType = RaidEventType.Start, coin = 2, energy = 2 });
			session.Until(() => Managers.Game.GameGrid[areaId].raidData.isBeingRaided, what: "the raid announced");
		}

		/// <summary>
		/// Blocks the raid on the owner's area and announces it on the raid channel, as the owner's game does.
		/// </summary>
		public void Block(string areaId, string raiderId)
		{
			Post("area/blockRaid/" + areaId);
			Announce(new PubnubRaidData { raiderID = raiderId, areaID = areaId, raidEventType = RaidEventType.Block });
		}

		private void Announce(PubnubRaidData data)
		{
			// Posts the data as JSON to the raid channel of the territory holding the area,
			// waiting for the post to finish.
			client.PostAsync("pubsub/publish/raid_" + PubnubManager.GetTerritoryIdFromAreaId(data.areaID), new StringContent(data.ToJSONString())).Wait();
		}

		/// <summary>
		/// The tiles of the block the game loads around the player, nearest first.
		/// </summary>
		public Tiles Tiles()
		{
			// Asks for the grid inside the bounding box of the block the game settings give for
			// the player position, sent as [xMin,yMin,xMax,yMax].
			var block = new GameSettings().GetBlock(MapTests.Tiles.Player);
			return new Tiles(Post("area/fetchGrid", "bbox", string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2},{3}]", block.xMin, block.yMin, block.xMax, block.yMax)));
		}
	}

	private sealed class Poi
	{
		/// <summary>
		/// Parsed from the grid answer; At is the POI's point.
		/// </summary>
		public string Id, AreaId;
		public int Category, Coin, Energy;
		public GeoLocation At;
	}

	private sealed class Tile
	{
		public string Id;
		public GeoLocation[] Corners;
		public GeoLocation Center;
		public List<Poi> Pois;

		/// <summary>
		/// A point just inside a corner, clear of the POIs (they lie 20%-80% into a tile).
		/// </summary>
		public GeoLocation Corner(int i)
		{
			// 10% of the way from corner i to the center: corner (0, 0) with center (10, 10) gives
			// (1, 1).
			return GeoLocation.Lerp(Corners[i], Center, 0.1f);
		}

		public bool Holds(GeoLocation at)
		{
			// Lower bounds are inclusive and upper bounds exclusive, so a point on an edge two
			// tiles share belongs to only one of them.
			return Corners.Min(c => c.Longitude) <= at.Longitude && at.Longitude < Corners.Max(c => c.Longitude)
				&& Corners.Min(c => c.Lattitude) <= at.Lattitude && at.Lattitude < Corners.Max(c => c.Lattitude);
		}
	}

	private sealed class Tiles
	{
		public static readonly GeoLocation Player = new GeoLocation(Accounts.Longitude, Accounts.Lattitude);

		public readonly List<Tile> All;

		public Tiles(JsonNode grid)
		{
			// A POI's amount comes from the first resource entry of that type; a type with no
			// entry throws.
			var pois = grid["pois"].AsArray().Select(p => new Poi
			{
				Id = (string)p["properties"]["poiId"], AreaId = (string)p["properties"]["areaId"], Category = (int)p["properties"]["category"],
				Coin = Amount(p, "coin"), Energy = Amount(p, "energy"), At = Geo(p["geometry"]["coordinates"])
			}).ToList();
			All = grid["grid"].AsArray().Select(t =>
			{
				// The first four points of the polygon's outer ring are taken as the tile's
				// corners.
				var corners = t["geometry"]["coordinates"][0].AsArray().Take(4).Select(Geo).ToArray();
				var tileId = (string)t["properties"]["quadkeyId"];
				return new Tile
				{
					Id = tileId, Corners = corners, Pois = pois.Where(p => p.AreaId == tileId).ToList(),
					Center = new GeoLocation(corners.Average(c => c.Longitude), corners.Average(c => c.Lattitude))
				};
			}).OrderBy(t => GeoLocation.DistanceBetween(t.Center, Player)).ToList();
		}

		public Tile Home
		{
			// The tile holding the player's location; throws if no tile does.
			get { return All.First(t => t.Holds(Player)); }
		}

		public Tile this[string id]
		{
			// The first tile with that id; throws when none has it.
			get { return All.First(t => t.Id == id); }
		}

		public IEnumerable<Poi> Pois(int category)
		{
			return All.SelectMany(t => t.Pois).Where(p => p.Category == category);
		}

		/// <summary>
		/// POIs other than banks, nearest first (the farthest serve as stock brought from elsewhere).
		/// </summary>
		public IEnumerable<Poi> Harvestable
		{
			// Keeps the tiles' order, so POIs of nearer tiles come first.
			get { return All.SelectMany(t => t.Pois).Where(p => p.Category != Bank); }
		}

		private static int Amount(JsonNode poi, string type)
		{
			return (int)poi["properties"]["resources"].AsArray().First(r => (string)r["type"] == type)["amount"];
		}

		private static GeoLocation Geo(JsonNode point)
		{
			// Longitude first, then latitude, each narrowed from double to float.
			return new GeoLocation((float)(double)point[0], (float)(double)point[1]);
		}
	}

	#endregion
}
