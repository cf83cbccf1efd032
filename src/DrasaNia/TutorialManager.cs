using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DrasaNia
{
	public enum TutorialStep
	{
		Step1_1,
		Step2_1,
		Step2_2,
		Step3_1,
		Step4_1,
		Step5_1,
		Step6_1,
		Step7_1,
		Step7_2,
		Step8_1,
		Step8_2,
		Step9_1
	}

	/// <summary>
	/// Walks a new player through the game at a fixed location: each step shows its instruction,
	/// allows only its own action and moves on when that action is reported.
	/// </summary>
	public class TutorialManager : GameBehaviour
	{
		#region Settings

		[Header("Tutorial Location")]
		public float tutorialLongitude = 4.8949f;
		public float tutorialLattitude = 52.3734f;

		[Header("Player")]
		public GameObject playerRoot;
		public int tutorialCarryLimit = 100;

		#endregion Settings

		#region Steps

		private const int RaidRate = 2;

		private static readonly Dictionary<TutorialStep, string> Instructions = new Dictionary<TutorialStep, string>
		{
			{TutorialStep.Step1_1, "Welcome! You have joined the {0} faction. Claim areas, gather resources and defend them against the other faction."},
			{TutorialStep.Step2_1, "This is you. Tap your player to see your details."},
			{TutorialStep.Step2_2, "Here are your name and what you carry. Close the box to go on."},
			{TutorialStep.Step3_1, "Tap the area you are standing in."},
			{TutorialStep.Step4_1, "Nobody owns this area yet. Claim it!"},
			{TutorialStep.Step5_1, "The area is yours. Tap a place in your area and harvest it."},
			{TutorialStep.Step6_1, "Bring what you carry to your base: transfer it to your area."},
			{TutorialStep.Step7_1, "Alert! An enemy is raiding your area."},
			{TutorialStep.Step7_2, "Tap your area and block the raid before your resources are stolen."},
			{TutorialStep.Step8_1, "Your turn: you are now in an enemy area beside yours. Tap it and start a raid."},
			{TutorialStep.Step8_2, "The raid is running. Tap the area and finish the raid to take its resources."},
			{TutorialStep.Step9_1, "Well done, you finished the tutorial! Sign up to keep playing."}
		};

		private string enemyAreaId;

		#endregion Steps

		#region Properties

		public GeoLocation TutorialGeoLocation { get { return new GeoLocation(tutorialLongitude, tutorialLattitude); } }

		public TutorialStep CurrentStep { get; private set; }

		/// <summary>
		/// Map taps only open the popup of the area the player stands in, so they are allowed in
		/// every step whose action sits in that popup (also to open it again after a dismiss).
		/// </summary>
		public bool AllowMapClicks
		{
			get { return IsStep(TutorialStep.Step3_1, TutorialStep.Step4_1, TutorialStep.Step6_1, TutorialStep.Step7_2, TutorialStep.Step8_1, TutorialStep.Step8_2); }
		}

		#endregion Properties

		#region Init

		/// <summary>
		/// Runs when the tutorial map is ready. The tutorial player gets an id (so its claims count as
		/// claimed) and carry limits (so the raid bar has room to fill).
		/// </summary>
		public void Init()
		{
			var player = GameManager.PlayerData;
			if (string.IsNullOrEmpty(player.ID))
			{
				player.ID = "-1";
			}
			if (string.IsNullOrEmpty(player.nickName))
			{
				player.nickName = "New player";
			}
			player.coinsCarryLimit = tutorialCarryLimit;
			player.energyCarryLimit = tutorialCarryLimit;
			enemyAreaId = null;

			playerRoot.transform.position = Game.GetUnityPosition(TutorialGeoLocation);
			Game.localPlayerIcon.Init(player);
			StartStep(TutorialStep.Step1_1);
		}

		#endregion Init

		#region Allowed Actions

		public bool CanClickOnPlayer() { return IsStep(TutorialStep.Step2_1); }
		public bool CanClickOnPOI() { return IsStep(TutorialStep.Step5_1); }
		public bool CanClickOnTransferToBase() { return IsStep(TutorialStep.Step6_1); }
		public bool CanClaim() { return IsStep(TutorialStep.Step4_1); }
		public bool CanRaid() { return IsStep(TutorialStep.Step8_1); }
		public bool CanStopRaid() { return IsStep(TutorialStep.Step7_2, TutorialStep.Step8_2); }
		public bool CanShowInfo() { return CurrentStep >= TutorialStep.Step4_1; }
		public bool CanDismissMessage() { return true; }
		public bool CanDismissDialog() { return CurrentStep >= TutorialStep.Step2_2; }

		#endregion Allowed Actions

		#region Notifications

		public void NotifyClickedOnPlayer() { Advance(TutorialStep.Step2_1); }
		public void NotifyDialogDismissed() { Advance(TutorialStep.Step2_2); }
		public void NotifyOnAreaClick() { Advance(TutorialStep.Step3_1); }
		public void NotifyOnPOIClicked() { }
		public void NotifyAreaClaimed() { Advance(TutorialStep.Step4_1); }
		public void NotifyPOIHarvested() { Advance(TutorialStep.Step5_1); }
		public void NotifyResourcesTransferredToBase() { Advance(TutorialStep.Step6_1); }

		/// <summary>
		/// Only the dismissal of the step's own instruction counts: another message (an error
		/// whose handler hides the box again) leaves the step as it is.
		/// </summary>
		public void NotifyMessageDismissed()
		{
			if (GUIManager.messageBox.label.text != Instruction(CurrentStep))
			{
				return;
			}
			if (CurrentStep == TutorialStep.Step9_1)
			{
				var referralCode = GUIManager.factionSelection.GetComponent<FactionSelectionPanel>().referralCodeInput.value;
				StartCoroutine(GameManager.mapNav.Reset(false, GeoLocation.UnusedMarker));
				GUIManager.ShowSignup(referralCode ?? string.Empty);
				return;
			}
			if (!Advance(TutorialStep.Step1_1))
			{
				Advance(TutorialStep.Step7_1);
			}
		}

		public void NotifyRaidStopped()
		{
			if (!Advance(TutorialStep.Step7_2))
			{
				Advance(TutorialStep.Step8_2);
			}
		}

		/// <summary>
		/// The enemy area is marked raided, as the raid's start would mark it, so its popup offers
		/// to finish the raid.
		/// </summary>
		public void NotifyRaided()
		{
			Advance(TutorialStep.Step8_1);
		}

		#endregion Notifications

		#region Helper Methods

		private bool IsStep(params TutorialStep[] steps)
		{
			return steps.Contains(CurrentStep);
		}

		/// <summary>
		/// Moves to the next step only from the given one; returns whether it moved.
		/// </summary>
		private bool Advance(TutorialStep from)
		{
			if (CurrentStep != from)
			{
				return false;
			}
			StartStep(from + 1);
			return true;
		}

		private void StartStep(TutorialStep step)
		{
			Console.Log(ConsoleMessageType.Game, "Tutorial " + step);
			CurrentStep = step;
			if (step == TutorialStep.Step7_1)
			{
				RaidPlayerArea();
			}
			else if (step == TutorialStep.Step8_1)
			{
				PlaceEnemyArea();
			}
			// The handler does nothing: the step moves on through NotifyMessageDismissed.
			GUIManager.ShowMessage(Instruction(step), DoNothing);
		}

		private string Instruction(TutorialStep step)
		{
			return string.Format(Instructions[step], GameManager.PlayerData.Faction);
		}

		private void RaidPlayerArea()
		{
			var playerArea = Game.GameGrid.OwnAreas.FirstOrDefault();
			if (playerArea != null)
			{
				Game.UpdateRaidData(playerArea.id, new RaidData{isBeingRaided = true, coinRate = RaidRate, energyRate = RaidRate});
			}
		}

		/// <summary>
		/// Gives the area nearest to the player's own one to the other faction, with resources to
		/// raid, and moves the player into it.
		/// </summary>
		private void PlaceEnemyArea()
		{
			var playerArea = Game.GameGrid.OwnAreas.FirstOrDefault();
			if (playerArea == null)
			{
				return;
			}
			var home = Game.GetUnityPosition(playerArea.id);
			var enemyArea = Game.GameGrid.Areas.Where(a => a.id != playerArea.id)
				.OrderBy(a => (Game.GetUnityPosition(a.id) - home).magnitude).First();
			enemyAreaId = enemyArea.id;

			var enemyFaction = GameManager.PlayerData.Faction == Faction.Human ? Faction.Evolved : Faction.Human;
			Game.Claim(enemyAreaId, new PlayerData{ID = "-2", nickName = "Raider", Faction = enemyFaction});
			Game.UpdateAreaResources(enemyAreaId, new Resources{coins = Game.settings.areaCoinCapacity, energy = Game.settings.areaEnergyCapacity});
			playerRoot.transform.position = Game.GetUnityPosition(enemyAreaId);
		}

		#endregion Helper Methods
	}
}
