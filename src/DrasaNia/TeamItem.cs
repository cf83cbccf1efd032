/*
 * List row for one team. It shows the team name and member count, and sets the avatar sprite when
 * one is found for avatarName; otherwise the prefab's sprite stays. It passes the join callback to
 * its list button.
 */
using UnityEngine;
using Gamelogic;
using System;

namespace DrasaNia
{
	public class TeamItem : GameBehaviour {
	
		public ListButton listButton;
		public UILabel teamCountLabel;
		public UI2DSprite teamIcon;
		public UILabel teamNameLabel;
	
		public void Init(string teamName, int teamCount, string avatarName, Action onJoinButtonClicked) {
			teamNameLabel.text = teamName;
			teamCountLabel.text = "Members: " + teamCount;

			var icon = GUIManager.GetAvatar (avatarName);
			if (icon != null) {
				this.teamIcon.sprite2D = icon;
			}

			listButton.Init (onJoinButtonClicked);
		}
	}

}
