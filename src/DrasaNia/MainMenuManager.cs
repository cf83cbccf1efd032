/*
 * Main menu that keeps the screen awake and shows the video at start.
 */
using Gamelogic;
using System.Collections;
using UnityEngine;

namespace DrasaNia
{
	public class MainMenuManager : Singleton<MainMenuManager>
	{
	    public MediaPlayerCtrl video;
	    public GameObject loadingWindow;

	    public void Start()
	    {
	        Screen.sleepTimeout = SleepTimeout.NeverSleep;
            video.gameObject.SetActive(true);
	    }

		/// <summary>
		/// Runs as a coroutine: shows the loading window, waits one second, then starts loading
		/// "Main" asynchronously.
		/// </summary>
		public IEnumerator LoadMainScene ()
		{
		    loadingWindow.SetActive(true);
            yield return new WaitForSeconds(1);
            Application.LoadLevelAsync("Main");
        }
	}
}
