// Stand-in for the outside Perlin noise plug-in: deterministic 3D gradient noise, about [-1, 1].
using System;
using UnityEngine;

public class Perlin
{
	// the 12 cube-edge directions used as lattice gradients
	static readonly int[,] grads = {
		{1, 1, 0}, {-1, 1, 0}, {1, -1, 0}, {-1, -1, 0}, {1, 0, 1}, {-1, 0, 1},
		{1, 0, -1}, {-1, 0, -1}, {0, 1, 1}, {0, -1, 1}, {0, 1, -1}, {0, -1, -1}
	};

	public float Noise(Vector3 p)
	{
		int ix = (int)Math.Floor(p.x), iy = (int)Math.Floor(p.y), iz = (int)Math.Floor(p.z);
		float fx = p.x - ix, fy = p.y - iy, fz = p.z - iz;
		float u = Fade(fx), v = Fade(fy), w = Fade(fz);
		float x00 = Lerp(Corner(ix, iy, iz, fx, fy, fz), Corner(ix + 1, iy, iz, fx - 1, fy, fz), u);
		float x10 = Lerp(Corner(ix, iy + 1, iz, fx, fy - 1, fz), Corner(ix + 1, iy + 1, iz, fx - 1, fy - 1, fz), u);
		float x01 = Lerp(Corner(ix, iy, iz + 1, fx, fy, fz - 1), Corner(ix + 1, iy, iz + 1, fx - 1, fy, fz - 1), u);
		float x11 = Lerp(Corner(ix, iy + 1, iz + 1, fx, fy - 1, fz - 1), Corner(ix + 1, iy + 1, iz + 1, fx - 1, fy - 1, fz - 1), u);
		return Lerp(Lerp(x00, x10, v), Lerp(x01, x11, v), w);
	}

	// dot of the corner's pseudo-random gradient with the offset from that corner
	static float Corner(int x, int y, int z, float dx, float dy, float dz)
	{
		uint h = (uint)x * 73856093u ^ (uint)y * 19349663u ^ (uint)z * 83492791u;
		h ^= h >> 13;
		h *= 0x5bd1e995u;
		h ^= h >> 15;
		int g = (int)(h % 12);
		return grads[g, 0] * dx + grads[g, 1] * dy + grads[g, 2] * dz;
	}

	static float Fade(float t) { return t * t * t * (t * (t * 6 - 15) + 10); }
	static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
}
