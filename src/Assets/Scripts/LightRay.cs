/*
 * Moves a light ray between random ground points at 10 units per second while turning it toward
 * the camera. It picks a new point once it comes within 5 units of the current one.
 */
using UnityEngine;

public class LightRay : MonoBehaviour {
	
	Vector3 size;
	Vector3 target;
	Transform cameraTransform;

	void Awake() {
		size = GameObject.Find ("Simulation").GetComponent<FlockSimulator>().size;
		cameraTransform = Camera.main.transform;

		ChangeDestination();
	}

	void ChangeDestination() {
		target = new Vector3(Random.Range(0, size.x), 0, Random.Range(0, size.z));
	}

	void Update () {
		transform.position = Vector3.MoveTowards(transform.position, target, Time.deltaTime * 10);

		Vector3 lookAt = cameraTransform.position;
		// Flattening the look target to y = 0 keeps the turn about the vertical axis for a ray at
		// that height, which is where spawned rays sit.
		lookAt.y = 0;

		transform.LookAt(lookAt);

		if(Vector3.Distance(transform.position, target) < 5) ChangeDestination();
	}
}
