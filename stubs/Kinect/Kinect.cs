// Stand-in for the Kinect device and its driver, which can't be had here: no device is read.
using UnityEngine;

// The sensor's behaviour: Instance is set when it wakes in a scene.
public class KinectSensor : MonoBehaviour {

	public static KinectSensor Instance;

	void Awake () {
		Instance = this;
	}
}

namespace Kinect {

	public struct NuiSkeletonFrame {
	}
}
