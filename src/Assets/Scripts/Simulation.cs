/*
 * Start and Update are empty, so the component adds no runtime behaviour.
 */
using UnityEngine;

public class Simulation : MonoBehaviour {
	
	void Start () {
	
	}
	
	void Update () {
	
	}
}
