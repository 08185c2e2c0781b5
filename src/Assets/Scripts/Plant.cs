/*
 * Turns a plant toward the camera each frame, then rolls it by the angle of its nearest
 * PlantTarget plus a small sway. The target is found once, in Start. PlantSpawner creates the
 * targets before the plants in the same Awake, so the targets exist by the time any plant starts.
 */
using UnityEngine;

public class Plant : MonoBehaviour {
	
	Transform cameraTransform;
	Vector3 size;
	Vector3 lookAtTarget;
	float height;

	Transform myTransform;
	float noiseAngle;
	float angle;
	Transform targetTransform;
	Vector3 initialPos;
	PlantTarget plantTarget;

	// Use this for initialization
	void Start () {
		size = GameObject.Find ("Simulation").GetComponent<FlockSimulator>().size;

		height = transform.position.y;
		
		cameraTransform = Camera.main.transform;

		myTransform = transform;

		// The starting phase depends on x, so plants at different x sway out of step.
		noiseAngle = Mathf.PerlinNoise(transform.position.x / 100f, transform.position.x / 100f) * 180;
		
		InitPlantTarget();

		initialPos = targetTransform.position;
	}

	void InitPlantTarget() {
		GameObject[] targets = GameObject.FindGameObjectsWithTag("PlantTarget");

		float distance = Mathf.Infinity;
		int index = -1;

		for(int i = 0; i < targets.Length; i ++) {
			// Strict less-than keeps the first of several equally near targets. At least one
			// tagged object must exist, or index stays -1.
			if(Vector3.Distance(targets[i].transform.position, transform.position) < distance) {
				distance = Vector3.Distance(targets[i].transform.position, transform.position);
				index = i;
			}
		}

		targetTransform = targets[index].transform;
		plantTarget = targetTransform.GetComponent<PlantTarget>();
	}

	// Update is called once per frame
	void Update () {
		lookAtTarget = cameraTransform.position;
		lookAtTarget.y = cameraTransform.position.y * 0.75f;
		
		myTransform.LookAt(lookAtTarget);

		noiseAngle += 0.05f;

		angle = plantTarget.angle + Mathf.Sin(noiseAngle) * 5;

		// LookAt resets the rotation every frame, so this roll does not accumulate. It equals the
		// target's angle plus up to ±5 degrees of sine sway.
		transform.Rotate(0, 0, angle);
	}
}
