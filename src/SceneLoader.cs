/*
 * Redirects to the Debug scene when no SceneLoadLock exists yet; otherwise shows or hides the
 * debug panel from the lock's flag.
 */
using UnityEngine;
using System;
using DrasaNia;


public class SceneLoader : MonoBehaviour {

	public SceneLoadLock sceneLockPrefab;

	// Use this for initialization
	public void Awake () 
	{
		SceneLoadLock sceneLock = GameObject.FindObjectOfType<SceneLoadLock>();

		if(sceneLock == null)
		{
			DrasaNia.Console.Log(ConsoleMessageType.Game, "No scene lock found... loading debugging screen.");
			sceneLock = Instantiate(sceneLockPrefab);
			// Kept alive so the next scene's loader finds it and does not redirect again.
			DontDestroyOnLoad(sceneLock.gameObject);
			Application.LoadLevel("Debug");
		}
		else
			Managers.GUIManager.debugPanel.SetActive(sceneLock.EnableDebug);
	}

} //end class
