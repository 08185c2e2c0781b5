/*
 * Build replaces whatever scene is loaded with the game's objects, sets the fields the scripts
 * read, and ends with Engine.Load, so every Awake sees the finished scene and each Start waits for
 * the first frame. Prefab objects stay out of the scene, carry one component each, and are copied
 * by Object.Instantiate along with their tag and layer.
 */
using UnityEngine;

// The scene that the Unity editor held: its objects, with the components and values that the scripts look up.
public static class FloidsScene {

	// With kinect, the sensor's stand-in and the tracked right hand are in the scene too.
	public static void Build (bool kinect) {
		Engine.Clear();
		// These numbers must match the layers given below to Terrain (8) and Fluid Manipulation
		// (9).
		LayerMask.layers["Ground"] = 8;
		LayerMask.layers["FluidManipulation"] = 9;

		GameObject simulation = new GameObject("Simulation");
		FlockSimulator flockSimulator = simulation.AddComponent<FlockSimulator>();
		flockSimulator.size = new Vector3(800, 400, 800);
		flockSimulator.cellSize = 25;
		flockSimulator.boidCount = 500;
		flockSimulator.useMultiThreading = true;
		flockSimulator.boidModels = new[] { Prefab<BoidView>("Fish"), Prefab<BoidView>("Fish 2") };
		simulation.AddComponent<FluidSimulator>();
		simulation.AddComponent<Simulation>();

		// a flat, blank placeholder for the terrain
		GameObject terrain = new GameObject("Terrain") { layer = 8 };
		BoxCollider ground = terrain.AddComponent<BoxCollider>();
		// Spans x 0 to 800, y -100 to 0 and z 0 to 800, so its top face is the plane y = 0, as
		// wide as size's x and z.
		ground.center = new Vector3(400, -50, 400);
		ground.size = new Vector3(800, 100, 800);

		GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
		mainCamera.AddComponent<Camera>();
		mainCamera.transform.position = new Vector3(400, 200, -300);
		// From 700 in front, level with the middle of x and y, the camera looks straight along +z.
		mainCamera.transform.LookAt(new Vector3(400, 200, 400));
		Visualiser visualiser = mainCamera.AddComponent<Visualiser>();
		visualiser.lineMaterial = new Material();
		mainCamera.AddComponent<UserInterface>();

		new GameObject("Warm Directional light").AddComponent<Light>().shadows = LightShadows.Hard;

		visualiser.causticsLights = new GameObject[2];
		for (int i = 0; i < 2; i++) {
			visualiser.causticsLights[i] = new GameObject("Caustics");
			visualiser.causticsLights[i].AddComponent<Light>();
			visualiser.causticsLights[i].AddComponent<LightController>();
			visualiser.causticsLights[i].transform.position = new Vector3(400, 500, 400);
		}

		GameObject plants = new GameObject("Plants");
		PlantSpawner plantSpawner = plants.AddComponent<PlantSpawner>();
		plantSpawner.plants = new[] { Prefab<Plant>("Seaweed"), Prefab<Plant>("Seaweed 2") };
		plantSpawner.plantTargetPrefab = Prefab<PlantTarget>("Plant Target");
		// Instantiate copies the tag, so each spawned target can be found with
		// FindGameObjectsWithTag.
		plantSpawner.plantTargetPrefab.tag = "PlantTarget";
		plantSpawner.plantCount = 1000;
		visualiser.plants = plants;

		new GameObject("Light Rays").AddComponent<LightRaySpawner>().lightRay = Prefab<LightRay>("Light Ray");

		GameObject fluidManipulation = new GameObject("Fluid Manipulation") { layer = 9 };
		fluidManipulation.transform.position = new Vector3(400, 200, 400);
		// A wall 800 wide, 400 high and 1 deep in layer 9, spanning x 0 to 800 and y 0 to 400 at z
		// 400.
		fluidManipulation.AddComponent<BoxCollider>().size = new Vector3(800, 400, 1);
		FluidManipulator fluidManipulator = fluidManipulation.AddComponent<FluidManipulator>();
		fluidManipulator.velocityGeneratorPrefab = VelocityGenerator(Engine.Prefab("Velocity Generator"));
		// Layer 2 is Ignore Raycast, which the short Physics.Raycast overload masks out, so its
		// rays pass through this generator's sphere.
		fluidManipulator.velocityGeneratorForKinect = VelocityGenerator(new GameObject("Velocity Generator for Kinect") { layer = 2 }).transform;
		fluidManipulator.velocityGeneratorForKinect.position = fluidManipulation.transform.position;

		if (kinect) {
			new GameObject("Kinect").AddComponent<KinectSensor>();
			new GameObject("23_Hand_Right").transform.position = fluidManipulation.transform.position;
		}

		Engine.Load();
	}

	static GameObject Prefab<T> (string name) where T : Component, new() {
		GameObject prefab = Engine.Prefab(name);
		prefab.AddComponent<T>();
		return prefab;
	}

	static GameObject VelocityGenerator (GameObject generator) {
		generator.AddComponent<SphereCollider>().radius = 10;
		generator.AddComponent<SphericalVelocityGenerator>();
		return generator;
	}
}
