// The start: builds the game's scenes (Menu, Debug, Main) from the real classes, as the scene files
// would hold them. Widgets a component needs and the scene does not set here are filled with fresh
// child objects; art is a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DrasaNia;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Builds the three scenes in code; Register hands the builders to the engine, which runs one
	/// each time its scene loads.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// The order here is the order of gui.popupIcons; each name gets its own blank sprite.
		/// </summary>
		private static readonly string[] PopupIconNames = { "info", "harvest", "harvest_drone", "deposit", "deposit_drone", "raid", "stop_raid", "claim", "conquer", "build", "upgrade" };

		/// <summary>
		/// Fields holding objects that are only cloned: they get prefabs, not scene objects.
		/// </summary>
		private static readonly string[] PrefabFields = { "pointerForOtherPlayers", "droneForOtherPlayers" };

		/// <summary>
		/// Must run before any scene loads; the Player constructor does this. Only the Main builder
		/// needs options, which the lambda captures for the server address.
		/// </summary>
		public static void Register(Options options)
		{
			Engine.RegisterScene(GameManager.MenuSceneFile, BuildMenu);
			Engine.RegisterScene(GameManager.DebugSceneFile, BuildDebug);
			Engine.RegisterScene(GameManager.MainSceneFile, () => BuildMain(options));
		}

		private static void BuildMenu()
		{
			var root = new GameObject("Menu");
			var menu = root.AddComponent<MainMenuManager>();
			Fill(menu);
			// StopMenuVideo is added while the video object is still active, and the object is
			// switched off afterwards.
			menu.video.gameObject.AddComponent<StopMenuVideo>();
			menu.video.gameObject.SetActive(false);
			menu.loadingWindow.SetActive(false);
			Fill(Add<RotatingPlayer>(root, "Player"));
		}

		private static void BuildDebug()
		{
			var root = new GameObject("Debug");
			Fill(Add<DebugScreen>(root, "DebugScreen"));
			var test = Add<TestVideo>(root, "TestVideo");
			Fill(test);
			test.ctrl1.gameObject.SetActive(false);
			test.ctrl2.gameObject.SetActive(false);
		}

		/// <summary>
		/// Assignments come before each Fill, because Fill only fills fields that are still unset.
		/// For example, mapIconRoot and mapCamera are set on game before Fill(game), so no fresh
		/// objects replace them.
		/// </summary>
		private static void BuildMain(Options options)
		{
			var managersObject = new GameObject("Managers");
			var managers = managersObject.AddComponent<DrasaNia.Managers>();
			managers.guiManager = Add<GUIManager>(managersObject, "GUIManager");
			managers.gameManager = Add<GameManager>(managersObject, "GameManager");
			managers.wwwManager = Add<WWWManager>(managersObject, "WWWManager");
			managers.game = Add<Game>(managersObject, "Game");
			managers.tutorialManager = Add<TutorialManager>(managersObject, "TutorialManager");
			managers.pubnubManager = Add<PubnubManager>(managersObject, "PubnubManager");
			managers.audioManager = Add<AudioManager>(managersObject, "AudioManager");

			var server = options.Server.TrimEnd('/') + "/";
			managers.wwwManager.server = server;
			managers.wwwManager.buildingTileUrl = server + "osm/buildings/{0}/{1}/{2}.json";
			managers.pubnubManager.origin = new Uri(server).Authority;

			// Map navigation: the camera looks down at its child on the ground.
			var mapObject = new GameObject("Map");
			var mapNav = mapObject.AddComponent<MapNav>();
			mapObject.AddComponent<GeoToUnityMap>();
			var camera = new GameObject("MapCamera", typeof(Camera), typeof(UICamera));
			// The LookAt child sits cameraHeight below the camera, on the ground it looks down at.
			Child(camera, "LookAt").transform.localPosition = new Vector3(0, -mapNav.cameraHeight, 0);
			mapNav.cam = camera.transform;

			var gui = managers.guiManager;
			gui.humanFactionColor = new Color(0.2f, 0.5f, 1f);
			gui.evolvedFactionColor = new Color(0.9f, 0.3f, 0.1f);
			gui.popupIcons = PopupIconNames.Select(n => (Sprite)Art(typeof(Sprite), n)).ToList();
			// Range(1, 4) yields 1 to 4, so the avatars are avatar_1 to avatar_4.
			gui.teamAvatars = Enumerable.Range(1, 4).Select(i => (Sprite)Art(typeof(Sprite), "avatar_" + i)).ToList();
			// There is one entry per category, in the enum's declared order.
			gui.poiCategoryDatas = Enum.GetValues(typeof(PointOfInterestCategory)).Cast<PointOfInterestCategory>()
				.Select(c => new POICategoryData { name = c.ToString(), category = c, icon = (Sprite)Art(typeof(Sprite), "poi_" + c.ToDataString()) }).ToList();
			gui.mapCamera = camera.GetComponent<Camera>();
			// The objects used below (factionSelection, raidBarGameObject, chatPanel and the
			// others) are the children Fill creates here.
			Fill(gui);
			Fill(gui.factionSelection.AddComponent<FactionSelectionPanel>());
			var raidBar = gui.raidBarGameObject.AddComponent<RaidBar>();
			raidBar.maxBarWidth = 300;
			Fill(raidBar);
			gui.popupMenu.popupBasePanel.AddComponent<UIWidget>();
			// These are re-parented under hud, keeping their local position, so they appear and
			// hide along with it.
			foreach (var bar in new Component[] { gui.coinsBar, gui.energyBar, gui.powerBar, gui.experienceBar, gui.depositPopup })
			{
				bar.transform.SetParent(gui.hud.transform, false);
			}
			gui.bankPanel.transform.SetParent(gui.depositPopup.transform, false);
			gui.chatPanel.foldButton.AddComponent<UI2DSprite>();
			var drag = gui.chatPanel.foldButton.AddComponent<DragButton>();
			drag.chatController = gui.chatPanel.chatAreaController;
			drag.speed = 2000;
			drag.from = Child(gui.chatPanel.gameObject, "ChatShut").transform;
			drag.to = Child(gui.chatPanel.gameObject, "ChatOpen").transform;
			drag.to.localPosition = new Vector3(-600, 0, 0);
			Fill(drag);
			gui.videoManager.introVideo.gameObject.AddComponent<StopVideo>();
			gui.messageNotification.gameObject.AddComponent<UILabel>();
			gui.messageNotification.gameObject.AddComponent<Collider2D>();
			gui.messageNotification.gameObject.AddComponent<TweenAlpha>();
			foreach (var panel in new Component[] { gui.signup, gui.joinTeamPanel, gui.createTeamPanel, gui.inviteFriendsPanel })
			{
				Fill(panel.gameObject.AddComponent<FactionLookSetter>());
			}
			Fill(Add<FactionColorSwitch>(gui.hud, "FactionColor"));
			Fill(Add<FactionTextureSwitch>(gui.hud, "FactionTexture"));
			gui.popupMenu.gameObject.AddComponent<P42_SetIngameMenuPhase>();
			Child(gui.popupMenu.gameObject, "Dismiss").AddComponent<DisableOnClick>();
			Add<SwallowOnClick>(gui.popupMenu.popupBasePanel, "Swallow");
			Add<DisableGameInfoPopupBoxes>(gui.gameInfoPopupBoxes.gameObject, "Dismiss").gameInfoPopupBoxes = gui.gameInfoPopupBoxes;
			Add<TutorialButton>(gui.messageBox.gameObject, "TutorialButton");
			// These panels are switched off only after every component above has been added, so
			// the scene starts with them hidden.
			foreach (var panel in new[] { gui.factionSelection, gui.inviteFriendsPanel.gameObject, gui.joinTeamPanel.gameObject, gui.messageBox.gameObject,
				gui.signIn.gameObject, gui.signup.gameObject, gui.splashScreen.gameObject, gui.createTeamPanel.gameObject, gui.hud,
				gui.debugPanel, gui.popupMenu.gameObject, gui.gameInfoPopupBoxes.gameObject, gui.raidBarGameObject,
				gui.areaSelector.gameObject, gui.videoManager.introVideo.gameObject })
			{
				panel.SetActive(false);
			}

			var game = managers.game;
			game.mapIconRoot = gui.mapIconRoot;
			game.mapCamera = camera.GetComponent<UICamera>();
			// Prefabs follow the enum order, so the index of each prefab equals its category's
			// value, which Game relies on for SecretPoi.
			game.pointOfInterestPrefabs = Enum.GetValues(typeof(PointOfInterestCategory)).Cast<PointOfInterestCategory>().Select(PoiPrefab).ToList();
			Fill(game);
			game.gridOverlay.gameObject.AddComponent<MeshFilter>();
			game.gridOverlay.gameObject.AddComponent<MeshRenderer>();
			// The local drone starts hidden.
			game.localDrone.gameObject.SetActive(false);
			mapNav.user = game.localPlayerIcon.transform;
			managers.tutorialManager.playerRoot = game.localPlayerIcon.gameObject;
			Fill(managers.tutorialManager);

			var gameManager = managers.gameManager;
			gameManager.mapNav = mapNav;
			gameManager.debugSettings.pretendToBeInAnyArea = false;
			Fill(gameManager);

			// Tile heights are in metres; the map's unit is 100 m (GeoToUnityMap).
			var buildings = Add<MeshBuildingGenerator>(managersObject, "Buildings");
			// For example, a building 30 m tall becomes 0.3 map units.
			buildings.heightScale = 0.01f;
			Fill(buildings);
			Add<TestPolyData>(managersObject, "TestPolyData");
			var screenshot = Add<ScreenShotTaker>(managersObject, "ScreenShotTaker");
			screenshot.baseName = "screenshot";
			screenshot.keyCode = KeyCode.F12;
			screenshot.superSize = 1;
			var loader = Add<SceneLoader>(managersObject, "SceneLoader");
			loader.sceneLockPrefab = Prefab("SceneLock").AddComponent<SceneLoadLock>();
		}

		private static PointOfInterest PoiPrefab(PointOfInterestCategory category)
		{
			// The POI lives on a prefab and is never placed in the scene; Fill puts its missing
			// parts under that prefab.
			var poi = Prefab("POI_" + category).AddComponent<PointOfInterest>();
			poi.category = category;
			Fill(poi);
			// Only the shared icon that stands in for a tapped POI animates (Game.ShowAnimatedPoi).
			if (category == PointOfInterestCategory.SecretPoi)
			{
				var animator = poi.gameObject.AddComponent<MapIconAnimator>();
				animator.animationTime = 0.5f;
				animator.objectsToAnimate.Add(poi.colorSwapper);
				animator.mainIconRenderer = poi.IconRenderer;
			}
			return poi;
		}

		#region Scene building helpers

		/// <summary>
		/// A static cache keyed "Type/name", e.g. "Sprite/info", so the same asset comes back
		/// across scene loads.
		/// </summary>
		private static readonly Dictionary<string, UnityEngine.Object> art = new Dictionary<string, UnityEngine.Object>();

		/// <summary>
		/// Blank placeholder art, one asset a name, shared by every scene load as the engine's assets
		/// are.
		/// </summary>
		public static UnityEngine.Object Art(System.Type type, string name)
		{
			UnityEngine.Object asset;
			if (!art.TryGetValue(type.Name + "/" + name, out asset))
			{
				// Sprites and materials get their own kinds of asset; every other type gets a 1x1
				// Texture2D.
				asset = type == typeof(Sprite) ? new Sprite(name) : type == typeof(Material) ? (UnityEngine.Object)new Material { name = name } : new Texture2D(1, 1) { name = name };
				art[type.Name + "/" + name] = asset;
			}
			return asset;
		}

		public static GameObject Child(GameObject parent, string name)
		{
			var child = new GameObject(name);
			// With worldPositionStays false, the child starts at its parent's position with zero
			// local offset.
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		public static T Add<T>(GameObject parent, string name) where T : Component
		{
			return Child(parent, name).AddComponent<T>();
		}

		private static GameObject Prefab(string name)
		{
			var prefab = new GameObject(name);
			prefab.MarkAsPrefab();
			return prefab;
		}

		/// <summary>
		/// Gives each unset object field of the component what a scene would hold: a child object
		/// with that component (filled in turn), a prefab for "...Prefab" fields, blank art.
		/// </summary>
		public static void Fill(Component component, int depth = 0)
		{
			// Skips fields that are already set, fields that are not engine objects, and
			// everything deeper than six levels of nesting, so component types that refer to each
			// other do not recurse without end.
			foreach (var field in Engine.SerializedFields(component.GetType()))
			{
				var type = field.FieldType;
				var value = field.GetValue(component) as UnityEngine.Object;
				if (value != null || !typeof(UnityEngine.Object).IsAssignableFrom(type) || depth > 6)
				{
					continue;
				}
				var name = field.Name;
				if (type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type) || type == typeof(Material))
				{
					field.SetValue(component, Art(type, name));
				}
				else if (type == typeof(GameObject))
				{
					// A GameObject field whose name ends in "Prefab" (e.g. "iconPrefab") gets a
					// parentless prefab; any other gets a child of the component's object.
					field.SetValue(component, name.EndsWith("Prefab") ? Prefab(name) : Child(component.gameObject, name));
				}
				else if (type == typeof(Transform))
				{
					field.SetValue(component, Child(component.gameObject, name).transform);
				}
				else if (typeof(Component).IsAssignableFrom(type))
				{
					// Besides the name endings, fields listed in PrefabFields also get prefabs.
					bool prefab = name.EndsWith("Prefab") || name.EndsWith("PrefabLeft") || name.EndsWith("PrefabRight") || PrefabFields.Contains(name);
					var holder = prefab ? Prefab(name) : Child(component.gameObject, name);
					// Renderer is a base type that cannot be added itself, so a field typed
					// Renderer gets a MeshRenderer.
					var added = holder.AddComponent(type == typeof(Renderer) ? typeof(MeshRenderer) : type);
					field.SetValue(component, added);
					Extras(added);
					Fill(added, depth + 1);
				}
			}
		}

		/// <summary>
		/// Components that the scripts expect to find beside another one on the same object.
		/// </summary>
		private static void Extras(Component added)
		{
			// Each check stands alone, so one component could get the extras of several checks.
			if (added is SetVertexColors)
			{
				added.gameObject.AddComponent<MeshFilter>();
			}
			if (added is ContactItem || added is TeamItem)
			{
				added.gameObject.AddComponent<UI2DSprite>();
			}
			if (added is PopupButton)
			{
				Add<TweenColor>(added.gameObject, "Tint");
			}
			if (added is UITable)
			{
				added.gameObject.AddComponent<UIPanel>();
				added.gameObject.AddComponent<UIScrollView>();
				added.gameObject.AddComponent<UIDragScrollView>();
			}
			// The animator gets an "Icon" child whose vertex colours it animates.
			if (added is MapIconAnimator)
			{
				var colors = Add<SetVertexColors>(added.gameObject, "Icon");
				colors.gameObject.AddComponent<MeshFilter>();
				((MapIconAnimator)added).objectsToAnimate.Add(colors);
			}
		}

		#endregion
	}
}
