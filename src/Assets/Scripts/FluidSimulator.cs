/*
 * Connects Unity to a native fluid solver on a 16 × 16 × 16 grid that spans the FlockSimulator
 * volume. Other scripts queue velocity impulses with AddVelocity. On the next Update the impulses
 * are converted from world positions to cell indices and pushed into the solver, and then the
 * solver steps, so queued impulses always land before the step that uses them. Velocities are read
 * back per cell, either from a single cell with clamped indices or by trilinear blending between
 * cell centres. Awake must run before any of this, because it sets the cell size and initialises
 * the solver.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class FluidSimulator : MonoBehaviour {

	Vector3 max;
	
	/// <summary>
	/// Cells per axis. The debug drawing loop visits 16³ = 4096 cells and makes three native reads
	/// for each.
	/// </summary>
	int size = 16;
	
	[DllImport("FluidSolver")]
	static extern void init(int size, float diffusion, float viscosity, float dt);
	
	[DllImport("FluidSolver")]
	static extern void update();
	
	[DllImport("FluidSolver")]
	static extern float gvx(int px, int py, int pz);

	[DllImport("FluidSolver")]
	static extern float gvy(int px, int py, int pz);

	[DllImport("FluidSolver")]
	static extern float gvz(int px, int py, int pz);

	[DllImport("FluidSolver")]
	static extern Vector3 gv(int px, int py, int pz);
	
	[DllImport("FluidSolver")]
	static extern float addVelocity(int px, int py, int pz, float vx, float vy, float vz);
	
	/// <summary>
	/// World units per cell, taken from the volume's x extent and used for all three axes. A volume
	/// 800 wide gives 50.
	/// </summary>
	float cellSize;

	public bool drawVelocityField = true;
	
	/// <summary>
	/// Parallel lists: entry i of velocities belongs to entry i of positions, and both are emptied
	/// together after each flush.
	/// </summary>
	List<Vector3> velocities = new List<Vector3>();

	List<Vector3> positions = new List<Vector3>();

	int step = 1;

	Vector3 scale;
	
	void Awake() {
		max = GetComponent<FlockSimulator>().size;

		cellSize = max.x / size;
		
		// Grid size, diffusion, viscosity and time step are passed to the native solver only here.
		// The per-frame update call takes no arguments.
		init(size, 0.5f, 0.0001f, 0.01667f );
	}
	
	void AddVelocities() {
		for(int i = 0; i < velocities.Count; i ++) {
			// Converts the position in place to grid units, and truncation then picks the cell.
			// With 50-unit cells, world x 120 becomes 2.4, which is cell 2.
			positions[i] /= cellSize;

			int px = (int)positions[i].x;
			int py = (int)positions[i].y;
			int pz = (int)positions[i].z;

			addVelocity(px, py, pz, velocities[i].x, velocities[i].y, velocities[i].z);
		}
		
		velocities.Clear();
		positions.Clear();
	}

	public void Update () {
		AddVelocities();

		update();

		if(!drawVelocityField) return;
		
		for(int i = 0; i < size; i ++)
			for(int j = 0; j < size; j ++)
				for(int k = 0; k < size; k ++) {
					Vector3 v = new Vector3(gvx(i,j,k), gvy(i,j,k), gvz(i,j,k));
			
					Vector3 x = new Vector3((i + 0.5f) * cellSize, (j + 0.5f) * cellSize, (k + 0.5f) * cellSize);
			
					// Each line starts at the cell centre and is 10 units long. Its colour runs
					// from green at speed 0 to red at speed 2.
					Debug.DrawLine(x, x + v.normalized * 10, new Color(v.magnitude / 2f, 1f - v.magnitude / 2f, 0));
				}
	}
	
	public void AddVelocity(Vector3 position, Vector3 velocity) {
		velocities.Add(velocity);
		positions.Add(position);
	}

	public Vector3 GetVelocity2(Vector3 position) {
		// Positions outside the grid snap to the nearest edge cell.
		position /= cellSize;
		
		int px = (int)position.x;
		int py = (int)position.y;
		int pz = (int)position.z;

		px = Mathf.Clamp(px, 0, size - 1);
		py = Mathf.Clamp(py, 0, size - 1);
		pz = Mathf.Clamp(pz, 0, size - 1);

		return new Vector3(gvx(px, py, pz), gvy(px, py, pz), gvz(px, py, pz));
	}

	public Vector3 GetVelocityLerped(Vector3 position) {
		position /= cellSize;

		//between the centres of the cells around it; beyond the outer centres, the edge cell's value
		float x = Mathf.Clamp(position.x - 0.5f, 0, size - 1);
		float y = Mathf.Clamp(position.y - 0.5f, 0, size - 1);
		float z = Mathf.Clamp(position.z - 0.5f, 0, size - 1);

		// Capping the lower index at size - 2 keeps the + 1 neighbour inside the grid. Grid
		// coordinate 15.9 shifts to 15.4, clamps to 15, gives px = 14 and a fraction of 1, so the
		// result is exactly cell 15. Grid coordinate 3.7 gives px = 3 and a fraction of 0.2.
		int px = Mathf.Min((int)x, size - 2);
		int py = Mathf.Min((int)y, size - 2);
		int pz = Mathf.Min((int)z, size - 2);

		x -= px;
		y -= py;
		z -= pz;

		Vector3 v00 = Vector3.Lerp(GetCellVelocity(px, py, pz), GetCellVelocity(px + 1, py, pz), x);
		Vector3 v10 = Vector3.Lerp(GetCellVelocity(px, py + 1, pz), GetCellVelocity(px + 1, py + 1, pz), x);
		Vector3 v01 = Vector3.Lerp(GetCellVelocity(px, py, pz + 1), GetCellVelocity(px + 1, py, pz + 1), x);
		Vector3 v11 = Vector3.Lerp(GetCellVelocity(px, py + 1, pz + 1), GetCellVelocity(px + 1, py + 1, pz + 1), x);

		// Blends the four x-blended edges along y, then along z, which completes the trilinear
		// interpolation.
		return Vector3.Lerp(Vector3.Lerp(v00, v10, y), Vector3.Lerp(v01, v11, y), z);
	}

	Vector3 GetCellVelocity(int px, int py, int pz) {
		return new Vector3(gvx(px, py, pz), gvy(px, py, pz), gvz(px, py, pz));
	}

	public Vector3 GetVelocity(Vector3 position) {
		position /= cellSize;

		int px = (int)position.x;
		int py = (int)position.y;
		int pz = (int)position.z;

		px = Mathf.Clamp(px, 0, size - 1);
		py = Mathf.Clamp(py, 0, size - 1);
		pz = Mathf.Clamp(pz, 0, size - 1);

		// Uses the same clamped cell as GetVelocity2, but returns whatever the native gv returns
		// for that cell.
		return gv(px, py, pz);
	}
}
