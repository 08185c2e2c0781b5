/*
 * Fills the terrain during Awake: first a grid of PlantTarget objects, then plantCount plants.
 * Both steps drop vertical rays from the top of the FlockSimulator volume to find the ground.
 * Perlin noise at the hit point picks the plant kind, so each kind grows in patches with a bare
 * band between them.
 */
using UnityEngine;

public class PlantSpawner : MonoBehaviour {
	
	public GameObject[] plants;
	public GameObject plantTargetPrefab;
	
	public float padding = 5;

	public int plantCount = 1000;

	float plantTargetCellSize = 100;
	
	void Awake() {
		Vector3 size = GameObject.Find ("Simulation").GetComponent<FlockSimulator>().size;

		//generate plant targets

		Vector3 position = new Vector3(plantTargetCellSize / 2, size.y, plantTargetCellSize / 2);

		// Targets sit at cell centres every 100 units, starting at 50. A volume 800 wide gives x =
		// 50, 150 … 750, which is eight per row.
		while(position.x < size.x) {
			while(position.z < size.z) {
				position.y = size.y;

				Ray ray = new Ray(position, Vector3.down);

				RaycastHit hit;

				if(Physics.Raycast(ray, out hit)) {
					// Targets float 100 units above the ground hit.
					position.y = hit.point.y + 100;
					
					GameObject target = Instantiate(plantTargetPrefab, position, Quaternion.identity) as GameObject;
					target.transform.parent = transform;
				} else {
					Debug.Log("Terrain geometry error");
				}

				position.z += plantTargetCellSize;
			}

			position.x += plantTargetCellSize;
			position.z = plantTargetCellSize / 2;
		}

		//generate plants

		int plantCount = 0;

		float scale = 100;

		// The local plantCount counts placements, and this.plantCount is the goal. A ray that
		// misses, or that lands where the noise is between 0.45 and 0.55, places nothing, and the
		// loop tries again.
		while(plantCount < this.plantCount) {
			Vector3 pos = new Vector3(Random.Range(padding, size.x - padding), size.y, Random.Range(padding, size.z - padding));
	
		  	Ray ray = new Ray(pos, Vector3.down);
			
			RaycastHit hit;
			
			if(Physics.Raycast(ray, out hit)) {
				// Noise below 0.45 picks plants[0] and noise above 0.55 picks plants[1], so plants
				// needs at least two entries.
				if(Mathf.PerlinNoise(hit.point.x / scale, hit.point.z / scale) < 0.45f) {
					GameObject plant = Instantiate(
						plants[0],
						hit.point,
						Quaternion.identity
						) as GameObject;
					
					plantCount ++;

					plant.transform.parent = transform;

					Vector3 s = plant.transform.localScale;
					// Stretches the height by a random factor from 1 to 1.25.
					s.y *= Random.Range(1, 1.25f);

					plant.transform.localScale = s;
				} else if(Mathf.PerlinNoise(hit.point.x / scale, hit.point.z / scale) > 0.55f) {
					GameObject plant = Instantiate(
						plants[1],
						hit.point,
						Quaternion.identity
						) as GameObject;

					plantCount ++;
					
					plant.transform.parent = transform;

					Vector3 s = plant.transform.localScale;
					s.y *= Random.Range(1, 1.25f);
					
					plant.transform.localScale = s;
				}
			}
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
