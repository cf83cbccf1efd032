using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using StubServer;

/// <summary>
/// Accounts made on the server stand-in directly, as another device would have made them, and the
/// way a player with an account enters the game.
/// </summary>
public static class Accounts
{
	public const float Longitude = 4.89f;
	public const float Lattitude = 52.37f;

	/// <summary>
	/// Signs a user up on the server; returns the user's id (also the user's referral code).
	/// </summary>
	public static string SignUp(GameServer server, string name, string faction = "human", float longitude = Longitude, float lattitude = Lattitude)
	{
		using var client = new HttpClient();
		var form = new FormUrlEncodedContent(new Dictionary<string, string>
		{
			["email"] = name + "@example.org", ["username"] = name, ["password"] = "secret", ["faction"] = faction, ["deviceId"] = "test",
			["lat"] = lattitude.ToString(CultureInfo.InvariantCulture), ["lon"] = longitude.ToString(CultureInfo.InvariantCulture), ["hash"] = ""
		});
		var answer = client.PostAsync(server.Url + "api/user/signup", form).Result.Content.ReadAsStringAsync().Result;
		return (string)JsonNode.Parse(answer)["user"]["_id"];
	}

	/// <summary>
	/// Another device logged in as that account, with its own cookies, for the game API's calls.
	/// </summary>
	public static HttpClient LogIn(GameServer server, string name)
	{
		var client = new HttpClient(new HttpClientHandler { UseProxy = false, CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(server.Url) };
		var login = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = name + "@example.org", ["password"] = "secret" });
		client.PostAsync("api/user/login", login).Result.EnsureSuccessStatusCode();
		return client;
	}

	/// <summary>
	/// Signs in on the first start (faction selection, sign-in form), then starts again: the stored
	/// login takes the player into the game.
	/// </summary>
	public static Session EnterGame(this Session session, string name)
	{
		session.SignIn(name, "secret");
		session.UntilScreenShows("[joinTeamPanel]");
		session.Restart();
		session.Until(() => DrasaNia.Managers.Game.GameStarted && DrasaNia.Managers.GameManager.GameMode == DrasaNia.GameMode.Game, what: "the game to start");
		return session;
	}

	/// <summary>
	/// The sign-in button of faction selection, as on a new device (or of the sign-up form, when
	/// Main is already open).
	/// </summary>
	public static Session SignIn(this Session session, string name, string password)
	{
		if (UnityEngine.Engine.LoadedLevel != "Main")
		{
			session.StartMain();
			session.UntilScreenShows("[video introVideo PLAYING]");
			session.Run("call StopVideo OnClick");
		}
		session.Run("call GUIManager ShowSignIn");
		session.Run("type SignInPanel.emailInput " + name + "@example.org");
		session.Run("type SignInPanel.password1Input " + password);
		session.Run("call SignInPanel SubmitData");
		return session;
	}
}
