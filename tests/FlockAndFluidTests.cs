/*
 * Tests the flock's cell grid and the fluid directly, without running frames: how far apart two
 * cells are, whether threaded and single-threaded runs build the same neighbor lists, how a push
 * spreads and fades, that pushes outside the volume are ignored, and how interpolated velocity
 * relates to cell values. Every test starts with Simulation, which clears the shared engine scene
 * before building its own.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's scene is one for the whole program: tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FlockAndFluidTests {

	// A "Simulation" object with FlockSimulator and FluidSimulator, woken in a scene of its own; the fluid's cells are 10 wide.
	static FlockSimulator Simulation (bool useMultiThreading) {
		// Clearing first keeps objects from the previous test out of the scene that Find,
		// FindObjectsOfType and Physics walk.
		Engine.Clear();
		GameObject simulation = new GameObject("Simulation");
		FlockSimulator flockSimulator = simulation.AddComponent<FlockSimulator>();
		flockSimulator.size = new Vector3(160, 80, 160);
		flockSimulator.cellSize = 10;
		flockSimulator.boidCount = 10;
		flockSimulator.useMultiThreading = useMultiThreading;
		// Prefab keeps the model out of the scene, and any copy Instantiate makes of it carries
		// the BoidView added next.
		flockSimulator.boidModels = new[] { Engine.Prefab("Fish") };
		flockSimulator.boidModels[0].AddComponent<BoidView>();
		simulation.AddComponent<FluidSimulator>();
		// Load runs Awake only, so the tests see the state Awake leaves, plus whatever Update
		// calls they make themselves.
		Engine.Load();
		return flockSimulator;
	}

	[Fact]
	public void CellsAreAsFarApartAsTheGapBetweenThem () {
		CellIndex cell = new CellIndex(2, 3, 4);

		// The gap on each axis is (|Δ| − 1) cells, never below zero: (2,3,1) is 3 apart on z, so 2
		// × 25 = 50; (0,6,4) gives 25 on x and 50 on y.
		Assert.Equal(0, CellIndex.GetMinDistanceSquared(cell, new CellIndex(2, 3, 4), 25));
		Assert.Equal(0, CellIndex.GetMinDistanceSquared(cell, new CellIndex(3, 2, 5), 25));
		Assert.Equal(50 * 50, CellIndex.GetMinDistanceSquared(cell, new CellIndex(2, 3, 1), 25));
		Assert.Equal(25 * 25 + 50 * 50, CellIndex.GetMinDistanceSquared(cell, new CellIndex(0, 6, 4), 25));
	}

	[Fact]
	public void TheThreadedNeighborListsAreTheSingleThreadedOnes () {
		Cell[,,] single = Simulation(false).cells, threaded = Simulation(true).cells;

		foreach (int i in Enumerable.Range(0, single.Length)) {
			// Splits the flat index in row-major order; with 3 and 4 for the last two lengths, i =
			// 17 gives (1, 1, 1).
			int x = i / (single.GetLength(1) * single.GetLength(2)), y = i / single.GetLength(2) % single.GetLength(1), z = i % single.GetLength(2);
			// The two scenes hold different Cell objects, so they are compared by centre, in the
			// same order.
			Assert.Equal(single[x, y, z].neighbors.Select(c => c.bounds.center), threaded[x, y, z].neighbors.Select(c => c.bounds.center));
			Assert.Contains(threaded[x, y, z], threaded[x, y, z].neighbors);
		}
	}

	[Fact]
	public void APushMovesTheFluidItsWayThenFades () {
		FluidSimulator fluid = Simulation(false).GetComponent<FluidSimulator>();
		// With 10-wide cells this is the centre of cell (8, 4, 8).
		Vector3 point = new Vector3(85, 45, 85);

		fluid.AddVelocity(point, new Vector3(0, 0, 50));
		fluid.Update();
		Vector3 pushed = fluid.GetVelocity(point);

		// A dot product above 0.9 keeps the result within about 25° of +z.
		Assert.True(pushed.z > 0 && Vector3.Dot(pushed.normalized, Vector3.forward) > 0.9f);
		for (int i = 0; i < 300; i++) fluid.Update();
		Assert.True(fluid.GetVelocity(point).magnitude < pushed.magnitude);
	}

	[Fact]
	public void AVelocityOutsideTheVolumeChangesNoCell () {
		FluidSimulator fluid = Simulation(false).GetComponent<FluidSimulator>();

		// Both points lie outside the 0 to 160 range on x, each pushing inward.
		fluid.AddVelocity(new Vector3(-10, 45, 85), new Vector3(50, 0, 0));
		fluid.AddVelocity(new Vector3(185, 45, 85), new Vector3(-50, 0, 0));
		fluid.Update();

		// Reads the centre of every cell (i/256, i/16%16, i%16), each coordinate times 10 plus 5.
		foreach (int i in Enumerable.Range(0, 16 * 16 * 16))
			Assert.Equal(Vector3.zero, fluid.GetVelocity(new Vector3(i / 256 * 10 + 5, i / 16 % 16 * 10 + 5, i % 16 * 10 + 5)));
	}

	[Fact]
	public void TheLerpedVelocityIsTheCellsAtTheirCentresAndBetweenThemHalfway () {
		FluidSimulator fluid = Simulation(false).GetComponent<FluidSimulator>();
		// The edge point is just inside the first cell, where the test expects no blending with a
		// neighbor.
		Vector3 centre = new Vector3(85, 45, 85), next = new Vector3(95, 45, 85), edge = new Vector3(1, 45, 85);

		fluid.AddVelocity(centre, new Vector3(30, 10, -20));
		fluid.Update();

		Assert.Equal(fluid.GetVelocity(centre), fluid.GetVelocityLerped(centre));
		Assert.Equal(fluid.GetVelocity(edge), fluid.GetVelocityLerped(edge));
		Vector3 halfway = fluid.GetVelocityLerped((centre + next) / 2), expected = (fluid.GetVelocity(centre) + fluid.GetVelocity(next)) / 2;
		// Compared to five decimal places, which allows for float rounding.
		for (int i = 0; i < 3; i++) Assert.Equal(expected[i], halfway[i], 5);
	}
}
