/*
 * Moves a drone object from the player's map position to a target location and back, tracking its
 * interpolated GeoLocation in Location along the way. GoWork starts a coroutine that marks the
 * drone busy, moves it in a straight line over distance / speed seconds while turning it toward
 * the target, then runs the supplied action on arrival. Return starts a second coroutine that
 * chases the player's position, re-read every frame, then clears the busy flag and deactivates the
 * object. Init resets the flags and picks the faction material. Update separately eases the
 * transform toward ReportedPosition while IsAnimating is set.
 */
using UnityEngine;
using System;
using System.Collections;

namespace DrasaNia
{
	public class Drone : GameBehaviour 
	{
		
		public UnityEngine.Renderer renderer;
		public Material humanDroneMaterial;
		public Material evolvedDroneMaterial;

		private GeoLocation geoLocation;
		public float speed = 0.1f;
		public float smoothing = 0.002f;

		public bool IsBusy 
		{
			get;
			private set;
		}

		public string ID 
		{
			get;
			private set;
		}

		public Vector3 ReportedPosition 
		{
			get;
			set;
		}

		public bool IsAnimating 
		{
			get;
			set;
		}

		public GeoLocation Location
		{
			get{ return geoLocation; }
		}

		public void Update()
		{
			if (!IsAnimating)
			{
				return;
			}
			else
			{
				// The same fraction is taken of the remaining gap every frame, so with smoothing
				// 0.002 the drone covers 0.2% of it per frame and approaches ReportedPosition
				// without landing exactly on it.
				transform.position = Vector3.Lerp(transform.position, ReportedPosition, this.smoothing);
			}
		}

		public void Init(string id, Faction faction)
		{
			IsBusy = false;
			IsAnimating = false;
			ID = id;
			// Any faction other than Human gets the evolved material.
			renderer.sharedMaterial = faction == Faction.Human ? humanDroneMaterial : evolvedDroneMaterial;
		}

		public void GoWork(Action workToDoAtTarget, GeoLocation target)
		{
			this.gameObject.SetActive(true);
			if (IsBusy)
			{
				GUIManager.ShowNotification("Drone already in use");
				return;
			}
			GUIManager.ShowNotification("Drone deployed");
			StartCoroutine(GoWorkImpl(workToDoAtTarget, target));
		}

		public void Return()
		{
			StartCoroutine(ReturnImpl());
		}
		
		private IEnumerator GoWorkImpl(Action workToDoAtTarget, GeoLocation target)
		{
			IsBusy = true;
			
			var playerGeoLocation = GameManager.GetPlayerGeoLocation();
			Vector3 playerPosition = Game.Map[playerGeoLocation];
			Vector3 targetPosition = Game.Map[target];
			
			float distance = (playerPosition - targetPosition).magnitude;
			
			// Travel time in seconds, e.g. distance 5 at speed 0.1 gives 50 seconds.
			float totalTime = distance / speed;
			
			float t = 0;
			while(t < totalTime)
			{
				Vector3 dronePosition = Vector3.Lerp(playerPosition, targetPosition, t / totalTime);
				geoLocation = GeoLocation.Lerp(playerGeoLocation, target, t / totalTime);
				transform.position = dronePosition;
				Vector3 targetDir = targetPosition - transform.position;
				// Maximum turn in radians this frame, e.g. speed 0.1 gives 1 radian per second.
				float step = 10 * this.speed * Time.deltaTime;
				Vector3 newDir = Vector3.RotateTowards(transform.forward, targetDir, step, 0.0f);
				transform.rotation = Quaternion.LookRotation(newDir);
				t += Time.deltaTime;
				yield return null;
			}
			// Snaps to the exact target, since the last loop frame stops at t / totalTime just
			// below 1.
			transform.position = targetPosition;
			workToDoAtTarget();			
		}

		private IEnumerator ReturnImpl()
		{
			Vector3 dronePosition = transform.position;
			var playerGeoLocation = GameManager.GetPlayerGeoLocation();
			Vector3 playerPosition = Game.Map[playerGeoLocation];
			float distance = (playerPosition - dronePosition).magnitude;
			float totalTime = distance / speed;
			// Ends once the remaining travel time fits within one frame or drops under 0.001 s.
			while (totalTime > 0.001f && Time.deltaTime < totalTime)
			{
				// Because totalTime is recomputed from the remaining distance d, the fraction
				// deltaTime / totalTime equals deltaTime * speed / d, so each frame moves about
				// speed * deltaTime toward the player.
				dronePosition = Vector3.Lerp(dronePosition, playerPosition, Time.deltaTime / totalTime);				
				playerGeoLocation = GameManager.GetPlayerGeoLocation();
				geoLocation = GeoLocation.Lerp(geoLocation, playerGeoLocation, Time.deltaTime / totalTime);
				transform.position = dronePosition;
				Vector3 targetDir = playerPosition - transform.position;
				float step = 10 * this.speed * Time.deltaTime;
				Vector3 newDir = Vector3.RotateTowards(transform.forward, targetDir, step, 0.0f);
				transform.rotation = Quaternion.LookRotation(newDir);
				// The player position is re-read after moving, so the next frame's heading and
				// remaining time follow a moving player.
				playerPosition = Game.Map[playerGeoLocation];
				distance = (playerPosition - dronePosition).magnitude;
				totalTime = distance / speed;
				yield return null;
			}
		
			IsBusy = false;

			this.gameObject.SetActive(false);
		}
	}
}
