/*
 * Scatters 20 light ray instances at random x and z inside the FlockSimulator volume at y = 0,
 * using the prefab's rotation, and parents them under this object.
 */
using UnityEngine;

public class LightRaySpawner : MonoBehaviour {
	
	public GameObject lightRay;

	void Start () {
		Vector3 size = GameObject.Find ("Simulation").GetComponent<FlockSimulator>().size;
		
		for(int i = 0; i < 20; i ++) {

			GameObject g = Instantiate(
					lightRay, 
					new Vector3(Random.Range(0, size.x), 0, Random.Range(0, size.z))
					, lightRay.transform.rotation
				) as GameObject;

			g.transform.parent = transform;
		}
	}

	void Update () {
	
	}
}
