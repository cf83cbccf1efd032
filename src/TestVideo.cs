using UnityEngine;

public class TestVideo : MonoBehaviour 
{
	public MediaPlayerCtrl ctrl1;
	public MediaPlayerCtrl ctrl2;

	// Use this for initialization
	private void Start () 
	{
		// The first player is shown after 1 s, then swapped for the second at 2 s.
		Invoke("PlayFirst", 1f);
		Invoke("PlaySecond", 2f);
	} //end Start

	public void PlayFirst()
	{
		ctrl1.gameObject.SetActive(true);
	}

	public void PlaySecond()
	{
		ctrl1.gameObject.SetActive(false);
		ctrl2.gameObject.SetActive(true);
	}

} //end class
