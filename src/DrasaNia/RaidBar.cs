/*
 * Raid countdown bar. Init works out a raid length from the loot in the area and the player's
 * spare carrying room, then starts a server tick every 30 seconds. Each frame Update counts the
 * time down. While the player is inside the area it shows the ETA; when the player leaves it shows
 * a 10-second grace countdown instead. Either the timer running out or the grace period ending
 * calls DeInit, which hides the bar, runs the end action and stops the ticks.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrasaNia
{

	public class RaidBar : GameBehaviour {
		public UI2DSprite backgroundBarSprite;
		public UILabel raidLabel;
		public int minBarWidth;
		public int maxBarWidth;
		

		private float startTime;
		private float currentTime;
		private Action endAction;
		private int minutes;
		private string seconds;
		private Area areaUnderRaid;
		private float playerOutSince;
		private IEnumerator tickRoutine = null;
		private RaidData raidDataMain;
		
		public void Init(Area area, RaidData raidData, Action endActionLocal = null) {
			int maxCoins = area.coins;
			int maxEnergy = area.energy;

			// Loot counts the area's own coins and energy plus each point of interest. For a bank,
			// it sums every account holder's balance from Game.BankDetails, looked up by the
			// point's id.
			foreach (var poi in area.PointsOfInterest) {
				if (poi.category == PointOfInterestCategory.Bank) {

					BankDetails bankDetails = Game.BankDetails[poi.id];
					foreach (var holder in bankDetails.accountHolders) {
						maxCoins += holder.coin;
						maxEnergy += holder.energy;
					}

				} else {
					maxCoins += poi.coins;
					maxEnergy += poi.energy;
				}
			}

			// Integer division, so the rates must be nonzero. Example: loot of 500 coins with a
			// coinRate of 10 gives 50, while 300 free carry room gives 30, so coinLimit is 30.
			int coinLimit = Math.Min(maxCoins / raidData.coinRate, (GameManager.PlayerData.coinsCarryLimit - GameManager.PlayerData.carriedCoins) / raidData.coinRate);
			int energyLimit = Math.Min(maxEnergy / raidData.energyRate, (GameManager.PlayerData.energyCarryLimit - GameManager.PlayerData.carriedEnergy) / raidData.energyRate);

			// The longer of the coin and energy limits sets the raid length in minutes. For
			// example, 30 and 20 give 30 minutes, which is 1800 seconds.
			int raidMinutes = Math.Max(coinLimit, energyLimit);

			raidDataMain = raidData;
			areaUnderRaid = area;
			currentTime = startTime = raidMinutes*60.0f;
			endAction = endActionLocal;
			gameObject.SetActive (true);
			// The enumerator is kept so that DeInit can stop this exact routine.
			tickRoutine = tickRaid ();
			StartCoroutine (tickRoutine);
		}

		private IEnumerator tickRaid() {
			while (true) {
				// The first tick runs at once, and after that one runs every 30 seconds until the
				// routine is stopped.
				WWWManager.TickRaid(raidDataMain);
				yield return new WaitForSeconds(30);
			}

		}
		
		/// <summary>
		/// Passing callAction false hides the bar and stops the ticks without running the end
		/// action.
		/// </summary>
		public void DeInit(bool callAction = true) {
			gameObject.SetActive (false);
			if (endAction != null)
				if(callAction)
					endAction();
			StopCoroutine (tickRoutine);
		}
		
		public void Update() {

			// The raid time keeps running down even while the player is outside the area.
			currentTime -= Time.deltaTime;
			if (!Game.IsPlayerInArea(areaUnderRaid)) {
				updateErrorMsg();
				return;
			} else {
				// Returning to the area resets the grace timer, so a later exit starts a fresh 10
				// seconds.
				playerOutSince = 0;
				updateETA ();
			}
		}
		
		private void updateErrorMsg() {
			// playerOutSince is 0 only on the first frame outside, so the warning appears once for
			// each exit.
			if (playerOutSince == 0)
				GUIManager.ShowNotification("You are leaving the area. Your raid will end in 10 seconds.");

			raidLabel.text = string.Format("{0}s", (int)(10 - playerOutSince));
			playerOutSince += Time.deltaTime;
			
			// Width is maxBarWidth minus the lerp. With min 20 and max 200, at 5 s out the lerp is
			// 110 and the width is 90; at 10 s the width reaches 0.
			backgroundBarSprite.width = maxBarWidth - Mathf.RoundToInt(Mathf.Lerp (minBarWidth, maxBarWidth, (playerOutSince / 10.0f)));
			if (playerOutSince > 10) {
				GUIManager.ShowNotification("Stopping the raid.");
				DeInit(true);
			}
		}
		
		private void updateETA() {
			
			// The end is checked before the clamp, so a timer at or below zero ends the raid and
			// skips the label update.
			if (currentTime <= 0) {
				DeInit(true);
				return;
			}
			currentTime = Mathf.Clamp(currentTime, 0, startTime);
			
			// The same formula run against time left: a full timer gives width 0, and the width
			// grows toward maxBarWidth minus minBarWidth as time runs out.
			backgroundBarSprite.width = maxBarWidth - (Mathf.RoundToInt(Mathf.Lerp (minBarWidth, maxBarWidth, (currentTime / startTime))));
			// Whole minutes left, truncated, so 90 seconds shows as 1:30.
			minutes = Mathf.FloorToInt(currentTime / 60.0f);
			
			// Pads seconds under 10 with a zero, so 65 seconds shows as 1:05.
			if (Mathf.FloorToInt (currentTime % 60) < 10) {
				seconds = "0" + Mathf.FloorToInt((currentTime % 60)).ToString();
			} else {
				seconds = Mathf.FloorToInt((currentTime % 60)).ToString();
			}
			raidLabel.text = minutes.ToString() + ":" + seconds;
		}

		void OnApplicationPause(bool isPaused) {
			// When the app resumes, the raid state is fetched again. If the server says the raid
			// is over, the bar closes without the end action and a summary message is shown.
			if (!isPaused) {
				WWWManager.RefreshRaid (raidDataMain.id, (raidData) => {
					raidDataMain = raidData;
					if(!raidData.isBeingRaided) {
						DeInit(false);
						string raidInfo = string.Format("You earned {0} coins and {1} energy from your last raid",raidData.coinRate, raidData.energyRate);
						GUIManager.ShowMessage(raidInfo, Game.DoNothing);
					}
				});
			} 
		}
	}

}
