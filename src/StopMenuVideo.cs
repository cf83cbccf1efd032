using UnityEngine;
using DrasaNia;
using Gamelogic;

/// <summary>
/// Loads the main scene when the menu video has stopped.
/// </summary>
public class StopMenuVideo : GameBehaviour {
	private MediaPlayerCtrl videoCtrl;
	
	public void Start () {
		videoCtrl = GetComponent<MediaPlayerCtrl> ();
	}
	
	public void Update () {
		if (videoCtrl.GetCurrentState () == MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED) {
			// Fires once: the behaviour stops updating while the coroutine loads the main scene.
			StartCoroutine(Singleton<MainMenuManager>.Instance.LoadMainScene ());
			enabled = false;
		}
	}
	
}
