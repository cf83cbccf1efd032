/*
 * Drives the game's start through a Session harness and checks what each step leaves behind. The
 * harness advances the Unity player by frames or by simulated seconds, runs text commands ("call
 * Type Method", "key", "tap lon lat") and renders the screen as text. Each test owns a Session
 * through using, so it is disposed when the test ends. Options given to configure, such as the
 * first scene or the GPS position, apply before the player starts. Waits must come before the
 * asserts they guard, because every check reads state at a particular moment in time.
 */
using System.Globalization;
using DrasaNia;
using Gamelogic;
using UnityEngine;
using Xunit;
using Managers = DrasaNia.Managers;
using Object = UnityEngine.Object;

/// <summary>
/// The jobs of the start: the scenes, the splash, the messages and the scene parts (J1, J2, J3, J22,
/// J25, J27).
/// </summary>
public class StartTests
{
	[Fact]
	public void MenuVideoStopsThenLoadingWindowThenMain()
	{
		// Starts in Menu instead of the default first scene.
		using var session = new Session(configure: o => o.FirstScene = "Menu");
		session.Player.Start();
		// After one frame the menu video is already playing and the loading window is still
		// hidden.
		session.Frames(1);
		var menu = Object.FindObjectOfType<MainMenuManager>();
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, menu.video.GetCurrentState());
		Assert.False(menu.loadingWindow.activeSelf);

		// The loading window appears while Menu is still the loaded level, and only later does the
		// level change to Main.
		session.Until(() => menu.loadingWindow.activeSelf);
		Assert.Equal("Menu", Engine.LoadedLevel);
		session.Until(() => Engine.LoadedLevel != "Menu");
		Assert.Equal("Main", Engine.LoadedLevel);
	}

	[Fact]
	public void MainWithoutLockGoesToDebugWhichClearsDataAndEnablesDebugGui()
	{
		using var session = new Session();
		session.Player.Start();
		// Without a lock, Main hands over to Debug, so the pref is written only once Debug is up
		// and the clear can remove it.
		session.Until(() => Engine.LoadedLevel == "Debug");
		PlayerPrefs.SetString("drasania.email", "someone@example.org");

		session.Run("call DebugScreen EnableDebugGUI");
		session.Run("call DebugScreen OnClearSavedDataAndGo");
		// Waits for GUIManager as well, since the level name can change before Main's managers
		// exist.
		session.Until(() => Engine.LoadedLevel == "Main" && Managers.GUIManager != null);

		Assert.False(PlayerPrefs.HasKey("drasania.email"));
		Assert.True(Managers.GUIManager.debugPanel.activeSelf);
		// Two more frames show that Main stays loaded.
		session.Frames(2);
		Assert.Equal("Main", Engine.LoadedLevel);
	}

	[Fact]
	public void FirstStartFixesGpsThenSplashVideoUntilTapOrEndThenFactionSelection()
	{
		// The configured position is what GPS reports, and the longitude read back below must be
		// exactly 4.9f.
		using var session = new Session(configure: o => { o.Longitude = 4.9f; o.Lattitude = 52.36f; }).StartMain();
		session.UntilScreenShows("[video introVideo PLAYING]");
		Assert.True(Managers.GameManager.mapNav.ready);
		Assert.Equal(4.9f, Managers.GameManager.GetPlayerGeoLocation().Longitude);

		// A tap skips the intro video and goes straight to faction selection.
		session.Run("call StopVideo OnClick");
		Assert.Contains("[factionSelection]", session.Screen());
		Assert.DoesNotContain("PLAYING", session.Screen());

		session.Restart();
		session.UntilScreenShows("[video introVideo PLAYING]");
		// After a restart nothing is tapped, and four seconds are enough for the video to end by
		// itself.
		session.Wait(4);
		Assert.Contains("[factionSelection]", session.Screen());
	}

	[Fact]
	public void NotificationClosesAfterEightSecondsMessageBoxAnswersAndLoadingWaitsForAllWork()
	{
		using var session = new Session().StartMain();
		var gui = Managers.GUIManager;
		gui.ShowNotification("Area claimed");
		var collider = gui.messageNotification.GetComponent<Collider2D>();
		Assert.True(collider.enabled);
		Assert.Contains("AREA CLAIMED", session.Screen());
		// At 7.5 s the notification is still open and at 8.5 s it is closed, bracketing the
		// eight-second timeout.
		session.Wait(7.5f);
		Assert.True(collider.enabled);
		session.Wait(1f);
		Assert.False(collider.enabled);
		Assert.DoesNotContain("AREA CLAIMED", session.Screen());

		// Nullable, so a callback that never ran stays distinct from one that answered false.
		bool? answer = null;
		gui.ShowMessage("Sure?", ok => answer = ok);
		session.Run("call MessageBox OnCancel");
		Assert.False(answer);
		Assert.False(gui.messageBox.gameObject.activeSelf);
		gui.ShowMessage("Sure?", ok => answer = ok);
		session.Run("call MessageBox OnOK");
		Assert.True(answer);

		session.Run("call StopVideo OnClick");
		// The start's own loading work must finish first, or the screen would stay up for it and
		// the counting below could not be seen.
		session.Until(() => !gui.loadingScreen.activeSelf, what: "the start's work to end");
		// The loading screen stays up while any job runs: with WWW and chat both started, stopping
		// WWW leaves it shown, and stopping chat hides it.
		gui.LoadingManager.StartWWW();
		gui.LoadingManager.StartChatLoading();
		gui.LoadingManager.StopWWW();
		Assert.True(gui.loadingScreen.activeSelf);
		gui.LoadingManager.StopChatLoading();
		Assert.False(gui.loadingScreen.activeSelf);
	}

	[Fact]
	public void ScreenshotKeyWritesPngAndEscapeQuits()
	{
		using var session = new Session().StartMain();
		var taker = Object.FindObjectOfType<ScreenShotTaker>();
		// An empty temporary folder ensures the single file found is the screenshot.
		var folder = Directory.CreateTempSubdirectory().FullName;
		taker.baseName = Path.Combine(folder, "shot");

		session.Run("key F12");
		var file = Assert.Single(Directory.GetFiles(folder));
		Assert.Matches(@"shot_\d+\.png$", file);
		// The file must begin with the PNG signature.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4).ToArray());
		Directory.Delete(folder, true);

		// Checked first so that the Escape press is what sets the flag.
		Assert.False(Engine.QuitRequested);
		session.Run("key Escape");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void MenuAndDebugSceneParts()
	{
		using var session = new Session(configure: o => o.FirstScene = "Menu");
		session.Player.Start();
		var player = Object.FindObjectOfType<DrasaNia.RotatingPlayer>().transform;
		// Ten frames give the rotating player time to move off the origin.
		session.Frames(10);
		Assert.NotEqual(Vector3.zero, player.position);

		Engine.LoadScene("Debug");
		var videos = Object.FindObjectOfType<TestVideo>();
		// At 1.1 s the first video is shown; at 2.1 s it has given way to the second.
		session.Wait(1.1f);
		Assert.True(videos.ctrl1.gameObject.activeSelf);
		session.Wait(1f);
		Assert.False(videos.ctrl1.gameObject.activeSelf);
		Assert.True(videos.ctrl2.gameObject.activeSelf);
	}

	[Fact]
	public void MainSceneParts()
	{
		using var session = new Session();
		// Signing up with the evolved faction is why the evolved sprites are expected at the end.
		Accounts.SignUp(session.Server, "nia", "evolved");
		session.EnterGame("nia");
		var gui = Managers.GUIManager;
		session.Until(() => Singleton<MeshBuildingGenerator>.Instance.transform.childCount > 0, what: "buildings requested on start");

		var selector = gui.areaSelector;
		selector.gameObject.SetActive(true);
		selector.AnimateIn();
		// Each wait is the animation time plus 0.1 s, so the animation has surely ended.
		session.Wait(selector.animationTime + 0.1f);
		var icon = selector.objectsToAnimate[0];
		Assert.Equal(1f, icon.color.a);
		Assert.All(icon.GetComponent<MeshFilter>().mesh.colors, c => Assert.Equal(1f, c.a));
		selector.AnimateOut();
		session.Wait(selector.animationTime + 0.1f);
		Assert.Equal(0f, icon.color.a);
		Assert.False(selector.gameObject.activeSelf);

		gui.popupMenu.gameObject.SetActive(true);
		gui.popupMenu.GetComponent<P42_SetIngameMenuPhase>().value = 0.25f;
		session.Frames(1);
		Assert.Equal(0.25f, Shader.GetGlobalFloat("_GameMenuButtonPhase"));
		// SwallowOnClick leaves the popup open, while DisableOnClick below closes it.
		session.Run("call SwallowOnClick OnClick");
		session.Wait(gui.popupMenu.animationTime + 0.1f);
		Assert.True(gui.popupMenu.gameObject.activeSelf);
		session.Run("call DisableOnClick OnClick");
		session.Wait(gui.popupMenu.animationTime + 0.1f);
		Assert.False(gui.popupMenu.gameObject.activeSelf);

		// Maps a POI's world position to geo coordinates and formats them with "R" and the
		// invariant culture, so the tap lands on the same point whatever the locale's decimal
		// separator.
		Func<PointOfInterest, string> tapOn = p =>
		{
			var at = Managers.Game.Map[p.transform.position];
			return string.Format(CultureInfo.InvariantCulture, "tap {0:R} {1:R}", at.Longitude, at.Lattitude);
		};
		var poi = Object.FindObjectsOfType<PointOfInterest>().First();
		var tap = tapOn(poi);
		// The first tap hides the POI, moves the shared icon onto it and opens the popup.
		session.Run(tap);
		var shared = gui.CurrentSelectedMapIcon;
		Assert.False(poi.gameObject.activeSelf);
		Assert.Same(poi.gameObject, shared.GetComponent<PointOfInterest>().PoiToToggle);
		Assert.Equal(poi.transform.position, shared.transform.position);
		session.Wait(shared.animationTime + 0.1f);
		Assert.Equal(1f, shared.objectsToAnimate[0].color.a);
		Assert.True(gui.popupMenu.gameObject.activeSelf);
		// Tapping the same POI again deselects it and brings it back.
		session.Run(tap);
		session.Wait(gui.popupMenu.animationTime + 0.1f);
		Assert.False(gui.popupMenu.gameObject.activeSelf);
		Assert.Equal(0f, shared.objectsToAnimate[0].color.a);
		Assert.False(shared.gameObject.activeSelf);
		Assert.True(poi.gameObject.activeSelf);

		// Another POI tapped while the first is selected: the first comes back, a second tap hides.
		var other = tapOn(Object.FindObjectsOfType<PointOfInterest>().First(p => (p.transform.position - poi.transform.position).magnitude > 1));
		// Selects the first POI again so that tapping the other one has a selection to replace.
		session.Run(tap);
		session.Run(other);
		session.Wait(shared.animationTime + 0.1f);
		Assert.True(poi.gameObject.activeSelf);
		session.Run(other);
		session.Wait(gui.popupMenu.animationTime + 0.1f);
		Assert.False(gui.popupMenu.gameObject.activeSelf);
		// Reopened, hidden, then the shared icon tapped while it fades out.
		var exceptions = 0;
		// Counts only exceptions logged while three quick taps reopen, hide and then hit the
		// fading icon.
		Action<LogType, string> onLog = (type, message) => exceptions += type == LogType.Exception ? 1 : 0;
		Debug.Logged += onLog;
		session.Run(other);
		session.Run(other);
		session.Run(other);
		// Unsubscribed before the assert so that later logs are not counted.
		Debug.Logged -= onLog;
		Assert.Equal(0, exceptions);

		var texture = Object.FindObjectOfType<FactionTextureSwitch>();
		Assert.Same(texture.evolvedSprite, texture.spriteToChange.sprite2D);
		session.Run("call GUIManager ShowCreateTeamPanel");
		// Opening the create-team panel gives its icon the evolved sprite.
		Assert.Same(gui.evolvedFactionIcon, gui.createTeamPanel.GetComponent<FactionLookSetter>().spriteToChangeIcon.sprite2D);
	}
}
