/*
 * Applies the graphics toggles exposed as properties and adjusts fog each frame to the
 * FlockSimulator bounds. After rendering it draws wireframe boxes around occupied flocking cells
 * when UserInterface asks for them. Each property setter stores its flag and applies the effect at
 * once, so reading a property returns the last value set.
 */
using UnityEngine;

public class Visualiser : MonoBehaviour {
	
	public Material lineMaterial;
	
	private FlockSimulator flockSimulator;
	private UserInterface userInterface;

	public GameObject[] causticsLights;
	public GameObject plants;

	bool caustics = true;
	bool shadows = true;
	bool vegetation = true;

	public bool Vegetation {
		get { return vegetation; } 
		set { SetVegetationEnabled(value); }
	}

	public bool Caustics {
		get { return caustics; } 
		set { SetCausticsEnabled(value); }
	}

	public bool Shadows {
		get { return shadows; }
		set { SetShadowsEnabled(value); }
	}

	void SetCausticsEnabled(bool isEnabled) {
		caustics = isEnabled;
		for(int i = 0; i < causticsLights.Length; i ++) {
			causticsLights[i].SetActive(isEnabled);
		}
	}

	void SetShadowsEnabled(bool isEnabled) {
		shadows = isEnabled;
		
	  	if(isEnabled) {
			// Looks the light up by name on every change, so an object with that exact name must
			// exist.
			GameObject.Find ("Warm Directional light").light.shadows = LightShadows.Hard;
		} else {		
			GameObject.Find ("Warm Directional light").light.shadows = LightShadows.None;
		}
	}

	void SetVegetationEnabled(bool isEnabled) {
		// The assignment stores the flag and passes the same value to SetActive.
		plants.SetActive(vegetation = isEnabled);
	}
	
	void Start() {
		flockSimulator = GameObject.Find("Simulation").GetComponent<FlockSimulator>();
		userInterface = GetComponent<UserInterface>();

		RenderSettings.fog = true;
	}
	
	void Update() {
		Ray ray = new Ray(transform.position, transform.forward);

		float start = 250;
		float end = 750;

		// Inside the volume, fog starts at the camera. Outside, the out parameter replaces start
		// with the distance where the view ray enters the volume, and fog ends 750 units further
		// on: entry at 300 gives fog from 300 to 1050. If the ray misses, the previous fog
		// settings stay.
		if(flockSimulator.bounds.Contains(transform.position)) {
			RenderSettings.fogStartDistance = 0;
			RenderSettings.fogEndDistance = end;
		} else {
			if(flockSimulator.bounds.IntersectRay(ray, out start)) {
				RenderSettings.fogStartDistance = start;
				RenderSettings.fogEndDistance = end + start;
			}
		}
	}
	
	/// <summary>
	/// Runs after this camera renders, so the GL lines are drawn over the scene.
	/// </summary>
	void OnPostRender() {
		if(userInterface.showCells) {
			DrawCells();
		}
	}
	
	private void DrawCells() {
		Cell[,,] cells = flockSimulator.cells;
		
		lineMaterial.color = Color.green + Color.white * 0.5f;
		// SetPass must come before GL.Begin so the lines use this material.
		lineMaterial.SetPass(0);
		
		GL.Begin(GL.LINES);
		
		// With no cell array, Begin and End still pair up and nothing is drawn.
		if( cells != null ) {
			for(int i = 0; i < cells.GetLength(0); i ++) {
				for(int j = 0; j < cells.GetLength(1); j ++) {
					for(int k = 0; k < cells.GetLength(2); k ++) {
						// Only cells that hold at least one boid are outlined.
						if(cells[i, j, k].boids.Count != 0) {
							DrawCell(cells[i, j, k]);
						}
					}	
				}
			}
		}
		
		GL.End();
	}
	
	private void DrawCell(Cell cell) {		
		Vector3 max = cell.bounds.max;
		Vector3 min = cell.bounds.min;

		// Twenty-four vertices form twelve pairs, and GL.LINES draws each pair as one segment:
		// four edges along z, four along y and four along x.
		GL.Vertex3(min.x, min.y, min.z);
		GL.Vertex3(min.x, min.y, max.z);

		GL.Vertex3(min.x, max.y, min.z);
		GL.Vertex3(min.x, max.y, max.z);
		
		GL.Vertex3(max.x, max.y, min.z);
		GL.Vertex3(max.x, max.y, max.z);

		GL.Vertex3(max.x, min.y, min.z);	
		GL.Vertex3(max.x, min.y, max.z);
		
		GL.Vertex3(min.x, min.y, min.z);
		GL.Vertex3(min.x, max.y, min.z);
		
		GL.Vertex3(min.x, min.y, max.z);
		GL.Vertex3(min.x, max.y, max.z);
		
		GL.Vertex3(max.x, max.y, max.z);
		GL.Vertex3(max.x, min.y, max.z);
		
		GL.Vertex3(max.x, max.y, min.z);	
		GL.Vertex3(max.x, min.y, min.z);
		
		GL.Vertex3(min.x, min.y, min.z);
		GL.Vertex3(max.x, min.y, min.z);
		
		GL.Vertex3(min.x, min.y, max.z);
		GL.Vertex3(max.x, min.y, max.z);
		
		GL.Vertex3(max.x, max.y, max.z);
		GL.Vertex3(min.x, max.y, max.z);
		
		GL.Vertex3(max.x, max.y, min.z);	
		GL.Vertex3(min.x, max.y, min.z);
		
	}
	
	private void DrawLine(ref Vector3 start, ref Vector3 end) {
		GL.Vertex(start);
		GL.Vertex(end);
	}
}
