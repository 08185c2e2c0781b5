/*
 * Lets the user place and drag a velocity generator inside the simulation box. Pressing the mouse
 * casts a ray against colliders on the FluidManipulation layer and instantiates the prefab at the
 * hit point; holding the button moves it to each new hit, and releasing destroys it. Positions are
 * clamped to the box size read from the FlockSimulator on the object named Simulation. When
 * KinectSensor.Instance exists, a separate transform follows a hand object every frame.
 */
using UnityEngine;

public class FluidManipulator : MonoBehaviour {

	Transform cameraTransform;
	Transform myTransform;

	public GameObject velocityGeneratorPrefab;
	GameObject velocityGenerator;

	public Transform velocityGeneratorForKinect;
	Transform kinectHand;

	Vector3 size;

	public bool isKinectActive;
	bool flag;

	int layerMask = 1;

	// Use this for initialization
	void Start () {
		cameraTransform = Camera.main.transform;
		myTransform = transform;

		// layerMask starts at 1, so the shift yields the single bit of that layer.
		layerMask <<= LayerMask.NameToLayer ("FluidManipulation");

		size = GameObject.Find ("Simulation").GetComponent<FlockSimulator> ().size;

		// Check if kinect is available
		if (KinectSensor.Instance != null)
		{
			isKinectActive = true;
			kinectHand = GameObject.Find ("23_Hand_Right").transform;
			Debug.Log ("true");
		}
		else
		{
			Debug.Log ("false");
			isKinectActive = false;
		}
	}

	void HandleKinect()
	{
		velocityGeneratorForKinect.position = kinectHand.position;
	}

	// Update is called once per frame
	void Update () {

		if (isKinectActive)
		{
			HandleKinect ();
		}

		myTransform.LookAt (cameraTransform);

		// hotControl 0 means no immediate-mode GUI control owns the mouse, so clicks on GUI spawn
		// nothing.
		if (Input.GetMouseButtonDown (0) && GUIUtility.hotControl == 0) {

			RaycastHit hitInfo;

			if (Physics.Raycast (Camera.main.ScreenPointToRay(Input.mousePosition), out hitInfo, Mathf.Infinity, layerMask)) {

				velocityGenerator = Instantiate (velocityGeneratorPrefab, hitInfo.point, Quaternion.identity) as GameObject;
				Screen.showCursor = false;

				velocityGenerator.transform.position = Vector3.Max (velocityGenerator.transform.position, Vector3.zero);
				velocityGenerator.transform.position = Vector3.Min (velocityGenerator.transform.position, size);

			}



		}

		// Checking velocityGenerator makes dragging do nothing when the press missed the layer.
		if (Input.GetMouseButton (0) && velocityGenerator) {

			RaycastHit hitInfo;

			if (Physics.Raycast (Camera.main.ScreenPointToRay(Input.mousePosition), out hitInfo, Mathf.Infinity, layerMask)) {

				velocityGenerator.transform.position = hitInfo.point;
				velocityGenerator.transform.position = Vector3.Max (velocityGenerator.transform.position, Vector3.zero);
				velocityGenerator.transform.position = Vector3.Min (velocityGenerator.transform.position, size);
			}


		}

		// Release always clears the reference and restores the cursor.
		if (Input.GetMouseButtonUp (0)) {
			Destroy (velocityGenerator, 0);
			velocityGenerator = null;
			Screen.showCursor = true;
		}
	}
}
