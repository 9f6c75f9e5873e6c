/*
 * Forwards trigger enter and exit events to the AmbienceManager singleton for the local player
 * while on a boat, and draws the zone's box collider as a green wireframe in the editor.
 */
using UnityEngine;

public class AmbienceZone : MonoBehaviour {
	public void Start() {
		if (AmbienceManager.Instance == null) {
			Debug.LogError("Failed to find AmbienceManager in the scene.");
			enabled = false;
			return;
		}
	}

	private void OnTriggerEnter(Collider other) {
		if (!IsValidPlayer(other)) return;
		AmbienceManager.Instance.OnAmbienceEnter(other);
	}

	private void OnTriggerExit(Collider other) {
		if (!IsValidPlayer(other)) return;
		AmbienceManager.Instance.OnAmbienceExit(other);
	}

	private bool IsValidPlayer(Collider other) {
		// Both checks must pass: a local Player on the collider's object and a PlayerBoatFollower
		// on it or a parent reporting IsOnBoat.
		Player p = other.gameObject.GetComponent<Player>();
		if (p == null || !p.isLocalPlayer) return false;
		var follower = other.gameObject.GetComponentInParent<PlayerBoatFollower>();
		if (follower == null || !follower.IsOnBoat) return false;
		return true;
	}

	private void OnDrawGizmos() {
		var box = GetComponent<BoxCollider>();
		if (box == null) return;

		Gizmos.color = Color.green;
		var oldMatrix = Gizmos.matrix;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(box.center, box.size);
		Gizmos.matrix = oldMatrix;
	}
}
