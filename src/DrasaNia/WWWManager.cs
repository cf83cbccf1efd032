/*
 * Talks to the game's REST server and to a building-tile service, turns the JSON replies into game
 * data and hands that data to the managers reached through GameBehaviour. Every server call goes
 * through Get or Post, which send the request with the x-drasania-api header and toggle the
 * loading indicator. Both pass the reply to HandleRequest, which parses the body and calls a
 * handler built by MakeHandler; that handler routes the reply either to a typed parser and success
 * callback or to a failure callback that takes an error string. Many gameplay calls check
 * GameManager.GameMode first and, in the tutorial, skip the network and feed fixed values to the
 * same success callback. Startup runs as a chain: login leads to GetChannels, then the player
 * record, then either the game or the nearby-teams panel, and loading the map grid triggers the
 * building tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BestHTTP;
using Gamelogic;
using Gamelogic.Diagnostics;
using SimpleJSON;
using UnityEngine;

#pragma warning disable 168

namespace DrasaNia
{
	/// <summary>
	/// Callbacks run from BestHTTP request callbacks or from a Unity coroutine and reach other
	/// systems through the static GameBehaviour accessors, so no per-request state is kept on the
	/// instance; the shared instance is also reached as GameBehaviour.WWWManager.
	/// </summary>
	public class WWWManager :GameBehaviour
	{
		/// <summary>
		/// Both addresses are set in the Unity inspector. server must end with a slash because Root
		/// is appended to it directly.
		/// </summary>
		[Header("Servers")]
		public string server = "http://203.0.113.10:3000/";
		/// <summary>
		/// Format string filled by GetPolygonData with the zoom as {0}, the tile column as {1} and
		/// the tile row as {2}.
		/// </summary>
		public string buildingTileUrl = "http://vector.mapzen.com/osm/buildings/{0}/{1}/{2}.json?api_key=YOUR_MAPZEN_API_KEY";

		private const string Root = "api/";
		/// <summary>
		/// Prefix of every Get and Post address and of TickRaid; building tiles are fetched from
		/// buildingTileUrl instead and never use it.
		/// </summary>
		private string Base { get { return server + Root; } }

		/// <summary>
		/// Sent with the value true on every request to server, including TickRaid, but not with
		/// building-tile downloads.
		/// </summary>
		private const string HeaderName = "x-drasania-api";

		/// <summary>
		/// Key selector for GridParser's bank dictionary. Two banks with the same id make
		/// ToDictionary throw; the Post callback catches and logs that, and no handler runs.
		/// </summary>
		private static Func<BankDetails, string> ChooseBankId
		{
			get { return banks => banks.id; }
		}

		/// <summary>
		/// Maps an area to its grid key through the explicit StringPoint conversion of its id;
		/// SetAreaInfo and GridParser use the same conversion, so the keys match.
		/// </summary>
		private static Func<Area, StringPoint> ChoosePosition
		{
			get { return area => (StringPoint)area.id; }
		}

		/// <summary>
		/// An area whose ownerFaction has no value counts as neither human nor evolved.
		/// </summary>
		private static Func<Area, bool> OwnedByHuman
		{
			get { return a => a.ownerFaction.HasValue && a.ownerFaction.Value == Faction.Human; }
		}

		private static Func<Area, bool> OwnedByEvolved
		{
			get { return a => a.ownerFaction.HasValue && a.ownerFaction.Value == Faction.Evolved; }
		}

		/// <summary>
		/// Builds a GeoLocation from a two-element coordinate array, passing element 0 first, in
		/// the order the JSON stores them.
		/// </summary>
		private static Func<JSONArray, GeoLocation> ToGeoLocation
		{
			get { return coordinateJSON => new GeoLocation(coordinateJSON[0].AsFloat, coordinateJSON[1].AsFloat); }
		}

		/// <summary>
		/// Accumulator for Mean: adds each point's Vector2 form to the running total.
		/// </summary>
		private static Func<Vector2, GeoLocation, Vector2> Sum
		{
			get { return (current, point) => current + point.ToVector2(); }
		}

		/// <summary>
		/// Turns each account-holder node into text with ToString, for ParseAccountHolders.
		/// </summary>
		private static Func<JSONNode, string> ChooseArrayName
		{
			get { return s => s.ToString(); }
		}

		/// <summary>
		/// Common end of Get and Post. When there is no response at all, it shows a connection
		/// error whose dismissal quits the game, and the handler is never called. Otherwise it logs
		/// the body, parses it once and gives the handler the HTTP success flag, the parsed node
		/// and the raw text.
		/// </summary>
		private static void HandleRequest(Action<bool, JSONNode, string> handler, HTTPResponse response)
		{
			if (response != null)
			{
				Console.Log(ConsoleMessageType.WWW, (response.IsSuccess ? "<color=green>" + "SUCCESS:" : "<color=red>" + "FAILURE:") + "</color>");
				Console.Log(ConsoleMessageType.WWW, (response.IsSuccess ? "<color=green>" : "<color=red>") + response.DataAsText + "</color>");
			}
			else
			{
				GameBehaviour.GUIManager.ShowError("Could not connect to the server.\nPlease close the app and try again later.", GameManager.Quit);

				return;
			}

			// The body is parsed for failed replies too, so MakeHandler can read an error key from
			// a non-success reply.
			JSONNode json = JSON.Parse(response.DataAsText);

			if (response.IsSuccess)
			{
				handler(true, json, response.DataAsText);
			}
			else
			{
				handler.Invoke(false, json, response.DataAsText);
			}

			Console.Log(ConsoleMessageType.WWW, "----------" + response.DataAsText);
		}

		/// <summary>
		/// Adapts a typed parser and two callbacks to the raw handler shape; exactly one of
		/// successHandler and failHandler runs per reply. The parser runs only for an HTTP success
		/// whose body has neither success set to false nor a non-null error key. An exception in
		/// the parser escapes to the try in Get or Post and is only logged.
		/// </summary>
		private static Action<bool, JSONNode, string> MakeHandler<T>(Func<JSONNode, T> parser, Action<T> successHandler,
		                                                             Action<string> failHandler)
		{
			return (success, json, text) =>
					{
						if (success)
						{
							// A successful HTTP reply can still be a logical failure. For example,
							// {"success":false,"error":"taken"} goes to Fail, while
							// {"success":false} alone passes the whole body text to failHandler.
							if (json.HasKey("success") && json["success"] != null && !json["success"].AsBool)
							{
								if (json.HasKey("error") && json["error"] != null)
								{
									Fail<T>(failHandler, json);
								}
								else
								{
									failHandler(text);
								}
							}
							else if (json.HasKey("error") && json["error"] != null)
							{
								Fail<T>(failHandler, json);
							}
                            else
                            {
                                T data = parser(json);
                                successHandler(data);
				    		}
						}
						else
						{
							// Non-success replies use the same error extraction and fall back to
							// the raw body text.
							if (json.HasKey("error") && json["error"] != null)
							{
								Fail<T>(failHandler, json);
							}
							else
							{
								failHandler(text);
							}
						}
					};
		}

		/// <summary>
		/// The error value may be a node whose key "0" holds the first message, and then only that
		/// message is shown; otherwise the whole error node is cast to a string and passed on.
		/// </summary>
		private static void Fail<T>(Action<string> failHandler, JSONNode json)
		{
			JSONNode errorNode = json["error"];

			if (errorNode.HasKey("0") && errorNode["0"] != null)
			{
				failHandler((string)errorNode["0"]);
			}
			else
			{
				failHandler((string)errorNode);
			}
		}
		
		/// <summary>
		/// Overlays ownership and stored resources from claimed-area records onto the area objects
		/// already in grid, looking them up by the same StringPoint key GridParser used. The grid
		/// objects are changed in place and keep their geometry and raid data.
		/// </summary>
		private static void SetAreaInfo(IEnumerable<Area> areas, DictionaryGrid grid)
		{
			foreach (Area areaData in areas)
			{
				Area areaToModify = grid[(StringPoint)areaData.id];
				areaToModify.ownerFaction = areaData.ownerFaction;
				areaToModify.ownerID = areaData.ownerID;
				areaToModify.ownerNickName = areaData.ownerNickName;
				areaToModify.coins = areaData.coins;
				areaToModify.energy = areaData.energy;
			}
		}

		/// <summary>
		/// The login data derived from the signup form is saved before the request goes out, so it
		/// is stored whether or not signup succeeds; on success OnSignupSuccess calls AutoLogin.
		/// </summary>
		public void Signup(SignupData data)
		{
			LoginData loginData = data.GetLoginData();
			GameBehaviour.GameManager.WriteLoginData(loginData);

			// Each name is followed by its value, and Post sends them as form fields. The faction
			// goes in its parameter-string form and the referral code under hash.
			Post(MakeHandler(ParsePlayerFaction, OnSignupSuccess, ShowError), true, "user/signup", "email", data.email, "username", data.nickname, "password", data.password, "faction", data.faction.ToParameterString(), "deviceId", data.deviceID, "lat", data.geoPosition.Lattitude, "lon", data.geoPosition.Longitude, "hash", data.referralCode);
		}

		/// <summary>
		/// Saves the credentials and posts them with a raw handler, so OnLoginDone looks only at
		/// the HTTP success flag and ignores any success or error keys in the body.
		/// </summary>
		public void Login(LoginData data)
		{
			GameBehaviour.GameManager.WriteLoginData(data);

			Post(OnLoginDone, true, "user/login", "email", data.email, "password", data.password);
		}

		/// <summary>
		/// Uses the camera's location in play and the fixed tutorial location in the tutorial,
		/// always at zoom 15.
		/// </summary>
		public void GetPolygonData()
		{
			GeoLocation geoLocation = GameBehaviour.GameManager.GameMode != GameMode.Tutorial
										? GameBehaviour.GameManager.GetCameraGeoLocation()
										: GameBehaviour.TutorialManager.TutorialGeoLocation;

			GameBehaviour.WWWManager.GetPolygonData(geoLocation, 15);
		}

		/// <summary>
		/// Converts a location to web-map tile indices. At zoom z the world is 2^z tiles wide; x
		/// grows linearly with longitude and y follows the Mercator projection of latitude. Example
		/// at zoom 15: tilesPerRow is 32768, and longitude 0 gives x = floor(32768 × 180 / 360) =
		/// 16384. Latitude 0 gives tan 0 + sec 0 = 1 and ln 1 = 0, so y = floor(32768 × 1 / 2) =
		/// 16384.
		/// </summary>
		void GetPolygonData(GeoLocation location, int zoom)
		{
			int tilesPerRow = Mathf.FloorToInt(Mathf.Pow(2, zoom));
			int x = Mathf.FloorToInt(tilesPerRow * ((location.Longitude + 180) / 360.0f));
			float lRadians = Mathf.Deg2Rad * location.Lattitude;
			int y = Mathf.FloorToInt(tilesPerRow * (1 - (Mathf.Log(Mathf.Tan(lRadians) + Sec(lRadians)) / Mathf.PI)) / 2);

			string url = string.Format(buildingTileUrl, zoom, x, y);
			Console.Log(ConsoleMessageType.WWW, location.ToString());
			Console.Log(ConsoleMessageType.WWW, url);

			// The buildings indicator started here is stopped on every path: by
			// OnGetPolygonDataSuccess, by onError when the handler rejects the reply, and by
			// CallGetBuildings when the download itself fails.
			GameBehaviour.GUIManager.LoadingManager.StartBuildingsLoading();
			Action<string> onError = data =>
					{
						GameBehaviour.GUIManager.LoadingManager.StopBuildingsLoading();
						ShowError(data);
					};
			GetBuildings(url, MakeHandler<List<FeatureData>>(PolygonParser, OnGetPolygonDataSuccess, onError),
			             GameBehaviour.GUIManager.LoadingManager.StopBuildingsLoading);
		}

		/// <summary>
		/// Secant. Near ±90 degrees the cosine approaches zero and the secant grows without bound,
		/// so the latitude must stay well inside that range for a finite tile row.
		/// </summary>
		float Sec(float angle)
		{
			return 1 / Mathf.Cos(angle);
		}

		/// <summary>
		/// Stores the features on GameManager and builds the building meshes from them before
		/// hiding the buildings indicator.
		/// </summary>
		void OnGetPolygonDataSuccess(List<FeatureData> features)
		{
            GameBehaviour.GameManager.FeatureData = features;
			Singleton<MeshBuildingGenerator>.Instance.GenerateMeshWithData(features);
			GameBehaviour.GUIManager.LoadingManager.StopBuildingsLoading();
		}

		/// <summary>
		/// Reads a GeoJSON-style feature collection. A feature's vertices come from the first ring
		/// of its coordinates, and only when that ring has more than one entry. Each point becomes
		/// a map position through Game.Map, from a GeoLocation built in stored order, and vertexID
		/// is the point's index within that ring.
		/// </summary>
		List<FeatureData> PolygonParser(JSONNode json)
		{
            Console.Log(ConsoleMessageType.WWW, json.ToString());
			List<FeatureData> list = new List<FeatureData>();

            JSONArray featureArray = json["features"].AsArray;
			foreach (JSONNode feature in featureArray)
			{
				float height = 0;
				List<PolygonData> vertices = new List<PolygonData>();

				for (int i = 0; i < feature["geometry"]["coordinates"].AsArray.Count; i++)
				{
		            if (feature["geometry"]["coordinates"].AsArray[0].Count > 1)
		            {
		                for (int j = 0; j < feature["geometry"]["coordinates"].AsArray[0].Count; j++)
		                {
		                    JSONNode vertex = feature["geometry"]["coordinates"].AsArray[0][j];
		                    PolygonData p = new PolygonData();
		                    p.vertexID = j;
		                    float lon = vertex[0].AsFloat;
		                    float lat = vertex[1].AsFloat;
		                    p.vertexPos = GameBehaviour.Game.Map[new GeoLocation(lon, lat)];
		                    vertices.Add(p);
		                }
		            }
		        }

                // Features that yielded no vertices are dropped, and the height defaults to 0 when
                // properties has no height key.
                if (vertices.Count > 0)
				{
					if (feature["properties"].HasKey("height"))
					{
						height = feature["properties"]["height"].AsFloat;
					}
                    FeatureData f = new FeatureData
                    {
                        height = height,
                        polyData = vertices
                    };

                    list.Add(f);
                }
				
			}

            return list;
		}

		/// <summary>
		/// Fetches the local player's record with the loading indicator shown, then enters play.
		/// </summary>
		public void GetPlayerDataAndStartGame()
		{
			Get(MakeHandler(PlayerParser, GetPlayerDataAndStartGameSuccess, ShowError), true, "user/me");
		}

		/// <summary>
		/// The game mode follows RunMode: a tutorial run enters GameMode.Tutorial and every other
		/// run enters GameMode.Game. The local player icon is initialised only after PlayGame.
		/// </summary>
		void GetPlayerDataAndStartGameSuccess(PlayerData player)
		{
			GameBehaviour.GameManager.PlayerData = player;
			Console.Log(ConsoleMessageType.Game, player.totalCoins + " " + player.totalEnergy);

			if (GameBehaviour.GameManager.RunMode == RunMode.Tutorial)
			{
				GameBehaviour.GameManager.GameMode = GameMode.Tutorial;
			}
			else
			{
				GameBehaviour.GameManager.GameMode = GameMode.Game;
			}

			GameBehaviour.GameManager.PlayGame();
			GameBehaviour.Game.localPlayerIcon.Init(player);
		}

		/// <summary>
		/// Silent refresh of the local player, run after harvests, transfers and claims outside the
		/// tutorial. The reply replaces GameManager.PlayerData, and the HUD is then redrawn.
		/// </summary>
		public void UpdatePlayerData()
		{
			Get(MakeHandler(PlayerParser, UpdatePlayerDataSuccess, ShowError), false, "user/me");
		}

		void UpdatePlayerDataSuccess(PlayerData player)
		{
			GameBehaviour.GameManager.PlayerData = player;
			GameBehaviour.GUIManager.UpdateHud();
		}

		/// <summary>
		/// Expects the whole record under user. firstPosition is read with element 0 into lon and
		/// element 1 into lat.
		/// </summary>
		PlayerData PlayerParser(JSONNode json)
		{
			Console.Log(ConsoleMessageType.WWW, json.ToString());
			PlayerData player = new PlayerData
			                    {
					                    Faction = ((string)json["user"]["faction"]).ParseFaction(),
					                    ID = (string)json["user"]["_id"],
					                    nickName = (string)json["user"]["username"],
					                    carriedCoins = json["user"]["resources"]["coin"].AsInt,
					                    carriedEnergy = json["user"]["resources"]["energy"].AsInt,
					                    totalCoins = json["user"]["resourcesTotal"]["coin"].AsInt,
					                    totalEnergy = json["user"]["resourcesTotal"]["energy"].AsInt,
					                    power = json["user"]["power"].AsInt,
					                    coinsCarryLimit = json["user"]["resourceLimit"]["coin"].AsInt,
					                    energyCarryLimit = json["user"]["resourceLimit"]["energy"].AsInt,
					                    experience = json["user"]["experiencePoint"].AsInt,
					                    level = json["user"]["level"].AsInt,
					                    lon = json["user"]["firstPosition"][0].AsFloat,
					                    lat = json["user"]["firstPosition"][1].AsFloat
			                    };
			return player;
		}

		/// <summary>
		/// Asks the server for the power field only; PowerParser merges it into the existing player
		/// record.
		/// </summary>
		public void UpdatePlayerPower()
		{
			Get(MakeHandler(PowerParser, UpdatePlayerDataSuccess, ShowError), false, "user/me?select=power");
		}

		/// <summary>
		/// Changes the PlayerData already held by GameManager and returns that same object, so
		/// GameManager.PlayerData must be set before this reply arrives. UpdatePlayerDataSuccess
		/// then assigns it back and redraws the HUD.
		/// </summary>
		PlayerData PowerParser(JSONNode json)
		{
			Console.Log(ConsoleMessageType.WWW, json.ToString());
			PlayerData player = GameBehaviour.GameManager.PlayerData;
			player.power = json["user"]["power"].AsInt;
			return player;
		}

		/// <summary>
		/// Sends the logout call with a raw handler. On HTTP success the faction choice is shown,
		/// and a failure has no visible effect.
		/// </summary>
		public void Logout(SignupData data)
		{
			Get(OnLogoutDone, true, "logout");
		}

		/// <summary>
		/// Searches around the player's position with the radius from the game settings. The
		/// results open the join-team panel, and an error is shown with a dismissal that does
		/// nothing else.
		/// </summary>
		public void GetTeamsNearby()
		{
			GameBehaviour.WWWManager.GetTeamsNearby(GameBehaviour.GameManager.GetPlayerGeoLocation(),
			                                        GameBehaviour.Game.settings.defaultTeamSearchRadiusInKM,
			                                        GameBehaviour.GUIManager.ShowJoinTeamPanel,
			                                        error => GameBehaviour.GUIManager.ShowError(error, DoNothing));
		}

		/// <summary>
		/// Get puts only the values into the path, in order, and drops the names. For example,
		/// latitude 52.5, longitude 13.4 and radius 5 give team/near/52.5/13.4/5 after the api
		/// prefix.
		/// </summary>
		void GetTeamsNearby(GeoLocation geoLocation, float radiusInKM, Action<List<TeamData>> onGetTeamsNearbySuccess,
		                    Action<string> onGetTeamsNearbyFailure)
		{
			Get(MakeHandler(TeamListParser, onGetTeamsNearbySuccess, onGetTeamsNearbyFailure), true, "team/near", "lat",
			    geoLocation.Lattitude, "lon", geoLocation.Longitude, "radius", radiusInKM);
		}

		/// <summary>
		/// The team id is appended to the path. The reply's team becomes GameManager.Team, and the
		/// invite-friends panel opens.
		/// </summary>
		public void JoinTeam(string teamID)
		{
			Post(MakeHandler(JoinTeamParser, OnJoinTeamSuccess, OnJoinTeamFailure), true, "team/join/" + teamID);
		}

		/// <summary>
		/// Shared by JoinTeam and CreateTeam, whose replies both hold the joined team under team.
		/// </summary>
		TeamData JoinTeamParser(JSONNode json)
		{
			return TeamParser(json["team"]);
		}

		/// <summary>
		/// Creating a team is handled like joining one, with the same parser and callbacks. The
		/// player's location is read twice, once for each coordinate.
		/// </summary>
		public void CreateTeam(string teamName, string teamDescription, string selectedAvatarName)
		{
			Post(MakeHandler(JoinTeamParser, OnJoinTeamSuccess, OnJoinTeamFailure),
			    true, "team/create",
			    "name", teamName, "description", teamDescription, "avatarName", selectedAvatarName, "lat", GameBehaviour.GameManager.GetPlayerGeoLocation().Lattitude, "lon",
			    GameBehaviour.GameManager.GetPlayerGeoLocation().Longitude);
		}

		/// <summary>
		/// Used for calls whose reply carries nothing needed; the success callback receives null.
		/// </summary>
		object EmptyParser(JSONNode json)
		{
			return null;
		}

		/// <summary>
		/// A single address is sent in the emails field, and it is captured so the confirmation
		/// message can name it.
		/// </summary>
		public void InviteFriend(string email)
		{
			Post(MakeHandler(EmptyParser, obj => OnInviteFriendSuccess(email), ShowError), true, "user/invite", "emails", email);
		}

		/// <summary>
		/// Each success uses up one invite. When the count reaches zero or below, dismissing the
		/// message also closes the invite panel.
		/// </summary>
		void OnInviteFriendSuccess(string email)
		{
            GameBehaviour.GUIManager.inviteFriendsPanel.DecInvitesLeft();			
			
            if (GameBehaviour.GUIManager.inviteFriendsPanel.invitesLeft <= 0)
            {
			    GameBehaviour.GUIManager.ShowMessage("An invitation has been sent to " + email, b=>GameBehaviour.GUIManager.CloseInvitePanel());
            }
            else
            {
			    GameBehaviour.GUIManager.ShowMessage("An invitation has been sent to " + email, DoNothing);
            }
		}

		/// <summary>
		/// On success this player takes the referrer's faction and the tutorial starts. Any failure
		/// shows a fixed invalid-code message rather than the server's text.
		/// </summary>
		public void CheckReferralCode(string referralCode)
		{
			Post(MakeHandler(ParseReferrerID, (PlayerData referrer) => OnCheckVoucherCodeSuccess(referrer, referralCode), OnCheckVoucherCodeFailure), true, "user/checkReferrerCode", "hash", referralCode);
		}

		/// <summary>
		/// In the tutorial no request is made: a fixed 20 coins and 0 energy go straight to the
		/// success path, and TutorialManager is notified. Otherwise ?drone=true marks a drone
		/// harvest, and the drone is recalled on failure just as on success.
		/// </summary>
		public void HarvestPOI(string areaId, string poiId, bool isDrone)
		{
			Action<Resources> handleResponse = (Resources data) => OnHarvestPOISuccess(areaId, poiId, data, isDrone);
			Action<string> onError = (s) => {ShowError(s); if(isDrone){GameBehaviour.Game.localDrone.Return();} } ;
			if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
			{
				handleResponse(new Resources{coins = 20, energy = 0});
				GameBehaviour.TutorialManager.NotifyPOIHarvested();
			}
			else
			{
				string url = string.Format("poi/harvest/{0}/{1}", areaId, poiId);
				if (isDrone)
				{
					url += "?drone=true";
				}

				Post(MakeHandler(HarvestParser, handleResponse, onError), false, url);
			}
		}

		/// <summary>
		/// Credits the player, redraws the HUD, plays the effect at the POI, takes the harvested
		/// amount from the POI's stock and reports it. Outside the tutorial the player record is
		/// then refetched, so the server's totals replace the local ones.
		/// </summary>
		private void OnHarvestPOISuccess(string areaId, string poiId, Resources poiData, bool isDrone)
		{
			GameBehaviour.GameManager.AddMoneyToPlayerAndTotal(poiData);
			GameBehaviour.GUIManager.UpdateHud();
			GameBehaviour.GameManager.ShowHarvestEffectPrefab(GameBehaviour.Game.GetPOI(poiId).transform.position);
			GameBehaviour.Game.DecPOIResourcesOfAnArea(areaId, poiId, poiData);
			GameBehaviour.GUIManager.ShowNotification(string.Format("{0} coins and {1} energy has been harvested.", poiData.coins, poiData.energy));
			if (isDrone)
			{
				GameBehaviour.Game.localDrone.Return();
			}
			if (GameBehaviour.GameManager.GameMode != GameMode.Tutorial)
			{
				UpdatePlayerData();
			}
		}

		/// <summary>
		/// The amount actually collected is under gapCovered; a missing coin or energy key counts
		/// as 0.
		/// </summary>
		private Resources HarvestParser(JSONNode json)
		{
			JSONNode gapCovered = json["gapCovered"];
			Resources resources = new Resources
			                      {
									  coins = gapCovered.HasKey("coin") ? gapCovered["coin"].AsInt : 0,
									  energy = gapCovered.HasKey("energy") ? gapCovered["energy"].AsInt : 0
			                      };

			return resources;
		}

		/// <summary>
		/// Outside the tutorial the server decides the outcome. In the tutorial the raid stops only
		/// when TutorialManager allows it, through a made-up Block event that carries no resources.
		/// </summary>
		public void BlockRaid(string areaId)
		{
			Action<PubnubRaidData> handleResponse = (PubnubRaidData data) => OnRaidEndCommon(data, areaId);

			if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
			{
				if (GameBehaviour.TutorialManager.CanStopRaid())
				{
					handleResponse(new PubnubRaidData{raiderID = String.Empty, raidEventType = RaidEventType.Block, coin = 0, energy = 0, areaID = areaId});
					GameBehaviour.TutorialManager.NotifyRaidStopped();
				}
			}
			else
			{
				Post(MakeHandler(EndRaidParser, handleResponse, ShowError), false, string.Format("area/blockRaid/{0}", areaId));
			}
		}

		/// <summary>
		/// Passed to the raid bar as its callback in OnStartRaidSuccess. The tutorial branch
		/// mirrors BlockRaid but uses an End event.
		/// </summary>
		public void EndRaid(string areaId)
		{
			Action<PubnubRaidData> handleResponse = (PubnubRaidData data) => OnRaidEndCommon(data, areaId);

			if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
			{
				if (GameBehaviour.TutorialManager.CanStopRaid())
				{
					handleResponse(new PubnubRaidData{raiderID = String.Empty, raidEventType = RaidEventType.End, coin = 0, energy = 0});
					GameBehaviour.TutorialManager.NotifyRaidStopped();
				}
			}
			else
			{
				Post(MakeHandler(EndRaidParser, handleResponse, ShowError), false, string.Format("area/finishRaid/{0}", areaId));
			}
		}

		/// <summary>
		/// Both raid endings first publish the event on the channel of the area's territory and
		/// clear the area's raid state. The branch then follows the event type in the parsed reply,
		/// not the call that was made, so a blockRaid reply whose status is finished is handled as
		/// a finished raid.
		/// </summary>
		private void OnRaidEndCommon(PubnubRaidData raidData, string areaId)
		{
			GameBehaviour.PubnubManager.PublishToRaidChannel(PubnubManager.GetTerritoryIdFromAreaId(areaId), raidData);
			GameBehaviour.Game.UpdateRaidData(areaId, new RaidData{isBeingRaided = false, coinRate = 0, energyRate = 0});
			if (GameBehaviour.GameManager.GameMode != GameMode.Tutorial)
			{
				UpdatePlayerPower();
			}
			if (raidData.raidEventType == RaidEventType.Block)
			{
				OnBlockRaidSuccess(raidData, areaId);
			}
			else
			{
				OnFinishRaidSuccess(raidData, areaId);
			}
		}

		/// <summary>
		/// The area's resources are reduced by whatever was taken, even when the block came in time
		/// and both amounts are 0.
		/// </summary>
		private void OnBlockRaidSuccess(PubnubRaidData raidData, string areaId)
		{
			Console.Log(ConsoleMessageType.WWW, "Called raid blocked");
			if (raidData.coin == 0 && raidData.energy == 0)
			{
				GameBehaviour.GUIManager.ShowNotification("You blocked the raid in time and no resources were stolen.");
			}
			else
			{
				GameBehaviour.GUIManager.ShowNotification(string.Format("You blocked the raid! Raid Finished! {0} coins and {1} energy points were stolen.", raidData.coin, raidData.energy));
			}
			GameBehaviour.Game.DecAreaResources(areaId, new Resources{coins = raidData.coin, energy = raidData.energy});
		}

		/// <summary>
		/// The raider receives the stolen amount, the area loses it and the raid bar stops.
		/// </summary>
		private void OnFinishRaidSuccess(PubnubRaidData raidData, string areaId)
		{
			Console.Log(ConsoleMessageType.WWW, "Called raid finished");
			GameBehaviour.Game.PickupMoney(new Resources{coins = raidData.coin, energy = raidData.energy});
			GameBehaviour.Game.DecAreaResources(areaId, new Resources{coins = raidData.coin, energy = raidData.energy});
			GameBehaviour.GUIManager.StopRaidBar();
			GameBehaviour.GUIManager.ShowNotification(string.Format("Raid Finished! {0} coins and {1} energy points have been transferred.", raidData.coin, raidData.energy));
		}

		/// <summary>
		/// ToString on a string node returns its JSON text with the quotes, which is why the
		/// comparison is quoted. For example, a status of Finished becomes "finished" after
		/// trimming and lowering and gives End; any other status gives Block.
		/// </summary>
		PubnubRaidData EndRaidParser(JSONNode json)
		{
			RaidEventType eventType = json["result"]["status"].ToString().Trim().ToLower().Equals("\"finished\"") ? RaidEventType.End : RaidEventType.Block;

			PubnubRaidData raidData = new PubnubRaidData
			                          {
										  raiderID = (string)json["result"]["raiderId"], 
			                              areaID = (string)json["result"]["areaId"], 
			                              raidEventType = eventType, 
			                              coin = json["result"]["resources"]["coin"].AsInt,
			                              energy = json["result"]["resources"]["energy"].AsInt
			                          };
			return raidData;
		}

		/// <summary>
		/// Starts a raid on the area from the raider's location, sent in the lat and long fields.
		/// When TutorialManager allows it, the tutorial fakes a raid at 2 coins and 2 energy.
		/// </summary>
		public void StartRaid(string areaId, GeoLocation geoLocation)
		{
			Action<RaidData> handleResponse = (RaidData data) => OnStartRaidSuccess(data, areaId);

			if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
			{
				if (GameBehaviour.TutorialManager.CanRaid())
				{
					handleResponse(new RaidData{isBeingRaided = true, coinRate = 2, energyRate = 2});
					GameBehaviour.TutorialManager.NotifyRaided();
				}
			}
			else
			{
				Post(MakeHandler(StartRaidParser, handleResponse, ShowError), false, string.Format("area/startRaid/{0}", areaId), "lat", geoLocation.Lattitude, "long", geoLocation.Longitude);
			}
		}

		/// <summary>
		/// Stores the raid state and announces a Start event whose coin and energy fields carry the
		/// per-minute rates. It then starts the raid bar with EndRaid as its callback and refreshes
		/// power outside the tutorial.
		/// </summary>
		private void OnStartRaidSuccess(RaidData raidData, string areaId)
		{
			GameBehaviour.Game.UpdateRaidData(areaId, raidData);
			GameBehaviour.PubnubManager.PublishToRaidChannel(PubnubManager.GetTerritoryIdFromAreaId(areaId), new PubnubRaidData{raiderID = GameBehaviour.GameManager.PlayerData.ID, areaID = areaId, coin = raidData.coinRate, energy = raidData.energyRate, raidEventType = RaidEventType.Start});
			GameBehaviour.GUIManager.StartRaidBar(areaId, raidData, () => EndRaid(areaId));
			GameBehaviour.GUIManager.ShowNotification(string.Format("The raid has started at a rate of {0} coins and {1} energy per minute.", raidData.coinRate, raidData.energyRate));
			if (GameBehaviour.GameManager.GameMode != GameMode.Tutorial)
			{
				UpdatePlayerPower();
			}
		}

		/// <summary>
		/// Fetches a raid's current state into onDone. In the tutorial, onDone runs only while
		/// TutorialManager allows raiding, and it reports the raid as not active at the fixed 2/2
		/// rate.
		/// </summary>
		public void RefreshRaid(string raidId, Action<RaidData> onDone)
		{
			if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
			{
				if (GameBehaviour.TutorialManager.CanRaid())
				{
					onDone(new RaidData{isBeingRaided = false, coinRate = 2, energyRate = 2});
				}
			}
			else
			{
				Get(MakeHandler(RaidDetailsParser, onDone, ShowError), false, string.Format("area/getRaidById/{0}", raidId));
			}
		}

		private RaidData RaidDetailsParser(JSONNode json)
		{
			return RaidData.FromJson(json);
		}

		/// <summary>
		/// Reads the raid id and the rates from the reply; isBeingRaided is set to true without
		/// reading the reply.
		/// </summary>
		private RaidData StartRaidParser(JSONNode json)
		{
			RaidData raidData = new RaidData
			                    {
									id = (string)json["raidId"],
			                        isBeingRaided = true,
			                        coinRate = json["raidRate"]["coin"].AsInt,
			                        energyRate = json["raidRate"]["energy"].AsInt,
			                    };
			return raidData;
		}

		/// <summary>
		/// One-way tick for an ongoing raid. It is built directly instead of through Get, so it
		/// shows no loading indicator, skips HandleRequest and only logs the outcome.
		/// </summary>
		public void TickRaid(RaidData raidData)
		{
			var callName = "area/tickRaid/" + raidData.id;
			var url = Base + callName;

			OnRequestFinishedDelegate callback = (request, response) =>
			{
				if (response == null)
				{
					Console.LogError(ConsoleMessageType.WWW, "Exception: " + request.Exception);
				}
				else
				{
					Console.Log(ConsoleMessageType.WWW, "Reposne: " + response.DataAsText);
				}
			};

			HTTPRequest httpRequest = new HTTPRequest(new Uri(url), HTTPMethods.Get, callback);

			httpRequest.SetHeader(HeaderName, "true");

			Console.Log(ConsoleMessageType.WWW, httpRequest.CurrentUri.ToString());

			httpRequest.Send();
		}
		
		/// <summary>
		/// Bank transfers have no tutorial branch. ?drone=true marks drone use, and the drone is
		/// recalled on failure just as on success.
		/// </summary>
		public void TransferMoneyPlayerToBank(string areaId, string bankPOIId, bool isDrone)
		{
			Action<Resources> handleResponse = (Resources data) => OnTransferMoneyPlayerToBankSuccess(areaId, bankPOIId, data, isDrone);
			Action<string> onError = (string error) => {ShowError(error); if(isDrone){GameBehaviour.Game.localDrone.Return();}};
			string url = string.Format("poi/transferToBank/{0}/{1}", areaId, bankPOIId);
			if (isDrone)
			{
				url += "?drone=true";
			}
			Post(MakeHandler(TransferParserBank, handleResponse, onError), false, url);
		}

		public void TransferMoneyBankToPlayer(string areaId, string bankPOIId, bool isDrone)
		{
			Action<Resources> handleResponse = (Resources data) => OnTransferMoneyBankToPlayerSuccess(areaId, bankPOIId, data, isDrone);
			Action<string> onError = (string error) => {ShowError(error); if(isDrone){GameBehaviour.Game.localDrone.Return();}} ;
			string url = string.Format("poi/transferFromBank/{0}/{1}", areaId, bankPOIId);
			if (isDrone)
			{
				url += "?drone=true";
			}
			Post(MakeHandler(TransferParserBank, handleResponse, onError), false, url);
		}

		/// <summary>
		/// The bank POI gains what the player drops. The list of banks holding the player's money
		/// is then refetched, which shows the loading indicator.
		/// </summary>
		private void OnTransferMoneyPlayerToBankSuccess(string areaId, string bankPOIId, Resources resourcesTransferred, bool isDrone)
		{
			GameBehaviour.Game.IncPOIResourcesOfAnArea(areaId, bankPOIId, resourcesTransferred);
			GameBehaviour.Game.DropMoney(resourcesTransferred);
			GetAreasWithPlayerBanks();
			GameBehaviour.GUIManager.ShowNotification(string.Format("{0} coins & {1} energy points have been tranfered to bank.", resourcesTransferred.coins, resourcesTransferred.energy));
			if (isDrone)
			{
				GameBehaviour.Game.localDrone.Return();
			}
		}

		/// <summary>
		/// Mirror of the deposit: the player picks up the amount, the bank POI loses it and the
		/// bank list is refetched.
		/// </summary>
		private void OnTransferMoneyBankToPlayerSuccess(string areaId, string bankPOIId, Resources poiData, bool isDrone)
		{
			GameBehaviour.Game.PickupMoney(poiData);
			GameBehaviour.Game.DecPOIResourcesOfAnArea(areaId, bankPOIId, poiData);
			GetAreasWithPlayerBanks();
			GameBehaviour.GUIManager.ShowNotification(string.Format("{0} coins & {1} energy points have been tranfered from bank.", poiData.coins, poiData.energy));
			if (isDrone)
			{
				GameBehaviour.Game.localDrone.Return();
			}
		}


		public void TransferBaseToPlayer(string baseId, bool isDrone)
		{
			if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
			{
			}
			else
			{
				// Unlike the other transfers, this post shows the loading indicator. The base id
				// goes on to OnTransferBaseToPlayerSuccess as the area id.
				Action<Resources> handleResponse = (Resources data) => OnTransferBaseToPlayerSuccess(data, baseId, isDrone);
				Action<string> onError = (string error) => {ShowError(error); if(isDrone){GameBehaviour.Game.localDrone.Return();}} ;
				string url = string.Format("area/transferResources/from/{0}", baseId);
				if (isDrone)
				{
					url += "?drone=true";
				}

				Post(MakeHandler(TransferParserArea, handleResponse, onError), true, url);
			}
		}

		/// <summary>
		/// The player gains the amount, the base area loses it, and the player record is refetched
		/// outside the tutorial.
		/// </summary>
		private void OnTransferBaseToPlayerSuccess(Resources areaData, string areaID, bool isDrone)
		{
			GameBehaviour.Game.PickupMoney(areaData);
			GameBehaviour.Game.DecAreaResources(areaID, areaData);
			GameBehaviour.GUIManager.ShowNotification(string.Format("{0} coins and {1} energy have been transfered from base.", areaData.coins, areaData.energy));
			if (isDrone)
			{
				GameBehaviour.Game.localDrone.Return();
			}
			if (GameBehaviour.GameManager.GameMode != GameMode.Tutorial)
			{
				UpdatePlayerData();
			}
		}

		/// <summary>
		/// In the tutorial, when TutorialManager allows it, everything the player carries moves to
		/// the base without a request.
		/// </summary>
		public void TransferPlayerToBase(string baseId)
		{
			Action<Resources> handleResponse = (Resources data) => OnTransferPlayerToBaseSuccess(data, baseId);

			if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
			{
				if (GameBehaviour.TutorialManager.CanClickOnTransferToBase())
				{
					handleResponse(new Resources{coins = GameBehaviour.GameManager.PlayerData.carriedCoins, energy = GameBehaviour.GameManager.PlayerData.carriedEnergy});
					GameBehaviour.TutorialManager.NotifyResourcesTransferredToBase();
				}
			}
			else
			{
				string url = String.Format("area/transferResources/to/{0}", baseId);

				Post(MakeHandler(TransferParserArea, handleResponse, ShowError), false, url);
			}
		}

		/// <summary>
		/// The player's carried amount drops, and the base area grows by the same value.
		/// </summary>
		private void OnTransferPlayerToBaseSuccess(Resources areaData, string areaId)
		{
			GameBehaviour.Game.DropMoney(areaData);
			GameBehaviour.Game.IncAreaResources(areaId, areaData);
			GameBehaviour.GUIManager.ShowNotification(string.Format("{0} coins and {1} energy have been transfered to base.", areaData.coins, areaData.energy));
			if (GameBehaviour.GameManager.GameMode != GameMode.Tutorial)
			{
				UpdatePlayerData();
			}
		}

		/// <summary>
		/// A missing coin or energy key under gap counts as 0.
		/// </summary>
		private Resources TransferParserBank(JSONNode json)
		{
			JSONNode gap = json["gap"];
			Resources resources = new Resources
			                      {
									  coins = gap.HasKey("coin") ? gap["coin"].AsInt : 0,
									  energy = gap.HasKey("energy") ? gap["energy"].AsInt : 0
			                      };

			return resources;
		}

		/// <summary>
		/// Reads both keys under gap without first checking that they exist, unlike
		/// TransferParserBank.
		/// </summary>
		private Resources TransferParserArea(JSONNode json)
		{
			Resources resources = new Resources
			                      {
									  coins = json["gap"]["coin"].AsInt, 
									  energy = json["gap"]["energy"].AsInt
			                      };

			return resources;
		}

		/// <summary>
		/// The tutorial claims the requested id directly. In play, the id passed on is the
		/// quadkeyId from the server's reply, read by ClaimAreaParser.
		/// </summary>
		public void ClaimArea(string areaId)
		{
			if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
			{
				if (GameBehaviour.TutorialManager.CanClaim())
				{
					OnClaimAreaSuccess(areaId);
					GameBehaviour.TutorialManager.NotifyAreaClaimed();
				}
			}
			else
			{
				Post(MakeHandler(ClaimAreaParser, OnClaimAreaSuccess, ShowError), false, string.Format("area/claim/{0}", areaId));
			}
		}

		/// <summary>
		/// Marks the area claimed and announces it on the raid channel.
		/// RegisterForRemoteNotifications is called only in GameMode.Game, and outside the tutorial
		/// the claimed id is added to the stored list and the player record is refetched.
		/// </summary>
		private void OnClaimAreaSuccess(string areaClaimed)
		{
			GameBehaviour.Game.UpdateClaimedArea(areaClaimed);
			GameBehaviour.GUIManager.ShowNotification("The area has been claimed!");
			GameBehaviour.PubnubManager.PublishAreaClaimToRaidChannel(areaClaimed);
			if (GameBehaviour.GameManager.GameMode == GameMode.Game)
			{
				NPBinding.NotificationService.RegisterForRemoteNotifications();
			}
			if (GameBehaviour.GameManager.GameMode != GameMode.Tutorial)
			{
				GameBehaviour.GameManager.AddClaimedAreaAndWriteIDs(areaClaimed);
				UpdatePlayerData();
			}
		}

		private string ClaimAreaParser(JSONNode json)
		{
			return (string)json["properties"]["quadkeyId"];
		}

		public void GetBankDetails(string areaId, string poiId)
		{
			Action<Resources> handleResponse = (Resources data) => OnGetBankDetailsSuccess(areaId, poiId, data);
		}

		/// <summary>
		/// Replaces the stored resources of one bank POI in the given area with poiData.
		/// </summary>
		private void OnGetBankDetailsSuccess(string areaId, string bankPOIId, Resources poiData)
		{
			GameBehaviour.Game.UpdatePOIResourcesOfAnArea(areaId, bankPOIId, poiData);
		}

		public void GetChannels()
		{
			// The coordinates go straight into the query in the invariant culture, so the decimal
			// separator is always a point, whatever the device locale.
			Get(MakeHandler(GetChannelParser, OnGetChannelsSuccess, ShowError), true, "user/chatChannels?lat=" + GameBehaviour.GameManager.GetPlayerGeoLocation().Lattitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + GameBehaviour.GameManager.GetPlayerGeoLocation().Longitude.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Relies on GetChannelParser's order: index 0 is level_3, which also becomes the
		/// upper-cased city name, then level_2, then level_1. A first-time player fetches their
		/// record and then sees the nearby teams instead of entering the game.
		/// </summary>
		private void OnGetChannelsSuccess(List<string> channels)
		{
			GameBehaviour.PubnubManager.SetChatChannels(channels[0], channels[1], channels[2]);
			GameBehaviour.GameManager.City = channels[0].ToUpper();
			if (GameBehaviour.GameManager.IsFirstTime)
			{
				Get(MakeHandler(PlayerParser, player => { GameBehaviour.GameManager.PlayerData = player; GetTeamsNearby(); }, ShowError), true, "user/me");
			}
			else
			{
				GetPlayerDataAndStartGame();
			}
		}

		private List<string> GetChannelParser(JSONNode json)
		{
			// Always returns three entries, in the order level_3, level_2, level_1.
			List<string> channelsList = new List<string> {(string) json["level_3"], (string) json["level_2"], (string) json["level_1"]};

			return channelsList;
		}

		/// <summary>
		/// Asks the server for the grid cells, POIs, banks and ownership inside the block around
		/// the camera location, or the tutorial location. The bbox is sent as one field in the
		/// invariant culture: a rect from 13.1 to 13.2 on x and 52.3 to 52.4 on y becomes
		/// [13.1,52.3,13.2,52.4].
		/// </summary>
		public void LoadBoundingBox(bool resetFromScratch)
		{
			Console.Log(ConsoleMessageType.Flow, "Game Mode " + GameBehaviour.GameManager.GameMode + " | Game Started " + GameBehaviour.Game.GameStarted);
			GeoLocation geoLocation = GameBehaviour.GameManager.GameMode != GameMode.Tutorial
										? GameBehaviour.GameManager.GetCameraGeoLocation()
										: GameBehaviour.TutorialManager.TutorialGeoLocation;
			Rect rect = GameBehaviour.Game.settings.GetBlock(geoLocation);
			// Text record of the last request's rect, camera location and mode, kept on
			// GameManager.
			GameBehaviour.GameManager.tmpLastBoundingBox = rect.ToString() + " " + GameBehaviour.GameManager.GetCameraGeoLocation() + " " + GameBehaviour.GameManager.GameMode;
			// The buildings are asked for once the grid has reset the map's reference, through which
			// their footprints are placed.
			Post(MakeHandler(GridParser, box => { OnGetGridSuccess(box, resetFromScratch); GetPolygonData(); }, OnGetGridFailure), true, "area/fetchGrid", "bbox", string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2},{3}]", rect.xMin, rect.yMin, rect.xMax, rect.yMax));
		}

		/// <summary>
		/// One bank with its account holders, each parsed by AccountHolderParser.
		/// </summary>
		public BankDetails BankDetailsParser(JSONNode json)
		{
			BankDetails bankDetails = new BankDetails
				                      {
					                      id = (string)json["bankId"],
					                      accountHolders = json["accountHolders"].AsArray.Childs.Select(AccountHolderParser).ToList()
			                      };
			return bankDetails;
		}

		public AccountHolder AccountHolderParser(JSONNode json)
		{
			AccountHolder accountHolder = new AccountHolder
			                              {
				                              userName = (string)json["username"],
				                              coin = json["coin"].AsInt,
				                              energy = json["energy"].AsInt
			                              };
			return accountHolder;
		}

		/// <summary>
		/// Builds everything ResetGame needs from one fetchGrid reply. The areas from grid fill a
		/// DictionaryGrid keyed by their ids, and the humanAreas and evolvedAreas records then
		/// overlay owners and resources onto those same objects. Any cell left without an area is
		/// logged. The faction lists are taken from the overlaid grid, so an area listed in both
		/// goes to the evolved list, because that overlay runs last.
		/// </summary>
		private BoundingBoxData GridParser(JSONNode json)
		{
			Console.Log(ConsoleMessageType.WWW, "Parsing....");
			List<PointOfInterestData> pois = json["pois"].AsArray.Childs.Select(POIParser).ToList();
			List<Area> areas = json["grid"].AsArray.Childs.Select(AreaParser).ToList();
			Dictionary<string, BankDetails> banksDetails = json["bankDetails"].AsArray.Childs.Select(BankDetailsParser).ToDictionary(ChooseBankId);
			// The grid is first shaped from the area keys, and then each key is filled with its
			// area.
			DictionaryGrid areaDictionary = new DictionaryGrid(areas.Select(ChoosePosition));

			foreach (Area area in areas)
			{
				areaDictionary[(StringPoint)area.id] = area;
			}

			// Select is lazy, so these records are parsed only when SetAreaInfo iterates them.
			IEnumerable<Area> humanAreas = json["humanAreas"].AsArray.Childs.Select(ClaimedAreaParser);
			SetAreaInfo(humanAreas, areaDictionary);

			IEnumerable<Area> evolvedAreas = json["evolvedAreas"].AsArray.Childs.Select(ClaimedAreaParser);
			SetAreaInfo(evolvedAreas, areaDictionary);

			foreach (StringPoint elementPosition in areaDictionary)
			{
				if (areaDictionary[elementPosition] == null)
				{
					Console.LogError(ConsoleMessageType.WWW, elementPosition+" is null");
				}
			}

			List<Area> claimedHumanControlledAreas = areaDictionary.Values.Where(OwnedByHuman).ToList();
			List<Area> claimedEvolvedControlledAreas = areaDictionary.Values.Where(OwnedByEvolved).ToList();
			BoundingBoxData box = new BoundingBoxData
			                      {
									  pointsOfInterest = pois.ToList(),
									  grid = areaDictionary,
									  humanAreas = claimedHumanControlledAreas,
									  evolvedAreas = claimedEvolvedControlledAreas,
									  bankDetails = banksDetails
			                      };
			return box;
		}

		/// <summary>
		/// A claimed-area record carries only ownership and stored resources; the geometry stays
		/// with the grid's area.
		/// </summary>
		private Area ClaimedAreaParser(JSONNode json)
		{
			JSONNode properties = json["properties"];
			string id = properties["quadkeyId"];
			return new Area
			       {
					   id = id,
					   ownerID = properties["_owner"],
					   ownerFaction = ((string)properties["faction"]).ParseFaction(),
					   ownerNickName = properties["_ownerName"],
					   coins = properties["resources"]["coin"].AsInt,
					   energy = properties["resources"]["energy"].AsInt
			       };
		}

		/// <summary>
		/// Takes the first ring of the cell polygon and keeps four corners. A closed GeoJSON ring
		/// repeats its first point at the end, so stopping at four keeps the centre from counting
		/// one corner twice. The cell starts unowned, with empty raid data, and its location is the
		/// mean of its corners.
		/// </summary>
		private Area AreaParser(JSONNode json)
		{
			JSONArray coordinates = json["geometry"]["coordinates"].AsArray[0].AsArray;
			string id = json["properties"]["quadkeyId"];

			IEnumerable<GeoLocation> points = coordinates.Cast<JSONNode>().Select(c => c.AsArray).Select(ToGeoLocation);

			Area area = new Area
			            {
							id = id,
							ownerID = null,
							ownerFaction = null,
							ownerNickName = null,
							cellGeoVertices = points.Take(4).ToList(),
							raidData = new RaidData()
			            };

			area.geoLocation = Mean(area.cellGeoVertices);
			return area;
		}

		/// <summary>
		/// Arithmetic mean of the points. For example, (0,0), (2,0), (2,2) and (0,2) sum to (4,4),
		/// and dividing by 4 gives (1,1). An empty collection divides zero by zero and gives NaN
		/// components.
		/// </summary>
		private GeoLocation Mean(ICollection<GeoLocation> points)
		{
			Vector2 sum = points.Aggregate(Vector2.zero, Sum);
			return new GeoLocation(sum/points.Count);
		}

		/// <summary>
		/// Resource entries of the same type add up, and types other than energy and coin are
		/// ignored. For example, coin 5, coin 3 and energy 2 give 8 coins and 2 energy.
		/// </summary>
		private PointOfInterestData POIParser(JSONNode json)
		{
			JSONArray coordinatesArray = json["geometry"]["coordinates"].AsArray;

			JSONArray resourcesArray = json["properties"]["resources"].AsArray;

			int coins = 0;
			int energy = 0;

			foreach (JSONNode resource in resourcesArray.Childs)
			{
				if (resource["type"].Value == "energy")
				{
					energy += resource["amount"].AsInt;
				}
				else if (resource["type"].Value == "coin")
				{
					coins += resource["amount"].AsInt;
				}
			}

			PointOfInterestData data = new PointOfInterestData
									   {
										   id = (string)json["properties"]["poiId"],
										   areaId = (string)json["properties"]["areaId"],
										   geoLocation = new GeoLocation(coordinatesArray[0].AsFloat, coordinatesArray[1].AsFloat),
										   category = (json["properties"]["category"].AsInt).IntToCategory(),
										   accountHolders = ParseAccountHolders(json["properties"]["accountHolders"]),
										   coins = coins,
										   energy = energy
									   };

			return data;
		}

		/// <summary>
		/// One string per child of the account-holders node, via ChooseArrayName.
		/// </summary>
		public string[] ParseAccountHolders(JSONNode accountHoldersNode)
		{
			string[] array = accountHoldersNode.Childs.Select(ChooseArrayName).ToArray();
			return array;
		}

		/// <summary>
		/// The values go into the path in order, each after a slash and in the invariant culture.
		/// The names only keep the pairing even, which the assertion checks. Calls that need query
		/// parameters put them straight into callName instead.
		/// </summary>
		private void Get(Action<bool, JSONNode, string> handler, bool showLoading, string callName,
		                 params object[] nameValuePairs)
		{
			GLDebug.Assert(nameValuePairs.Length % 2 == 0,
			               "Number of parameters must be even for names to be matched with values. Found " +
			               nameValuePairs.Length);

			var url = Base + callName;

			for (var i = 0; i < nameValuePairs.Length; i += 2)
			{
				url += "/" + Convert.ToString(nameValuePairs[i + 1], CultureInfo.InvariantCulture);
			}

			// Runs when the request ends. The indicator is stopped first, so it goes away on every
			// outcome. A null response is logged and still passed on, so HandleRequest shows the
			// connection error. Exceptions from parsing or callbacks are caught and only logged,
			// so a reply that cannot be handled shows the user nothing.
			OnRequestFinishedDelegate callback = (request, response) =>
			{
				if (showLoading)
				{
					GameBehaviour.GUIManager.LoadingManager.StopWWW();
				}

				if (response == null)
				{
					Console.LogError(ConsoleMessageType.WWW, "Exception: " + request.Exception);
				}

				try
				{
					HandleRequest(handler, response);
				}
				catch (Exception e)
				{
					Console.LogError(ConsoleMessageType.WWW, "Exception: " + e.Message);
					Console.LogError(ConsoleMessageType.WWW, "^ Request: " + request.Uri);
					Console.LogError(ConsoleMessageType.WWW, "^ Response: " + response.DataAsText);
					Console.LogError(ConsoleMessageType.WWW, "^ Stack: " + e.StackTrace);
				}
			};

			HTTPRequest httpRequest = new HTTPRequest(new Uri(url), HTTPMethods.Get, callback);

			httpRequest.SetHeader(HeaderName, "true");

			Console.Log(ConsoleMessageType.WWW, httpRequest.CurrentUri.ToString());

			httpRequest.Send();

			// Started after Send, and balanced by the callback's StopWWW, with one start per stop.
			if (showLoading)
			{
				GameBehaviour.GUIManager.LoadingManager.StartWWW();
			}
		}

		/// <summary>
		/// Uses Unity's WWW through a coroutine on this component. These requests carry no api
		/// header and never reach HandleRequest.
		/// </summary>
		private void GetBuildings(string url, Action<bool, JSONNode, string> handler, Action onError)
		{
			var www = new WWW(url);
			StartCoroutine(CallGetBuildings(www, handler, onError));
		}

	    /// <summary>
	    /// Waits for the download. A clean download is parsed and handed on with an empty string in
	    /// place of the raw body. A failed download is logged, and only the buildings indicator is
	    /// stopped.
	    /// </summary>
	    public IEnumerator CallGetBuildings(WWW www, Action<bool, JSONNode, string> handler, Action onError)
		{
            yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				JSONNode json = JSON.Parse(www.text);
				handler(true, json, string.Empty);
			}
			else
			{
				Console.LogError(ConsoleMessageType.Game, "Could not load the buildings. " + www.error);
				GameBehaviour.GUIManager.LoadingManager.StopBuildingsLoading();
			}
		}

		/// <summary>
		/// Same flow as Get, except that the names and values become form fields. The request is
		/// created before the fields are added and sent after them.
		/// </summary>
		private void Post(Action<bool, JSONNode, string> handler, bool showLoading, string callName, params object[] nameValuePairs)
		{
			GLDebug.Assert(nameValuePairs.Length%2 == 0,
			               "Number of parameters must be even for names to be matched with values");

			OnRequestFinishedDelegate callback = (request, response) =>
			{
				if (showLoading)
				{
					GameBehaviour.GUIManager.LoadingManager.StopWWW();
				}

				if (response == null)
				{
					Console.LogError(ConsoleMessageType.WWW, "Exception: " + request.Exception);
				}

				try
				{
					HandleRequest(handler, response);
				}
				catch (Exception e)
				{
					Console.LogError(ConsoleMessageType.WWW, "Exception: " + e.Message);
					Console.LogError(ConsoleMessageType.WWW, "^ Request: " + request.Uri);
					Console.LogError(ConsoleMessageType.WWW, "^ Response: " + response.DataAsText);
				}
			};

			HTTPRequest httpRequest = new HTTPRequest(new Uri(Base + callName), HTTPMethods.Post, callback);

			httpRequest.SetHeader(HeaderName, "true");

			Console.Log(ConsoleMessageType.WWW, httpRequest.CurrentUri.ToString());

			for (int i = 0; i < nameValuePairs.Length; i += 2)
			{
				httpRequest.AddField(nameValuePairs[i].ToString(), Convert.ToString(nameValuePairs[i + 1], CultureInfo.InvariantCulture));
				// Only a field named exactly password has its value masked in the log; the value
				// itself is sent unchanged.
				bool isSecret = "password".Equals(nameValuePairs[i]);
				Console.Log(ConsoleMessageType.WWW, "\t" + nameValuePairs[i] + ": " + (isSecret ? "********" : nameValuePairs[i + 1]));
			}

			httpRequest.Send();

			if (showLoading)
			{
				GameBehaviour.GUIManager.LoadingManager.StartWWW();
			}
		}

		/// <summary>
		/// One TeamData per element of teams, in reply order.
		/// </summary>
		private List<TeamData> TeamListParser(JSONNode json)
		{
			List<TeamData> teamDataList = new List<TeamData>();

			JSONArray teamsJson = json["teams"].AsArray;

			foreach (JSONNode teamObj in teamsJson)
			{
				TeamData teamData = TeamParser(teamObj);
				teamDataList.Add(teamData);
			}

			return teamDataList;
		}

		/// <summary>
		/// memberCount is the length of _teamMembers. faction is set only when the reply has a
		/// non-empty one; otherwise it keeps TeamData's default.
		/// </summary>
		private TeamData TeamParser(JSONNode teamObj)
		{
			JSONArray membersObj = teamObj["_teamMembers"].AsArray;

			TeamData teamData = new TeamData
			                           {
				                           teamID = (string)teamObj["_id"],
				                           name = (string)teamObj["name"],
				                           avatarName = (string)teamObj["avatarName"],
				                           memberCount = membersObj.Count
			                           };
			string faction = (string)teamObj["faction"];
			if (!String.IsNullOrEmpty(faction))
			{
				teamData.faction = faction.ParseFaction();
			}

			return teamData;
		}

		/// <summary>
		/// Only the referrer's id and faction are read.
		/// </summary>
		private PlayerData ParseReferrerID(JSONNode json)
		{
			JSONNode referrer = json["referrer"];
			PlayerData playerData = new PlayerData
			                        {
				                        ID = (string)referrer["_id"],
				                        Faction = ((string)referrer["faction"]).ParseFaction()
			                        };

			return playerData;
		}

		/// <summary>
		/// A new player may have no record yet, so an empty one is made to hold the adopted faction
		/// before the tutorial starts.
		/// </summary>
		private void OnCheckVoucherCodeSuccess(PlayerData referrer, string referralCode)
		{
			if (GameBehaviour.GameManager.PlayerData == null)
			{
				GameBehaviour.GameManager.PlayerData = new PlayerData();
			}

			GameBehaviour.GameManager.PlayerData.Faction = referrer.Faction;
			GameBehaviour.GameManager.StartTutorial();
		}

		private void OnCheckVoucherCodeFailure(string error)
		{
			GameBehaviour.GUIManager.ShowError("The referral code you entered is invalid.", b=>GameBehaviour.GUIManager.HideMessage());
		}

		private void OnJoinTeamSuccess(TeamData team)
		{
			GameBehaviour.GameManager.Team = team;
			GameBehaviour.GUIManager.ShowInviteFriendsPanel();
		}

		private void OnJoinTeamFailure(string error)
		{
			GameBehaviour.GUIManager.ShowError(error, b=>GameBehaviour.GUIManager.HideMessage());
		}

		/// <summary>
		/// On HTTP success this starts the play chain: channels, then player data, then the game or
		/// the team panel. Any failure sends the player to the faction choice.
		/// </summary>
		private void OnLoginDone(bool success, JSONNode data, string dataAsText)
		{
			Console.Log(ConsoleMessageType.Game, "OnLoginDone");

			if (success)
			{
				Console.Log(ConsoleMessageType.Game, "...sucess");
				GetChannels();
			}
			else
			{
				Console.Log(ConsoleMessageType.Game, "...failure");
				GameBehaviour.GameManager.ChooseFaction();
			}
		}

		private void OnLogoutDone(bool success, JSONNode data, string dataAsText)
		{
			if (success)
			{
				GameBehaviour.GameManager.ChooseFaction();
			}
		}

		/// <summary>
		/// Reads the signup reply, taking only the new user's id and faction.
		/// </summary>
		private PlayerData ParsePlayerFaction(JSONNode json)
		{
			PlayerData data = new PlayerData
			                  {
				                  ID = (string)json["user"]["_id"],
				                  Faction = ((string)json["user"]["faction"]).ParseFaction()
			                  };

			return data;
		}

		/// <summary>
		/// Default failure callback: shows the server's message in a dialog that just hides itself
		/// when dismissed.
		/// </summary>
		private void ShowError(string error)
		{
			GameBehaviour.GUIManager.ShowError(error, b=>GameBehaviour.GUIManager.HideMessage());
		}

		private void OnSignupSuccess(PlayerData playerData)
		{
			GameBehaviour.GameManager.PlayerData = playerData;
			GameBehaviour.GameManager.AutoLogin();
		}

		/// <summary>
		/// Grid failures show the error and take no further action.
		/// </summary>
		private void OnGetGridFailure(string error)
		{
			GameBehaviour.GUIManager.ShowError(error, DoNothing);
		}

		/// <summary>
		/// Passes the parsed grid and the caller's reset flag to ResetGame.
		/// </summary>
		private void OnGetGridSuccess(BoundingBoxData bbox, bool resetFromScratch)
		{
			GameBehaviour.Game.ResetGame(bbox, resetFromScratch);
		}

		/// <summary>
		/// Fetches another player's details by the tracked id, without a loading indicator. The
		/// first sighting goes to CreateOtherPlayerStep2 along with the tracking data, and later
		/// sightings update the stored record.
		/// </summary>
		public void GetPlayerInformation(PubnubTrackingData trackingData, bool firstTime)
		{
			Func<JSONNode, PlayerData> toPlayerData = j => ParsePlayerData(j, trackingData);
			if (firstTime)
			{
				Get(MakeHandler(toPlayerData, p => OnGetPlayerInfoByIdFirstTimeSuccess(p, trackingData), ShowError), false, "user/details?ids=" + trackingData.id);
			}
			else
			{
				Get(MakeHandler(toPlayerData, OnGetPlayerInfoByIdOtherTimesSuccess, ShowError), false, "user/details?ids=" + trackingData.id);
			}
		}

		public void OnGetPlayerInfoByIdFirstTimeSuccess(PlayerData playerData, PubnubTrackingData trackingData)
		{
			GameBehaviour.GameManager.CreateOtherPlayerStep2(playerData, trackingData);
		}

		public void OnGetPlayerInfoByIdOtherTimesSuccess(PlayerData playerData)
		{
			GameBehaviour.GameManager.UpdatePlayerData(playerData);
		}

		/// <summary>
		/// The server supplies resources, level, experience, faction and name, while position and
		/// rotation come from the tracking data. Only the single user node is passed on, so the
		/// users check in ParsePlayerResources does not apply here.
		/// </summary>
		private PlayerData ParsePlayerData(JSONNode jsonResponse, PubnubTrackingData trackingData)
		{
			JSONNode json = jsonResponse["users"][0];

			PlayerData data = ParsePlayerResources(trackingData.id, json);

			data.experience = json["experiencePoint"].AsInt;
			data.Faction = ((string)json["faction"]).ParseFaction();
			data.lon = trackingData.lon;
			data.lat = trackingData.lat;
			data.level = json["level"].AsInt;
			data.nickName = (string)json["username"];
			data.rotation = trackingData.rotation;

			return data;
		}

		/// <summary>
		/// Accepts either the whole details reply, whose first user it unwraps, or a single user
		/// node; the id comes from the caller.
		/// </summary>
		private static PlayerData ParsePlayerResources(string id, JSONNode json)
		{
			if (json.HasKey("users"))
			{
				json = json["users"][0];
			}

			PlayerData data = new PlayerData
			                  {
				                  ID = id,
				                  carriedCoins = json["resources"]["coin"].AsInt,
				                  carriedEnergy = json["resources"]["energy"].AsInt,
				                  totalCoins = json["resourcesTotal"]["coin"].AsInt,
				                  totalEnergy = json["resourcesTotal"]["energy"].AsInt,
				                  coinsCarryLimit = json["resourceLimit"]["coin"].AsInt,
				                  energyCarryLimit = json["resourceLimit"]["energy"].AsInt,
				                  experience = json["experiencePoint"].AsInt
			                  };

			return data;
		}

		public void GetPlayerResources(string playerID)
		{
			// The whole reply is passed here, so ParsePlayerResources unwraps users itself.
			Get(MakeHandler(json => ParsePlayerResources(playerID, json), OnGetPlayerResources, ShowError), false, "user/details?ids=" + playerID);
		}

		public void OnGetPlayerResources(PlayerData playerData)
		{
			GameBehaviour.GameManager.UpdatePlayerData(playerData);
		}

		/// <summary>
		/// Refetches the banks that hold the player's money, with loading shown. The list is stored
		/// on GameManager, and the bank panel is redrawn.
		/// </summary>
		public void GetAreasWithPlayerBanks()
		{
			Get(MakeHandler(GetAreasWithPlayerBanksParser, OnGetAreasWithPlayerBanksSuccess, ShowError), true, "user/mymoney");
		}

		private void OnGetAreasWithPlayerBanksSuccess(List<BankData> banksWithPlayerMoney)
		{
			GameBehaviour.GameManager.BanksWithPlayerMoney = banksWithPlayerMoney;
			GameBehaviour.GUIManager.bankPanel.UpdateData();
		}

		/// <summary>
		/// One BankData per element of banks, holding the bank id, the user and both amounts.
		/// </summary>
		private List<BankData> GetAreasWithPlayerBanksParser(JSONNode json)
		{
			JSONArray banks = json["banks"].AsArray;
			List<BankData> banksWithPlayerMoney = new List<BankData>();
			foreach (JSONNode bank in banks)
			{
				banksWithPlayerMoney.Add(new BankData
				                         {
					                         id = (string) bank["bank"],
					                         user = (string) bank["user"],
					                         energy = bank["energy"].AsInt,
					                         coin = bank["coin"].AsInt
				                         }); 
			}

			return banksWithPlayerMoney;
		}
	}
}
