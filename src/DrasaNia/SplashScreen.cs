/*
 * Click handler that only writes "OnClick" to the Unity debug log.
 */
using DrasaNia;
using UnityEngine;

namespace DrasaNia {
	public class SplashScreen : GameBehaviour {
		public void OnClick() {
			Debug.Log ("OnClick");
		}
	}
}
