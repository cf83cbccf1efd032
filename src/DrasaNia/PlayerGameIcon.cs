/*
 * Map icon for a player. Init stores the player data and sets the icon texture from the player's
 * faction. While IsAnimating is set, Update eases the icon toward ReportedPosition and moves the
 * followed popup box with it. A click opens the player message box, but only after the game has
 * started and a game mode is set.
 */
using UnityEngine;

namespace DrasaNia
{
	public class PlayerGameIcon : GameBehaviour {
	
		public PlayerData PlayerData { get; private set;}
		public Renderer icon;
		public bool IsAnimating { get; set; }
		public Vector3 ReportedPosition { get; set; }
		
		public void Init(PlayerData playerData) {
			PlayerData = playerData;
			icon.material.mainTexture = playerData.Faction.PlayerIcon();
			IsAnimating = false;
			
		}
	
		public void OnClick() {
			Console.Log (ConsoleMessageType.GUI, "PlayerIcon.OnClick");
			if (!Game.GameStarted)
				return;
			if (GameManager.GameMode == GameMode.None) {
				return;
			}
				
			// In tutorial mode the tutorial manager decides whether a player click counts; in any
			// other mode the click always goes through.
			if(GameManager.GameMode == GameMode.Tutorial) {
				if(TutorialManager.CanClickOnPlayer())
					OnPlayerClick();
			}else {
				OnPlayerClick();
			}
		}

		public void Update() {
			if (IsAnimating) {
				// Each frame the icon moves 10% of the distance left, so it slows as it nears the
				// target and its speed depends on frame rate.
				transform.position = Vector3.Lerp(transform.position, ReportedPosition, 0.1f);
				
				if (GUIManager.gameInfoPopupBoxes.followPlayerId == PlayerData.ID) {
					GUIManager.PositionOver3D(GUIManager.gameInfoPopupBoxes.playerBox, transform.position);
				}
			}
		}


		private void OnPlayerClick() {
			GUIManager.ShowPlayerMessageBox (PlayerData, transform.position);
		}
	}
}
