/*
 * Stops the video through the GUI manager's video manager when clicked. It also calls StopVideo on
 * every frame in which the attached media player reports STOPPED.
 */
using UnityEngine;
using DrasaNia;
using Console=DrasaNia.Console;

public class StopVideo : DrasaNia.GameBehaviour {
	private MediaPlayerCtrl videoCtrl;

	public void Start() {
		videoCtrl = GetComponent<MediaPlayerCtrl> ();
	}
	public void OnClick() {
		Console.Log (ConsoleMessageType.GUI, "Stop video");
		GUIManager.videoManager.StopVideo ();
	}

	public void Update () {
		if (videoCtrl.GetCurrentState () == MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED) {
			GUIManager.videoManager.StopVideo ();
		}
	}

}
