/*
 * Button that runs the assigned OnClickAction when clicked, and does nothing when no action is
 * set.
 */
using UnityEngine;
using System;

namespace DrasaNia
{
	public class TutorialButton : MonoBehaviour {

		public void OnClick() {
			if (OnClickAction != null) {
				OnClickAction();
			}
		}

		public Action OnClickAction { get; set; }
	}
}
