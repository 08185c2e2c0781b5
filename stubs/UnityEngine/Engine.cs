// Stand-in for the Unity engine (UnityEngine), which no machine here has: the scene and its frames, which the host program
// builds and runs through Engine, and the services of a frame (time, input, screen, logging; lines drawn are only counted).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {
		internal static List<GameObject> scene = new List<GameObject>();
		internal static List<(MonoBehaviour behaviour, string method, float time, float repeatRate)> invokes = new List<(MonoBehaviour, string, float, float)>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static Stopwatch clock = new Stopwatch();

		// An object kept out of the scene, for Object.Instantiate to copy.
		public static GameObject Prefab (string name) {
			GameObject prefab = new GameObject(name);
			scene.Remove(prefab);
			return prefab;
		}

		// Destroys everything in the scene, as loading another one does.
		public static void Clear () {
			Remove(o => true);
			invokes.Clear();
		}

		// Wakes the scene that the host has built: Awake on every behaviour.
		public static void Load () {
			foreach (MonoBehaviour b in Behaviours()) Call(b, "Awake");
		}

		public static void Frame () {
			clock.Restart();
			GL.vertices = Debug.lines = 0;
			GUI.screen.Clear();

			foreach (MonoBehaviour b in Behaviours())
				if (!b.started && b.gameObject.activeInHierarchy) {
					b.started = true;
					Call(b, "Start");
				}
			foreach (MonoBehaviour b in Behaviours()) if (b.started) Call(b, "Update");
			for (int i = 0; i < invokes.Count; i++) {
				var invoke = invokes[i];
				if (invoke.time > Time.time) continue;
				invokes[i] = (invoke.behaviour, invoke.method, invoke.time + invoke.repeatRate, invoke.repeatRate);
				Call(invoke.behaviour, invoke.method);
			}
			foreach (MonoBehaviour b in Behaviours()) if (b.started && b.GetComponent<Camera>() != null) Call(b, "OnPostRender");
			foreach (MonoBehaviour b in Behaviours()) if (b.started) Call(b, "OnGUI");

			Input.EndFrame();
			Time.deltaTime = (float)clock.Elapsed.TotalSeconds;
			Time.time += Time.deltaTime;
		}

		static List<MonoBehaviour> Behaviours () => scene.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

		// Calls the behaviour's method of that name, private ones too, while it is in the scene and active.
		internal static void Call (MonoBehaviour b, string name) {
			if (b.destroyed || !b.gameObject.activeInHierarchy) return;
			if (!methods.TryGetValue((b.GetType(), name), out MethodInfo method))
				methods[(b.GetType(), name)] = method = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		internal static void Remove (Predicate<GameObject> match) {
			foreach (GameObject o in scene.Where(o => match(o))) {
				o.destroyed = true;
				foreach (Component c in o.components) c.destroyed = true;
			}
			scene.RemoveAll(o => o.destroyed);
		}
	}

	public static class Time {
		// The previous frame's real length, in seconds
		public static float deltaTime = 1 / 60f;
		public static float time;
	}

	public enum KeyCode { C, H, LeftControl }

	public static class Input {
		public static Vector3 mousePosition;
		static HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];

		public static bool GetKey (KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown (KeyCode key) => keysDown.Contains(key);
		public static bool GetMouseButton (int button) => buttons[button];
		public static bool GetMouseButtonDown (int button) => buttonsDown[button];
		public static bool GetMouseButtonUp (int button) => buttonsUp[button];

		// The host presses (down) or releases a key; GetKeyDown sees the press in the next frame only.
		public static void SetKey (KeyCode key, bool down) {
			if (down) {
				keys.Add(key);
				keysDown.Add(key);
			} else keys.Remove(key);
		}

		// The host presses (down) or releases a mouse button; GetMouseButtonDown and Up see it in the next frame only.
		public static void SetMouseButton (int button, bool down) {
			buttons[button] = down;
			(down ? buttonsDown : buttonsUp)[button] = true;
		}

		internal static void EndFrame () {
			keysDown.Clear();
			Array.Clear(buttonsDown);
			Array.Clear(buttonsUp);
		}
	}

	public static class Screen {
		public static int width = 1024, height = 768;
		public static bool showCursor = true;
	}

	public static class Application {
		// Set by Quit, for the host to end the program
		public static bool quitRequested;

		public static void Quit () { quitRequested = true; }

		// No renderer here: the screenshot is a blank placeholder image.
		public static void CaptureScreenshot (string filename) {
			File.WriteAllBytes(filename, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg=="));
		}
	}

	public static class SystemInfo {
		public static int processorCount => Environment.ProcessorCount;
	}

	public static class RenderSettings {
		public static bool fog;
		public static float fogStartDistance, fogEndDistance;
	}

	public static class Debug {
		// Lines drawn in this frame
		public static int lines;

		public static void Log (object message) { Console.WriteLine(message); }

		public static void DrawLine (Vector3 start, Vector3 end, Color color) { lines++; }
	}

	// No renderer here: only the lines drawn in a frame are counted.
	public static class GL {
		public const int LINES = 1;
		internal static int vertices;

		public static int lines => vertices / 2;

		public static void Begin (int mode) { }
		public static void End () { }
		public static void Vertex3 (float x, float y, float z) { vertices++; }
		public static void Vertex (Vector3 v) { vertices++; }
	}
}
