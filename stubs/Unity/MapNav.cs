// Stand-in for the map navigation plug-in (GPS and map tiles; no tiles are drawn): it takes a fix
// from the device location, or a fixed location given to Reset, projects the first fix as GeoToUnityMap
// does (iniRef, kept from then on: a later Reset moves only the user and the camera), follows the device with userLat/userLon and keeps the camera over the user.
using System.Collections;
using UnityEngine;

public class MapNav : MonoBehaviour
{
	public Transform cam;
	public Transform user;
	public float cameraHeight = 10f;

	public bool ready;
	public bool gpsFix;
	public Vector3 iniRef;
	public float userLat;
	public float userLon;

	private bool fixedLocation;
	private bool referenced;

	public IEnumerator Reset()
	{
		return Reset(false, GeoLocation.UnusedMarker);
	}

	public IEnumerator Reset(bool useFixedLocation, GeoLocation location)
	{
		ready = false;
		gpsFix = false;
		fixedLocation = useFixedLocation;
		while (!fixedLocation && Input.location.status != LocationServiceStatus.Running)
		{
			yield return new WaitForSeconds(0.2f);
		}
		if (fixedLocation)
		{
			userLat = location.Lattitude;
			userLon = location.Longitude;
		}
		else
		{
			FollowDevice();
		}
		if (!referenced)
		{
			iniRef = Project(userLon, userLat);
			referenced = true;
		}
		gpsFix = true;
		PlaceCamera();
		ready = true;
	}

	public void ReloadMap()
	{
		Debug.Log("Map reloaded around " + userLon + ", " + userLat);
	}

	public void Update()
	{
		if (!gpsFix || fixedLocation)
		{
			return;
		}
		FollowDevice();
		PlaceCamera();
	}

	private void FollowDevice()
	{
		userLat = Input.location.lastData.latitude;
		userLon = Input.location.lastData.longitude;
	}

	private void PlaceCamera()
	{
		var position = Project(userLon, userLat) - iniRef;
		if (user != null)
		{
			user.position = new Vector3(position.x, user.position.y, position.z);
		}
		if (cam != null)
		{
			cam.position = new Vector3(position.x, cameraHeight, position.z);
		}
	}

	private static Vector3 Project(float lon, float lat)
	{
		return new Vector3(lon * 20037508.3427892f / 18000, 0, Mathf.Log(Mathf.Tan((90 + lat) * Mathf.PI / 360)) / (Mathf.PI / 180) * 1113.195f);
	}
}
