/*
 * Fills a scroll list with one TeamItem per team under gridRootController. Each row's join button
 * asks WWWManager to join that team. When an anchor setter is given, each row is also stretched
 * across it.
 */
using UnityEngine;
using System.Collections;
using Gamelogic;
using System.Collections.Generic;

namespace DrasaNia
{
	public class TeamScrollList : GameBehaviour {
		public GameObject gridRootController;
		public GameObject anchorSetter;
		public TeamItem teamListItemPrefab;

		public void Init(IEnumerable<TeamData> teams) {
			foreach (var teamData in teams) {
				var item = GLMonoBehaviour.Instantiate(teamListItemPrefab, gridRootController);
				// A fresh local in each iteration gives each join closure its own team, whatever
				// the compiler's foreach capture rules are.
				var teamDataCopy = teamData;
				item.Init(teamData.name, teamData.memberCount, teamData.avatarName,() => {
					WWWManager.JoinTeam(teamDataCopy.teamID);
				});
				SetAnchors (item);
			}
		}


		/// <summary>
		/// Anchors the row's left and right edges to anchorSetter, inset 150 units on each side.
		/// When anchorSetter is null, the row keeps its prefab anchors.
		/// </summary>
		private void SetAnchors(TeamItem teamListItem)	{
			if (anchorSetter == null) {
				return;
			}
			var uiSprite = teamListItem.GetComponent<UI2DSprite> ();
			uiSprite.leftAnchor.target = anchorSetter.transform;
			uiSprite.leftAnchor.absolute = 150;
			uiSprite.rightAnchor.target = anchorSetter.transform;
			uiSprite.rightAnchor.absolute = -150;
		}
	}

}
