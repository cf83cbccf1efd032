using System;
using UnityEngine;

namespace DrasaNia
{
	/// <summary>
	/// Plays the intro video; when it stops (by a tap or at its end) the action runs once.
	/// </summary>
	public class VideoManager : GameBehaviour
	{
		public MediaPlayerCtrl introVideo;

		private Action onVideoDone;

		public void PlayIntroVideo(Action onDone)
		{
			onVideoDone = onDone;
			introVideo.gameObject.SetActive(true);
		}

		public void StopVideo()
		{
			introVideo.gameObject.SetActive(false);
			var action = onVideoDone;
			onVideoDone = null;
			if (action != null)
			{
				action();
			}
		}
	}
}
