/*
 * Declares a sensor contract: placement queries plus a poll and a get method for each of skeleton,
 * colour and depth data.
 */
using UnityEngine;

namespace Kinect
{
	public interface KinectInterface{
		float getSensorHeight();
		Vector3 getKinectCenter();
		Vector4 getLookAt();
		bool pollSkeleton();
		NuiSkeletonFrame getSkeleton();
		bool pollColor();
		Color32[] getColor();
		bool pollDepth();
		short[] getDepth();
		}	
}
