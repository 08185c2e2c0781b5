/*
 * Each frame the target drifts horizontally with the fluid velocity at its position, is damped and
 * pulled back toward its start, and publishes angle for plants to read.
 */
using UnityEngine;

public class PlantTarget : MonoBehaviour {
	
	FluidSimulator fluidSimulator;

	Vector3 initialPos;
	
	Vector3 vel = Vector3.zero;
	Vector3 pos = Vector3.zero;
	float k = 0.005f;

	public float angle;

	Transform cameraTransform;

	void Start () {
		fluidSimulator = GameObject.Find ("Simulation").GetComponent<FluidSimulator>();

		initialPos = transform.position;
		pos = transform.position;

		cameraTransform = Camera.main.transform;
	}

	void Update () {
		vel += fluidSimulator.GetVelocity(pos);

		vel *= 0.99f;

		float d = pos.x - initialPos.x;
		// The restoring pull grows with the square of the displacement on each axis. Being 10
		// units off gives 0.005 × 100 = 0.5 back toward the start.
		float f = k * d * d;

		vel.x += f * -Mathf.Sign(d);

		d = pos.z - initialPos.z;
		f = k * d * d;

		vel.z += f * -Mathf.Sign(d);
		
		pos += new Vector3(vel.x, 0, vel.z) * 0.1f;


		pos.x = Mathf.Clamp(pos.x, 0, 800);
		pos.z = Mathf.Clamp(pos.z, 0, 800);

		transform.position = pos;

		//angle

		angle = Mathf.Atan(Vector3.Dot((transform.position - initialPos) / 100, cameraTransform.right)) * Mathf.Rad2Deg;
	}
}
