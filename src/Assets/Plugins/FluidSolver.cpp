// FluidSolver: the native plug-in that FluidSimulator.cs loads. A 3D stable-fluids velocity solver (Stam's method)
// on a size x size x size grid of cells, inside a boundary layer of cells that makes solid walls.
#include <algorithm>
#include <utility>
#include <vector>

struct Vector3 { float x, y, z; };

typedef std::vector<float> Field;

static int N;
static float visc, dt;
static Field u, v, w, u0, v0, w0;

static int IX(int i, int j, int k) { return i + (N + 2) * (j + (N + 2) * k); }

// b is the axis (1, 2, 3 for x, y, z) whose velocity component the walls across it reflect; 0 for a scalar
static void setBoundary(int b, Field& x) {
	int stride[3] = { 1, N + 2, (N + 2) * (N + 2) };
	for (int a = 0; a < 3; a++) {
		int p = stride[(a + 1) % 3], q = stride[(a + 2) % 3], s = stride[a];
		float sign = b == a + 1 ? -1 : 1;
		for (int i = 1; i <= N; i++)
			for (int j = 1; j <= N; j++) {
				int c = i * p + j * q;
				x[c] = sign * x[c + s];
				x[c + (N + 1) * s] = sign * x[c + N * s];
			}
	}
}

static void linearSolve(int b, Field& x, const Field& x0, float a, float c) {
	int sj = N + 2, sk = (N + 2) * (N + 2);
	for (int n = 0; n < 20; n++) {
		for (int k = 1; k <= N; k++)
			for (int j = 1; j <= N; j++)
				for (int i = 1; i <= N; i++) {
					int m = IX(i, j, k);
					x[m] = (x0[m] + a * (x[m - 1] + x[m + 1] + x[m - sj] + x[m + sj] + x[m - sk] + x[m + sk])) / c;
				}
		setBoundary(b, x);
	}
}

static void diffuse(int b, Field& x, const Field& x0) {
	float a = dt * visc * N * N;
	linearSolve(b, x, x0, a, 1 + 6 * a);
}

// d: the field d0 carried along the velocity (vu, vv, vw) for one step
static void advect(int b, Field& d, const Field& d0, const Field& vu, const Field& vv, const Field& vw) {
	float dt0 = dt * N;
	for (int k = 1; k <= N; k++)
		for (int j = 1; j <= N; j++)
			for (int i = 1; i <= N; i++) {
				int m = IX(i, j, k);
				float x = std::clamp(i - dt0 * vu[m], 0.5f, N + 0.5f);
				float y = std::clamp(j - dt0 * vv[m], 0.5f, N + 0.5f);
				float z = std::clamp(k - dt0 * vw[m], 0.5f, N + 0.5f);
				int i0 = (int)x, j0 = (int)y, k0 = (int)z;
				float s1 = x - i0, t1 = y - j0, r1 = z - k0, s0 = 1 - s1, t0 = 1 - t1, r0 = 1 - r1;
				d[m] = s0 * (t0 * (r0 * d0[IX(i0, j0, k0)] + r1 * d0[IX(i0, j0, k0 + 1)]) + t1 * (r0 * d0[IX(i0, j0 + 1, k0)] + r1 * d0[IX(i0, j0 + 1, k0 + 1)]))
					+ s1 * (t0 * (r0 * d0[IX(i0 + 1, j0, k0)] + r1 * d0[IX(i0 + 1, j0, k0 + 1)]) + t1 * (r0 * d0[IX(i0 + 1, j0 + 1, k0)] + r1 * d0[IX(i0 + 1, j0 + 1, k0 + 1)]));
			}
	setBoundary(b, d);
}

// Takes away the velocity's divergence, with p and div as scratch.
static void project(Field& p, Field& div) {
	int sj = N + 2, sk = (N + 2) * (N + 2);
	for (int k = 1; k <= N; k++)
		for (int j = 1; j <= N; j++)
			for (int i = 1; i <= N; i++) {
				int m = IX(i, j, k);
				div[m] = -0.5f * (u[m + 1] - u[m - 1] + v[m + sj] - v[m - sj] + w[m + sk] - w[m - sk]) / N;
				p[m] = 0;
			}
	setBoundary(0, div);
	setBoundary(0, p);
	linearSolve(0, p, div, 1, 6);
	for (int k = 1; k <= N; k++)
		for (int j = 1; j <= N; j++)
			for (int i = 1; i <= N; i++) {
				int m = IX(i, j, k);
				u[m] -= 0.5f * N * (p[m + 1] - p[m - 1]);
				v[m] -= 0.5f * N * (p[m + sj] - p[m - sj]);
				w[m] -= 0.5f * N * (p[m + sk] - p[m - sk]);
			}
	setBoundary(1, u);
	setBoundary(2, v);
	setBoundary(3, w);
}

extern "C" {

// Starts a fresh grid. The diffusion is a density's, and this solver carries none.
void init(int size, float diffusion, float viscosity, float timeStep) {
	N = size;
	visc = viscosity;
	dt = timeStep;
	for (Field* f : { &u, &v, &w, &u0, &v0, &w0 }) f->assign((N + 2) * (N + 2) * (N + 2), 0);
}

// One step: the sources are added, the velocity diffused, projected, advected and projected again, and the sources cleared.
void update() {
	for (int m = 0; m < (int)u.size(); m++) {
		u[m] += dt * u0[m];
		v[m] += dt * v0[m];
		w[m] += dt * w0[m];
	}
	std::swap(u0, u);
	diffuse(1, u, u0);
	std::swap(v0, v);
	diffuse(2, v, v0);
	std::swap(w0, w);
	diffuse(3, w, w0);
	project(u0, v0);
	std::swap(u0, u);
	std::swap(v0, v);
	std::swap(w0, w);
	advect(1, u, u0, u0, v0, w0);
	advect(2, v, v0, u0, v0, w0);
	advect(3, w, w0, u0, v0, w0);
	project(u0, v0);
	for (Field* f : { &u0, &v0, &w0 }) std::fill(f->begin(), f->end(), 0);
}

// The velocity of cell (px, py, pz), which must be inside the grid
float gvx(int px, int py, int pz) { return u[IX(px + 1, py + 1, pz + 1)]; }
float gvy(int px, int py, int pz) { return v[IX(px + 1, py + 1, pz + 1)]; }
float gvz(int px, int py, int pz) { return w[IX(px + 1, py + 1, pz + 1)]; }

Vector3 gv(int px, int py, int pz) {
	int m = IX(px + 1, py + 1, pz + 1);
	return { u[m], v[m], w[m] };
}

// Adds to the cell's velocity source; returns 0, and changes nothing, for a cell outside the grid.
float addVelocity(int px, int py, int pz, float vx, float vy, float vz) {
	if (px < 0 || py < 0 || pz < 0 || px >= N || py >= N || pz >= N) return 0;
	int m = IX(px + 1, py + 1, pz + 1);
	u0[m] += vx;
	v0[m] += vy;
	w0[m] += vz;
	return 1;
}

}
