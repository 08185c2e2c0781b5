/*
 * Stirs the fluid as the object moves. Each frame's displacement is sprayed as velocity impulses
 * at random points inside a sphere of the collider's radius.
 */
using UnityEngine;

public class SphericalVelocityGenerator : MonoBehaviour {

	public float forceMultiplier = 0.1f;

	Vector3 previousPosition;
	
	FluidSimulator fluidSimulator;

	SphereCollider collider;

	GameObject child;
	
	void Start () {
		previousPosition = transform.position;
		
		fluidSimulator = GameObject.Find ("Simulation").GetComponent<FluidSimulator>();
	
		collider = GetComponent<SphereCollider>();	
		
		transform.LookAt(Camera.main.transform);
	}
	
	void Update () {
		transform.LookAt(Camera.main.transform);

		Vector3 velocity = transform.position - previousPosition;

		// This early return skips updating previousPosition, so slow motion builds up until it
		// passes the threshold.
		if(velocity.magnitude < 0.0001f) return;
		
		float radius = collider.radius;

		// The impulse count grows with the cube of the radius: radius 10 with multiplier 0.1 gives
		// 100.
		int count = (int)(radius * radius * radius * forceMultiplier);
		
		for(int i = 0; i < count; i ++) {
			Vector3 pos = Random.insideUnitSphere * radius;
			pos += previousPosition;
			
			fluidSimulator.AddVelocity(pos, velocity);
		}
		
		previousPosition = transform.position;
	}
}
