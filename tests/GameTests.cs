/*
 * Tests the whole program end to end: each test builds the scene with FloidsScene.Build, drives it
 * with Program.Command strings for frames, mouse, keys and Kinect hand positions, then checks the
 * scene's objects and the text of the controls GUI.screen collected. xUnit makes a new instance
 * for each test, so every test starts from a freshly built scene. Engine and input state is
 * static, which is why the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// What the program does, through the scene that it builds and the commands that it reads.
public class GameTests {

	FlockSimulator flockSimulator;
	FluidSimulator fluidSimulator;

	public GameTests () {
		Build(false);
	}

	void Build (bool kinect) {
		FloidsScene.Build(kinect);
		// The fluid simulator sits on the same "Simulation" object as the flock.
		flockSimulator = GameObject.Find("Simulation").GetComponent<FlockSimulator>();
		fluidSimulator = flockSimulator.GetComponent<FluidSimulator>();
	}

	static string Run (params string[] commands) {
		StringWriter output = new StringWriter();
		foreach (string command in commands) Program.Command(command, output);
		return output.ToString();
	}

	// The screen in the frame after the click
	static string Click (int x, int y) {
		// The frame in which the button goes down is the only one where GUI controls report the
		// click; the next frame's output shows what it changed.
		Run($"mouse {x} {y}", "down", "frames 1", "up");
		return Run("frames 1");
	}

	/// <summary>
	/// The panel's "+" button is at (10, 10, 20, 20), so (15, 15) hits it.
	/// </summary>
	static string OpenPanel () => Click(15, 15);

	/// <summary>
	/// Only components on active objects are returned, and destroyed objects are no longer in the
	/// scene.
	/// </summary>
	static T[] All<T> () where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

	static Vector3[] Positions<T> () where T : Component => All<T>().Select(c => c.transform.position).ToArray();

	[Fact]
	public void TheFlockSwimsInsideTheVolume () {
		foreach (bool useMultiThreading in new[] { true, false }) {
			flockSimulator.useMultiThreading = useMultiThreading;
			Vector3[] before = Positions<BoidView>();
			Run("frames 5");
			Vector3[] after = Positions<BoidView>();

			// The default flock has 500 boids; more than 450 of them must have moved in five
			// frames.
			Assert.Equal(500, after.Length);
			Assert.True(before.Zip(after, Vector3.Distance).Count(d => d > 0) > 450);
			Assert.All(after, p => Assert.True(flockSimulator.bounds.Contains(p)));
			Assert.True(flockSimulator.activeCellCount > 0);
		}
	}

	[Fact]
	public void TheFlockGrowsAndShrinks25AFrameToItsSize () {
		// The count moves at most 25 a frame: 500 becomes 475, then 450; 450 becomes 475, then
		// 480.
		flockSimulator.boidCount = 450;
		Run("frames 1");
		Assert.Equal(475, All<BoidView>().Length);
		Run("frames 1");
		Assert.Equal(450, All<BoidView>().Length);

		flockSimulator.boidCount = 480;
		Run("frames 2");
		Assert.Equal(480, All<BoidView>().Length);
	}

	[Fact]
	public void RestartMakesANewFlock () {
		BoidView[] old = All<BoidView>();
		OpenPanel();
		Click(170, 748);

		// A destroyed object converts to false.
		Assert.All(old, boid => Assert.False(boid));
		Assert.Equal(500, All<BoidView>().Length);
	}

	[Fact]
	public void DefaultsPutTheSettingsBack () {
		OpenPanel();
		// These toggles are Show Statistics (y 490) and Show Active Cells (y 510); turning them on
		// first lets Defaults be seen turning them off.
		Click(20, 490);
		Click(20, 510);
		flockSimulator.boidCount = 1000;
		flockSimulator.useMultiThreading = false;
		flockSimulator.alignmentCoefficient = flockSimulator.cohesionCoefficient = flockSimulator.seperationCoefficient = 3;
		flockSimulator.neighborDistance = flockSimulator.desiredSeparation = 50;

		string screen = Click(105, 748);

		Assert.Equal(500, flockSimulator.boidCount);
		Assert.True(flockSimulator.useMultiThreading);
		Assert.Equal(new[] { 1f, 1f, 1.5f, 25f, 20f }, new[] { flockSimulator.alignmentCoefficient, flockSimulator.cohesionCoefficient,
			flockSimulator.seperationCoefficient, flockSimulator.neighborDistance, flockSimulator.desiredSeparation });
		Assert.Contains("Show Active Cells: False", screen);
		Assert.Contains("Show Statistics: False", screen);
	}

	[Fact]
	public void TheFlockSizeSliderSetsTheSizeFromTheMouse () {
		OpenPanel();
		// The slider row is at y 120: x 60 gives 1250, while with LeftControl held x 61 gives
		// 1200.
		Click(60, 120);
		Assert.Equal(1250, flockSimulator.boidCount);

		Run("hold LeftControl");
		Click(61, 120);
		Run("release LeftControl");
		Assert.Equal(1200, flockSimulator.boidCount);
	}

	[Fact]
	public void TheMouseStirsTheFluidOnTheWall () {
		// A click at the screen centre places the generator here, and the fluid stays still until
		// the mouse moves.
		Vector3 start = new Vector3(400, 200, 399.5f);
		Run("frames 1", "mouse 512 384", "down", "frames 1");
		GameObject generator = GameObject.Find("Velocity Generator(Clone)");

		Assert.Equal(start, generator.transform.position);
		Assert.False(Screen.showCursor);
		Assert.Equal(Vector3.zero, fluidSimulator.GetVelocity(start));

		Run("mouse 600 384", "frames 3");
		Assert.True(generator.transform.position.x > 450 && flockSimulator.bounds.Contains(generator.transform.position));
		Assert.True(fluidSimulator.GetVelocity(start).magnitude > 0);

		// Releasing the button destroys the generator and shows the cursor again; without a Kinect
		// build the manipulator stays inactive.
		Run("up", "frames 1");
		Assert.False(generator);
		Assert.True(Screen.showCursor);
		Assert.False(GameObject.Find("Fluid Manipulation").GetComponent<FluidManipulator>().isKinectActive);
	}

	[Fact]
	public void TheKinectHandStirsTheFluid () {
		// Rebuilt with the Kinect; after two frames it reports active, and "hand" puts its
		// generator exactly at the given point.
		Build(true);
		Vector3 start = new Vector3(400, 200, 400), moved = new Vector3(450, 200, 400);
		FluidManipulator fluidManipulator = GameObject.Find("Fluid Manipulation").GetComponent<FluidManipulator>();
		Run("frames 2");

		Assert.True(fluidManipulator.isKinectActive);
		Assert.Equal(Vector3.zero, fluidSimulator.GetVelocity(start));
		Run("hand 450 200 400", "frames 3");
		Assert.Equal(moved, fluidManipulator.velocityGeneratorForKinect.position);
		Assert.True(fluidSimulator.GetVelocity(start).magnitude > 0);
	}

	[Fact]
	public void PlantsGrowOnTheGroundAndSwayInTheCurrent () {
		PlantTarget[] targets = All<PlantTarget>();
		Assert.Equal(64, targets.Length);
		Assert.All(targets, t => Assert.Equal(100, t.transform.position.y));
		Assert.Equal(1000, All<Plant>().Length);
		Assert.All(Positions<Plant>(), p => Assert.Equal(0, p.y));

		PlantTarget target = targets[27];
		Vector3 before = target.transform.position;
		// The first frame runs Start before the pushes begin.
		Run("frames 1");
		for (int i = 0; i < 5; i++) {
			fluidSimulator.AddVelocity(before, new Vector3(200, 0, 0));
			Run("frames 1");
		}
		Assert.True(target.transform.position.x > before.x);
		Assert.True(target.angle > 0);
	}

	[Fact]
	public void LightRaysAndCausticsWander () {
		// Positions are taken after the first frame, so they are the ones Start leaves.
		Run("frames 1");
		Vector3[] rays = Positions<LightRay>(), caustics = Positions<LightController>();
		Run("frames 10");

		Assert.Equal(20, rays.Length);
		Assert.All(rays.Zip(Positions<LightRay>(), Vector3.Distance), d => Assert.True(d > 0));
		Assert.All(caustics.Zip(Positions<LightController>(), Vector3.Distance), d => Assert.True(d > 0));
	}

	[Fact]
	public void TheGraphicsTogglesTurnOffCausticsShadowsAndVegetation () {
		LightController[] caustics = All<LightController>();
		Plant plant = All<Plant>()[0];
		Light warmLight = GameObject.Find("Warm Directional light").light;
		OpenPanel();

		// The rows are caustics (y 200), shadows (y 180, clicked twice to go to None and back to
		// Hard) and vegetation (y 220).
		Click(20, 200);
		Assert.All(caustics, c => Assert.False(c.gameObject.activeInHierarchy));
		Click(20, 180);
		Assert.Equal(LightShadows.None, warmLight.shadows);
		Click(20, 180);
		Assert.Equal(LightShadows.Hard, warmLight.shadows);

		Click(20, 220);
		Quaternion rotation = plant.transform.rotation;
		Run("frames 3");
		// Find skips inactive objects, and a null result converts to false.
		Assert.False(GameObject.Find("Plants"));
		Assert.Equal(rotation, plant.transform.rotation);
	}

	[Fact]
	public void TheGizmosShowTheActiveCellsAndStatistics () {
		OpenPanel();
		string screen = Click(20, 510);
		// Each active cell is drawn as 12 lines, the edges of a box; GL counts two vertices per
		// line.
		Assert.Contains($"lines drawn: {12 * flockSimulator.activeCellCount} GL", screen);

		screen = Click(20, 490);
		Assert.Contains("FPS: ", screen);
		Assert.Contains("Active Cell Count: " + flockSimulator.activeCellCount, screen);
		Assert.Contains($"Max Cell Density: {flockSimulator.maxCellDensity} ({flockSimulator.maxSoFar} so far)", screen);
	}

	[Fact]
	public void ThePanelAndKeys () {
		Assert.DoesNotContain("Interactive Floids", Run("frames 1"));
		Assert.Contains("Interactive Floids", OpenPanel());
		// A second click on the same button closes the panel, and each "key H" switches the button
		// between hidden and shown.
		Assert.DoesNotContain("Interactive Floids", Click(15, 15));
		Assert.DoesNotContain("Button", Run("key H", "frames 1"));
		Assert.Contains("Button (10, 10, 20, 20) +", Run("key H", "frames 1"));

		// Key C writes the screenshot into the current directory, so it is moved to a temporary
		// folder and put back in finally, even if the command throws.
		string folder = Directory.CreateTempSubdirectory().FullName, current = Environment.CurrentDirectory;
		Environment.CurrentDirectory = folder;
		try {
			Run("key C", "frames 1");
		} finally {
			Environment.CurrentDirectory = current;
		}
		string screenshot = Assert.Single(Directory.GetFiles(folder));
		// The file is named by the date and time it was taken.
		Assert.Matches(@"/\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.png$", screenshot);
		// These four bytes open every PNG file.
		Assert.Equal("\x89PNG", string.Concat(File.ReadAllBytes(screenshot).Take(4).Select(b => (char)b)));

		// Quit only sets quitRequested; the host ends the program.
		Click(20, 748);
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void TheVelocityFieldIsDrawnWhileAsked () {
		// The output reports the frame's Debug.DrawLine count: 4096 while the field is drawn, none
		// once it is off.
		Assert.Contains("4096 debug", Run("frames 1"));
		fluidSimulator.drawVelocityField = false;
		Assert.Contains(" 0 debug", Run("frames 1"));
	}

	[Fact]
	public void TheFogStartsWhereTheCameraEntersTheVolume () {
		// From the default camera the fog spans 300 to 1050; inside the volume it spans 0 to 750,
		// so the start follows the camera and the 750 length stays.
		Assert.Contains("fog from 300.0 to 1050.0", Run("frames 1"));
		Camera.main.transform.position = new Vector3(400, 200, 400);
		Assert.Contains("fog from 0.0 to 750.0", Run("frames 1"));
	}
}
