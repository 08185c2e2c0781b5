/*
 * Reads typed lines until input ends or a script calls Application.Quit; Command acts on the
 * engine's shared statics (Input, the scene, Engine.Frame), and only the frames command prints.
 */
using System;
using System.IO;
using UnityEngine;

// The host: it does the engine's part for the game's scripts. It builds the scene, wakes it, and runs its frames
// as the typed commands say; `kinect` as an argument puts the Kinect sensor's stand-in in the scene.
public static class Program {

	static void Main (string[] args) {
		FloidsScene.Build(Array.IndexOf(args, "kinect") >= 0);

		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null)
			Command(line, Console.Out);
	}

	public static void Command (string line, TextWriter output) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// numbers lines up with words, and any word that is not a number gives 0, so numbers[1] is
		// the first argument.
		float[] numbers = Array.ConvertAll(words, word => float.TryParse(word, out float number) ? number : 0);

		switch (words.Length > 0 ? words[0] : "") {
		case "frames":
			// The int counter is compared with the float, so a count of 2.5 runs three frames.
			for (int i = 0; i < numbers[1]; i++) Engine.Frame();
			PrintScreen(output);
			break;
		case "mouse":
			// The typed Y counts down from the top, like GUI rects; it is stored counting up from
			// the bottom, and GUI.Draw turns it back.
			Input.mousePosition = new Vector3(numbers[1], Screen.height - numbers[2], 0);
			break;
		case "down":
		case "up":
			Input.SetMouseButton(0, words[0] == "down");
			break;
		case "key":
			// Pressed and released at once, so GetKey is false during the next frame, but
			// GetKeyDown is true for that one frame.
			Input.SetKey(Enum.Parse<KeyCode>(words[1]), true);
			Input.SetKey(Enum.Parse<KeyCode>(words[1]), false);
			break;
		case "hold":
		case "release":
			Input.SetKey(Enum.Parse<KeyCode>(words[1]), words[0] == "hold");
			break;
		case "hand":
			// The hand exists only in a scene built with kinect; otherwise Find gives null and
			// nothing moves.
			GameObject hand = GameObject.Find("23_Hand_Right");
			if (hand) hand.transform.position = new Vector3(numbers[1], numbers[2], numbers[3]);
			break;
		default:
			output.WriteLine("commands: frames N, mouse X Y, down, up, key H|C, hold LeftControl, release LeftControl, hand X Y Z (with kinect)");
			break;
		}
	}

	static void PrintScreen (TextWriter output) {
		foreach (string control in GUI.screen) output.WriteLine(control);
		output.WriteLine($"lines drawn: {GL.lines} GL, {Debug.lines} debug");
		output.WriteLine($"in the scene: {Count<BoidView>()} boids, {Count<Plant>()} plants, {Count<PlantTarget>()} plant targets, "
			+ $"{Count<LightRay>()} light rays; fog from {RenderSettings.fogStartDistance:0.0} to {RenderSettings.fogEndDistance:0.0}");
	}

	static int Count<T> () where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>().Length;
}
