/*
 * Saves a screenshot on each frame the configured key goes down, named from baseName and the
 * current tick count, scaled by superSize.
 */
using System;
using UnityEngine;
using Gamelogic;
using Gamelogic.Extensions;

public class ScreenShotTaker : GLMonoBehaviour
{
	public string baseName;
	public UnityEngine.KeyCode keyCode;
	public int superSize;
	
	public void Update()
	{
		if(Input.GetKeyDown(keyCode))
			Application.CaptureScreenshot(string.Format("{0}_{1}.png", baseName, DateTime.Now.Ticks.ToString()), superSize);
	} //end Update
	
} //end class
