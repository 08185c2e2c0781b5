/*
 * Simulates a flock of boid GameObjects inside a box that runs from the origin to size, using a
 * uniform grid of cells so each boid only checks boids in nearby cells. Init builds the grid,
 * samples the terrain height of each column with downward raycasts, precomputes each cell's
 * neighbor cells and spawns the boids. Update rebuilds cell membership from positions, then
 * computes every boid's acceleration from alignment, cohesion, separation and obstacle terms. Only
 * after all accelerations are computed does it integrate velocity and position, mixing in a
 * velocity sampled from the FluidSimulator on the same GameObject. When useMultiThreading is set,
 * both steps are split across threads by interleaved index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class FlockSimulator : MonoBehaviour {

	/// <summary>
	/// Selects the threaded or single-threaded path for neighbor setup in Init and for both
	/// flocking phases in Update.
	/// </summary>
	public bool useMultiThreading;

	/// <summary>
	/// Target population; Update moves boids.Count toward it by at most 25 additions or removals
	/// per frame.
	/// </summary>
	public int boidCount;
	/// <summary>
	/// The chosen prefab index becomes the boid's type, and only boids of the same type align and
	/// cohere with each other.
	/// </summary>
	public GameObject[] boidModels;

	public Vector3 size;
	/// <summary>
	/// Edge length of a grid cell; a position maps to cell (int)(position / cellSize) on each axis,
	/// e.g. x = 37 with cellSize 10 lands in column 3.
	/// </summary>
	public float cellSize;

	/// <summary>
	/// Cached squares let the neighbor loops compare sqrMagnitude without a square root; they are
	/// recomputed only in Init, so later edits to the public distances need Restart.
	/// </summary>
	float desiredSeperationSquared;
	float neighborDistanceSquared;

	public float alignmentCoefficient = 1.0f;
	public float cohesionCoefficient = 1.0f;
	public float seperationCoefficient = 1.5f;

	public float neighborDistance = 25.0f;
	public float desiredSeparation = 20.0f;

	/// <summary>
	/// Set in Init to the processor count; worker threadIndex handles indices threadIndex,
	/// threadIndex + threadCount, and so on.
	/// </summary>
	public int threadCount;
	public int activeCellCount;

	/// <summary>
	/// Terrain height per grid column (x, z), left at 0 where the raycast found no ground.
	/// </summary>
	float[,] heightMap;
	/// <summary>
	/// Larger of the neighbor and separation distances; decides which cells are neighbors, so both
	/// rules find every boid in range.
	/// </summary>
	float searchRange;

	public Bounds bounds;

	List<Boid> boids;
	public Cell[,,] cells;

	Thread[] threads;
	FluidSimulator fluidSimulator;

	/// <summary>
	/// Largest number of boids in one cell at the last UpdateCells; maxSoFar keeps the highest
	/// value seen across frames.
	/// </summary>
	public int maxCellDensity;
	public int maxSoFar;

	/// <summary>
	/// Replaced in Init by the single bit of the Ground layer, so height raycasts hit only ground
	/// colliders.
	/// </summary>
	int layerMask = 1;

	void Awake()
	{
		Init ();
	}

	/// <summary>
	/// Order matters: the cached squares and searchRange must exist before neighbors are built,
	/// InitCells must precede InitHeightMap because the height map is sized from the cell array,
	/// and InitBoids comes last because AddBoid reads heightMap.
	/// </summary>
	void Init()
	{
		desiredSeperationSquared = desiredSeparation * desiredSeparation;
		neighborDistanceSquared = neighborDistance * neighborDistance;
		layerMask = 1 << LayerMask.NameToLayer("Ground");

		fluidSimulator = GetComponent<FluidSimulator>();

		threadCount = SystemInfo.processorCount;
		threads = new Thread[threadCount];

		searchRange = Mathf.Max (neighborDistance, desiredSeparation);
		// Centered at size / 2 with full size, so the box spans 0 to size on every axis.
		bounds = new Bounds (size / 2, size);

		InitCells ();
		InitHeightMap ();

		if (useMultiThreading) {

			for (int i = 0; i < threadCount; ++i) {
				// Copied per iteration so each lambda captures its own index rather than the
				// shared loop variable.
				int threadIndex = i;
				threads [i] = new Thread (() => {
					InitNeighbors_worker (threadIndex);
				});
				threads [i].Start ();
			}

			// Joining here makes every neighbor list complete before Init continues.
			for (int i = 0; i < threadCount; ++i) {
				threads [i].Join ();
			}

		} else {
			InitNeighbors ();
		}

		InitBoids ();

	}

	/// <summary>
	/// Destroys every boid's GameObject and reruns Init, which rebuilds the grid, height map and
	/// boids from the current inspector values.
	/// </summary>
	public void Restart()
	{
		for (int i = 0; i < boids.Count; i++) {
			Destroy (boids [i].view, 0);
		}

		Init ();
	}

	void Update () {

		// E.g. raising boidCount by 100 takes four frames to fill.
		for(int i = 0; i < 25 && boids.Count < boidCount; ++i)
			AddBoid();

		for(int i = 0; i < 25 && boids.Count > boidCount; ++i)
			RemoveBoid ();

		// Must precede the acceleration step so each boid's cell and every cell's list match
		// current positions.
		UpdateCells ();

		if (useMultiThreading) {

			for (int i = 0; i < threadCount; ++i) {
				int threadIndex = i;
				threads[i] = new Thread(() => {UpdateFlocking_worker(threadIndex);});
				threads [i].Start ();
			}

			// All accelerations must finish before any position moves, because GetAcceleration
			// reads other boids' positions and velocities; this join keeps every boid's steering
			// based on the same snapshot.
			for (int i = 0; i < threadCount; ++i) {
				threads [i].Join ();
			}

			for (int i = 0; i < threadCount; ++i) {
				int threadIndex = i;
				threads[i] = new Thread(() => {ApplyFlocking_worker(threadIndex);});
				threads[i].Start ();
			}

			for (int i = 0; i < threadCount; ++i) {
				threads[i].Join ();
			}

		} else {

			UpdateFlocking ();
			ApplyFlocking ();

		}


		// Transforms are written only here, on the main thread, after all worker threads have
		// joined.
		for( int i = 0; i < boids.Count; ++i)
		{

			boids[i].transform.position = boids[i].position;

			// Skipped for near-zero velocity, where LookRotation has no direction; otherwise the
			// rotation turns 5% of the way toward the heading each frame.
			if(boids[i].velocity.magnitude > 0.001f)
				boids[i].transform.rotation = Quaternion.Lerp(boids[i].transform.rotation, Quaternion.LookRotation(boids[i].velocity), 0.05f);
		}
	}

	/// <summary>
	/// Casts a ray downward from the box top through the center of each (x, z) column and stores
	/// the height of the Ground hit.
	/// </summary>
	void InitHeightMap()
	{
		heightMap = new float[cells.GetLength(0), cells.GetLength(2)];

		for (int i = 0; i < heightMap.GetLength(0); i++) {
			for (int j = 0; j < heightMap.GetLength(1); j++) {

				Vector3 origin = new Vector3((i + 0.5f) * cellSize, size.y, (j + 0.5f) * cellSize);
				Ray ray = new Ray (origin, Vector3.down);
				RaycastHit hitInfo;

				if (Physics.Raycast (ray, out hitInfo, Mathf.Infinity, layerMask)) {
					heightMap [i, j] = hitInfo.point.y;
				}
			}
		}
	}

	void InitBoids()
	{
		boids = new List<Boid>(boidCount);

		for (int i = 0; i < boidCount; ++i) {
			AddBoid ();
		}
	}

	public void AddBoid()
	{
		Vector3 position = new Vector3 (Random.Range (0, size.x), 0, Random.Range (0, size.z));
		// Height is random between the terrain under the spawn column and the box top, and never
		// below 0.
		position.y = Mathf.Max (0, Random.Range (heightMap [(int)(position.x / cellSize), (int)(position.z / cellSize)], size.y));

		int index = Random.Range (0, boidModels.Length);
		GameObject model = Instantiate (boidModels [index], position, Quaternion.identity) as GameObject;
		model.transform.parent = transform;

		// Scale is random between 1x and 2x per boid; the simulation never reads the transform
		// scale.
		model.transform.localScale *= Random.Range(1.0f, 2.0f);

		Boid boid = new Boid (model);
		boid.type = index;

		boid.position = position;
		// Overwrites the random velocity set in the Boid constructor, and the view starts facing
		// it.
		boid.velocity = Random.insideUnitSphere;
		boid.view.transform.rotation = Quaternion.LookRotation(boid.velocity);

		boids.Add (boid);
	}

	/// <summary>
	/// Removes the most recently added boid and destroys its GameObject.
	/// </summary>
	void RemoveBoid()
	{
		Destroy (boids [boids.Count - 1].view, 0);
		boids.RemoveAt (boids.Count - 1);
	}

	void UpdateFlocking_worker(int threadIndex)
	{
		// Interleaved split: with 4 threads, thread 1 handles boids 1, 5, 9 and so on, so no two
		// threads write the same boid.
		for (int i = threadIndex; i < boids.Count; i += threadCount) {

			//Calculate new acceleration but don't apply it yet
			boids [i].acceleration = GetAcceleration (boids [i]);
		}
	}

	void ApplyFlocking_worker(int threadIndex)
	{
		for (int i = threadIndex; i < boids.Count; i += threadCount) {
			
			Vector3 fluidVelocity = fluidSimulator.GetVelocity (boids [i].position);

			boids [i].velocity += boids [i].acceleration;
			boids [i].velocity = Vector3.ClampMagnitude (boids [i].velocity, boids [i].maxSpeed);

			// Only a quarter of the fluid velocity is kept in the boid's own velocity; the other
			// three quarters move the position this step without persisting.
			float fluidVelocityShare = 0.25f;

			boids [i].position += boids [i].velocity + fluidVelocity * (1.0f - fluidVelocityShare);
			boids [i].velocity += fluidVelocity * fluidVelocityShare;

			// Clamping to 0.999 of the box keeps (int)(position / cellSize) inside the cell array,
			// which InitCells sized with the same factor.
			boids [i].position = Vector3.Min (boids [i].position, bounds.size * 0.999f);
			boids [i].position = Vector3.Max (boids [i].position, Vector3.zero);

			boids [i].acceleration = Vector3.zero;

			Vector3 projected = boids [i].velocity;
			projected.y = 0.0f;

			// Turns velocity at most 2 degrees per frame toward its horizontal projection without
			// changing its length, gradually flattening climbs and dives.
			boids [i].velocity = Vector3.RotateTowards (boids [i].velocity, projected, 2.0f * Mathf.Deg2Rad, 0.0f);
		}
	}

	/// <summary>
	/// Scans every boid in the neighbor cells of the boid's cell. Separation sums, for each boid
	/// closer than desiredSeparation, the away vector divided by the squared distance; that vector
	/// has length 1 / distance, e.g. 0.25 at distance 4. Alignment and cohesion count only
	/// same-type boids within neighborDistance. Each term becomes a steering force: desired
	/// velocity at maxSpeed minus current velocity, clamped to maxForce.
	/// </summary>
	Vector3 GetAcceleration(Boid boid)
	{
		Vector3 alignment = Vector3.zero;
		Vector3 cohesion = Vector3.zero;
		Vector3 seperation = Vector3.zero;
		int alignmentCounter = 0;
		int seperationCounter = 0;

		foreach (Cell cell in boid.cell.neighbors)
		{

			var neighborBoidCollection = cell.boids;

			for (int i = 0; i < neighborBoidCollection.Count; i++) {

			    var neighborBoid = neighborBoidCollection [i];

				// Reference check skips the boid itself, which is in its own cell's list because
				// that cell is always its own neighbor.
				if (boid == neighborBoid)
					continue;
				
				var difference = boid.position - neighborBoid.position;
				float boidDistanceSquared = difference.sqrMagnitude;

				if (boidDistanceSquared < desiredSeperationSquared) {
					difference /=  boidDistanceSquared;
					seperation += difference;
					seperationCounter++;
				}

				if (boid.type == neighborBoid.type && boidDistanceSquared < neighborDistanceSquared) {
					alignment += neighborBoid.velocity;
					cohesion += neighborBoid.position;
					alignmentCounter++;
				}

			}

		}

		// With no qualifying neighbor, alignment and cohesion stay zero.
		if (alignmentCounter > 0) {
			cohesion /= alignmentCounter;

			cohesion = Steer(boid, cohesion, false);

			alignment.Normalize ();
			alignment *= boid.maxSpeed;
			alignment -= boid.velocity;
			alignment = Vector3.ClampMagnitude (alignment, boid.maxForce);
		}

		if (seperationCounter > 0) {
			seperation.Normalize ();
			seperation *= boid.maxSpeed;
			seperation -= boid.velocity;
			seperation = Vector3.ClampMagnitude (seperation, boid.maxForce);
		}

		// Obstacle avoidance is added with no coefficient and no clamp.
		return alignment * alignmentCoefficient + seperation * seperationCoefficient + cohesion * cohesionCoefficient + Obstacles(boid);
	}

	/// <summary>
	/// Takes alignment and cohesion from per-cell sums weighted by cell distance instead of
	/// per-boid tests. Starting from minus the boid's own velocity and position, with count -1,
	/// offsets one copy of the boid's own entry in its cell's sums. Separation still loops over
	/// individual boids and is averaged before normalizing.
	/// </summary>
	Vector3 GetAccelerationUsingSums(Boid boid)
	{
		Vector3 alignment = -boid.velocity;
		Vector3 cohesion = -boid.position;
		Vector3 seperation = Vector3.zero;
		int seperationCounter = 0;

		float count = -1.0f;

		foreach (var cell in boid.cell.neighbors) {
			
			var neighborBoidCollection = cell.boids;

			int neighborCollectionCount = neighborBoidCollection.Count;

			// Reads the weight at the same index as the cell in neighbors; only
			// InitNeighbors_worker fills weights, in step with neighbors.
			float weight = boid.cell.weights [boid.cell.neighbors.IndexOf (cell)];

			count += neighborCollectionCount * weight;
			cohesion += cell.positionSum * weight;
			alignment += cell.velocitySum * weight;
				
			for (int i = 0; i < neighborCollectionCount; ++i) {

				var neighborBoid = neighborBoidCollection [i];

				if (boid == neighborBoid)
					continue;

				var difference = boid.position - neighborBoid.position;
				float boidDistanceSquared = difference.sqrMagnitude;

				if (boidDistanceSquared < desiredSeperationSquared) {
					difference /= boidDistanceSquared;
					seperation += difference;
					seperationCounter++;
				}
					

			}
		}

		// count is a weighted boid count, so cohesion becomes a weighted mean position; the 0.01
		// threshold avoids dividing by a near-zero count.
		if (count > 0.01f) {
			cohesion /= count;

			cohesion = Steer(boid, cohesion, false);

			alignment.Normalize ();
			alignment *= boid.maxSpeed;
			alignment -= boid.velocity;
			alignment = Vector3.ClampMagnitude (alignment, boid.maxForce);
		}
			
		if (seperationCounter > 0) {
			seperation /= seperationCounter;
			seperation.Normalize ();
			seperation *= boid.maxSpeed;
			seperation -= boid.velocity;
			seperation = Vector3.ClampMagnitude (seperation, boid.maxForce);
		}
				

		return alignment * alignmentCoefficient + seperation * seperationCoefficient + cohesion * cohesionCoefficient + Obstacles(boid);
	}

	void UpdateFlocking()
	{
		for (int i = 0; i < boids.Count; ++i) {

			//Calculate new acceleration but don't apply it yet
			boids [i].acceleration = GetAcceleration (boids [i]);		
		}
	}

	/// <summary>
	/// Single-threaded counterpart of ApplyFlocking_worker: the full fluid velocity moves the
	/// position, and a quarter of the velocity sampled at the new position is added to the
	/// velocity.
	/// </summary>
	void ApplyFlocking()
	{
		for (int i = 0; i < boids.Count; ++i) {

			//Update newly computed velocity & position, assume the mass is equal to 1.0
			//update the velocity and position using Euler integration
			boids [i].velocity += boids [i].acceleration;
			boids [i].velocity = Vector3.ClampMagnitude (boids [i].velocity, boids [i].maxSpeed);
			boids [i].position += boids [i].velocity + fluidSimulator.GetVelocity(boids[i].position);
			boids [i].velocity += fluidSimulator.GetVelocity (boids [i].position) * 0.25f;
			boids [i].position = Vector3.Min (boids [i].position, bounds.size * 0.999f);
			boids [i].position = Vector3.Max (boids [i].position, Vector3.zero);


			boids [i].acceleration = Vector3.zero;

			// Rotation - Modify up direction only
			Vector3 projected = boids [i].velocity;
			projected.y = 0.0f; // Project on horizontal plane
			boids [i].velocity = Vector3.RotateTowards (boids [i].velocity, projected, 2.0f * Mathf.Deg2Rad, 0.0f);			
		}
	}

	//Obstacle avoidance
	public Vector3 Obstacles( Boid boid )
	{
		// Pushes away from each box face closer than 20 units, with strength 1 / (distance +
		// 0.01); e.g. x = 5 gives about 0.2 toward +x. The floor is replaced by the terrain height
		// of the boid's column, and the absolute value makes that push upward whether the boid is
		// above or below the terrain.
		Vector3 result = Vector3.zero;
		float distanceThreshold = 20.0f;
		float epsilon = 0.01f;
		
		Vector3 cellPosition = boid.position;
		cellPosition /= cellSize;

		int xPosition = (int)cellPosition.x;
		int zPosition = (int)cellPosition.z;

		// The boid must be inside the box so its column index stays inside heightMap.
		float terrainMax = heightMap [xPosition, zPosition];


		if(Mathf.Abs( boid.position.x ) < distanceThreshold) result += Vector3.right/(Mathf.Abs (boid.position.x ) + epsilon);
		if(Mathf.Abs( boid.position.y - terrainMax ) < distanceThreshold) result += Vector3.up/(Mathf.Abs(boid.position.y - terrainMax) + epsilon);
		if(Mathf.Abs( boid.position.z ) < distanceThreshold) result += Vector3.forward/(Mathf.Abs(boid.position.z) + epsilon);

		if(Mathf.Abs( boid.position.x - size.x ) < distanceThreshold) result -= Vector3.right/(Mathf.Abs(boid.position.x - size.x) + epsilon);
		if(Mathf.Abs( boid.position.y - size.y ) < distanceThreshold) result -= Vector3.up/(Mathf.Abs(boid.position.y - size.y) + epsilon);
		if(Mathf.Abs( boid.position.z - size.z ) < distanceThreshold) result -= Vector3.forward/(Mathf.Abs(boid.position.z - size.z) + epsilon);

		return result;
	}

	// Alignment
	Vector3 Align(Boid boid)
	{
		Vector3 alignmentPosition = Vector3.zero;
		int alignmentCounter = 0;
		int neighborCount =  boid.cell.neighbors.Count;
		int count;

		for (int i = 0; i < neighborCount; i++) {
			
			var neighbors = boid.cell.neighbors [i].boids;

			count = neighbors.Count;
			for (int j = 0; j < count; j++) {
				
				var neighborBoid = boid.cell.neighbors [i].boids [j];

				if (boid.type != neighborBoid.type)
					continue;

				float boidDistance = Vector3.Distance (boid.position, neighborBoid.position);

				// A distance above 0 excludes the boid itself and any boid at exactly the same
				// point.
				if (boidDistance > 0.0f && boidDistance < neighborDistance) {
					alignmentPosition += neighborBoid.velocity;
					alignmentCounter++;
				}
			}
		}

		if (alignmentCounter > 0)
			alignmentPosition /= alignmentCounter;

		if (alignmentPosition.magnitude > 0) {
			alignmentPosition.Normalize ();
			alignmentPosition *= boid.maxSpeed;
			alignmentPosition -= boid.velocity;
			alignmentPosition = Vector3.ClampMagnitude (alignmentPosition, boid.maxForce);
		}

		return alignmentPosition;
	}

	// Cohesion
	Vector3 Cohesion(Boid boid)
	{
		// Averages the positions of same-type boids within neighborDistance and steers toward that
		// center; returns zero when none qualify.
		Vector3 cohesionPosition = Vector3.zero;	
		int cohesionCounter = 0;

		int neighborsCount = boid.cell.neighbors.Count;
		int count;
		for (int i = 0; i < neighborsCount; i++) {
			count = boid.cell.neighbors [i].boids.Count;
			for (int j = 0; j < count; j++) {
				var neighborBoid = boid.cell.neighbors [i].boids [j];

				if (boid.type != neighborBoid.type)
					continue;

				float boidDistance = Vector3.Distance (boid.position, neighborBoid.position);
			
				if (boidDistance > 0.0f && boidDistance < neighborDistance) {
					cohesionPosition += neighborBoid.position;
					cohesionCounter++;
				}
			}
		}
	
		if (cohesionCounter > 0) {
			cohesionPosition /= cohesionCounter;
			return Steer (boid, cohesionPosition, false);
		}

		return cohesionPosition;
	}

	//Seperation
	Vector3 Seperate(Boid boid)
	{
		Vector3 seperationPosition = Vector3.zero;
		int seperationCounter = 0;
		int neighborsCount = boid.cell.neighbors.Count;
		int count;
		for (int i = 0; i < neighborsCount; i++) {
			count = boid.cell.neighbors [i].boids.Count;
			for (int j = 0; j < count; j++) {
				var neighborBoid = boid.cell.neighbors [i].boids [j];

				float boidDistance = Vector3.Distance (boid.position, neighborBoid.position);

				if (boidDistance > 0.0f && boidDistance < desiredSeparation) {
				
					Vector3 difference = boid.position - neighborBoid.position;

					// Normalizing and then dividing by the distance gives length 1 / distance, so
					// a boid 2 units away counts 0.5 and one 10 away counts 0.1; this rule ignores
					// type.
					difference.Normalize ();
					difference /= boidDistance;
					seperationPosition += difference;
					seperationCounter++;
				}
			}
		}

		if (seperationCounter > 0) {
			seperationPosition /= seperationCounter;
		}

		if (seperationPosition.magnitude > 0) {
			seperationPosition.Normalize ();
			seperationPosition *= boid.maxSpeed;
			seperationPosition -= boid.velocity;
			seperationPosition = Vector3.ClampMagnitude (seperationPosition, boid.maxForce);
		}

		return seperationPosition;
	}

	// steering force towards a target
	// with slowdown, the desired speed drops as the boid gets closer to the target
	public Vector3 Steer( Boid boid, Vector3 target, bool slowdown )
	{
		// Desired velocity points at the target at maxSpeed, and the force is desired minus
		// current velocity, clamped to maxForce. E.g. maxSpeed 1, velocity (0, 0, 0.5), target
		// along +x: desired (1, 0, 0), difference (1, 0, -0.5), length about 1.12, clamped to
		// 0.05.
		Vector3 result = Vector3.zero;
		Vector3 targetDirection = target - boid.position;

		float targetDistance = targetDirection.magnitude;
		
		if(targetDistance > 0)
		{			
			targetDirection.Normalize ();

			// With slowdown, speed scales linearly inside 100 units, so at 50 units the desired
			// speed is half of maxSpeed.
			if(slowdown && targetDistance < 100.0f ) targetDirection *= boid.maxSpeed * (targetDistance/100.0f);
			else targetDirection *= boid.maxSpeed;
			
			result = targetDirection - boid.velocity;
			
			result = Vector3.ClampMagnitude(result, boid.maxForce);			
		}
		else
			Debug.Log("hmm");
		
		return result;
	}

	/// <summary>
	/// Rebuilds grid membership each frame: every boid is added to the cell containing it, its cell
	/// reference is updated, and that cell's position and velocity sums grow.
	/// </summary>
	void UpdateCells()
	{
		// Required first because cells keep their lists and sums between frames.
		ClearCells ();
		maxCellDensity = 0;
		activeCellCount = 0;

		for (int i = 0; i < boids.Count; i++) {

			Vector3 index = boids [i].position;
			index /= cellSize;

			int x = (int)index.x;
			int y = (int)index.y;
			int z = (int)index.z;

			cells[x,y,z].boids.Add(boids[i]);
			boids[i].cell = cells[x,y,z];

			//Add to the cell's sums
			cells [x, y, z].positionSum += boids [i].position;
			cells [x, y, z].velocitySum += boids [i].velocity;

			// isActive marks the cells ClearCells must reset next frame and makes each occupied
			// cell count once.
			if (!cells [x, y, z].isActive) {
				cells [x, y, z].isActive = true;
				activeCellCount++;
			}

			if(cells[x, y, z].boids.Count > maxCellDensity)
			{
				maxCellDensity = cells [x, y, z].boids.Count;
			}
		}

		if (maxCellDensity > maxSoFar) {
			maxSoFar = maxCellDensity;
		}
	}

	//clear all the cells of their boids
	void ClearCells()
	{
		// Only active cells need work, since inactive ones already have empty lists and zero sums.
		for (int x = 0; x < cells.GetLength (0); x++) {

			for (int y = 0; y < cells.GetLength (1); y++) {

				for (int z = 0; z < cells.GetLength(2); z++) {

					if (cells [x, y, z].isActive) {
						cells [x, y, z].isActive = false;

						cells [x, y, z].boids.Clear ();

						cells [x, y, z].positionSum = Vector3.zero;
						cells [x, y, z].velocitySum = Vector3.zero;
					}

				}
			}
		}
	}

	//initialize cells
	void InitCells()
	{
		// The 0.999 factor avoids an extra cell when size is an exact multiple of cellSize: size
		// 100 with cellSize 10 gives 9.99, so 9 + 1 = 10 cells, while size 105 gives 10 + 1 = 11
		// to cover the remainder.
		Vector3 workingSize = bounds.size;
		workingSize *= 0.999f;

		Vector3 numCells = workingSize / cellSize;

		Vector3 extents = new Vector3 (cellSize, cellSize, cellSize) * 0.5f;

		cells = new Cell[(int)(numCells.x + 1), (int)(numCells.y + 1), (int)(numCells.z + 1)];

		// Centers start half a cell from the origin and step by cellSize; y and z restart at each
		// outer iteration.
		Vector3 center = Vector3.one * cellSize * 0.5f;

		for (int x = 0; x < cells.GetLength (0); x++) {

			center.y = cellSize * 0.5f;

			for (int y = 0; y < cells.GetLength (1); y++) {

				center.z = cellSize * 0.5f;

				for (int z = 0; z < cells.GetLength(2); z++) {
					cells[x, y, z] = new Cell(center, extents);
					
					center.z += cellSize;
				}

				center.y += cellSize;
			}

			center.x += cellSize;
		}
	}

	//For each cell, add the cells within the search radius to its list of neighbors, with weights (used in multithreading)
	void InitNeighbors_worker(int threadIndex)
	{
		// A cell more than this many indices away on an axis cannot lie within searchRange; e.g.
		// searchRange 25 with cellSize 10 gives 3, so candidates span x - 3 to x + 3.
		int cellSearchRange = (int)(searchRange / cellSize) + 1;

		float searchRangeRadiusSquared = searchRange * searchRange;

		CellIndex cellIndex = new CellIndex (0, 0, 0);
		CellIndex neighborCellIndex = new CellIndex (0, 0, 0);

		// Each thread fills the lists of its own x slices only, so no two threads add to the same
		// cell's lists.
		for (int x = threadIndex; x < cells.GetLength (0); x += threadCount) {

			cellIndex.x = x;

			// Clamped to the grid; the upper bound is exclusive, hence the + 1.
			int cellMinX = Mathf.Max (x - cellSearchRange, 0);
			int cellMaxX = Mathf.Min (x + cellSearchRange + 1, cells.GetLength (0));

			for (int y = 0; y < cells.GetLength (1); y++) {

				cellIndex.y = y;

				int cellMinY = Mathf.Max (y - cellSearchRange, 0);
				int cellMaxY = Mathf.Min (y + cellSearchRange + 1, cells.GetLength (1));

				for (int z = 0; z < cells.GetLength (2); z++) {

					cellIndex.z = z;

					int cellMinZ = Mathf.Max (z - cellSearchRange, 0);
					int cellMaxZ = Mathf.Min (z + cellSearchRange + 1, cells.GetLength (2));

					for (int i = cellMinX; i < cellMaxX; i++) {
						neighborCellIndex.x = i;

						for (int j = cellMinY; j < cellMaxY; j++) {

							neighborCellIndex.y = j;

							for (int k = cellMinZ; k < cellMaxZ; k++) {

								neighborCellIndex.z = k;

								// Keeps a cell when the gap between the two cells' nearest points
								// is within searchRange, so every boid within range of a boid here
								// sits in one of the neighbors.
								if (CellIndex.GetMinDistanceSquared (cellIndex, neighborCellIndex, cellSize) <= searchRangeRadiusSquared) {

									cells [x, y, z].neighbors.Add (cells [i, j, k]);

									int xDifference = Mathf.Abs (cellIndex.x - neighborCellIndex.x);
									int yDifference = Mathf.Abs (cellIndex.y - neighborCellIndex.y);
									int zDifference = Mathf.Abs (cellIndex.z - neighborCellIndex.z);

									// Weight falls with the index distance between cells: the cell
									// itself gets 1 / 0.5 = 2, a face neighbor 1 / 1.5 ≈ 0.67.
									float weight = 1.0f / (Mathf.Sqrt (xDifference * xDifference + yDifference * yDifference + zDifference * zDifference) + 0.5f);
									cells [x, y, z].weights.Add (weight);
								}
							}
						}
					}
					
					cells [x, y, z].neighbors.TrimExcess ();
				}
			}


		}
	}

	/// <summary>
	/// Same neighbor search as InitNeighbors_worker on one thread; it fills no weights.
	/// </summary>
	void InitNeighbors()
	{
		int cellSearchRange = (int)(searchRange / cellSize) + 1;

		float searchRangeRadiusSquared = searchRange * searchRange;

		CellIndex cellIndex = new CellIndex (0, 0, 0);
		CellIndex neighborCellIndex = new CellIndex (0, 0, 0);

		for (int x = 0; x < cells.GetLength (0); x++) {

			cellIndex.x = x;

			int cellMinX = Mathf.Max (x - cellSearchRange, 0);
			int cellMaxX = Mathf.Min (x + cellSearchRange + 1, cells.GetLength (0));

			for (int y = 0; y < cells.GetLength (1); y++) {

				cellIndex.y = y;

				int cellMinY = Mathf.Max (y - cellSearchRange, 0);
				int cellMaxY = Mathf.Min (y + cellSearchRange + 1, cells.GetLength (1));

				for (int z = 0; z < cells.GetLength (2); z++) {

					cellIndex.z = z;

					int cellMinZ = Mathf.Max (z - cellSearchRange, 0);
					int cellMaxZ = Mathf.Min (z + cellSearchRange + 1, cells.GetLength (2));

					for (int i = cellMinX; i < cellMaxX; i++) {
						neighborCellIndex.x = i;

						for (int j = cellMinY; j < cellMaxY; j++) {

							neighborCellIndex.y = j;

							for (int k = cellMinZ; k < cellMaxZ; k++) {

								neighborCellIndex.z = k;

								if (CellIndex.GetMinDistanceSquared (cellIndex, neighborCellIndex, cellSize) <= searchRangeRadiusSquared) {
									cells [x, y, z].neighbors.Add (cells [i, j, k]);
								}
							}
						}
					}

					cells [x, y, z].neighbors.TrimExcess ();
				}
			}


		}
	}
}

/// <summary>
/// One grid cell: its boids for the current frame, its precomputed neighbor cells with matching
/// weights, and per-frame sums of its boids' positions and velocities.
/// </summary>
public class Cell {
    
    public List<Boid> boids;
    public Bounds bounds;
    public bool isActive;
    public List<Cell> neighbors;
    public List<float> weights;
    public Vector3 velocitySum;
    public Vector3 positionSum;


    public Cell( Vector3 center, Vector3 extents)
    {
        neighbors = new List<Cell>();
        weights = new List<float>();
        bounds.center = center;
        bounds.extents = extents;
        boids = new List<Boid>();
    }
}

/// <summary>
/// Simulation state of one boid; worker threads update these fields and only the main thread copies
/// them onto transform.
/// </summary>
public class Boid
{
	public Vector3 position;
	public Vector3 velocity;
	public Vector3 acceleration;
    public float maxForce;
    public float maxSpeed;
    /// <summary>
    /// Index of the prefab the boid was spawned from.
    /// </summary>
    public int type;
    /// <summary>
    /// Cell the boid occupied at the last UpdateCells; its neighbors list bounds the neighbor
    /// search.
    /// </summary>
    public Cell cell;
    public GameObject view;
    public Transform transform;

	public Boid(GameObject view) {
        this.view = view;
        transform = view.transform;
        // The view must carry a BoidView component, or this assignment throws.
        view.GetComponent<BoidView>().boid = this;

        velocity = Random.insideUnitSphere;
        // Speed cap varies per boid between 0.75 and 1.25 units per frame, since integration uses
        // no deltaTime.
        maxSpeed = Random.Range(0.75f, 1.25f);
		maxForce = 0.05f;
	}
}

public class CellIndex
{
	public int x;
	public int y;
	public int z;

	public CellIndex(int x, int y, int z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	//squared distance between the nearest points of two cells
	public static float GetMinDistanceSquared(CellIndex a, CellIndex b, float cellSize)
	{
		// Per-axis gap is the index difference minus one whole cell, never negative: adjacent
		// cells touch and give 0, and a difference of 3 with cellSize 10 gives a 20-unit gap.
		float x = Mathf.Max (Mathf.Abs (a.x - b.x) - 1, 0) * cellSize;
		float y = Mathf.Max (Mathf.Abs (a.y - b.y) - 1, 0) * cellSize;
		float z = Mathf.Max (Mathf.Abs (a.z - b.z) - 1, 0) * cellSize;

		return x * x + y * y + z * z;
	}
}
