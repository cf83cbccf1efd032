using UnityEngine;

/// <summary>
/// Shows a text notification that closes itself after selfCloseTimer seconds; Open and Close toggle
/// the collider and the alpha tween together.
/// </summary>
public class MessageNotificationPanel : MonoBehaviour {

	private UILabel label;

	public float selfCloseTimer = 8.0f;
	private float timer;

	private bool isOpen = false;

	/// <summary>
	/// Sets up the label
	/// </summary>
	void Start () {
		label = GetComponent<UILabel> ();
	}
	
	/// <summary>
	/// Updates the timer.
	/// </summary>
	void Update () {
		// The timer only runs while open, so a closed panel never calls Close again each frame.
		if (isOpen) {
			timer += Time.deltaTime;
			if (timer >= selfCloseTimer) {
				Close();
			}
		}
	}
	
	/// <summary>
	/// Opens up the notification panel with the given text.
	/// </summary>
	/// <param name="text">Notification text.</param>
	public void Open(string text) {
		// Label is set before the collider is resized so the hit area matches the new text size.
		label.text = text.ToUpper ();
		GetComponent<UIWidget> ().ResizeCollider ();
		gameObject.GetComponent<Collider2D> ().enabled = true;
		//Play the fade-in tween.
		GetComponent<TweenAlpha>().Play ();
		// Reopening while already open restarts the countdown from zero.
		timer = 0;
		isOpen = true;
	}
	
	/// <summary>
	/// Closes this instance.
	/// </summary>
	public void Close() {
		//Disable collider.
		gameObject.GetComponent<Collider2D> ().enabled = false;
		//Play the fade-out tween.
		GetComponent<TweenAlpha>().PlayReverse ();
		isOpen = false;
	}
}
