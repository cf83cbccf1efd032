// The start's player: does the engine player's part (settings, first scene, frames) and turns typed
// commands into the player's taps. Program runs it in real time; the tests run its frames directly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DrasaNia;
using Facebook.Unity;
using Gamelogic;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Command-line settings for the start; each field keeps its default unless Parse sees the
	/// matching flag, and the Player constructor and Scenes.BuildMain read them.
	/// </summary>
	public class Options
	{
		public string Server = "http://127.0.0.1:3000/";
		public float Longitude = 4.8900f;
		public float Lattitude = 52.3700f;
		public string PrefsFile = "example.prefs";
		public string FirstScene = GameManager.MenuSceneFile;
		public string FacebookEmail;
		public bool FacebookAccount;
		public string ContactsFile;
		public string Script;
		public bool Quiet;

		/// <summary>
		/// --server URL --location LON,LAT --prefs FILE --scene NAME --facebook EMAIL ("-": an
		/// account without email) --contacts FILE --script FILE --quiet
		/// </summary>
		public static Options Parse(string[] args)
		{
			var options = new Options();
			for (int i = 0; i < args.Length; i++)
			{
				// The next argument is the flag's value, or "" when the flag is last; each flag
				// that takes a value then steps i past it, so "--server URL --quiet" reads as two
				// options.
				var value = i + 1 < args.Length ? args[i + 1] : "";
				switch (args[i])
				{
					case "--server": options.Server = value; i++; break;
					case "--location":
						// The value must hold longitude then latitude split by a comma, e.g.
						// "4.89,52.37"; invariant culture makes the dot the decimal mark whatever
						// the machine's locale.
						var parts = value.Split(',');
						options.Longitude = float.Parse(parts[0], CultureInfo.InvariantCulture);
						options.Lattitude = float.Parse(parts[1], CultureInfo.InvariantCulture);
						i++;
						break;
					case "--prefs": options.PrefsFile = value; i++; break;
					case "--scene": options.FirstScene = value; i++; break;
					// "--facebook -" still sets up an account but leaves its email null.
					case "--facebook": options.FacebookAccount = true; options.FacebookEmail = value == "-" ? null : value; i++; break;
					case "--contacts": options.ContactsFile = value; i++; break;
					case "--script": options.Script = value; i++; break;
					case "--quiet": options.Quiet = true; break;
					// An unknown flag stops parsing with an exception rather than being skipped.
					default: throw new ArgumentException("Unknown option " + args[i]);
				}
			}
			return options;
		}
	}

	/// <summary>
	/// Sets up the engine from Options, then drives it: Start loads the first scene, Frame advances
	/// it, and Run turns one command line into engine calls and text output.
	/// </summary>
	public class Player
	{
		/// <summary>
		/// How far (in map units) a tap reaches an icon.
		/// </summary>
		public const float TapRadius = 0.2f;

		private readonly Options options;

		/// <summary>
		/// The steps run in this order: Engine.Reset clears whatever an earlier player left behind
		/// before prefs, device location, Facebook account, contacts and log silence are set.
		/// Scenes are registered last, with these options, so the Main scene's builder can read the
		/// server.
		/// </summary>
		public Player(Options options)
		{
			this.options = options;
			Engine.Reset();
			PlayerPrefs.FilePath = options.PrefsFile;
			Input.location.SetDeviceLocation(options.Longitude, options.Lattitude);
			// The account is cleared before the optional one is set, so no account carries over
			// from an earlier player in the same process.
			FB.ClearAccount();
			if (options.FacebookAccount)
			{
				FB.SetAccount("Player", options.FacebookEmail);
			}
			Contacts.FilePath = options.ContactsFile;
			Debug.Silent = options.Quiet;
			Scenes.Register(options);
		}

		public void Start()
		{
			// Call once, after the constructor: the scene must be registered by Scenes.Register
			// before it can load.
			Engine.LoadScene(options.FirstScene);
		}

		/// <summary>
		/// The caller owns the clock; Program caps dt at 0.1 s and the tests pass their own.
		/// </summary>
		public void Frame(float dt)
		{
			Engine.Tick(dt);
		}

		/// <summary>
		/// Runs one command line and returns what it shows. "wait" is left to the caller, which owns
		/// the clock.
		/// </summary>
		public string Run(string line)
		{
			// Splits into at most three words: the command, its first argument and the untouched
			// rest. For example, "type Panel.input hello world" keeps "hello world" whole as
			// words[2].
			var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with "#" are comments and show nothing.
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				return "";
			}
			// Only the unknown-command message uses rest.
			var rest = line.Trim().Substring(words[0].Length).Trim();
			switch (words[0])
			{
				case "call": return Call(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
				// A missing required word throws IndexOutOfRangeException here; Program catches it
				// and prints "Command failed".
				case "type": return Type(words[1], words.Length > 2 ? words[2] : "");
				case "tap": return Tap(Float(words[1]), Float(words[2]));
				// The key name is matched against KeyCode without regard to case.
				case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); return "";
				case "gps": Input.location.SetDeviceLocation(Float(words[1]), Float(words[2])); return "";
				// Pausing and then unpausing plays the app going to the background and coming
				// back.
				case "resume": Engine.SendApplicationPause(true); Engine.SendApplicationPause(false); return "";
				case "screen": return Screen();
				case "map": return Map();
				default: return "Unknown command: " + rest;
			}
		}

		private static float Float(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The active components of that type; "Type:text" picks the one whose object or labels
		/// show that text (a button among several); "_" in the text stands for a space.
		/// </summary>
		public static List<Component> Find(string selector)
		{
			// "_" becomes a space before the split, so "UIButton:Sign_in" gives the type name
			// "UIButton" and the text "Sign in". The type name must match the runtime class's
			// short name exactly; the text is compared ignoring case.
			var parts = selector.Replace('_', ' ').Split(new[] { ':' }, 2);
			var found = UnityEngine.Object.FindObjectsOfType<Component>().Where(c => c.GetType().Name == parts[0]).ToList();
			if (parts.Length > 1)
			{
				// A component matches if its object's name or any UILabel below it shows the text.
				found = found.Where(c => c.name.Equals(parts[1], StringComparison.OrdinalIgnoreCase)
					|| c.GetComponentsInChildren<UILabel>().Any(l => l.text.Equals(parts[1].Replace('_', ' '), StringComparison.OrdinalIgnoreCase))).ToList();
			}
			return found;
		}

		private string Call(string selector, string arguments)
		{
			// When several components match, the first one FindObjectsOfType returns is used.
			var target = Find(selector).FirstOrDefault();
			if (target == null)
			{
				return "No active " + selector;
			}
			// The first word is the method name and the rest are its arguments. Arguments split on
			// spaces, so none can contain a space; write "" for an empty string.
			var parts = arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var args = parts.Skip(1).ToArray();
			// Of the public, non-generic instance methods with that name that take at least as
			// many parameters as were given, the one with the fewest wins. For example, with
			// Foo(int) and Foo(int, string) and one argument, Foo(int) is called.
			var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.Where(m => parts.Length > 0 && m.Name == parts[0] && m.GetParameters().Length >= args.Length && !m.IsGenericMethod)
				.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			if (method == null)
			{
				return "No method " + arguments + " on " + selector;
			}
			// Parameters past the given arguments get default values: 0 or false for value types
			// and null otherwise. For example, Foo(int, string) called with "3" receives (3,
			// null).
			var values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
			var result = Engine.Call(target, method.Name, values);
			// A method that returns an IEnumerator is run as a coroutine on the target, as the
			// engine does for coroutine methods.
			var routine = result as System.Collections.IEnumerator;
			if (routine != null)
			{
				((MonoBehaviour)target).StartCoroutine(routine);
			}
			return "";
		}

		private static object Convert(string text, System.Type type)
		{
			// The two-character text "" stands for an empty string, which the space split could
			// not otherwise carry.
			if (text == "\"\"")
			{
				return "";
			}
			// Enum values parse ignoring case; everything else goes through ChangeType with the
			// invariant culture, so "0.5" becomes a float of one half.
			if (type.IsEnum)
			{
				return Enum.Parse(type, text, true);
			}
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Types the text into the input field as a player would, through the field's character check.
		/// </summary>
		private string Type(string target, string text)
		{
			// The target has the form "Selector.field": the component, then a public field on it
			// that holds a UIInput. A target without a dot throws at parts[1].
			var parts = target.Split('.');
			var component = Find(parts[0]).FirstOrDefault();
			var field = component == null ? null : component.GetType().GetField(parts[1]);
			var input = field == null ? null : field.GetValue(component) as UIInput;
			if (input == null)
			{
				return "No input " + target;
			}
			var typed = new StringBuilder();
			foreach (var c in text)
			{
				// onValidate gets the text typed so far, the insert position (always the end) and
				// the character; returning '\0' rejects it. For example, a digits-only check turns
				// "a1b2" into "12".
				var accepted = input.onValidate == null ? c : input.onValidate(typed.ToString(), typed.Length, c);
				if (accepted != '\0')
				{
					typed.Append(accepted);
				}
			}
			// The value is assigned once, after every character has been checked.
			input.value = typed.ToString();
			return "";
		}

		/// <summary>
		/// A touch on the map: the nearest clickable icon there gets the click, else the area grid.
		/// </summary>
		private string Tap(float longitude, float lattitude)
		{
			var game = DrasaNia.Managers.Game;
			// The geo position is turned into a map point through the game's map, and icons are
			// compared with it on the X/Z ground plane.
			var point = game.Map[new GeoLocation(longitude, lattitude)];
			// Only points of interest and player icons can take the tap. Among those closer than
			// TapRadius the nearest wins; for example, icons 0.1 and 0.15 away give the first, and
			// one 0.25 away gives none.
			var icon = UnityEngine.Object.FindObjectsOfType<GameBehaviour>()
				.Where(b => b is PointOfInterest || b is PlayerGameIcon)
				.Select(b => new { b, distance = (b.transform.position.To2DXZ() - point.To2DXZ()).magnitude })
				.Where(x => x.distance < TapRadius).OrderBy(x => x.distance).Select(x => x.b).FirstOrDefault();
			// This is set before OnClick because MeshGridOverlay.OnClick reads lastWorldPosition
			// to find the area under the tap.
			UICamera.lastWorldPosition = point;
			var target = icon != null ? (Component)icon : game.gridOverlay;
			Engine.Call(target, "OnClick");
			return "tapped " + target.name;
		}

		/// <summary>
		/// GUIManager fields that Screen never lists as panels, however active they are.
		/// </summary>
		private static readonly string[] AlwaysShown = { "messageNotification", "videoManager", "mapIconRoot", "mapGrid", "uiCamera" };

		/// <summary>
		/// The active panels and what their labels show (a fully transparent label shows nothing).
		/// </summary>
		public string Screen()
		{
			// First lists the active panels among GUIManager's fields that sit directly under it,
			// then each video's state, every label with text that is not fully transparent, and
			// every input holding a value. Each gets one line, and the trailing newline is
			// trimmed.
			var text = new StringBuilder();
			var gui = UnityEngine.Object.FindObjectOfType<GUIManager>();
			// Without a GUIManager the panel list is empty, but videos, labels and inputs are
			// still listed.
			foreach (var field in gui == null ? new FieldInfo[0] : typeof(GUIManager).GetFields())
			{
				var value = field.GetValue(gui);
				var go = value is GameObject ? (GameObject)value : value is Component ? ((Component)value).gameObject : null;
				if (go != null && go.activeInHierarchy && go.transform.parent == gui.transform && !AlwaysShown.Contains(field.Name))
				{
					text.AppendLine("[" + field.Name + "]");
				}
			}
			foreach (var video in UnityEngine.Object.FindObjectsOfType<MediaPlayerCtrl>())
			{
				text.AppendLine("[video " + video.name + " " + video.GetCurrentState() + "]");
			}
			foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.text.Length > 0 && l.alpha > 0))
			{
				// Newlines inside a label become " | ", so each label stays on one output line.
				text.AppendLine(Path(label.transform) + ": " + label.text.Replace("\n", " | "));
			}
			foreach (var input in UnityEngine.Object.FindObjectsOfType<UIInput>().Where(i => i.value.Length > 0))
			{
				text.AppendLine(Path(input.transform) + " = " + input.value);
			}
			return text.ToString().TrimEnd();
		}

		/// <summary>
		/// Builds the slash path up to, but not including, the root object. For
		/// Managers/GUIManager/hud/label the result is "GUIManager/hud/label"; a root object or its
		/// direct child gives just its own name.
		/// </summary>
		private static string Path(Transform t)
		{
			return t.parent == null || t.parent.parent == null ? t.name : Path(t.parent) + "/" + t.name;
		}

		/// <summary>
		/// Areas (claimed ones in full), POIs, players, drones and buildings.
		/// </summary>
		public string Map()
		{
			// The GameManager is read further down only after a Game was found; the player line
			// comes first, and the rest appears only once the grid exists and the game has
			// started.
			var game = UnityEngine.Object.FindObjectOfType<Game>();
			var gameManager = UnityEngine.Object.FindObjectOfType<GameManager>();
			var text = new StringBuilder();
			if (game == null)
			{
				return "no map in scene " + Engine.LoadedLevel;
			}
			var me = gameManager.GetPlayerGeoLocation();
			// F5 prints coordinates with five decimals, e.g. 4.89000.
			text.AppendLine(string.Format(CultureInfo.InvariantCulture, "player at {0:F5} {1:F5} mode {2}", me.Longitude, me.Lattitude, gameManager.GameMode));
			if (game.GameGrid == null || !game.GameStarted)
			{
				return text.ToString().TrimEnd();
			}
			var areas = game.GameGrid.Areas.ToList();
			text.AppendLine("areas " + areas.Count + ", claimed " + areas.Count(a => a.Claimed));
			foreach (var area in areas)
			{
				// The count line covers every area, but only claimed areas or areas under raid get
				// a line of their own.
				if (area.Claimed || area.raidData.isBeingRaided)
				{
					text.AppendLine(string.Format(CultureInfo.InvariantCulture, "area {0} at {1:F5} {2:F5} owner {3} {4} coins {5} energy {6}{7}{8}", area.id, area.geoLocation.Longitude, area.geoLocation.Lattitude,
						area.ownerNickName, area.ownerFaction, area.coins, area.energy, area.raidData.isBeingRaided ? " raided" : "", game.IsPlayerInArea(area) ? " (here)" : ""));
				}
			}
			// POIs from every area are listed; an area whose list is null adds none.
			foreach (var poi in areas.SelectMany(a => a.PointsOfInterest ?? new List<PointOfInterestData>()))
			{
				text.AppendLine(string.Format(CultureInfo.InvariantCulture, "poi {0} {1} at {2:F5} {3:F5} coins {4} energy {5}", poi.id, poi.category, poi.geoLocation.Longitude, poi.geoLocation.Lattitude, poi.coins, poi.energy));
			}
			// The local player's icon and icons without player data are left out; positions go
			// back from map space to geo through the map's Vector3 indexer.
			foreach (var icon in UnityEngine.Object.FindObjectsOfType<PlayerGameIcon>().Where(i => i.PlayerData != null && i != game.localPlayerIcon))
			{
				var at = game.Map[icon.transform.position];
				text.AppendLine(string.Format(CultureInfo.InvariantCulture, "player {0} {1} at {2:F5} {3:F5}", icon.PlayerData.nickName, icon.PlayerData.Faction, at.Longitude, at.Lattitude));
			}
			foreach (var drone in UnityEngine.Object.FindObjectsOfType<Drone>())
			{
				var at = game.Map[drone.transform.position];
				// The local drone prints as "mine" instead of its ID.
				text.AppendLine(string.Format(CultureInfo.InvariantCulture, "drone {0} at {1:F5} {2:F5}{3}", drone == game.localDrone ? "mine" : drone.ID, at.Longitude, at.Lattitude, drone.IsBusy ? " busy" : ""));
			}
			// Each child of the building generator counts as one building.
			text.AppendLine("buildings " + Singleton<MeshBuildingGenerator>.Instance.transform.childCount);
			return text.ToString().TrimEnd();
		}
	}
}
