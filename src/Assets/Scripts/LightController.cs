/*
 * Wanders an object across the horizontal plane. Every 2 seconds it picks a new random direction,
 * and each frame it eases its velocity 1% toward that direction.
 */
using UnityEngine;

public class LightController : MonoBehaviour {
	
	Vector3 velocity;
	Vector3 targetVelocity;

	void Start () {
		ChangeDirection();

		InvokeRepeating("ChangeDirection", Random.Range(0, 1), 2f);
	}

	void ChangeDirection() {
		// Maps the 2D sample onto x and z, so the target stays horizontal and its length is at
		// most 1.
		targetVelocity = Random.insideUnitCircle;
		targetVelocity.z = targetVelocity.y;
		targetVelocity.y = 0;
	}
	
	void Update () {
		velocity = Vector3.Slerp(velocity, targetVelocity, 0.01f);
		
		// Speed is scaled each frame by a fresh random integer from 10 to 99.
		transform.position += velocity * Time.deltaTime * Random.Range(10, 100);
	}
}
