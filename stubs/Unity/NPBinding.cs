// Stand-in for the native push-notification plug-in (a device feature, not rebuilt): registration
// is only logged.
using UnityEngine;

public static class NPBinding
{
	public class NotificationServiceBinding
	{
		public void RegisterForRemoteNotifications()
		{
			Debug.Log("Registered for remote notifications.");
		}
	}

	public static readonly NotificationServiceBinding NotificationService = new NotificationServiceBinding();
}
