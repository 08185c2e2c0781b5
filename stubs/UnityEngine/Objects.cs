// Stand-in for the Unity engine (UnityEngine), which no machine here has: objects, their components, and the physics queries on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public class Object {
		public string name;
		internal bool destroyed;

		// As in Unity, a destroyed object counts as null.
		public static implicit operator bool (Object o) => !(o is null) && !o.destroyed;
		public static bool operator == (Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
		public static bool operator != (Object a, Object b) => !(a == b);
		public override bool Equals (object o) => base.Equals(o);
		public override int GetHashCode () => base.GetHashCode();

		// Puts a copy of original, its components with their fields copied, into the scene, and wakes it.
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			GameObject source = (GameObject)original, copy = new GameObject(source.name + "(Clone)") { tag = source.tag, layer = source.layer };
			copy.components.Clear();
			foreach (Component c in source.components) {
				Component clone = (Component)c.MemberwiseClone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.transform.parent = null;
			foreach (MonoBehaviour b in copy.components.OfType<MonoBehaviour>()) Engine.Call(b, "Awake");
			return copy;
		}

		// Removes a game object and its children from the scene.
		public static void Destroy (Object obj, float t) {
			if (obj is GameObject g) Engine.Remove(o => o.transform.IsChildOf(g.transform));
		}

		public static T[] FindObjectsOfType<T> () where T : Object =>
			Engine.scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		public string tag = "Untagged";
		public int layer;

		public GameObject (string name) {
			this.name = name;
			AddComponent<Transform>();
			Engine.scene.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public Light light => GetComponent<Light>();
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive (bool value) { activeSelf = value; }

		public T AddComponent<T> () where T : Component, new() {
			T c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		public T GetComponent<T> () => components.OfType<T>().FirstOrDefault();

		public static GameObject Find (string name) => Engine.scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

		public static GameObject[] FindGameObjectsWithTag (string tag) => Engine.scene.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform => gameObject.transform;

		public T GetComponent<T> () => gameObject.GetComponent<T>();
	}

	// Positions and rotations are in the world's space; parent only makes the hierarchy.
	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		public Transform parent;

		public Vector3 right => rotation * Vector3.right;
		public Vector3 forward => rotation * Vector3.forward;

		public void LookAt (Transform target) { LookAt(target.position); }
		public void LookAt (Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
		public void Rotate (float xAngle, float yAngle, float zAngle) { rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle); }

		public bool IsChildOf (Transform parent) => ReferenceEquals(this, parent) || !(this.parent is null) && this.parent.IsChildOf(parent);
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public void InvokeRepeating (string methodName, float time, float repeatRate) {
			Engine.invokes.Add((this, methodName, Time.time + time, repeatRate));
		}
	}

	// A perspective camera with a vertical field of view of 60°, over the whole screen.
	public class Camera : Component {
		public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

		public Ray ScreenPointToRay (Vector3 position) {
			float height = (float)Math.Tan(30 * Mathf.Deg2Rad), width = height * Screen.width / Screen.height;
			Vector3 direction = new Vector3((2 * position.x / Screen.width - 1) * width, (2 * position.y / Screen.height - 1) * height, 1);
			return new Ray(transform.position, transform.rotation * direction);
		}
	}

	public enum LightShadows { None, Hard, Soft }

	public class Light : Component {
		public LightShadows shadows;
	}

	public class Material : Object {
		public Color color;

		public bool SetPass (int pass) => true;
	}

	public abstract class Collider : Component {
		// How far along the ray it is first hit, from outside; Infinity when it is not.
		internal abstract float Cast (Ray ray);
	}

	// An axis-aligned box around the object's position.
	public class BoxCollider : Collider {
		public Vector3 center, size;

		internal override float Cast (Ray ray) =>
			new Bounds(transform.position + center, size).IntersectRay(ray, out float distance) && distance > 0 ? distance : Mathf.Infinity;
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;

		internal override float Cast (Ray ray) {
			Vector3 o = ray.origin - transform.position;
			float b = Vector3.Dot(o, ray.direction), d = b * b - o.sqrMagnitude + radius * radius, distance = -b - Mathf.Sqrt(d);
			return d >= 0 && distance > 0 ? distance : Mathf.Infinity;
		}
	}

	public static class Physics {
		public static bool Raycast (Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, ~(1 << 2));

		// The nearest hit on the colliders of active objects in the layers of layerMask.
		public static bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			float nearest = Mathf.Infinity;
			foreach (GameObject o in Engine.scene)
				if ((layerMask >> o.layer & 1) != 0 && o.activeInHierarchy)
					foreach (Component c in o.components)
						if (c is Collider collider) nearest = Math.Min(nearest, collider.Cast(ray));
			hitInfo = new RaycastHit { point = ray.GetPoint(nearest) };
			return nearest < Mathf.Infinity && nearest <= maxDistance;
		}
	}

	public static class LayerMask {
		// Unity's built-in layers; the host names the project's own.
		public static Dictionary<string, int> layers = new Dictionary<string, int> {
			["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5
		};

		public static int NameToLayer (string layerName) => layers.TryGetValue(layerName, out int layer) ? layer : -1;
	}
}
