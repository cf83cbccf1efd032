/*
 * Runs a game session in a Unity scene. Start waits for map navigation to be ready, initialises
 * the Facebook SDK, builds the tables of remote players and drones, and then shows the video
 * splash or begins login, depending on whether an email is stored. Login data, run mode, claimed
 * area IDs and a Facebook-login flag are kept in GLPlayerPrefs under one project scope. Looping
 * coroutines publish the local player's position, and that of the local drone while it is busy, to
 * a PubNub tracking channel for the current territory, and remove remote players and drones that
 * have gone quiet. Incoming tracking data enters through UpdatePointerLocation, which moves an
 * existing marker or creates one; a new player is built in two steps with a server fetch between
 * them.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gamelogic;
using Gamelogic.Diagnostics;

using UnityEngine;




using Facebook.Unity;

using SimpleJSON;

using Debug = UnityEngine.Debug;

namespace DrasaNia
{
	public class GameManager : GameBehaviour
	{ 
		/// <summary>
		/// Inspector switches read at runtime: clearPlayerPrefs in Start, useTestDeviceID in
		/// GetDeviceID, useDefaultLogin in AutoLogin and useDefaultFacebookEmail in
		/// OnGetAccountInfo; defaultSignup supplies the data for the last three.
		/// </summary>
		[Serializable]
		public class DebugSettings
		{
			public bool autoFillSignIn;
			public bool autoFillSignup;
			public bool clearPlayerPrefs;
			public DebugSignupData defaultSignup;
			public bool useDefaultFacebookEmail;                                                                                      
			public bool useDefaultLogin;
			public bool useTestDeviceID;
			public bool forceTutorial;
			public bool EmulateRandomMovement;
			public bool pretendToBeInAnyArea = true;
		}

		public const string DebugSceneFile = "Debug";
		public const string MainSceneFile = "Main";
		public const string MenuSceneFile = "Menu";

		/// <summary>
		/// Every GLPlayerPrefs key this class reads or writes is passed together with this scope.
		/// </summary>
		private const string ProjectScope = "drasania";
		/// <summary>
		/// Also used as the JSON field name read from the Facebook "me" response, and its presence
		/// in prefs decides IsFirstTime.
		/// </summary>
		private const string EmailKey = "email";
		private const string PasswordKey = "password";
		private const string FacebookLoginKey = "facebook_login";
		/// <summary>
		/// Stores a string array, written whole by AddClaimedAreaAndWriteIDs and read by
		/// ReadClaimedAreaIDs.
		/// </summary>
		private const string ClaimedAreasKey = "claimedAreaId";

		private const string RunModeKey = "RunMode";

		public DebugSettings debugSettings;
		public MapNav mapNav;

		[Header("Effects")]
		public GameObject harvestEffectPrefab;

		public GameObject raidIndicatorPrefab;

		[Header("Monitor Fields")]
		public float debugCameraLattitude;

		public float debugCameraLongtiude;
		public float debugPlayerLattitude;
		public float debugPlayerLongtiude;
		/// <summary>
		/// Each of these is a delay in seconds between iterations of the matching coroutine loop.
		/// </summary>
		public float updatePlayerPositionTime = 0.5f;
		public float updatePlayerDataTime = 0.5f;
		public float updateCheckConnectionTime = 0.5f;
		/// <summary>
		/// Seconds of silence before a remote player or drone is removed; with 20 and a 0.5 check
		/// interval, a player last heard at t=100 goes at the first check after t=120.
		/// </summary>
		public double waitForPlayerUpdateTime = 20f;
	    /// <summary>
	    /// Requested by both the login path (AutoLogin) and the signup path (FacebookSignup).
	    /// </summary>
	    public List<string> facebookPermissions = new List<string>{ "public_profile", "email", "user_friends"	};

		#region Fields
		#region Temporary

		[Header("Temporary")]
		public string tmpLastBoundingBox = string.Empty;

		public string extraInfo = string.Empty;
		public float powerIntervalDuration = 60f;
		public int powerRegenerationPerInterval = 1;
		private PlayerData playerData;

		private List<FeatureData> featureData;
		/// <summary>
		/// Both this dictionary and the one below are keyed by remote player ID; a timestamp is
		/// written in CreateOtherPlayerStep1 before the icon exists, so the time table can hold IDs
		/// that have no icon yet.
		/// </summary>
		private Dictionary<string, PlayerGameIcon> playerPointers;
		private Dictionary<string, float> listOfPlayerLastUpdateTime;
		/// <summary>
		/// Drones are keyed by the owner's player ID, the same ID players use, which is why they
		/// need their own dictionaries.
		/// </summary>
		private Dictionary<string, Drone> drones;
		private Dictionary<string, float> listOfDronesLastUpdateTimes;
		/// <summary>
		/// Cache for GetPlayerArea, so the area lookup runs only when the player leaves the cached
		/// area.
		/// </summary>
		private Area previousPlayerArea;
		private List<BankData> banksWithPlayerMoney;

		#endregion
		#endregion
		#region Properties

		public List<string> ClaimedAreaIDs { get; set; }

		public TeamData Team { get; set; }

		public MapNav MapNav
		{
		    get
		    {
		        return this.mapNav;
		    }
		}

	    /// <summary>
	    /// Stored as an int; if no value exists, the getter first writes Signup through the setter,
	    /// so the first read returns Signup and the key exists from then on.
	    /// </summary>
	    public RunMode RunMode
		{
			get
			{
				if (!GLPlayerPrefs.HasKey(ProjectScope, RunModeKey))
					RunMode = RunMode.Signup;

				return (RunMode) GLPlayerPrefs.GetInt (ProjectScope, RunModeKey);
			}
			set
			{
				GLPlayerPrefs.SetInt (ProjectScope, RunModeKey, (int) value);
			}
		}

		public List<FeatureData> FeatureData
		{
			get
			{
				return featureData;
			}
			set
			{
				featureData = value;
			}
		}

		public PlayerData PlayerData
		{
			get
			{
				return playerData;
			}
	        set
	        {
	            this.playerData = value;
	        }
		}

		public bool IsFirstTime { get; set; }
		public GameMode GameMode { get; set; }
		public string City { get; set; }

		public List<BankData> BanksWithPlayerMoney
		{
		    get
		    {
		        return this.banksWithPlayerMoney;
		    }
		    set
		    {
                this.banksWithPlayerMoney = value;
            }
        }

	    #endregion

		#region Methods

		#region Static

		private static LoginData ReadLoginData()
		{

			var loginData = new LoginData
			{
				email = GLPlayerPrefs.GetString(ProjectScope, EmailKey), 
				password = GLPlayerPrefs.GetString(ProjectScope, PasswordKey)
			};

			return loginData;
		}

		private static List<string> ReadClaimedAreaIDs()
		{
			return GLPlayerPrefs.GetStringArray(ProjectScope, ClaimedAreasKey).ToList();
		}

		/// <summary>
		/// Ignores its argument and loads the menu scene rather than exiting the application.
		/// </summary>
		public static void Quit(bool obj)
		{
			Debug.LogError("Application quit.");
			Application.LoadLevel(MenuSceneFile);
		}

		#endregion

		/// <summary>
		/// Unity runs this as a coroutine. The prefs wipe must come before InitIsFirstTime so
		/// cleared prefs count as a first run. The dictionaries exist only once this point is
		/// reached, so tracking data handled earlier would find them null.
		/// </summary>
		public IEnumerator Start()
		{
			Console.Log(ConsoleMessageType.Game, "GameManager.Start");
			GameMode = GameMode.Menus;
			GUIManager.LoadingManager.StartMapPositioning();
			yield return StartCoroutine(mapNav.Reset());
			while (!mapNav.ready)
			{
				Console.Log(ConsoleMessageType.Game, "Waiting for map nav");
				yield return new WaitForSeconds(0.3f);
			}

			GUIManager.LoadingManager.StopMapPositioning();
			Console.Log(ConsoleMessageType.Game, "Map ready");

			FB.Init(() => { });

			if (debugSettings.clearPlayerPrefs)
				GLPlayerPrefs.DeleteAll();

			InitIsFirstTime();

			playerPointers = new Dictionary<string, PlayerGameIcon>();
			drones = new Dictionary<string, Drone>();
			listOfPlayerLastUpdateTime = new Dictionary<string, float>();
			listOfDronesLastUpdateTimes = new Dictionary<string, float>();
			banksWithPlayerMoney = new List<BankData>();
			Console.Log(ConsoleMessageType.Game, "Is firt time? " + IsFirstTime);
			// Invoke calls by method name after the delay, so renaming ShowVideoSplashScreen or
			// StartLogin breaks this without a compile error.
			if (IsFirstTime)
				Invoke("ShowVideoSplashScreen", 0.3f);
			else
				Invoke("StartLogin", 0.1f);
		}

		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Application.Quit();
			}

            // The debug fields keep only the fractional part: latitude 52.3712 gives 0.3712, and
            // -4.25 gives -0.25 because the int cast truncates toward zero.
            var playerGeo = this.GetPlayerGeoLocation();
            debugPlayerLattitude = playerGeo.Lattitude - (int)playerGeo.Lattitude;
			debugPlayerLongtiude = playerGeo.Longitude - (int)playerGeo.Longitude;

		    var cameraGeo = this.GetCameraGeoLocation();
		    debugCameraLattitude = cameraGeo.Lattitude - (int)cameraGeo.Lattitude;
			debugCameraLongtiude = cameraGeo.Longitude - (int)cameraGeo.Longitude;
		}

		/// <summary>
		/// Each pass copies the current location and the icon's yaw into PlayerData, then publishes
		/// only if an area is found; when the area is null, nothing is sent that pass. PlayerData
		/// and Game.localPlayerIcon must already be set before this loop runs.
		/// </summary>
		public IEnumerator UpdatePlayerPositionToPubNub()
		{
			Console.Log(ConsoleMessageType.Game, "Starting PlayerInformation Coroutine");
			while (true)
			{
				var geoLocation = GetPlayerGeoLocation();

				PlayerData.rotation = Game.localPlayerIcon.transform.eulerAngles.y;
		        PlayerData.lon = geoLocation.Longitude;
				PlayerData.lat = geoLocation.Lattitude;

				var playerArea = this.GetPlayerArea(geoLocation);
				if (playerArea != null)
				{
					var territoryID = PubnubManager.GetTerritoryIdFromAreaId(playerArea.id);
					PubnubManager.PublishToTrackingChannel(territoryID,

					    new PubnubTrackingData()
						{
							id = this.PlayerData.ID,
							lon = this.PlayerData.lon,
							lat = this.PlayerData.lat,
							rotation = this.PlayerData.rotation,
					        isDrone = false
						}
					);
					// The drone message reuses the player's ID and differs by isDrone and faction;
					// receivers tell them apart in UpdatePointerLocation.
					if (Game.localDrone.IsBusy)
					{
                        var trackingData = new PubnubTrackingData()
						{
							id = this.PlayerData.ID,
							lon = Game.localDrone.Location.Longitude,
							lat = Game.localDrone.Location.Lattitude,
							rotation = Game.localDrone.transform.eulerAngles.y,
						    isDrone = true,
						    faction = PlayerData.Faction
						};
						PubnubManager.PublishToTrackingChannel(territoryID, trackingData);
						Console.Log (ConsoleMessageType.Pubnub, "Drone Dasta published!");

					}
				}

				yield return new WaitForSeconds(updatePlayerPositionTime);
			}
		}

	    /// <summary>
	    /// Overload of UpdatePlayerData(PlayerData), told apart by its parameters; this one loops
	    /// every updatePlayerDataTime seconds.
	    /// </summary>
	    public IEnumerator UpdatePlayerData()
		{
			Console.Log(ConsoleMessageType.Game, "Starting OtherPlayerData Coroutine");
			while (true)
			{
				if (!listOfPlayerLastUpdateTime.IsEmpty() && !playerPointers.IsEmpty())
				{
					foreach (PlayerGameIcon icon in playerPointers.Values)
					{
						var playerData = icon.PlayerData;

						var trackingData = new PubnubTrackingData()
						{
							id = playerData.ID, 
							lat = playerData.lat, 
							lon = playerData.lon, 
							rotation = playerData.rotation,
						    isDrone = false
						};
					}
				}

				yield return new WaitForSeconds(updatePlayerDataTime);
			}
		}

		public IEnumerator CheckOtherPlayerTimestamp()
		{
			Console.Log(ConsoleMessageType.Game, "Starting CheckOtherPlayerTimestamp Coroutine");
			while (true)
			{
				if (!listOfPlayerLastUpdateTime.IsEmpty() && !playerPointers.IsEmpty())
				{
					//Need to copy in order not to invalidate during iteration
					var disconnectedPlayers = new List<string>();

					// Staleness is measured on Time.timeSinceLevelLoad, the clock that the update
					// methods also stamp with. Every icon ID must have a timestamp entry, because
					// the indexer below throws on a missing key.
					foreach (var icon in playerPointers.Values)
					{
						var playerData = icon.PlayerData;
						string otherPlayerID = playerData.ID;

						float lastPlayerUpdateTime = listOfPlayerLastUpdateTime[otherPlayerID];
						float currentTime = Time.timeSinceLevelLoad;

						if (Math.Abs(currentTime - lastPlayerUpdateTime) > waitForPlayerUpdateTime)
						{
							disconnectedPlayers.Add(otherPlayerID);
						}
					}

					foreach (var disconnectedPlayer in disconnectedPlayers)
					{
						RemovePlayer(disconnectedPlayer);
					}
				}

				yield return new WaitForSeconds(updateCheckConnectionTime);
			}
		}

		public IEnumerator CheckOtherDronesTimestamp()
		{
			Console.Log(ConsoleMessageType.Game, "Starting CheckOtherDronesTimestamp Coroutine");
			while (true)
			{
				if (!listOfDronesLastUpdateTimes.IsEmpty() && !drones.IsEmpty())
				{
					//Need to copy in order not to invalidate during iteration
					var disconnectedDrones = new List<string>();

					// Same rule as for players, with the same timeout, measured against the times
					// stamped by CreateOtherDrone and UpdateDroneLocation.
					foreach (var drone in drones.Values)
					{
						
						string otherDroneID = drone.ID;

						float lastDroneUpdateTime = listOfDronesLastUpdateTimes[otherDroneID];
						float currentTime = Time.timeSinceLevelLoad;

						if (Math.Abs(currentTime - lastDroneUpdateTime) > waitForPlayerUpdateTime)
						{
							disconnectedDrones.Add(otherDroneID);
						}
					}

					foreach (var disconnectedDrone in disconnectedDrones)
					{
						RemoveDrone(disconnectedDrone);
					}
				}

				yield return new WaitForSeconds(updateCheckConnectionTime);
			}
		}

        /// <summary>
        /// Second half of player creation, run once the player's data is available; a repeat for an
        /// ID that already has an icon does nothing. The tracking position and rotation are copied
        /// into the data before the icon is initialised from it.
        /// </summary>
        public void CreateOtherPlayerStep2(PlayerData otherPlayerData, PubnubTrackingData trackingData)
		{
			var id = otherPlayerData.ID;
			if (playerPointers.ContainsKey(id))
			{
				return;
			}

            Console.Log(ConsoleMessageType.WWW, "Updating otherPlayerData information for " + otherPlayerData.nickName);
            otherPlayerData.lat = trackingData.lat;
            otherPlayerData.lon = trackingData.lon;
            otherPlayerData.rotation = trackingData.rotation;
		    
			var icon = Instantiate(GUIManager.pointerForOtherPlayers, GUIManager.mapGrid);
			playerPointers[otherPlayerData.ID] = icon;
			icon.name = otherPlayerData.ID;
			icon.Init(otherPlayerData);
			icon.transform.SetRotationY(otherPlayerData.rotation);

			// position
			var point = Game.Map[new GeoLocation(otherPlayerData.lon, otherPlayerData.lat)];
			// Both the transform and ReportedPosition start at the reported point; later updates
			// in UpdatePlayerPointerLocation change only ReportedPosition and rotation.
			icon.transform.position = point;
			icon.ReportedPosition = point;
			icon.IsAnimating = true;
		}

		/// <summary>
		/// Copies only coins, energy and experience; position and rotation are left alone. Data for
		/// a remote player without an icon is dropped.
		/// </summary>
		public void UpdatePlayerData(PlayerData playerData)
		{
            Console.Log(ConsoleMessageType.Game, "Updating otherPlayerData information for " + playerData.nickName);
			PlayerData playerDataToUpdate;
			// The local player's incoming data is written onto this.playerData.
			if (playerData.ID == this.playerData.ID)
			{
				playerDataToUpdate = this.playerData;
			}
			else
			{
	            if (!playerPointers.ContainsKey(playerData.ID))
            	{
                	return;
            	}

				playerDataToUpdate = playerPointers[playerData.ID].PlayerData;
            }

			playerDataToUpdate.carriedCoins = playerData.carriedCoins;
			playerDataToUpdate.carriedEnergy = playerData.carriedEnergy;
			playerDataToUpdate.totalCoins = playerData.totalCoins;
			playerDataToUpdate.totalEnergy = playerData.totalEnergy;
			playerDataToUpdate.experience = playerData.experience;
		}

		public void ShowVideoSplashScreen()
		{
            Console.Log(ConsoleMessageType.Game, "ShowVideoSplashScreen");
			GUIManager.ShowVideoSplashScreen();
		}

		public void HideSplashScreen()
		{
            Console.Log(ConsoleMessageType.Game, "HideSplashScreen");
			GUIManager.HideCurrentPanel();
		}

		#region Geolocation

        /// <summary>
        /// GeoLocation takes longitude first, then latitude, here and in every other construction
        /// in this class.
        /// </summary>
        public GeoLocation GetPlayerGeoLocation()
        {
            return new GeoLocation(MapNav.userLon, MapNav.userLat);
        }

        /// <summary>
        /// Before the game starts, this returns the player's own location. Afterwards it converts
        /// the world position of the camera's first child through the Game.Map indexer.
        /// </summary>
        public GeoLocation GetCameraGeoLocation()
        {
            if (Game.GameStarted)
            {
                return Game.Map[this.MapNav.cam.transform.GetChild(0).position];
            }

            return this.GetPlayerGeoLocation();
        }

        #endregion

        /// <summary>
        /// In test mode a random 0–9999 (the int Range excludes its max) is appended, so a default
        /// ID "dev" may become "dev42", and each call can return a different value.
        /// </summary>
        public string GetDeviceID()
        {
            return debugSettings.useTestDeviceID
                ? (debugSettings.defaultSignup.GetSignupData(this.GetPlayerGeoLocation()).deviceID +
                UnityEngine.Random.Range(0, 10000).ToString())
                : SystemInfo.deviceUniqueIdentifier;
        }

		/// <summary>
		/// Replaces the current player data with a fresh local record that has a placeholder ID and
		/// nickname, and then enters the tutorial.
		/// </summary>
		public void ChooseFaction(Faction faction)
		{
			GameBehaviour.GameManager.playerData = new PlayerData
			{
				Faction = faction, 
				ID = "-1",
				nickName = "New player"
			};

			StartTutorial();
		}

		public void StartTutorial()
		{
			this.GameMode = GameMode.Tutorial;

			StartCoroutine(this.StartTutorialImpl());
		}

		/// <summary>
		/// Loading overlays are shown around the map reset at the tutorial location. The bounding
		/// box is loaded and the map reloaded only after the reset coroutine has finished.
		/// </summary>
		private IEnumerator StartTutorialImpl()
		{
			GameBehaviour.GUIManager.LoadingManager.StartBetweenMenus();
			GameBehaviour.GUIManager.LoadingManager.StartMapPositioning();
			yield return new WaitForEndOfFrame();
			yield return StartCoroutine(GameBehaviour.GameManager.mapNav.Reset(true, GameBehaviour.TutorialManager.TutorialGeoLocation));
			GameBehaviour.GUIManager.LoadingManager.StopMapPositioning();
			GameBehaviour.GUIManager.LoadingManager.StopBetweenMenus();

			GameBehaviour.WWWManager.LoadBoundingBox(true);
			GameBehaviour.GameManager.mapNav.ReloadMap();
		}

		public void WriteLoginData(LoginData loginData)
		{
			Console.Log(ConsoleMessageType.Game, "WriteLoginData");
			GLPlayerPrefs.SetString(ProjectScope, EmailKey, loginData.email);
			GLPlayerPrefs.SetString(ProjectScope, PasswordKey, loginData.password);
		}

		/// <summary>
		/// Creates the list on first use and appends without a duplicate check, so claiming the
		/// same area twice stores it twice. The whole list is rewritten to prefs each time.
		/// </summary>
		public void AddClaimedAreaAndWriteIDs(string areaID)
		{
			if (ClaimedAreaIDs == null)
				ClaimedAreaIDs = new List<string>();

			ClaimedAreaIDs.Add(areaID);
			Console.Log(ConsoleMessageType.Game, "WriteClaimedAreaId");
			GLPlayerPrefs.SetStringArray(ProjectScope, ClaimedAreasKey, ClaimedAreaIDs.ToArray());
		}

		/// <summary>
		/// With the Facebook flag set and no Facebook session, login resumes in OnFacebookLogin.
		/// Otherwise stored or debug credentials go straight to WWWManager.Login. Claimed areas are
		/// read from prefs before each direct login.
		/// </summary>
		public void AutoLogin()
		{
            Console.Log(ConsoleMessageType.Game, "AL");
			GameBehaviour.GUIManager.ShowLoading();

			if (IsFacebookLogin())
			{
				if (!FB.IsLoggedIn)
				{
					FB.LogInWithReadPermissions(facebookPermissions, OnFacebookLogin);
				}
				else
				{
					var loginData = ReadLoginData();
					ClaimedAreaIDs = ReadClaimedAreaIDs();

					GameBehaviour.WWWManager.Login(loginData);
				}
			}
			else
			{
				ClaimedAreaIDs = ReadClaimedAreaIDs();

				if (debugSettings.useDefaultLogin)
				{
                    var loginData = debugSettings.defaultSignup.GetSignupData(this.GetPlayerGeoLocation()).GetLoginData();
                    GameBehaviour.WWWManager.Login(loginData);
                    Console.LogError(ConsoleMessageType.Game, "Not a valid path");
				}
				else
				{
					var loginData = ReadLoginData();
					GameBehaviour.WWWManager.Login(loginData);
				}
			}
		}

		/// <summary>
		/// Parameterless overload: it only shows the faction selection UI, while
		/// ChooseFaction(Faction) creates the local player and starts the tutorial.
		/// </summary>
		public void ChooseFaction()
		{
			Console.Log(ConsoleMessageType.Game, "Login");
			GameBehaviour.GUIManager.ShowFactionSelection();
		}

		public void PlayGame()
		{
			StartCoroutine(this.StartGame());
		}

		public IEnumerator StartGame()
		{
            yield return StartCoroutine(GameManager.mapNav.Reset(false, GeoLocation.UnusedMarker));
			GameBehaviour.WWWManager.LoadBoundingBox(true);
		}

		/// <summary>
		/// Any stored email means a returning player. A first run also forces RunMode to Signup;
		/// otherwise RunMode is left as stored.
		/// </summary>
		public void InitIsFirstTime()
		{
			bool firstTime = !GLPlayerPrefs.HasKey(ProjectScope, EmailKey);
			Console.Log(ConsoleMessageType.Game, "First time? " + firstTime);

			if (firstTime)
				RunMode = RunMode.Signup;

			this.IsFirstTime = firstTime;
		}

		public void FacebookSignup()
		{
			FB.LogInWithReadPermissions(facebookPermissions, OnFacebookSignup);
		}

		/// <summary>
		/// Returns the first bank with a matching id, or null when none matches or the list is
		/// empty.
		/// </summary>
		public BankData CheckBankDeposit(string bankId)
		{
			return this.banksWithPlayerMoney.FirstOrDefault(bank => bank.id == bankId);
		}

		#region Login

		/// <summary>
		/// Depends on IsFirstTime, which Start sets through InitIsFirstTime before invoking this.
		/// </summary>
		public void StartLogin()
		{
			GLDebug.Log("game", "StartLogin");
			if (!IsFirstTime)
				AutoLogin();
			else
			{
				GLDebug.Log("game", "Could not log in automatically");
				ChooseFaction();
			}
		}
        
		/// <summary>
		/// Wipes all prefs and reloads the main scene, so Start runs again and, with no stored
		/// email, treats the next run as a first run.
		/// </summary>
		public void CompleteReset()
		{
			GLPlayerPrefs.DeleteAll();
			Application.LoadLevel(MainSceneFile);
		}

		/// <summary>
		/// Both the carried and the total amounts grow, while RemoveMoneyFromTotal lowers only the
		/// totals. For example, 10 carried and 50 total plus 5 coins gives 15 and 55, and removing
		/// 5 then gives 15 and 50.
		/// </summary>
		public void AddMoneyToPlayerAndTotal(Resources resources)
		{
			GameBehaviour.GameManager.PlayerData.carriedCoins += resources.coins;
			GameBehaviour.GameManager.PlayerData.carriedEnergy += resources.energy;
			GameBehaviour.GameManager.PlayerData.totalCoins += resources.coins;
			GameBehaviour.GameManager.PlayerData.totalEnergy += resources.energy;
		}

		public void RemoveMoneyFromTotal(Resources resources)
		{
			GameBehaviour.GameManager.PlayerData.totalCoins -= resources.coins;
			GameBehaviour.GameManager.playerData.totalEnergy -= resources.energy;
		}

		#endregion

		/// <summary>
		/// The isDrone flag is checked first because drones share their owner's ID. Messages for an
		/// unknown player call step 1 each time until the icon exists; CreateOtherPlayerStep2
		/// ignores the duplicates.
		/// </summary>
		public void UpdatePointerLocation(PubnubTrackingData trackingData)
		{
			if (trackingData.isDrone)
			{
				Console.Log(ConsoleMessageType.Pubnub, "Drone!");
				if (drones.ContainsKey(trackingData.id))
				{
					Console.Log(ConsoleMessageType.Pubnub, "Drone updating");    
					UpdateDroneLocation(trackingData);

				}
				else
				{
					Console.Log(ConsoleMessageType.Pubnub, "Drone creating");
					this.CreateOtherDrone(trackingData);            
				}
			}
			else if (playerPointers.ContainsKey(trackingData.id))
			{
				UpdatePlayerPointerLocation(trackingData);
			}
			else
			{
				CreateOtherPlayerStep1(trackingData);
			}
		}

		public void ShowHarvestEffectPrefab(Vector3 position)
		{
			GameObject go = Instantiate(harvestEffectPrefab);
			// Moves the effect half a unit from the given point toward the camera.
			go.transform.localPosition = position + (MapNav.cam.position - position).normalized * 0.5f;
		}

		#endregion

		#region IsFirstTime

		#region Area & Players

		/// <summary>
		/// The cached area is kept while the player is still in it and is looked up again when it
		/// is null or the player has left; a null result is retried on the next call.
		/// </summary>
		private Area GetPlayerArea(GeoLocation geoLocation)
		{
			//Occurs when the user refreshed
			if (previousPlayerArea == null)
			{
				previousPlayerArea = Game.GetAreaOfGeoLocation(geoLocation);
			}
			else
			{
				if (Game.IsPlayerInArea(previousPlayerArea.id))
				{
					//Nothing changes...
				}
				else
				{
					previousPlayerArea = Game.GetAreaOfGeoLocation(geoLocation);
				}
			}

			return previousPlayerArea;
		}

		/// <summary>
		/// The ID must exist in playerPointers, or the indexer throws. The icon's GameObject is
		/// destroyed before its entry is removed.
		/// </summary>
		private void RemovePlayer(string otherPlayerId)
		{
			Console.Log(ConsoleMessageType.Game, "Removing player " + otherPlayerId + "from map.");
			listOfPlayerLastUpdateTime.Remove(otherPlayerId);
			Destroy(playerPointers[otherPlayerId].gameObject);
			playerPointers.Remove(otherPlayerId);
		}

		private void RemoveDrone(string otherDroneId)
		{
			Console.Log(ConsoleMessageType.Game, "Removing player " + otherDroneId + "from map.");
			listOfDronesLastUpdateTimes.Remove(otherDroneId);
			Destroy(drones[otherDroneId].gameObject);
			drones.Remove(otherDroneId);
		}


		/// <summary>
		/// The timestamp is refreshed before the duplicate check. A new drone needs a faction in
		/// the message, since faction.Value throws when it is empty.
		/// </summary>
		private void CreateOtherDrone(PubnubTrackingData droneData)
		{
			var id = droneData.id;
			listOfDronesLastUpdateTimes[id] = Time.timeSinceLevelLoad;
			if (drones.ContainsKey(id))
			{
				return;
			}

			Console.Log(ConsoleMessageType.WWW, "Updating drone information for " + id);
			var drone = Instantiate(GUIManager.droneForOtherPlayers, GUIManager.mapGrid);
			drone.Init(id, droneData.faction.Value);
			drones[id] = drone;
			drone.name = id;
			drone.transform.SetRotationY(droneData.rotation);

			// position
			var point = Game.Map[new GeoLocation(droneData.lon, droneData.lat)];
			drone.transform.position = point;
			drone.ReportedPosition = point;
			drone.IsAnimating = true;

		}

		/// <summary>
		/// Stamps the time now, so the stale check counts from the first message even while the
		/// player's data is still being fetched.
		/// </summary>
		private void CreateOtherPlayerStep1(PubnubTrackingData playerPubnubData)
		{
            Console.Log(ConsoleMessageType.Pubnub, "Creating player " + this.playerData.ID + " on the map.");
			GameBehaviour.WWWManager.GetPlayerInformation(playerPubnubData, true);
			listOfPlayerLastUpdateTime[playerPubnubData.id] = Time.timeSinceLevelLoad;
		}

		/// <summary>
		/// Updates the stored position and rotation, moves the reported point and refreshes the
		/// timestamp that CheckOtherPlayerTimestamp reads.
		/// </summary>
		private void UpdatePlayerPointerLocation(PubnubTrackingData trackingData)
		{
			var data = playerPointers[trackingData.id].PlayerData;
			var icon = playerPointers[trackingData.id];
			data.lat = trackingData.lat;
			data.lon = trackingData.lon;
			data.rotation = trackingData.rotation;

			var point = Game.Map[new GeoLocation(data.lon, data.lat)];
			icon.ReportedPosition = point;
			icon.transform.SetRotationY(data.rotation);
			Console.Log(ConsoleMessageType.Pubnub, string.Format("Updating player {0} position {1} and rotation {2}", data.nickName, point, data.rotation));
			listOfPlayerLastUpdateTime[trackingData.id] = Time.timeSinceLevelLoad;
		}

		/// <summary>
		/// Only ReportedPosition and the timestamp change here; the received rotation is logged but
		/// not applied to the drone.
		/// </summary>
		private void UpdateDroneLocation(PubnubTrackingData droneData)
		{
			var drone = drones[droneData.id];

			var point = Game.Map[new GeoLocation(droneData.lon, droneData.lat)];
			drone.ReportedPosition = point;
			Console.Log(ConsoleMessageType.Pubnub, string.Format("Updating drone {0} position {1} and rotation {2}", drone.name, point, droneData.rotation));
			listOfDronesLastUpdateTimes[droneData.id] = Time.timeSinceLevelLoad;
		}

		#endregion

		/// <summary>
		/// True only when the flag exists and is set; OnGetAccountInfo sets it after a Facebook
		/// signup.
		/// </summary>
		private bool IsFacebookLogin()
		{
			return GLPlayerPrefs.HasKey(ProjectScope, FacebookLoginKey) && GLPlayerPrefs.GetBool(ProjectScope, FacebookLoginKey);
		}


		#region Facebook

		/// <summary>
		/// On success, login continues with the stored email and password. On failure the error is
		/// shown, and dismissing it just hides the message.
		/// </summary>
		private void OnFacebookLogin(ILoginResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				var loginData = ReadLoginData();
				ClaimedAreaIDs = ReadClaimedAreaIDs();

				GameBehaviour.WWWManager.Login(loginData);
			}
			else
			{
				GameBehaviour.GUIManager.ShowError(result.Error, delegate(bool ok)
				{
					GameBehaviour.GUIManager.HideMessage();
				});
			}
		}

		/// <summary>
		/// On success, fetches the account's "me" record, which is handled in OnGetAccountInfo.
		/// </summary>
		private void OnFacebookSignup(ILoginResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				FB.API("me", HttpMethod.GET, OnGetAccountInfo);
			}
			else
			{
				GameBehaviour.GUIManager.ShowError(result.Error, delegate(bool ok)
				{
					GameBehaviour.GUIManager.HideMessage();
				});
			}
		}

		/// <summary>
		/// The email comes from the parsed JSON unless the debug override replaces it. With no
		/// email, an error is shown and nothing is saved.
		/// </summary>
		private void OnGetAccountInfo(IGraphResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				Console.Log(ConsoleMessageType.Facebook, result.RawResult);
				var rawResult = result.RawResult;
				var accountInfo = JSON.Parse(rawResult);
				Console.Log(ConsoleMessageType.Facebook, accountInfo.ToString());

				JSONNode emailNode = accountInfo[EmailKey];

				if (debugSettings.useDefaultFacebookEmail)
				{
                    emailNode = this.debugSettings.defaultSignup.GetSignupData(this.GetPlayerGeoLocation()).email;
				}

                // Generate a random password for the Facebook signup: it will, however, never be used since we don't login 
                // the user with email + password in case they had signed up with Facebook
				const string passwordChars = "abcdefghihjklmnopqrstuvwABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";
				var randomBytes = new byte[16];
				using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
				{
					rng.GetBytes(randomBytes);
				}
				// Each of the 16 random bytes picks the character at index byte modulo alphabet
				// length, so the password is always 16 characters taken from the alphabet.
				var password = new string(randomBytes.Select(b => passwordChars[b % passwordChars.Length]).ToArray());

				Console.Log(ConsoleMessageType.Facebook, emailNode);

				if (string.IsNullOrEmpty(emailNode))
				{
					GameBehaviour.GUIManager.ShowError("Facebook account has no email address associated.", delegate(bool ok)
					{
						GameBehaviour.GUIManager.HideMessage();
					});
				}
				else
				{
					var loginData = new LoginData { email = emailNode, password = password };
					// The flag is saved before submission, so later AutoLogin calls take the
					// Facebook path.
					GLPlayerPrefs.SetBool(ProjectScope, FacebookLoginKey, true);
					GameBehaviour.GUIManager.signup.SubmitDataWithFacebookLogin(loginData);
				}
			}
			else
				GameBehaviour.GUIManager.ShowError(result.Error, delegate(bool ok) { GameBehaviour.GUIManager.HideMessage(); });
		}

		#endregion

		#endregion
	}
}
