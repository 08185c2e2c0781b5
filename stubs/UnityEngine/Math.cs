// Stand-in for the Unity engine (UnityEngine), which no machine here has: the math types that the game's scripts use.
using System;

namespace UnityEngine {

	public struct Vector2 {
		public float x, y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		public static implicit operator Vector3 (Vector2 v) => new Vector3(v.x, v.y, 0);
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);

		/// <summary>
		/// Any index but 0 or 1 gives z here, and there is no setter; Unity's indexer throws on an
		/// index out of range and can be assigned.
		/// </summary>
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;

		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator - (Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator * (Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator * (float d, Vector3 a) => a * d;
		public static Vector3 operator / (Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt(sqrMagnitude);
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

		public void Normalize () { this = normalized; }

		public static float Distance (Vector3 a, Vector3 b) => (a - b).magnitude;
		public static float Dot (Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross (Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Min (Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		public static Vector3 Max (Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		public static Vector3 ClampMagnitude (Vector3 v, float maxLength) => v.sqrMagnitude > maxLength * maxLength ? v.normalized * maxLength : v;
		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

		public static Vector3 MoveTowards (Vector3 current, Vector3 target, float maxDistanceDelta) {
			Vector3 d = target - current;
			float m = d.magnitude;
			return m <= maxDistanceDelta || m == 0 ? target : current + d / m * maxDistanceDelta;
		}

		// Turns current towards target by at most maxRadiansDelta, and changes its length by at most maxMagnitudeDelta.
		public static Vector3 RotateTowards (Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta) {
			float a = current.magnitude, b = target.magnitude;
			if (a < 1e-6f || b < 1e-6f) return MoveTowards(current, target, maxMagnitudeDelta);

			float length = Mathf.MoveTowards(a, b, maxMagnitudeDelta);
			Vector3 from = current / a, to = target / b;
			float dot = Mathf.Clamp(Dot(from, to), -1, 1);
			if (Math.Acos(dot) <= maxRadiansDelta) return to * length;

			Vector3 across = (to - from * dot).normalized;
			return (from * (float)Math.Cos(maxRadiansDelta) + across * (float)Math.Sin(maxRadiansDelta)) * length;
		}

		public static Vector3 Slerp (Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			float angle = (float)Math.Acos(Mathf.Clamp(Dot(a.normalized, b.normalized), -1, 1));
			return RotateTowards(a, b, angle * t, Math.Abs(b.magnitude - a.magnitude) * t);
		}
	}

	/// <summary>
	/// Empty in this stub, unlike Unity's Vector4, which has x, y, z and w.
	/// </summary>
	public struct Vector4 {
	}

	public struct Quaternion {
		public float x, y, z, w;

		public Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion operator * (Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator * (Quaternion q, Vector3 v) {
			Vector3 axis = new Vector3(q.x, q.y, q.z), t = Vector3.Cross(axis, v) * 2;
			return v + t * q.w + Vector3.Cross(axis, t);
		}

		public static Quaternion AngleAxis (float angle, Vector3 axis) {
			float half = angle * Mathf.Deg2Rad / 2, sin = (float)Math.Sin(half);
			axis = axis.normalized;
			return new Quaternion(axis.x * sin, axis.y * sin, axis.z * sin, (float)Math.Cos(half));
		}

		public static Quaternion Euler (float x, float y, float z) =>
			AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

		public static Quaternion LookRotation (Vector3 forward) {
			Vector3 f = forward.normalized, r = Vector3.Cross(Vector3.up, f).normalized;
			if (f.sqrMagnitude == 0) return identity;
			if (r.sqrMagnitude == 0) r = Vector3.right;
			Vector3 u = Vector3.Cross(f, r);

			// the rotation whose matrix has the columns r, u, f
			float trace = r.x + u.y + f.z, s;
			if (trace > 0) {
				s = Mathf.Sqrt(trace + 1) * 2;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
			}
			if (r.x > u.y && r.x > f.z) {
				s = Mathf.Sqrt(1 + r.x - u.y - f.z) * 2;
				return new Quaternion(s / 4, (r.y + u.x) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			if (u.y > f.z) {
				s = Mathf.Sqrt(1 + u.y - r.x - f.z) * 2;
				return new Quaternion((r.y + u.x) / s, s / 4, (u.z + f.y) / s, (f.x - r.z) / s);
			}
			s = Mathf.Sqrt(1 + f.z - r.x - u.y) * 2;
			return new Quaternion((f.x + r.z) / s, (u.z + f.y) / s, s / 4, (r.y - u.x) / s);
		}

		public static Quaternion Lerp (Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			if (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			Quaternion q = new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
			float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color (float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white => new Color(1, 1, 1);
		public static Color green => new Color(0, 1, 0);

		public static Color operator + (Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
		public static Color operator * (Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
	}

	/// <summary>
	/// Empty in this stub, unlike Unity's Color32, which has byte r, g, b and a.
	/// </summary>
	public struct Color32 {
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect (float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public bool Contains (Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
	}

	public struct Ray {
		public Vector3 origin, direction;

		public Ray (Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint (float distance) => origin + direction * distance;
	}

	public struct RaycastHit {
		public Vector3 point;
	}

	public struct Bounds {
		public Vector3 center, extents;

		public Bounds (Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }

		public Vector3 size => extents * 2;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;

		public bool Contains (Vector3 p) =>
			p.x >= min.x && p.y >= min.y && p.z >= min.z && p.x <= max.x && p.y <= max.y && p.z <= max.z;

		// distance: how far along the ray it enters the box
		public bool IntersectRay (Ray ray, out float distance) {
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float a = (min[i] - ray.origin[i]) / ray.direction[i], b = (max[i] - ray.origin[i]) / ray.direction[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			distance = near;
			return near <= far && far >= 0;
		}
	}

	public static class Mathf {
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = (float)Math.PI / 180;
		public const float Rad2Deg = 180 / (float)Math.PI;

		public static float Max (float a, float b) => Math.Max(a, b);
		public static int Max (int a, int b) => Math.Max(a, b);
		public static int Min (int a, int b) => Math.Min(a, b);
		public static float Abs (float f) => Math.Abs(f);
		public static int Abs (int i) => Math.Abs(i);
		public static float Sqrt (float f) => (float)Math.Sqrt(f);
		public static float Sin (float f) => (float)Math.Sin(f);
		public static float Atan (float f) => (float)Math.Atan(f);
		public static float Sign (float f) => f >= 0 ? 1 : -1;
		public static float Clamp (float value, float min, float max) => Math.Clamp(value, min, max);
		public static int Clamp (int value, int min, int max) => Math.Clamp(value, min, max);
		public static float Clamp01 (float value) => Math.Clamp(value, 0, 1);

		public static float MoveTowards (float current, float target, float maxDelta) =>
			Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

		// Gradient noise, smooth in x and y, in 0..1; whole numbers are the corners of its lattice.
		public static float PerlinNoise (float x, float y) {
			int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
			float fx = x - ix, fy = y - iy, u = Fade(fx), v = Fade(fy);
			float bottom = Lerp(Gradient(ix, iy, fx, fy), Gradient(ix + 1, iy, fx - 1, fy), u);
			float top = Lerp(Gradient(ix, iy + 1, fx, fy - 1), Gradient(ix + 1, iy + 1, fx - 1, fy - 1), u);
			return Clamp01(0.5f + Lerp(bottom, top, v));
		}

		static float Fade (float t) => t * t * t * (t * (t * 6 - 15) + 10);

		static float Lerp (float a, float b, float t) => a + (b - a) * t;

		static float Gradient (int ix, int iy, float dx, float dy) {
			int h = ix * 73856093 ^ iy * 19349663;
			h = (h ^ h >> 13) * 1274126177;
			double angle = (h >> 8 & 1023) * Math.PI / 512;
			return dx * (float)Math.Cos(angle) + dy * (float)Math.Sin(angle);
		}
	}

	public static class Random {
		static System.Random random = new System.Random();

		public static int Range (int min, int max) => random.Next(min, max);
		/// <summary>
		/// Here max is never returned, as NextDouble stays below 1; Unity's float Range can return
		/// max.
		/// </summary>
		public static float Range (float min, float max) => min + (float)random.NextDouble() * (max - min);

		public static Vector3 insideUnitSphere {
			get {
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1);
				return v;
			}
		}

		public static Vector2 insideUnitCircle {
			get {
				Vector2 v;
				do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.x * v.x + v.y * v.y > 1);
				return v;
			}
		}
	}
}
