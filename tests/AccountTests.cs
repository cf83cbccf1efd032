using System.Text.Json.Nodes;
using DrasaNia;
using Gamelogic;
using UnityEngine;
using Xunit;
using Managers = DrasaNia.Managers;
using Object = UnityEngine.Object;

/// <summary>
/// Account, team and building jobs against the server stand-in (J5, J9, J10, J11, J12, J14, J24).
/// </summary>
public class AccountTests
{
	/// <summary>
	/// The referrer signs up with the evolved faction, and SignUp returns the referral code typed
	/// later. The player then joins three times: with the field empty, with an unknown code and
	/// with that code.
	/// </summary>
	[Fact]
	public void ReferralCodeEmptyIgnoredInvalidRefusedValidTakesReferrersFaction()
	{
		using var session = new Session().StartMain();
		var referrer = Accounts.SignUp(session.Server, "referrer", "evolved");
		session.UntilScreenShows("[video introVideo PLAYING]");
		session.Run("call StopVideo OnClick");

		session.Run("call FactionSelectionPanel Join");
		// The half-second wait gives a refusal box time to open, so its absence below is not just
		// a box that has not appeared yet.
		session.Wait(0.5f);
		Assert.Contains("[factionSelection]", session.Screen());
		Assert.DoesNotContain("[messageBox]", session.Screen());

		session.Run("type FactionSelectionPanel.referralCodeInput nosuchcode");
		session.Run("call FactionSelectionPanel Join");
		session.UntilScreenShows("The referral code you entered is invalid.");
		session.Run("call MessageBox OnOK");

		session.Run("type FactionSelectionPanel.referralCodeInput " + referrer);
		session.Run("call FactionSelectionPanel Join");
		// No faction is chosen anywhere in this test, so Evolved can only come from the referrer's
		// account.
		session.Until(() => Managers.GameManager.GameMode == GameMode.Tutorial);
		Assert.Equal(Faction.Evolved, Managers.GameManager.PlayerData.Faction);
	}

	[Fact]
	public void SignInSearchesTeamsOnFirstStartAndWrongPasswordReturnsToFactionSelection()
	{
		using var session = new Session();
		Accounts.SignUp(session.Server, "bob", "evolved");
		session.SignIn("bob", "wrong");
		// The sign-in panel going inactive marks the refused answer; only then is faction
		// selection expected back on screen.
		session.Until(() => !Managers.GUIManager.signIn.gameObject.activeSelf, what: "the refused sign-in");
		Assert.Contains("[factionSelection]", session.Screen());

		session.Run("call GUIManager ShowSignIn");
		session.Run("type SignInPanel.password1Input secret");
		session.Run("call SignInPanel SubmitData");
		session.UntilScreenShows("[joinTeamPanel]");
		// These names follow from the device location: the invite test configures other
		// coordinates and expects another city, so both strings change with the configured
		// location.
		Assert.Equal("CHAT_T523N48E_R52N4E_C10N0E", Managers.GameManager.City);
		Assert.Equal("chat_c10n0e", Managers.PubnubManager.NationalChannel);
		Assert.Contains("No teams found in your area", session.Screen());
		// Nickname and faction were never entered in the app; they are read back from the server
		// account.
		Assert.Equal(("bob", Faction.Evolved), (Managers.GameManager.PlayerData.nickName, Managers.GameManager.PlayerData.Faction));
	}

	[Fact]
	public void LaterStartLogsInByItselfAndEntersTheGame()
	{
		using var session = new Session();
		Accounts.SignUp(session.Server, "carol");
		session.EnterGame("carol");
		Assert.Equal("carol", Managers.GameManager.PlayerData.nickName);
		Assert.Contains("[hud]", session.Screen());
		Assert.Contains("areas ", session.Map());
	}

	[Fact]
	public void TeamsOfOwnFactionListedAndJoinedOrCreated()
	{
		using var session = new Session();
		Accounts.SignUp(session.Server, "dave");
		Accounts.SignUp(session.Server, "erin");
		// The second account's team has the default faction, like the searching player's, and the
		// third's has evolved. The single listed item below shows a team of the other faction is
		// left out.
		CreateTeam(session, "erin", "Canal Crew", "avatar_2");
		Accounts.SignUp(session.Server, "frank", "evolved");
		CreateTeam(session, "frank", "Dam Drones", "avatar_1");
		session.SignIn("dave", "secret");
		session.UntilScreenShows("[joinTeamPanel]");
		Assert.Contains("FOUND THESE TEAMS IN CHAT_T523N48E_R52N4E_C10N0E", session.Screen());
		var team = Assert.Single(Object.FindObjectsOfType<TeamItem>());
		// The avatar is read from the sprite the list item shows, so the check covers the picture
		// and not only a stored field.
		Assert.Equal(("Canal Crew", "avatar_2"), (team.teamNameLabel.text, team.teamIcon.sprite2D.name));

		// The only list button belongs to Canal Crew; clicking it joins that team and opens the
		// invite panel.
		session.Run("call ListButton OnClick");
		session.UntilScreenShows("[inviteFriendsPanel]");
		Assert.Equal("Canal Crew", Managers.GameManager.Team.name);

		session.Run("call GUIManager ShowCreateTeamPanel");
		// Checks run in order: an empty name is reported before an empty description, and each
		// refusal box is closed before the next command.
		session.Run("call CreateTeamPanel SubmitData");
		Assert.Contains("Team name cannot be empty", session.Screen());
		session.Run("call MessageBox OnOK");
		session.Run("type CreateTeamPanel.teamName Harbour");
		session.Run("call CreateTeamPanel SubmitData");
		Assert.Contains("Team description cannot be empty", session.Screen());
		session.Run("call MessageBox OnOK");
		session.Run("type CreateTeamPanel.description Docks");
		// Index 2 yields avatar_3: the indices start at 0, while the names count from 1.
		session.Run("call AvatarSelectionWidget SelectAvatar 2");
		session.Run("call CreateTeamPanel SubmitData");
		session.UntilScreenShows("[inviteFriendsPanel]");
		Assert.Equal(("Harbour", "avatar_3"), (Managers.GameManager.Team.name, Managers.GameManager.Team.avatarName));

		// A refusal of the server is shown, and the invite panel does not open.
		BestHTTP.HTTPManager.ClearCookies();
		session.Run("call GUIManager ShowCreateTeamPanel");
		session.Run("call CreateTeamPanel SubmitData");
		session.UntilScreenShows("Not logged in");
		Assert.DoesNotContain("[inviteFriendsPanel]", session.Screen());
	}

	/// <summary>
	/// Posts to the server's API with a logged-in client of its own, bypassing the app, at fixed
	/// coordinates that the join list then has to find. The response is not checked, so a failed
	/// create shows up only in later assertions.
	/// </summary>
	private static void CreateTeam(Session session, string user, string name, string avatar)
	{
		using var client = Accounts.LogIn(session.Server, user);
		client.PostAsync("api/team/create", new FormUrlEncodedContent(new Dictionary<string, string> { ["name"] = name, ["avatarName"] = avatar, ["lat"] = "52.37", ["lon"] = "4.89" })).Wait();
	}

	[Fact]
	public void InvitesAreCheckedCountedDownAndTheLastStartsTheGame()
	{
		// One contact has an email and one does not; the single ContactItem expected below means a
		// contact without an email is not listed.
		var contacts = Path.GetTempFileName();
		File.WriteAllLines(contacts, new[] { "Gina,Green,gina@example.org", "Hank,Hill" });
		using var session = TutorialTests.PlayToSignup(new Session(configure: o => { o.ContactsFile = contacts; o.Longitude = 13.40f; o.Lattitude = 52.52f; }));
		Accounts.SignUp(session.Server, "ivy");
		session.SignIn("ivy", "secret");
		session.UntilScreenShows("[joinTeamPanel]");
		Assert.Equal("CHAT_T525N134E_R52N13E_C10N2E", Managers.GameManager.City);
		session.Run("call GUIManager ShowInviteFriendsPanel");
		// The count starts at 10; the contact invite below brings it to 9.
		Assert.Contains("Number of invites remaining: 10", session.Screen());
		Assert.Equal("gina@example.org", Assert.Single(Object.FindObjectsOfType<ContactItem>()).contactEmailLabel.text);

		// An address without "@" is refused in the app, and the count stays unchanged.
		session.Run("type InviteFriendsPanel.email friend.example.org");
		session.Run("call InviteFriendsPanel Invite");
		Assert.Contains("Not a valid email adress.", session.Screen());
		session.Run("call MessageBox OnOK");

		// The contact row's inviteButton sends to that contact's address without typing it.
		session.Run("call ListButton:inviteButton OnClick");
		session.UntilScreenShows("An invitation has been sent to gina@example.org");
		Assert.Contains("Number of invites remaining: 9", session.Screen());
		session.Run("call MessageBox OnOK");

		var panel = Managers.GUIManager.inviteFriendsPanel;
		// The count is set directly rather than spending ten invites: 0 tests the refusal, and 1
		// makes the next invite the last.
		panel.invitesLeft = 0;
		session.Run("call InviteFriendsPanel Invite");
		Assert.Contains("You don't have any invites left.", session.Screen());
		session.Run("call MessageBox OnOK");
		panel.invitesLeft = 1;
		session.Run("type InviteFriendsPanel.email friend@example.org");
		session.Run("call InviteFriendsPanel Invite");
		session.UntilScreenShows("An invitation has been sent to friend@example.org");
		session.Run("call MessageBox OnOK");
		// Nothing else is clicked: the last invite alone must start the game in Game mode.
		session.Until(() => Managers.Game.GameStarted && Managers.GameManager.GameMode == GameMode.Game, what: "the game to start");
		Assert.Equal(RunMode.Game, Managers.GameManager.RunMode);
		// GeoLocation takes longitude first, as the options do; the wait ends once the first
		// game's grid covers that point.
		var berlin = new GeoLocation(13.40f, 52.52f);
		session.Until(() => Managers.Game.GetAreaOfGeoLocation(berlin) != null, what: "the first game's grid around the device");
		File.Delete(contacts);
	}

	[Fact]
	public void TileAroundTheCameraBecomesBuildingMeshes()
	{
		using var session = new Session();
		Accounts.SignUp(session.Server, "jack");
		session.EnterGame("jack");
		var camera = Managers.GameManager.GetCameraGeoLocation();
		var lat = camera.Lattitude * Math.PI / 180;
		// These are the zoom-15 web-map tile numbers, with 2^15 = 32768 tiles a side. For a
		// longitude of 4.89, x = 184.89 / 360 · 32768 ≈ 16829.1, which the cast truncates to
		// 16829.
		var tile = string.Format("osm/buildings/15/{0}/{1}.json", (int)((camera.Longitude + 180) / 360 * 32768), (int)((1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * 32768));
		using var client = new HttpClient();
		var footprints = JsonNode.Parse(client.GetStringAsync(session.Server.Url + tile).Result)["features"].AsArray();
		var generator = Singleton<MeshBuildingGenerator>.Instance;
		// Child i of the generator is paired with footprint i, so the meshes must come out in the
		// tile's feature order.
		Func<int, Mesh> mesh = i => generator.transform.GetChild(i).GetComponent<MeshFilter>().mesh;
		// GeoJSON points are [longitude, latitude]; this takes the first point of the outer ring
		// and maps it to world space.
		Func<int, Vector3> corner = i => { var c = footprints[i]["geometry"]["coordinates"][0][0]; return Managers.Game.Map[new GeoLocation((float)c[0], (float)c[1])]; };
		// The tile counts as built once there is one child per footprint and each mesh's vertex 4,
		// the first ground vertex after four roof vertices, lies within 0.001 of that footprint's
		// first corner.
		session.Until(() => generator.transform.childCount == footprints.Count && Enumerable.Range(0, footprints.Count).All(i => (mesh(i).vertices[4] - corner(i)).magnitude < 0.001f), what: "the camera's tile as buildings");

		// A roof stands at its footprint's height in metres, in map units of 100 m, over the base height.
		for (int i = 0; i < footprints.Count; i++)
		{
			var roof = generator.baseHeight + (float)footprints[i]["properties"]["height"] / 100;
			// The first four vertices must match the roof to 4 decimal places; every later one
			// lies on the ground at y = 0.
			Assert.All(mesh(i).vertices.Take(4), v => Assert.Equal(roof, v.y, 4));
			Assert.All(mesh(i).vertices.Skip(4), v => Assert.Equal(0f, v.y));
		}
	}

	[Fact]
	public void LogoutReturnsToFactionSelectionAndCompleteResetClearsSavedData()
	{
		using var session = new Session();
		Accounts.SignUp(session.Server, "kim");
		session.EnterGame("kim");
		session.Run("call WWWManager Logout");
		session.UntilScreenShows("[factionSelection]");

		session.Run("call GameManager CompleteReset");
		// Waits for a GUIManager to exist with no game running before reading PlayerPrefs. The
		// stored email must then be gone, and the app must start over at the intro video.
		session.Until(() => Managers.GUIManager != null && !Managers.Game.GameStarted);
		Assert.False(PlayerPrefs.HasKey("drasania.email"));
		session.UntilScreenShows("[video introVideo PLAYING]");
	}
	/// <summary>
	/// The sign-up form, as the tutorial's last step opens it.
	/// </summary>
	private static Session OpenSignup(Session session)
	{
		session.StartMain();
		session.UntilScreenShows("[video introVideo PLAYING]");
		session.Run("call StopVideo OnClick");
		// The faction is chosen by command rather than through the faction panel, and the form
		// opens only once the tutorial map has started.
		session.Run("call GameManager ChooseFaction Evolved");
		session.Until(() => Managers.Game.GameStarted, what: "the tutorial map");
		session.Run("call GUIManager ShowSignup \"\"");
		return session;
	}

	[Fact]
	public void SignupChecksFieldsAsksForTermsThenSignsUpStoresLoginAndLogsIn()
	{
		using var session = OpenSignup(new Session());
		var referrer = Accounts.SignUp(session.Server, "taken");
		session.Run("type SignupPanel.nicknameInput Liz");
		session.Run("call SignupPanel SubmitData");
		// "Liz" has 3 characters, one short of the 4 required.
		Assert.Contains("Nick name must be at least 4 characters", session.Screen());
		session.Run("type SignupPanel.nicknameInput Lizzy");
		session.Run("type SignupPanel.emailInput lizzy.example.org");
		session.Run("call SignupPanel SubmitData");
		Assert.Contains("Not a valid email adress.", session.Screen());
		session.Run("type SignupPanel.emailInput taken@example.org");
		session.Run("type SignupPanel.password1Input abc");
		session.Run("call SignupPanel SubmitData");
		Assert.Contains("Password must be at least 4 characters", session.Screen());
		session.Run("type SignupPanel.password1Input abcd!");
		// The "!" never reaches the field: its value reads "abcd", which passes the length check
		// and leaves the mismatch with the still untyped second password.
		Assert.Equal("abcd", Managers.GUIManager.signup.password1Input.value);
		session.Run("call SignupPanel SubmitData");
		Assert.Contains("Passwords do not match.", session.Screen());
		session.Run("type SignupPanel.password2Input abcd");

		session.Run("call SignupPanel SubmitData");
		Assert.Contains("By signing up you accept our terms", session.Screen());
		session.Run("call MessageBox OnCancel");
		// Cancel on the terms box sends nothing: a second later the team panel has still not
		// opened.
		session.Wait(1);
		Assert.DoesNotContain("[joinTeamPanel]", session.Screen());

		session.Run("call SignupPanel SubmitData");
		// OK accepts the terms, and only then does the server refuse. The referral checks below
		// follow the same order, with the terms box confirmed before the refusal shows.
		session.Run("call MessageBox OnOK");
		session.UntilScreenShows("Email already in use");
		session.Run("call MessageBox OnOK");

		session.Run("type SignupPanel.emailInput lizzy@example.org");
		session.Run("type SignupPanel.referralCodeInput nosuchcode");
		session.Run("call SignupPanel SubmitData");
		session.Run("call MessageBox OnOK");
		session.UntilScreenShows("Invalid referral code");
		session.Run("call MessageBox OnOK");
		session.Run("type SignupPanel.referralCodeInput " + referrer);
		session.Run("call SignupPanel SubmitData");
		session.Run("call MessageBox OnOK");
		session.UntilScreenShows("[joinTeamPanel]");
		// Sign-up stores the email in PlayerPrefs, which the reset test expects CompleteReset to
		// remove. Evolved was chosen in OpenSignup.
		Assert.Equal("lizzy@example.org", PlayerPrefs.GetString("drasania.email"));
		Assert.Equal(Faction.Evolved, Managers.GameManager.PlayerData.Faction);
	}

	[Fact]
	public void FacebookSignupTakesTheAccountsEmailAndRefusesAnAccountWithout()
	{
		// The using blocks close the first session before the second is built, because app state
		// is read through the static Managers that both would share.
		using (var session = OpenSignup(new Session(configure: o => { o.FacebookAccount = true; o.FacebookEmail = null; })))
		{
			// With a Facebook account but no email, sign-up stops before the terms box ever opens.
			session.Run("call SignupPanel OnSignupWithFacebookButtonClicked");
			session.UntilScreenShows("Facebook account has no email address associated.");
		}

		using (var session = OpenSignup(new Session(configure: o => { o.FacebookAccount = true; o.FacebookEmail = "mia@example.org"; })))
		{
			session.Run("type SignupPanel.nicknameInput MiaMia");
			session.Run("call SignupPanel OnSignupWithFacebookButtonClicked");
			session.UntilScreenShows("By signing up you accept our terms");
			// The nickname was typed by hand; the email field is filled from the Facebook account
			// before the terms are asked.
			Assert.Equal("mia@example.org", Managers.GUIManager.signup.emailInput.value);
			session.Run("call MessageBox OnOK");
			session.UntilScreenShows("[joinTeamPanel]");

			// A later start of that device logs in through Facebook, which now has no account.
			session.Options.FacebookAccount = false;
			session.Restart();
			session.UntilScreenShows("No Facebook account on this device.");
		}
	}
}
