/*
 * Drives the game's UI from one scene component: it holds inspector links to panels, HUD bars,
 * popups, cameras and icon sprites, and switches between them. Full-screen 2D panels go through
 * ShowPanel and HidePanel, which share currentScreen and a back stack that ShowPreviousScreen
 * pops. Map taps reach ShowAreaPopup or ShowPOIPopup, which choose one of the fixed popup
 * configurations from ownership, the player's presence and raid state; each button then calls
 * WWWManager, Game or this class's info methods. In tutorial mode, dismissals and info boxes are
 * gated through TutorialManager. Start must run before anything uses LoadingManager or the raid
 * bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DrasaNia
{
    /// <summary>
    /// Most members reach other systems through the static accessors on GameBehaviour (GameManager,
    /// Game, WWWManager, TutorialManager). Both the popup lambdas and the instance methods use
    /// them.
    /// </summary>
    public class GUIManager : GameBehaviour
    {
        #region Faction Colors and Icons

        [Header ("Faction Look and Feel")]
        public Color evolvedFactionColor;

        public Sprite evolvedFactionIcon;
        public Texture2D evolvedPlayerIcon;
        public Color humanFactionColor;
        public Sprite humanFactionIcon;
        public Texture2D humanPlayerICon;

        #endregion Faction Colors and Icons

        #region Panels

        public GameObject factionSelection;

        [Header ("Panels")]
        public InviteFriendsPanel inviteFriendsPanel;
        public JoinTeamPanel joinTeamPanel;
        public MessageBox messageBox;
        public MessageNotificationPanel messageNotification;
        public SignInPanel signIn;
        public SignupPanel signup;
        public SplashScreen splashScreen;
        public CreateTeamPanel createTeamPanel;
        public GameObject hud;
        public ChatPanel chatPanel;
        public GameObject debugPanel;
        public BankDepositsPanelController bankPanel;

        #endregion Panels

        #region HUD

        [Header ("HUD")]
        public SizeBarWidget coinsBar;

        public SizeBarWidget energyBar;
        public ExperienceBar experienceBar;
        public SizeBarWidget powerBar;
        public UI2DSprite depositPopup;

        #endregion HUD

        #region Loading

        [Header ("Loading")]
        public GameObject loadingScreen;

        #endregion Loading

        #region Popups Object

        [Header ("Popups Object")]
        public PopupWidget popupMenu;
        public GameInfoPopupBoxes gameInfoPopupBoxes;

        #endregion Popups Object

        #region Message Info Box

        [Header ("Message Info Box")]
        public InfoMessageBoxItem messageBoxItemPrefab;

        #endregion Message Info Box

        #region Point Of Interest Icons

        [Header ("Point Of Interest Icon")]
        public List<POICategoryData> poiCategoryDatas;

        #endregion Point Of Interest Icons

        #region Teams

        [Header ("Teams")]
        public List<Sprite> teamAvatars;

        #endregion Teams

        #region Other

        [Header ("Other")]
        public VideoManager videoManager;

        public GameObject mapIconRoot;
        public GameObject mapGrid;
        public PlayerGameIcon pointerForOtherPlayers;
        public Drone droneForOtherPlayers;
        public GameObject raidBarGameObject;

        #endregion Other

        #region Icons

        [Header ("Icons")]
        public List<Sprite> popupIcons;

        /// <summary>
        /// These names follow the icon strings passed to the popup items below ("info", "harvest",
        /// "deposit", "claim", "raid"). GetPopupSprite matches sprites by exactly such names.
        /// </summary>
        private const string InfoIconName = "info";
        private const string HarvestIconName = "harvest";
        private const string HarvestDroneIconName = "harvest_drone";
        private const string SaveToBankIconName = "deposit";
        private const string SaveToBankDroneIconName = "deposit_drone";
        private const string RaidIconName = "raid";
        private const string StopRaidIconName = "stop_raid";
        private const string ClaimIconName = "claim";
        private const string ConquerIconName = "conquer";
        private const string BuildIconName = "build";
        private const string UpgradeIconName = "upgrade";

        #endregion Icons

        #region In Game

        [Header ("In Game")]
        public MapIconAnimator areaSelector;
        public Texture humanIcon;
        public Texture evolvedIcon;
        public Texture generalIcon;
        
        #endregion

        #region Cameras

        [Header ("Cameras")]
        public Camera uiCamera;

        public Camera mapCamera;

        #endregion Cameras

        /// <summary>
        /// Holds the screens to return to. The visible screen is kept in currentScreen, not on the
        /// stack. ShowPanel pushes onto it and UpdateScreenStack pops from it.
        /// </summary>
        private Stack<GameObject> screenStack = new Stack<GameObject>();

        /// <summary>
        /// ShowPanel sets this and every HidePanel call clears it. Because of this,
        /// HideCurrentPanel and ShowPreviousScreen only act after ShowPanel has run with no hide
        /// since.
        /// </summary>
        private GameObject currentScreen;

        private bool chatFolded;

        /// <summary>
        /// The map icon last animated in by AnimatePOIIn. AnimatePOIOut animates it out and sets
        /// this back to null.
        /// </summary>
        private MapIconAnimator currentSelectedMapIcon;

        public Action onVideoDone;

        #region Popup Configurations

        /// <summary>
        /// Each item gives a label, an icon name, a button corner and an action that takes the
        /// tapped target. These configurations are shared readonly instances, and ShowPopupMenu
        /// supplies the target each time one is shown.
        /// </summary>
        private readonly PopupSettings<Area> infoAreaPopup = new PopupSettings<Area>()
        {
            new PopupMenuItem<Area>("Info","info",PopupButtonPosition.TopRight, (a) => GameBehaviour.GUIManager.ShowAreaInfo(a)),
        };
        private readonly PopupSettings<Area> harvestAreaPopup = new PopupSettings<Area>()
        {
            new PopupMenuItem<Area>("Info","info",PopupButtonPosition.TopRight,(a) => GameBehaviour.GUIManager.ShowAreaInfo(a)),
            new PopupMenuItem<Area>("Harvest","harvest", PopupButtonPosition.BottomLeft, (a) => GameBehaviour.WWWManager.TransferBaseToPlayer(a.id, false)),
            new PopupMenuItem<Area>("Transfer to Base","deposit", PopupButtonPosition.BottomRight, (a) => GameBehaviour.WWWManager.TransferPlayerToBase(a.id)),
        };
        private readonly PopupSettings<Area> claimAreaPopup = new PopupSettings<Area>()
        {
            new PopupMenuItem<Area>("Info","info",PopupButtonPosition.TopRight, (a) => GameBehaviour.GUIManager.ShowAreaInfo(a)),
            new PopupMenuItem<Area>("Claim","claim",PopupButtonPosition.BottomRight, (a) => GameBehaviour.WWWManager.ClaimArea(a.id))
        };
        private readonly PopupSettings<Area> stopRaidPopup = new PopupSettings<Area>()
        {
            new PopupMenuItem<Area>("Info","info",PopupButtonPosition.TopRight, (a) => GameBehaviour.GUIManager.ShowAreaInfo(a)),
            new PopupMenuItem<Area>("Finish Raid","raid",PopupButtonPosition.BottomRight, (a) => GameBehaviour.WWWManager.EndRaid(a.id))
        };
        /// <summary>
        /// Shown to a player standing in a claimed area that their faction does not own and that is
        /// not already being raided.
        /// </summary>
        private readonly PopupSettings<Area> raidPopup = new PopupSettings<Area>()
        {
            new PopupMenuItem<Area>("Info","info",PopupButtonPosition.TopRight, (a) => GameBehaviour.GUIManager.ShowAreaInfo(a)),
            new PopupMenuItem<Area>("Start Raid","raid",PopupButtonPosition.BottomRight, (a) => 
            {
                // A raid starts unless both resources are zero. An area with 0 coins and 5 energy
                // still starts a raid, while 0 and 0 only shows a notification.
                if (a.coins == 0 && a.energy == 0)
                {
                    GameBehaviour.GUIManager.ShowNotification("No resources to raid in the area.");
                }
                else
                {
                    GameBehaviour.WWWManager.StartRaid(a.id, a.geoLocation);
                }
            })
        };
        /// <summary>
        /// Used when the player stands in their own faction's area while it is being raided, so
        /// Harvest and Block Raid are both offered.
        /// </summary>
        private readonly PopupSettings<Area> infoAreaAndBlockRaidPopup = new PopupSettings<Area>()
        {
            new PopupMenuItem<Area>("Info","info",PopupButtonPosition.TopRight,(a) => GameBehaviour.GUIManager.ShowAreaInfo(a)),
            new PopupMenuItem<Area>("Harvest","harvest", PopupButtonPosition.BottomLeft, (a) => GameBehaviour.WWWManager.TransferBaseToPlayer(a.id, false)),
            new PopupMenuItem<Area>("Block Raid","raid",PopupButtonPosition.BottomRight, (a) => GameBehaviour.WWWManager.BlockRaid(a.id)),
        };
        /// <summary>
        /// No Info button here. This is offered to a player outside their faction's area while it
        /// is under raid.
        /// </summary>
        private readonly PopupSettings<Area> blockRaidPopup = new PopupSettings<Area>()
        {
            new PopupMenuItem<Area>("Block Raid","raid",PopupButtonPosition.BottomRight, (a) => GameBehaviour.WWWManager.BlockRaid(a.id)),
        };
        private readonly PopupSettings<PointOfInterestData> poiInfoPopup = new PopupSettings<PointOfInterestData>()
        {
            new PopupMenuItem<PointOfInterestData>("Info","info",PopupButtonPosition.TopRight,(p) => GameBehaviour.GUIManager.ShowPOIInfo(p)),
        };
        /// <summary>
        /// A bank in an area the player's faction does not own offers only bank info.
        /// </summary>
        private readonly PopupSettings<PointOfInterestData> enemyPOIBankPopup = new PopupSettings<PointOfInterestData>()
        {
            new PopupMenuItem<PointOfInterestData>("Info","info",PopupButtonPosition.TopRight,(p) => GameBehaviour.GUIManager.ShowBankInfo(p)),
        };
        private readonly PopupSettings<PointOfInterestData> poiHarvestPopup = new PopupSettings<PointOfInterestData>()
        {
            new PopupMenuItem<PointOfInterestData>("Info","info",PopupButtonPosition.TopRight,(p) => GameBehaviour.GUIManager.ShowPOIInfo(p)),
            new PopupMenuItem<PointOfInterestData>("Harvest","harvest",PopupButtonPosition.BottomLeft, (p) => GameBehaviour.WWWManager.HarvestPOI(p.areaId, p.id, false)),
        };
        private readonly PopupSettings<PointOfInterestData> enemyPOIPopup = new PopupSettings<PointOfInterestData>()
        {
            new PopupMenuItem<PointOfInterestData>("Info","info",PopupButtonPosition.TopRight,(p) => GameBehaviour.GUIManager.ShowPOIInfo(p)),
        };
        private readonly PopupSettings<PointOfInterestData> poiBankPopup = new PopupSettings<PointOfInterestData>()
        {
            new PopupMenuItem<PointOfInterestData>("Info","info",PopupButtonPosition.TopRight,(p) => GameBehaviour.GUIManager.ShowBankInfo(p)),
            new PopupMenuItem<PointOfInterestData>("Transfer to Bank","deposit",PopupButtonPosition.BottomRight, (p) => {
                GameBehaviour.WWWManager.TransferMoneyPlayerToBank(p.areaId, p.id, false);
            }),
            new PopupMenuItem<PointOfInterestData>("Transfer from Bank","harvest",PopupButtonPosition.BottomLeft, (p) => GameBehaviour.WWWManager.TransferMoneyBankToPlayer(p.areaId, p.id, false)),
        };
        /// <summary>
        /// Drone actions go through Game rather than directly to WWWManager, and they are offered
        /// when the player is outside the owned area.
        /// </summary>
        private readonly PopupSettings<PointOfInterestData> distantPOIPopup = new PopupSettings<PointOfInterestData>()
        {
            new PopupMenuItem<PointOfInterestData>("Info","info",PopupButtonPosition.TopRight,(p) => GameBehaviour.GUIManager.ShowPOIInfo(p)),
            new PopupMenuItem<PointOfInterestData>("Harvest with Drone","harvest",PopupButtonPosition.BottomLeft, (p) => Game.HarvestWithDrone(p)),
        };
        private readonly PopupSettings<PointOfInterestData> distantBankPopup = new PopupSettings<PointOfInterestData>()
        {
            new PopupMenuItem<PointOfInterestData>("Info","info",PopupButtonPosition.TopRight,(p) => GameBehaviour.GUIManager.ShowBankInfo(p)),
            new PopupMenuItem<PointOfInterestData>("Drone to Bank","deposit",PopupButtonPosition.BottomRight, (p) => Game.TransferFromPlayerToBankWithDrone(p)),
            new PopupMenuItem<PointOfInterestData>("Drone from Bank","harvest",PopupButtonPosition.BottomLeft, (p) => Game.TransferFromBankToPlayerWithDrone(p)),
        };
        private readonly PopupSettings<Area> distantAreaPopup = new PopupSettings<Area>()
        {
            new PopupMenuItem<Area>("Info","info",PopupButtonPosition.TopRight,(a) => GameBehaviour.GUIManager.ShowAreaInfo(a)),
            new PopupMenuItem<Area>("Harvest with Drone","harvest",PopupButtonPosition.BottomLeft,(a) => Game.TransferFromAreaToPlayerWithDrone(a)),
        };

        #endregion Popup Configurations

        #region Computed Properties

        /// <summary>
        /// Defaults to false, so GameMode.None and any mode not tested below block map input. Game
        /// mode allows input only while no popup menu, info box or message box is active. Tutorial
        /// mode adds the TutorialManager.AllowMapClicks check in front of the same test. Every read
        /// writes a log line.
        /// </summary>
        public bool ShouldMapReceiveInput
        {
            get
            {
                bool shouldReceiveInput = false;
                if (GameBehaviour.GameManager.GameMode == GameMode.None)
                {
                    shouldReceiveInput = false;
                }
                if (GameBehaviour.GameManager.GameMode == GameMode.Game)
                {
                    shouldReceiveInput = !(popupMenu.gameObject.activeInHierarchy || gameInfoPopupBoxes.gameObject.activeInHierarchy || messageBox.gameObject.activeInHierarchy);
                }
                if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
                {
                    if (!GameBehaviour.TutorialManager.AllowMapClicks)
                    {
                        shouldReceiveInput = false;
                    }
                    else
                    {
                        shouldReceiveInput = !(popupMenu.gameObject.activeInHierarchy || gameInfoPopupBoxes.gameObject.activeInHierarchy || messageBox.gameObject.activeInHierarchy);
                    }
                }
                Console.Log(ConsoleMessageType.Game, GameBehaviour.GameManager.GameMode + " shouldMapReceiveInput " + shouldReceiveInput);
                return shouldReceiveInput;
            }
        }
        public MapIconAnimator CurrentSelectedMapIcon { get { return currentSelectedMapIcon; } }

        public LoadingManager LoadingManager { get; private set; }

        #endregion

        #region Engine Methods

        public void Start()
        {
            // The loading screen starts in between-menus mode here. ShowSignup,
            // ShowFactionSelection, ShowHud and ShowJoinTeamPanel's callers stop it later.
            LoadingManager = new LoadingManager(loadingScreen);
            LoadingManager.StartBetweenMenus();

            // Hiding is split in two steps: AnimateOut plays first, and these callbacks deactivate
            // the object once the out animation finishes. This lets HidePopup only start the
            // animations.
            areaSelector.OnAnimationOutDone = () =>
            {
                areaSelector.gameObject.SetActive(false);
            };

            popupMenu.OnAnimationOutDone = () =>
            {
                popupMenu.gameObject.SetActive(false);
            };

            // Cached once. StartRaidBar and StopRaidBar use it and expect raidBarGameObject to
            // carry a RaidBar.
            raidBar = raidBarGameObject.GetComponent<RaidBar>();

            StartCoroutine(Contacts.LoadContactList());
        }

        private RaidBar raidBar;

        /// <summary>
        /// Seconds gathered toward the next power regeneration tick.
        /// </summary>
        private float guiPowerTimer = 0f;

        /// <summary>
        /// Adds frame time until the interval is reached, then adds one regeneration amount and
        /// resets the timer to zero. The overshoot is dropped: with a 10 s interval, a frame that
        /// brings the timer to 10.3 adds one tick and the 0.3 s is lost. The value is not capped
        /// here, and UpdateHud then refreshes the bars.
        /// </summary>
        public void Update()
        {
            guiPowerTimer += Time.deltaTime;
            if (guiPowerTimer >= GameManager.powerIntervalDuration)
            {
                GameBehaviour.GameManager.PlayerData.power += GameManager.powerRegenerationPerInterval;
                guiPowerTimer = 0f;
                UpdateHud();
            }
        }

        /// <summary>
        /// Starts unfolded, so the first ToggleDepositPopup folds it and deactivates the bank
        /// panel. Later calls alternate.
        /// </summary>
        private bool depositPopupFolded = false;

        public void ToggleDepositPopup()
        {
            Console.Log(ConsoleMessageType.Input, "Deposit popup clicked");
            depositPopupFolded = !depositPopupFolded;
            bankPanel.gameObject.SetActive(!depositPopupFolded);
        }

        /// <summary>
        /// The area is looked up by id in Game.GameGrid, and endAction is handed to the raid bar
        /// unchanged.
        /// </summary>
        public void StartRaidBar(string areaId, RaidData raidData, Action endAction)
        {
            var area = Game.GameGrid[areaId];
            raidBar.Init(area, raidData, endAction);
        }

        public void StopRaidBar()
        {
            raidBar.DeInit(false);
        }

        public void ShowVideoSplashScreen()
        {
            // GameManager.StartLogin is passed as the callback for when the intro video finishes.
            videoManager.PlayIntroVideo(GameBehaviour.GameManager.StartLogin);
        }

        /// <summary>
        /// Hides whatever ShowPanel last showed without touching the back stack, so it expects a
        /// panel to be current.
        /// </summary>
        public void HideCurrentPanel()
        {
            HidePanel(currentScreen);
        }

        public void ShowSignup(string referralCode)
        {
            // The loading overlay stops before the panel appears. The current screen is pushed, so
            // ShowPreviousScreen can return to it.
            GameBehaviour.GUIManager.LoadingManager.StopBetweenMenus();
            ShowPanel(signup, false);
            signup.Init(referralCode, GameManager.PlayerData.Faction);
        }

        public void ShowFactionSelection()
        {
            LoadingManager.StopBetweenMenus();
            ShowPanel(factionSelection , false);
        }

        public void ShowSignIn()
        {
            ShowPanel(signIn , false);
            signIn.Init();
        }

        public void HideHud()
        {
            HidePanel(hud);
        }

        public void ShowLoading()
        {
        }

        /// <summary>
        /// Each bar is set up from the carried amounts, with the UI maximum taken from
        /// Game.settings. The experience bar also gets the nickname, the experience per level and
        /// the current level.
        /// </summary>
        public void ShowHud()
        {
            ShowPanel(hud, false);
            LoadingManager.StopBetweenMenus();
            coinsBar.Init(GameManager.PlayerData.carriedCoins, Game.settings.maxPlayerCoinsInUI);
            energyBar.Init(GameManager.PlayerData.carriedEnergy , Game.settings.maxPlayerEnergyInUI);
            powerBar.Init(GameManager.PlayerData.power , Game.settings.maxPlayerPowerInUI);
            experienceBar.Init(GameManager.PlayerData.nickName , GameManager.PlayerData.experience ,  Game.settings.experiencePerLevel , GameManager. PlayerData.level);
        }

        /// <summary>
        /// The bars show carried coins and energy, as ShowHud initialises them. The log line prints
        /// the totals.
        /// </summary>
        public void UpdateHud()
        {
            coinsBar.UpdateBarValue(GameManager.PlayerData.carriedCoins);
            energyBar.UpdateBarValue(GameManager.PlayerData.carriedEnergy);
            powerBar.UpdateBarValue(GameManager.PlayerData.power);
            Console.Log(ConsoleMessageType.GUI, "Player resources " + GameManager.PlayerData.totalCoins + " " + GameManager.PlayerData.totalEnergy);
            experienceBar.UpdateBarValue(GameManager.PlayerData.nickName , GameManager.PlayerData.experience , Game.settings.experiencePerLevel , GameManager.PlayerData.level);
        }

        /// <summary>
        /// Unlike ShowMessage, this force-hides the loading screen first so the error box is not
        /// covered, and it logs at error level.
        /// </summary>
        public void ShowError(string message , Action<bool> dismissHandler)
        {
            LoadingManager.HideUnconditionally();
            Console.LogError(ConsoleMessageType.Message , message);
            messageBox.gameObject.SetActive(true);
            messageBox.Init(message , dismissHandler);
        }


        /// <summary>
        /// Activates the box before Init, and leaves the loading screen as it is.
        /// </summary>
        public void ShowMessage(string message , Action<bool> dismissHandler)
        {
            Console.Log(ConsoleMessageType.Message, message);
            messageBox.gameObject.SetActive(true);
            messageBox.Init(message , dismissHandler);
        }

        /// <summary>
        /// A non-modal notice. It does not feed into ShouldMapReceiveInput, which checks only the
        /// popup, info boxes and message box.
        /// </summary>
        public void ShowNotification(string message)
        {
            Console.Log(ConsoleMessageType.Message, message);
            messageNotification.Open(message);
        }

        /// <summary>
        /// In tutorial mode the box closes only if TutorialManager allows it, and TutorialManager
        /// is then told of the dismissal. A refused dismissal leaves the box open with no other
        /// effect.
        /// </summary>
        public void HideMessage()
        {
            if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
            {
                if (GameBehaviour.TutorialManager.CanDismissMessage())
                {
                    messageBox.gameObject.SetActive(false);
                    GameBehaviour.TutorialManager.NotifyMessageDismissed();
                }
            }
            else
            {
                messageBox.gameObject.SetActive(false);
            }
        }

        public void ShowJoinTeamPanel(List<TeamData> teams)
        {
            // restartStack is true, so the back history is cleared when another screen is current.
            // ShowPreviousScreen then has nothing to return to from here. If no screen is current,
            // the stack is left as it was.
            ShowPanel(joinTeamPanel, true);
            joinTeamPanel.Init(GameManager.City ,teams, GameManager.PlayerData.Faction);
        }

        public void ShowCreateTeamPanel()
        {
            ShowPanel(createTeamPanel , false);
            createTeamPanel.Init(GameManager.PlayerData.Faction);
        }

        /// <summary>
        /// Goes back one screen. It does nothing when the stack is empty or no screen is current.
        /// </summary>
        public void ShowPreviousScreen()
        {
            UpdateScreenStack();
        }

        public void ShowInviteFriendsPanel()
        {
            // Init runs before the panel is activated, the reverse of the other Show methods.
            inviteFriendsPanel.Init(GameManager.PlayerData.Faction);
            ShowPanel(inviteFriendsPanel);
        }

        public Sprite GetAvatar(string avatarName)
        {
            // List.Find returns null when no avatar sprite has that name.
            return teamAvatars.Find((a) => a.name == avatarName);
        }

        /// <summary>
        /// Both branches first select the tapped map icon. A bank in an owned area offers the full
        /// bank menu when the player is inside, drone transfers when away, and info only when the
        /// area is not owned. Other POIs offer Harvest when the player is inside an area that is
        /// owned or unclaimed, drone harvest when the area is owned but the player is away, and
        /// info otherwise. For example, a POI in an unclaimed area with the player away gets info
        /// only.
        /// </summary>
        public void ShowPOIPopup(PointOfInterestData poi , MapIconAnimator mapAnimator)
        {
            switch (poi.category)
            {
                case PointOfInterestCategory.Bank:
                    GameBehaviour.GUIManager.AnimatePOIIn(mapAnimator);
                    if (GameBehaviour.Game.IsOwnedByPlayerFaction(poi.areaId))
                    {
                        if (GameBehaviour.Game.IsPlayerInArea(poi.areaId))
                        {
                            ShowPopupMenu(poiBankPopup, poi, poi.geoLocation);
                        }
                        else
                        {
                            ShowPopupMenu(distantBankPopup, poi, poi.geoLocation);
                        }
                    }
                    else
                    {
                        ShowPopupMenu(enemyPOIBankPopup, poi, poi.geoLocation);
                    }
                    break;
                case PointOfInterestCategory.Energy:
                case PointOfInterestCategory.Other:
                default:
                    GameBehaviour.GUIManager.AnimatePOIIn(mapAnimator);
                    // Being in the area is required in every case. Ownership or an unclaimed area
                    // only widens which areas allow direct harvest.
                    if ((GameBehaviour.Game.IsOwnedByPlayerFaction(poi.areaId) || !GameBehaviour.Game.GetArea(poi.areaId).Claimed) && GameBehaviour.Game.IsPlayerInArea(poi.areaId))
                    {
                        ShowPopupMenu(poiHarvestPopup , poi , poi.geoLocation);
                    }
                    else if (GameBehaviour.Game.IsOwnedByPlayerFaction(poi.areaId))
                    {
                        ShowPopupMenu(distantPOIPopup, poi, poi.geoLocation);
                    }
                    else
                    {
                        ShowPopupMenu(enemyPOIPopup, poi, poi.geoLocation);
                    }
                    break;
            }

        }

        /// <summary>
        /// The selector gets the icon for the area's owner and is placed at the area's map position
        /// before the menu opens. Inside the area: a foreign or ownerless claimed area gets raid or
        /// stop-raid, an own area gets harvest or harvest-plus-block-raid, and an unclaimed area
        /// gets claim. Outside: an own area under raid gets block raid, an own area otherwise gets
        /// drone harvest, and any other area gets info only.
        /// </summary>
        public void ShowAreaPopup(Area area)
        {
            SetAreaSelectorIcon(area);
            areaSelector.gameObject.SetActive(true);
            areaSelector.transform.localPosition = GameBehaviour.Game.Map[area.geoLocation];
            areaSelector.AnimateIn();
            if (GameBehaviour.Game.IsPlayerInArea(area))
            {
                if(area.Claimed)
                {
                    // A claimed area with no owner faction takes this foreign branch as well.
                    if(area.ownerFaction != GameManager.PlayerData.Faction || !area.ownerFaction.HasValue)
                    {
                        if(!area.raidData.isBeingRaided)
                            ShowPopupMenu(raidPopup , area , area.geoLocation);
                        else
                            ShowPopupMenu(stopRaidPopup, area, area.geoLocation);
                    }
                    else
                    {
                        if (area.raidData.isBeingRaided)
                        {
                            ShowPopupMenu(infoAreaAndBlockRaidPopup, area, area.geoLocation);
                        }
                        else
                        {
                            ShowPopupMenu(harvestAreaPopup, area, area.geoLocation);
                        }
                    }
                }
                else
                {
                    ShowPopupMenu(claimAreaPopup , area , area.geoLocation);
                }
            }
            else
            {
                if (area.Claimed && area.raidData.isBeingRaided && GameBehaviour.Game.IsOwnedByPlayerFaction(area.id))
                {
                    ShowPopupMenu(blockRaidPopup, area, area.geoLocation);
                    
                }
                else if(GameBehaviour.Game.IsOwnedByPlayerFaction(area.id))
                {
                    ShowPopupMenu(distantAreaPopup , area , area.geoLocation);
                }
                else
                {
                    ShowPopupMenu(infoAreaPopup , area , area.geoLocation);
                }
            }
        }

        /// <summary>
        /// A claimed area owned by Human shows humanIcon, and any other claimed owner, including
        /// none, shows evolvedIcon. An unclaimed area shows generalIcon.
        /// </summary>
        private void SetAreaSelectorIcon(Area area)
        {
            if (area.Claimed)
            {
                if (area.ownerFaction == Faction.Human && area.ownerFaction != null)
                {
                    areaSelector.mainIconRenderer.material.mainTexture = humanIcon;
                }
                else
                {
                    areaSelector.mainIconRenderer.material.mainTexture = evolvedIcon;
                }
            }
            else
            {
                areaSelector.mainIconRenderer.material.mainTexture = generalIcon;
            }
        }

        #endregion Engine Methods

        #region Point Of Interest

        /// <summary>
        /// Falls back to the entry for the Other category when the POI's own category has no entry.
        /// It returns null when neither is listed.
        /// </summary>
        public POICategoryData SearchPOICategoryData(PointOfInterestData poiData)
        {
            var data = poiCategoryDatas.Find(categoryData => categoryData.category == poiData.category);
            if (data == null)
            {
                return poiCategoryDatas.Find((categoryData) => categoryData.category == PointOfInterestCategory.Other);
            }
            else
            {
                return data;
            }
        }

        #endregion Point Of Interest

        #region InfoBox

        public void ShowPlayerMessageBox(PlayerData player, Vector3 playerPosition)
        {
            Console.Log(ConsoleMessageType.GUI, "Show message box player information " + player.ID);
            gameInfoPopupBoxes.gameObject.SetActive(true);
            gameInfoPopupBoxes.InitPlayerInformation(player);
            // The player box is placed over the given world position through the map and UI
            // cameras.
            PositionOver3D(gameInfoPopupBoxes.playerBox, playerPosition);
            if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
            {
                GameBehaviour.TutorialManager.NotifyClickedOnPlayer();
            }
        }

        #endregion InfoBox

        #region Chat

        public void ShowChat()
        {
            chatPanel.gameObject.SetActive(true);
        }

        public void ShowNationalChat()
        {
            chatPanel.chatAreaController.ShowNational();
        }

        public void ShowRegionalChat()
        {
            chatPanel.chatAreaController.ShowRegional();
        }

        public void ShowLocalChat()
        {
            chatPanel.chatAreaController.ShowLocal();
        }

        public void SendChatMessage()
        {
            chatPanel.chatAreaController.PublishMessage();
        }

        #endregion Chat

        #region utility

        /// <summary>
        /// In tutorial mode nothing opens unless TutorialManager allows info. Unlike ShowPOIInfo,
        /// this does not reposition the box.
        /// </summary>
        private void ShowBankInfo(PointOfInterestData poiData)
        {
            if(GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
            {
                if (!GameBehaviour.TutorialManager.CanShowInfo())
                {
                    return;
                }
            }

            gameInfoPopupBoxes.gameObject.SetActive(true);
            if (GameBehaviour.Game.BankDetails.ContainsKey(poiData.id))
            {
                Console.Log(ConsoleMessageType.Game, "Showing Bank Info for bank with ID: " + poiData.id);
                gameInfoPopupBoxes.InitBankInformation(poiData , GameBehaviour.Game.BankDetails[poiData.id]);
            }
            else
            {
                // Without stored details, an empty BankDetails with the POI id and no account
                // holders is built, so the info box still opens.
                Console.Log(ConsoleMessageType.Game, "Showing Bank Info, but no informations found for bank with ID: " + poiData.id + ". Creating dummy data");
                var details = new BankDetails();
                details.id = poiData.id;
                details.accountHolders = new List<AccountHolder>();
                gameInfoPopupBoxes.InitBankInformation(poiData , details);
            }
        }

        private void ShowPOIInfo(PointOfInterestData poi)
        {
            if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
            {
                if (!GameBehaviour.TutorialManager.CanShowInfo())
                {
                    return;
                }
            }

            // Positioned before activation, at the Unity position converted from the POI's
            // geolocation.
            PositionOver3D(gameInfoPopupBoxes.poiBox, GameBehaviour.Game.GetUnityPosition(poi.geoLocation));
            gameInfoPopupBoxes.gameObject.SetActive(true);
            gameInfoPopupBoxes.InitPOIInformation(poi);
        }

        private void ShowAreaInfo(Area area)
        {
            if (GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
            {
                if (!GameBehaviour.TutorialManager.CanShowInfo())
                {
                    return;
                }
            }
            Console.Log(ConsoleMessageType.GUI, "Show message box area " + area.id);
            gameInfoPopupBoxes.gameObject.SetActive(true);
            // Areas owned by the player's faction use the own-area layout. Foreign or ownerless
            // areas use the general one.
            if(area.ownerFaction != GameManager.PlayerData.Faction || !area.ownerFaction.HasValue)
            {
                gameInfoPopupBoxes.InitAreaInformation(area);
            }
            else
            {
                gameInfoPopupBoxes.InitYourAreaInformation(area);
            }
        }

        #endregion utility

        #region 2D Panel Stack

        /// <summary>
        /// Pops back one level. Nothing happens if the stack is empty or no screen is current, and
        /// the stack is left as it was. Example: SignIn is current, then ShowSignup pushes SignIn.
        /// Calling this hides Signup, pops SignIn, shows it, and leaves the stack empty.
        /// </summary>
        private void UpdateScreenStack()
        {
            if (screenStack.Count < 1)
            {
                return;
            }
            else
            {
                if (currentScreen != null)
                {
                    Console.Log(ConsoleMessageType.GUI, "removing " + currentScreen.name);
                    // HidePanel clears currentScreen, which is why it is reassigned to the popped
                    // screen just below.
                    HidePanel(currentScreen);
                    GameObject previousScreen = screenStack.Pop();
                    previousScreen.gameObject.SetActive(true);
                    currentScreen = previousScreen;
                    Console.Log(ConsoleMessageType.GUI, "show " + currentScreen.name);
                    Console.Log(ConsoleMessageType.GUI, "current stack size" + screenStack.Count);
                }
            }
        }

        #endregion 2D Panel Stack

        #region 2D Popup Menu

        /// <summary>
        /// Buttons from any earlier menu are cleared before Init builds the new ones from settings
        /// for this target and location.
        /// </summary>
        private void ShowPopupMenu<T>(PopupSettings<T> settings , T target , GeoLocation location)
        {
            popupMenu.gameObject.SetActive(true);
            popupMenu.CleanChildren();
            popupMenu.Init(settings, target, location);
        }

        #endregion

        #region 2D Panel Activation

        /// <summary>
        /// Showing the screen that is already current returns early and leaves the stack alone.
        /// Otherwise the current screen is pushed, or the whole stack is cleared when restartStack
        /// is true, and then hidden. Example: with SignIn current, ShowPanel(signup) pushes SignIn,
        /// giving size 1. ShowPanel(joinTeamPanel, true) then clears it, giving size 0.
        /// </summary>
        private void ShowPanel(GameObject screen, bool restartStack = false)
        {
            Console.Log(ConsoleMessageType.GUI, "show " + screen.name);

            if (currentScreen == screen)
            {
                return;
            }

            if (currentScreen != null)
            {
                if (restartStack)
                {
                    screenStack.Clear();
                }
                else
                {
                    screenStack.Push(currentScreen);
                }

                HidePanel(currentScreen);
            }

            screen.gameObject.SetActive(true);
            currentScreen = screen;
            Console.Log(ConsoleMessageType.GUI, "current stack size" + screenStack.Count);
        }

        /// <summary>
        /// Clears currentScreen whatever screen is passed, even one that is not current.
        /// </summary>
        private void HidePanel(GameObject screen)
        {
            Console.Log(ConsoleMessageType.GUI, "hide " + screen.name);

            screen.gameObject.SetActive(false);
            currentScreen = null;
        }

        /// <summary>
        /// The overloads taking a MonoBehaviour forward its GameObject, so the screen stack stores
        /// GameObjects only.
        /// </summary>
        private void HidePanel(MonoBehaviour screen)
        {
            HidePanel(screen.gameObject);
        }

        private void ShowPanel(MonoBehaviour screen, bool restartStack = false)
        {
            ShowPanel(screen.gameObject, restartStack);
        }

        #endregion 2D Panel Activation

        #region 3D Panel Activation

        public void AnimatePOIOut()
        {
            // The field is cleared right away while the icon's out animation plays.
            if (currentSelectedMapIcon != null)
            {
                currentSelectedMapIcon.AnimateOut();
                currentSelectedMapIcon = null;
            }
        }

        /// <summary>
        /// Only one map icon is selected at a time. The previous one animates out before the new
        /// one animates in, unless it is the same icon.
        /// </summary>
        public void AnimatePOIIn(MapIconAnimator poi)
        {
            if (currentSelectedMapIcon != poi) AnimatePOIOut();
            currentSelectedMapIcon = poi;
            poi.AnimateIn();
        }

        /// <summary>
        /// In tutorial mode the popup closes only if TutorialManager allows it, and then notifies
        /// it. Outside the tutorial it always closes.
        /// </summary>
        public void HidePopupIfPossible()
        {
            if(GameBehaviour.GameManager.GameMode == GameMode.Tutorial)
            {
                if (GameBehaviour.TutorialManager.CanDismissDialog())
                {
                    HidePopup();
                    GameBehaviour.TutorialManager.NotifyDialogDismissed();
                }
            }
            else
            {
                HidePopup();
            }
        }

        /// <summary>
        /// Only starts the out animations. The callbacks set in Start deactivate the popup menu and
        /// area selector when they finish. The selector is animated out only if it is active.
        /// </summary>
        public void HidePopup()
        {
            Console.Log(ConsoleMessageType.GUI, "Popup Menu has been dismiss after execution of his action.");
            popupMenu.Dismiss();
            AnimatePOIOut();

            if (areaSelector.gameObject.activeInHierarchy)
            {
                areaSelector.AnimateOut();
            }
        }

        #endregion

        #region Popup Icons

        public Sprite GetPopupSprite(string iconName)
        {
            // Enumerable.First throws InvalidOperationException when no sprite has the given name,
            // unlike GetAvatar, which returns null.
            return popupIcons.First(icon => icon.name == iconName);
        }

        #endregion Popup Icons

        #region 3D To 2D Mapping Utilities

        /// <summary>
        /// Moves the component's parent, not the component itself. NGUI's OverlayPosition maps the
        /// world position through mapCamera into uiCamera space.
        /// </summary>
        public void PositionOver3D(Component uiComponent, Vector3 worldPosition)
        {
            NGUIMath.OverlayPosition(uiComponent.transform.parent, worldPosition, mapCamera, uiCamera);
        }

        #endregion 3D To 2D Mapping Utilities

        /// <summary>
        /// Shows the between-menus loading screen, switches both RunMode and GameMode to Game, and
        /// then asks WWWManager to fetch player data and start the game. The invite panel is not
        /// hidden here.
        /// </summary>
        public void CloseInvitePanel()
        {
            LoadingManager.StartBetweenMenus();
            GameManager.RunMode = RunMode.Game;
            GameManager.GameMode = GameMode.Game;
            WWWManager.GetPlayerDataAndStartGame();
        }
    }
}
