/*
 * Moves the object forward and turns it about the world up axis every frame, so it traces a circle
 * for as long as it stays active in the hierarchy.
 */
using UnityEngine;
using System.Collections;
using Gamelogic;

namespace DrasaNia
{

	public class RotatingPlayer : GLMonoBehaviour {
		public float forwardSpeed = 1.0f;
		public float rotationSpeed = 1.0f;

		public void Start() {
			StartCoroutine (Animate ());
		}

		private IEnumerator Animate() {
			while (gameObject.activeInHierarchy) {
				transform.position += transform.forward * Time.deltaTime * forwardSpeed;
				// Turning around its own position changes only the heading; rotationSpeed is in
				// degrees per second.
				transform.RotateAround(transform.position, Vector3.up, Time.deltaTime * rotationSpeed);
				yield return null;
			}
		}
	}

}
