/*
 * Applies incoming updates to the client-side game world: it holds the area grid, the spawned
 * point-of-interest icons, player bases and raid indicators, and redraws the grid overlay whenever
 * ownership changes. ResetGame waits for the map coroutine to finish. ResetGameWhenMapReady then
 * rebuilds the grid, overlay, bases and POIs in that order. On a fresh start it also starts the
 * HUD, chat, PubNub channels and polling coroutines. Click handlers route area and POI taps to
 * popups, gated by the tutorial in tutorial mode. Resource and raid updates change Area and POI
 * data held in gameGrid, so Awake must run before any of them.
 */
using System.Collections.Generic;
using System.Linq;
using Gamelogic;
using UnityEngine;
using System.Collections;

namespace DrasaNia
{
    public class Game : GameBehaviour
    {
        /// <summary>
        /// Starts as an empty dictionary from Awake and is replaced by the bounding box's bank
        /// details on each world reset, so a reference taken earlier no longer reflects later
        /// resets.
        /// </summary>
        public IDictionary<string, BankDetails> BankDetails { get; private set; }

        public MeshGridOverlay gridOverlay;
        /// <summary>
        /// Fetches the component on each access rather than returning the cached field; its
        /// indexer, Map[geo], turns a GeoLocation into the Unity position used throughout this
        /// class.
        /// </summary>
        public GeoToUnityMap Map
        {
            get
            {
                this.map = GameManager.MapNav.GetComponent<GeoToUnityMap>();
                return this.map;
            }
        }

        public GameGrid GameGrid { get { return gameGrid; } }
        public UICamera mapCamera;

        public GameObject mapIconRoot;

        public PlayerBase playerBasePrefab;
        public List<PointOfInterest> pointOfInterestPrefabs;
        public PlayerGameIcon localPlayerIcon;
        public Drone localDrone;

        public bool GameStarted { get; set; }

        public GameSettings settings;

        GeoToUnityMap map;

        private GameGrid gameGrid;
        /// <summary>
        /// One shared copy of the secret POI prefab, laid over whichever POI icon was clicked last
        /// in ShowAnimatedPoi.
        /// </summary>
        private PointOfInterest animatedPointOfInterest;
        /// <summary>
        /// Spawned icons keyed by POI id; ResetPOIs destroys and refills it.
        /// </summary>
        private Dictionary<string, PointOfInterest> pointsOfInterest;
        /// <summary>
        /// POI data keyed by id, filled alongside pointsOfInterest so click handlers can look up
        /// the data for an icon's id.
        /// </summary>
        private Dictionary<string, PointOfInterestData> pointsOfInterestData;
        /// <summary>
        /// Bases keyed by area id, one per area the local player owns; stays empty in tutorial
        /// mode.
        /// </summary>
        private Dictionary<string, PlayerBase> playerBases;
        /// <summary>
        /// Indicator objects keyed by area id; at most one per area because DisplayRaidIndicator
        /// skips ids already present.
        /// </summary>
        private Dictionary<string, GameObject> raidIndicators;
        private List<RaidData> raidsInProgress;
        /// <summary>
        /// The running ResetPOIs coroutine, kept so a later reset can stop it before starting a new
        /// one.
        /// </summary>
        private System.Collections.IEnumerator poiReset;
        /// <summary>
        /// Sends the local drone to the POI's location; the harvest request is wrapped in a lambda,
        /// so it runs only when GoWork invokes it.
        /// </summary>
        public static void HarvestWithDrone(PointOfInterestData poi)
        {
            Game.localDrone.GoWork(() => WWWManager.HarvestPOI(poi.areaId, poi.id, true), poi.geoLocation);
        }

        /// <summary>
        /// Same drone pattern as HarvestWithDrone, carrying a player-to-bank transfer for that bank
        /// POI.
        /// </summary>
        public static void TransferFromPlayerToBankWithDrone(PointOfInterestData bank)
        {
            Game.localDrone.GoWork(() => WWWManager.TransferMoneyPlayerToBank(bank.areaId, bank.id,true), bank.geoLocation);
        }

        /// <summary>
        /// Same drone pattern, targeting the area's location with a base-to-player transfer.
        /// </summary>
        public static void TransferFromAreaToPlayerWithDrone(Area area)
        {
            Game.localDrone.GoWork(() => WWWManager.TransferBaseToPlayer(area.id,true), area.geoLocation);
        }

        public static void TransferFromBankToPlayerWithDrone(PointOfInterestData bank)
        {
            Game.localDrone.GoWork(() => WWWManager.TransferMoneyBankToPlayer(bank.areaId, bank.id,true), bank.geoLocation);
        }

        /// <summary>
        /// Creates every collection before any update arrives; the other methods index these
        /// without null checks.
        /// </summary>
        public void Awake()
        {
            GameStarted = false;

            gameGrid = new GameGrid();
            pointsOfInterest = new Dictionary<string, PointOfInterest>();
            pointsOfInterestData = new Dictionary<string, PointOfInterestData>();
            playerBases = new Dictionary<string, PlayerBase>();

            BankDetails = new Dictionary<string, global::DrasaNia.BankDetails>();
            raidIndicators = new Dictionary<string, GameObject>();

            // Indexes the prefab list by the enum's numeric value, so the list order must match
            // PointOfInterestCategory here, unlike GetPOIPrefab, which searches by Category. The
            // copy stays hidden until a POI is clicked.
            animatedPointOfInterest = Instantiate(pointOfInterestPrefabs[(int)PointOfInterestCategory.SecretPoi]);
            animatedPointOfInterest.gameObject.SetActive(false);

            raidsInProgress = new List<RaidData>();
        }


        /// <summary>
        /// Claims for the local player, since GameGrid fills in GameManager.PlayerData, then
        /// refreshes the overlay UVs so the new owner shows on the map.
        /// </summary>
        public void UpdateClaimedArea(string areaId)
        {
            gameGrid.ClaimArea(areaId);
            gridOverlay.UpdateUVs(gameGrid);
        }

        public void UpdateClaimedArea(string areaId, PlayerData playerData)
        {
            gameGrid.ClaimArea(areaId, playerData);
            gridOverlay.UpdateUVs(gameGrid);
        }

        /// <summary>
        /// Overwrites the area's totals, unlike IncAreaResources and DecAreaResources, which add or
        /// subtract.
        /// </summary>
        public void UpdateAreaResources(string areaId, Resources resourcesTransferred)
        {
            gameGrid[areaId].coins = resourcesTransferred.coins;
            gameGrid[areaId].energy = resourcesTransferred.energy;
        }

        public void UpdatePower(int power)
        {
            GameManager.PlayerData.power = power;
            GUIManager.UpdateHud();
        }

        /// <summary>
        /// Applies a full raid state and shows or removes the area's indicator to match
        /// isBeingRaided.
        /// </summary>
        public void UpdateRaidData(string areaID, RaidData raidData)
        {
            // An empty id keeps the raid id already stored, so updates without an id do not erase
            // it.
            if (raidData.id != string.Empty)
            {
                gameGrid[areaID].raidData.id = raidData.id;
            }
            gameGrid[areaID].raidData.isBeingRaided = raidData.isBeingRaided;
            gameGrid[areaID].raidData.coinRate = raidData.coinRate;
            gameGrid[areaID].raidData.energyRate = raidData.energyRate;

            if (raidData.isBeingRaided)
            {
                DisplayRaidIndicator(areaID);
            }
            else
            {
                RemoveRaidIndicator(areaID);
            }
        }

        /// <summary>
        /// A second call for the same area returns early, so repeated raid-start events never stack
        /// indicators.
        /// </summary>
        private void DisplayRaidIndicator(string areaID)
        {
            if (raidIndicators.ContainsKey(areaID))
                return;

            GameObject raidIndicator = Instantiate(GameManager.raidIndicatorPrefab);
            raidIndicators.Add(areaID, raidIndicator);

            Vector3 position = GetUnityPosition(areaID);
            // Lifts the indicator 0.001 units above the area's map position.
            position.y += 1.0f / 1000.0f;
            raidIndicator.transform.position = position;
        }

        /// <summary>
        /// Does nothing when no indicator exists, so a raid end can be reported more than once.
        /// </summary>
        private void RemoveRaidIndicator(string areaID)
        {
            if (!raidIndicators.ContainsKey(areaID))
                return;

            Destroy(raidIndicators[areaID]);
            raidIndicators.Remove(areaID);
        }

        /// <summary>
        /// Handles a PubNub raid event. Start marks the area raided and shows the indicator. Any
        /// other event type ends the raid, subtracts the raided resources from the area and removes
        /// the indicator.
        /// </summary>
        public void UpdateRaidData(PubnubRaidData raidData)
        {
            var areaID = raidData.areaID;
            gameGrid[areaID].raidData.isBeingRaided = (raidData.raidEventType == RaidEventType.Start);

            if (raidData.raidEventType != RaidEventType.Start)
            {
                DecAreaResources(areaID, raidData.ToResources());
                RemoveRaidIndicator(areaID);

                // For a non-empty raider id, that raider's resources are requested again; if the
                // raider is the local player and the event is Block, the raid bar is stopped
                // first.
                if (raidData.raiderID != string.Empty)
                {
                    if (raidData.raiderID == GameManager.PlayerData.ID && raidData.raidEventType == RaidEventType.Block)
                    {
                        GUIManager.StopRaidBar();
                    }
                    WWWManager.GetPlayerResources(raidData.raiderID);
                }
            }
            else
            {
                DisplayRaidIndicator(areaID);
            }
        }

        public void UpdateGrid()
        {
            WWWManager.LoadBoundingBox(false);
        }

        public void ClearClaimedAreas()
        {
            gameGrid.ClearClaimedAreas();
            gridOverlay.UpdateUVs(gameGrid);
        }

        /// <summary>
        /// Map.Reset runs as a coroutine and calls back once the map is ready, so all grid and POI
        /// work waits for it.
        /// </summary>
        public void ResetGame(BoundingBoxData boundingBoxData, bool resetFromScratch)
        {
            StartCoroutine(Map.Reset(() => { ResetGameWhenMapReady(boundingBoxData, resetFromScratch); }));
        }

        #region Trackings and Event Handling Methods

        public void StopGame()
        {
        }

        /// <summary>
        /// In tutorial mode an area popup opens only when the player is inside that area; in game
        /// mode any area opens; other modes ignore the click.
        /// </summary>
        public void OnClick(string id)
        {
            Console.Log(ConsoleMessageType.Input, "Clicked on " + id);

            if (GameManager.GameMode == GameMode.Tutorial)
            {
                var area = gameGrid[id];
                if (IsPlayerInArea(area))
                {
                    TutorialManager.NotifyOnAreaClick();
                    GUIManager.ShowAreaPopup(area);
                }
            }
            else if (GameManager.GameMode == GameMode.Game)
            {
                GUIManager.ShowAreaPopup(gameGrid[id]);
            }
            
        }

        /// <summary>
        /// Moves the single animated POI copy onto the clicked icon. The icon hidden by the
        /// previous click is shown again, and the new one is stored and hidden, so only one real
        /// icon is hidden at a time.
        /// </summary>
        public void ShowAnimatedPoi(string pointOfInterestID, Vector3 poiPosition, PointOfInterestCategory category, GameObject poiToToggle)
        {
            Console.Log(ConsoleMessageType.Input, "POI Clicked");
            var poi = pointsOfInterestData[pointOfInterestID];
            animatedPointOfInterest.gameObject.SetActive(true);
            animatedPointOfInterest.category = category;
            animatedPointOfInterest.transform.position = poiPosition;
            // Restores the previously covered icon before its reference is replaced; otherwise it
            // would stay hidden.
            if (animatedPointOfInterest.PoiToToggle) animatedPointOfInterest.PoiToToggle.SetActive(true);
            animatedPointOfInterest.PoiToToggle = poiToToggle;
            animatedPointOfInterest.Init(poi);
            animatedPointOfInterest.SetGraphics(category);
            poiToToggle.SetActive(false);

            // The animated copy is shown either way; in tutorial mode the popup opens only when
            // the tutorial allows POI clicks, and the tutorial is then notified.
            if (GameManager.GameMode == GameMode.Tutorial)
            {
                if (TutorialManager.CanClickOnPOI())
                {
                    GUIManager.ShowPOIPopup(poi, animatedPointOfInterest.MapAnimator);
                    TutorialManager.NotifyOnPOIClicked();
                }
            }
            else
            {
                GUIManager.ShowPOIPopup(poi, animatedPointOfInterest.MapAnimator);
            }
        }

        /// <summary>
        /// Shows the popup for the POI id without moving the animated copy, using the same tutorial
        /// gating as ShowAnimatedPoi.
        /// </summary>
        public void OnPOIClick(string pointOfInterestID, Vector3 poiPosition, MapIconAnimator mapAnimator)
        {
            Console.Log(ConsoleMessageType.Input, "POI Clicked");
            if (GameManager.GameMode == GameMode.Tutorial)
            {
                if (TutorialManager.CanClickOnPOI())
                {
                    var poi = pointsOfInterestData[pointOfInterestID];
                    GUIManager.ShowPOIPopup(poi, animatedPointOfInterest.MapAnimator);
                    TutorialManager.NotifyOnPOIClicked();
                }
            }
            else
            {
                var poi = pointsOfInterestData[pointOfInterestID];
                GUIManager.ShowPOIPopup(poi, animatedPointOfInterest.MapAnimator);
            }
        }

        /// <summary>
        /// The debug flag makes every area count as occupied. Tutorial mode tests the tutorial
        /// player object's Unity position; game mode converts the device geolocation through Map.
        /// </summary>
        public bool IsPlayerInArea(Area area)
        {
            if (GameManager.debugSettings.pretendToBeInAnyArea) return true;

            if (GameManager.GameMode == GameMode.Tutorial)
            {
                return IsUnityPositionInArea(area, TutorialManager.playerRoot.transform.position);
            }
            else
            {
                return gridOverlay.IsInArea(area, GameManager.GetPlayerGeoLocation(), Map);
            }
        }
        
        /// <summary>
        /// Checks HasArea first, so an unknown id returns false instead of reaching the grid
        /// indexer.
        /// </summary>
        public bool IsPlayerInArea(string areaID)
        {
            return gameGrid.HasArea(areaID) && IsPlayerInArea(gameGrid[areaID]);
        }

        public bool IsInArea(Area area, GeoLocation geoPosition)
        {
            return gridOverlay.IsInArea(area, geoPosition, Map);
        }

        /// <summary>
        /// Unlike IsPlayerInArea(string), the id must already exist in the grid.
        /// </summary>
        public bool IsInArea(string areaID, GeoLocation geoPosition)
        {
            return gridOverlay.IsInArea(gameGrid[areaID], geoPosition, Map);
        }

        public bool IsUnityPositionInArea(Area area, Vector3 position)
        {
            return gridOverlay.IsInArea(area, position);
        }

        #endregion

        /// <summary>
        /// Returns the area's own list, so changes made by callers alter the grid's data.
        /// </summary>
        public List<PointOfInterestData> GetAreaPOIs(string areaId)
        {
            return gameGrid[areaId].PointsOfInterest;
        }

        public Area GetArea(string id)
        {
            return gameGrid[id];
        }

        public bool IsOwnedByPlayer(string areaID)
        {
            return gameGrid[areaID].ownerID == GameManager.PlayerData.ID;
        }

        /// <summary>
        /// Requires a non-null owner faction, so an area without a faction never counts as the
        /// player's.
        /// </summary>
        public bool IsOwnedByPlayerFaction(string areaID)
        {
            var faction = gameGrid[areaID].ownerFaction;
            return faction == GameManager.PlayerData.Faction && faction != null;
        }

        /// <summary>
        /// Adds to the stored totals; DecAreaResources subtracts with no lower bound.
        /// </summary>
        public void IncAreaResources(string areaId, Resources resourcesTransferred)
        {
            gameGrid[areaId].coins += resourcesTransferred.coins;
            gameGrid[areaId].energy += resourcesTransferred.energy;
        }

        public void DecAreaResources(string areaId, Resources resourcesTransferred)
        {
            gameGrid[areaId].coins -= resourcesTransferred.coins;
            gameGrid[areaId].energy -= resourcesTransferred.energy;
        }

        public void IncPOIResourcesOfAnArea(string areaId, string poiID, Resources resourcesTransferred)
        {
            var poi = GetPOI(areaId, poiID);
            poi.coins += resourcesTransferred.coins;
            poi.energy += resourcesTransferred.energy;
        }

        public void DecPOIResourcesOfAnArea(string areaId, string poiId, Resources resourcesTransferred)
        {
            var poi = GetPOI(areaId, poiId);
            poi.coins -= resourcesTransferred.coins;
            poi.energy -= resourcesTransferred.energy;
        }

        /// <summary>
        /// Linear search of the area's POI list; List.Find returns null when no id matches, so the
        /// Inc, Dec and Update callers require the POI to exist in that area.
        /// </summary>
        private PointOfInterestData GetPOI(string areaId, string poiID)
        {
            return gameGrid[areaId].PointsOfInterest.Find(b => b.id == poiID);
        }

        /// <summary>
        /// Adjusts the local player's carried amounts and refreshes the HUD; DropMoney is the exact
        /// reverse.
        /// </summary>
        public void PickupMoney(Resources resources)
        {
            GameManager.PlayerData.carriedCoins += resources.coins;
            GameManager.PlayerData.carriedEnergy += resources.energy;
            GUIManager.UpdateHud();
        }

        public void DropMoney(Resources resources)
        {
            GameManager.PlayerData.carriedCoins -= resources.coins;
            GameManager.PlayerData.carriedEnergy -= resources.energy;
            GUIManager.UpdateHud();
        }

        public void PrintStats()
        {
            Console.Log(ConsoleMessageType.Game, "Human Areas: " + gameGrid.HumanFactionAreas.Count());
            Console.Log(ConsoleMessageType.Game, "Evolved Areas: " + gameGrid.EvolvedFactionAreas.Count());
            Console.Log(ConsoleMessageType.Game, "Player bases: " + playerBases.Count);
            Console.Log(ConsoleMessageType.Game, "POIs: " + pointsOfInterestData.Count);
        }

        /// <summary>
        /// Geo location to Unity position, then to a 2D point on the XZ plane, then to the id of
        /// the overlay polygon containing it, then to the grid area.
        /// </summary>
        public Area GetAreaOfGeoLocation(GeoLocation location)
        {
            var position = Map[location].To2DXZ();
            var area = gridOverlay.GetContainingPolygon(position);
            return gameGrid[area];
        }

        public void Claim(string areaId, PlayerData player)
        {
            gameGrid.ClaimArea(areaId, player);
            gridOverlay.UpdateUVs(gameGrid);
        }

        /// <summary>
        /// Uses the area's stored geoLocation as its anchor point.
        /// </summary>
        public Vector3 GetUnityPosition(string areaID)
        {
            var area = gameGrid[areaID];
            return Map[area.geoLocation];
        }

        public Vector3 GetUnityPosition(GeoLocation geoPosition)
        {
            return Map[geoPosition];
        }

        /// <summary>
        /// Overwrites, rather than adds to, the bank POI's totals.
        /// </summary>
        public void UpdatePOIResourcesOfAnArea(string areaId, string bankPOIId, Resources poiData)
        {
            var poi = GetPOI(areaId, bankPOIId);
            poi.coins = poiData.coins;
            poi.energy = poiData.energy;
        }

        #region Helper Methods
        /// <summary>
        /// Rebuilds the world on every reset. HUD, chat, PubNub init, the owner channel and the
        /// four polling coroutines start only when resetFromScratch is true, so a reset without it
        /// does not start them again. Tracking channels are subscribed on every reset in game mode.
        /// </summary>
        private void ResetGameWhenMapReady(BoundingBoxData boundingBoxData, bool resetFromScratch)
        {
            ResetWorldMap(boundingBoxData);

            PrintStats();

            if (resetFromScratch)
            {
                if (GameManager.GameMode == GameMode.Tutorial)
                {
                    TutorialManager.Init();
                }

                GUIManager.ShowHud();
                GUIManager.UpdateHud();
                GameStarted = true;

                if (GameManager.GameMode == GameMode.Game)
                {
                    GUIManager.LoadingManager.StartChatLoading();
                    GUIManager.chatPanel.ShowFoldButton();
                    GUIManager.ShowChat();
                
                    PubnubManager.Init();

                    // The owner channel uses only the first claimed area id.
                    if (GameManager.ClaimedAreaIDs.Count > 0)
                    {
                        PubnubManager.SetAreaOwnerChannel(GameManager.ClaimedAreaIDs[0]);
                        PubnubManager.SubscribeToAreaOwnerChannel(s => GUIManager.ShowMessage(s, DoNothing));
                    }
                
                    WWWManager.GetAreasWithPlayerBanks();

                    StartCoroutine(GameManager.UpdatePlayerPositionToPubNub());
                    StartCoroutine(GameManager.UpdatePlayerData());
                    StartCoroutine(GameManager.CheckOtherPlayerTimestamp());
                    StartCoroutine(GameManager.CheckOtherDronesTimestamp());
                }
            }

            if (GameManager.GameMode == GameMode.Game)
            {
                //subscribe to pubnub tracking channel 
                PubnubManager.SubscribeToTrackingChannels();
            }
                
        }

        /// <summary>
        /// Order matters: the grid must be replaced before the overlay is built from it, and the
        /// overlay must exist before bases are placed and LinkPOIs tests POI positions against its
        /// polygons.
        /// </summary>
        private void ResetWorldMap(BoundingBoxData boundingBoxData)
        {
            gameGrid.Reset(boundingBoxData);
            gridOverlay.CreateGrid(gameGrid, Map);
            ResetPlayerBases();
            LinkPOIs(boundingBoxData);
            // A spawning still running from an earlier reset is stopped; its icons are destroyed
            // by the new one.
            if (poiReset != null)
            {
                StopCoroutine(poiReset);
            }
            poiReset = ResetPOIs(boundingBoxData);
            StartCoroutine(poiReset);

            BankDetails = boundingBoxData.bankDetails;
        }

        /// <summary>
        /// Rebuilds each area's POI list from the bounding box, keeping those whose geolocation
        /// falls inside that area's polygon; GetPOI and GetAreaPOIs read these lists.
        /// </summary>
        void LinkPOIs(BoundingBoxData boundingBoxData)
        {
            foreach (var area in gameGrid.Areas)
            {
                area.PointsOfInterest = boundingBoxData.pointsOfInterest.Where(p => IsInArea(area, p.geoLocation)).ToList();
            }
        }

        /// <summary>
        /// Destroys the old icons and clears both dictionaries at once, then spawns new ones
        /// nearest the camera first, yielding one frame after every 20 spawns. With 45 POIs, the
        /// first 20 appear in the frame StartCoroutine runs, the next 20 in the following frame and
        /// the last 5 in the third.
        /// </summary>
        private System.Collections.IEnumerator ResetPOIs(BoundingBoxData boundingBoxData)
        {
            foreach (var poi in pointsOfInterest.Values)
            {
                Destroy(poi.gameObject);
            }
            pointsOfInterest.Clear();
            pointsOfInterestData.Clear();

            var loc = GameManager.GetCameraGeoLocation().ToVector2();
            int i = 0;

            //for a smooth startup sort pois accordin to proximity of player

            var sortedPOIData =
                from p in boundingBoxData.pointsOfInterest
                orderby (p.geoLocation.ToVector2() - loc).magnitude
                select p;


            foreach (var poiData in sortedPOIData)
            {
                // Indexer assignment, so a duplicate id replaces the earlier entry rather than
                // throwing.
                pointsOfInterestData[poiData.id] = poiData;

                var poi = SpawnPointOfInterest(poiData);
                pointsOfInterest[poiData.id] = poi;

                //yield for a more smooth rendering
                i++;
                if (i % 20 == 0)
                    yield return null;
            }
        }

        /// <summary>
        /// Existing bases are destroyed in every mode; new ones are spawned only outside tutorial
        /// mode, one per area in gameGrid.OwnAreas.
        /// </summary>
        private void ResetPlayerBases()
        {
            foreach (var playerBase in playerBases.Values)
            {
                Destroy(playerBase.gameObject);
            }
            playerBases.Clear();

            if (GameManager.GameMode == GameMode.Tutorial) return;

            foreach(var area in gameGrid.OwnAreas)
            {
                var playerBase = SpawnPlayerBase(area);
                Console.Log(ConsoleMessageType.Game, "\t" + area.ownerID);
                playerBases[area.id] = playerBase;
            }
        }

        /// <summary>
        /// Sets localPosition before parenting; since assigning transform.parent keeps world
        /// position, the base keeps its map position under mapIconRoot.
        /// </summary>
        private PlayerBase SpawnPlayerBase(Area area)
        {
            PlayerBase playerBase = Instantiate(playerBasePrefab);
            playerBase.transform.localPosition = Map[area.geoLocation];
            playerBase.transform.parent = mapIconRoot.transform;
            playerBase.Init(area.id);

            return playerBase;
        }

        /// <summary>
        /// Falls back to the Other prefab when no prefab matches the category; positioned and
        /// parented the same way as SpawnPlayerBase.
        /// </summary>
        private PointOfInterest SpawnPointOfInterest(PointOfInterestData poiData)
        {
            var prefab = GetPOIPrefab(poiData.category);
            if (prefab == null)
            {
                Console.LogWarning(ConsoleMessageType.Game, "POI prefab not found for ID" + poiData.category);
                prefab = GetPOIPrefab(PointOfInterestCategory.Other);
            }
            PointOfInterest poi = Instantiate(prefab);
            poi.transform.localPosition = Map[poiData.geoLocation];
            poi.transform.parent = mapIconRoot.transform;

            poi.Init(poiData);
            return poi;
        }

        /// <summary>
        /// Returns the first prefab whose Category matches, or null when none does.
        /// </summary>
        private PointOfInterest GetPOIPrefab(PointOfInterestCategory category)
        {
            return pointOfInterestPrefabs.Find(p => p.Category == category);
        }


        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an id not yet spawned.
        /// </summary>
        public PointOfInterest GetPOI(string poiID)
        {
            return pointsOfInterest[poiID];
        }
        #endregion

    }
}
