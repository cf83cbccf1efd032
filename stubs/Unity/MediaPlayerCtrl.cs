// Stand-in for the video player plug-in (a device feature, not rebuilt): when enabled it plays a
// blank clip of clipLength seconds, then reports STOPPED.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE
	{
		NOT_READY,
		READY,
		END,
		PLAYING,
		PAUSED,
		STOPPED,
		ERROR
	}

	public float clipLength = 3f;
	private MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
	private float played;

	public MEDIAPLAYER_STATE GetCurrentState()
	{
		return state;
	}

	public void OnEnable()
	{
		Play();
	}

	public void Play()
	{
		played = 0;
		state = MEDIAPLAYER_STATE.PLAYING;
	}

	public void Stop()
	{
		state = MEDIAPLAYER_STATE.STOPPED;
	}

	public void Update()
	{
		if (state == MEDIAPLAYER_STATE.PLAYING)
		{
			played += Time.deltaTime;
			if (played >= clipLength)
			{
				Stop();
			}
		}
	}
}
