// Stand-in for Unity's physics queries and camera: Physics.Raycast against mesh, sphere and box
// colliders, RaycastHit, Rigidbody, Camera (60-degree perspective) and Screen.
using System;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public int triangleIndex;
		public Vector2 textureCoord;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		const int DefaultLayers = ~(1 << 2); // all but IgnoreRaycast

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultLayers)
		{
			RaycastHit hit;
			return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
		}

		public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultLayers)
		{
			RaycastHit hit;
			return Raycast(ray, out hit, distance, layerMask);
		}

		// the nearest hit among the enabled colliders of live objects on the mask's layers
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultLayers)
		{
			hitInfo = default(RaycastHit);
			RaycastHit hit = default(RaycastHit);
			float best = distance;
			foreach (Component c in EngineHost.components) {
				Collider col = c as Collider;
				if (col != null && col.enabled && col.Live && (layerMask & (1 << col.gameObject.layer)) != 0 && col.Hit(ray, best, ref hit)) {
					hitInfo = hit;
					best = hit.distance;
				}
			}
			return hitInfo.collider != null;
		}
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = default(RaycastHit);
			return Hit(ray, distance, ref hitInfo);
		}

		internal abstract bool Hit(Ray ray, float distance, ref RaycastHit hit);

		// the ray in the object's local frame; a point at t along it is the world point at t along the ray
		protected void Local(Ray ray, out Vector3 o, out Vector3 d)
		{
			o = transform.InverseTransformPoint(ray.origin);
			d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
		}

		protected bool Found(Ray ray, float t, Vector3 normal, ref RaycastHit hit)
		{
			hit.point = ray.origin + ray.direction * t;
			hit.normal = normal;
			hit.distance = t;
			hit.collider = this;
			return true;
		}

		// the ray parameters where it enters and leaves the box, and the axis it enters through
		protected static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float enter, out float leave, out int axis)
		{
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
			enter = float.NegativeInfinity;
			leave = float.PositiveInfinity;
			axis = 0;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1e-12f) {
					if (os[i] < mins[i] || os[i] > maxs[i])
						return false;
					continue;
				}
				float a = (mins[i] - os[i]) / ds[i], b = (maxs[i] - os[i]) / ds[i];
				if (a > b) {
					float s = a; a = b; b = s;
				}
				if (a > enter) {
					enter = a;
					axis = i;
				}
				leave = Math.Min(leave, b);
			}
			return enter <= leave && leave >= 0;
		}
	}

	// the triangles of sharedMesh in the object's frame, both faces
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		internal override bool Hit(Ray ray, float distance, ref RaycastHit hit)
		{
			Mesh mesh = sharedMesh;
			Vector3 o, d, min, max;
			float enter, leave;
			int axis;
			if (mesh == null)
				return false;
			mesh.Extent(out min, out max);
			Vector3 pad = Vector3.one * 1e-3f;
			Local(ray, out o, out d);
			if (!Slab(o, d, min - pad, max + pad, out enter, out leave, out axis) || enter > distance)
				return false;
			Vector3[] v = mesh.vertices;
			int[] tris = mesh.triangles;
			int found = -1;
			float best = distance, bu = 0, bv = 0;
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-12f)
					continue;
				Vector3 s = o - a, q = Vector3.Cross(s, e1);
				float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(d, q) / det, t = Vector3.Dot(e2, q) / det;
				// Either sign of det passes, so a ray hits the back of a triangle as well as its
				// front, unlike Unity, whose raycasts skip mesh back faces unless
				// Physics.queriesHitBackfaces is turned on.
				if (u >= 0 && w >= 0 && u + w <= 1 && t >= 0 && t < best) {
					best = t;
					found = i;
					bu = u;
					bv = w;
				}
			}
			if (found < 0)
				return false;
			int i0 = tris[found], i1 = tris[found + 1], i2 = tris[found + 2];
			Vector3 A = transform.TransformPoint(v[i0]);
			Vector3 n = Vector3.Cross(transform.TransformPoint(v[i1]) - A, transform.TransformPoint(v[i2]) - A).normalized;
			Found(ray, best, Vector3.Dot(n, ray.direction) > 0 ? -n : n, ref hit);
			hit.triangleIndex = found / 3;
			Vector2[] uv = mesh.uv;
			hit.textureCoord = uv.Length > Math.Max(i0, Math.Max(i1, i2)) ? uv[i0] * (1 - bu - bv) + uv[i1] * bu + uv[i2] * bv : Vector2.zero;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override bool Hit(Ray ray, float distance, ref RaycastHit hit)
		{
			Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
			if (cc < 0 || disc < 0)
				return false; // a ray from inside does not hit, as in Unity
			float t = -b - (float)Math.Sqrt(disc);
			return t >= 0 && t <= distance && Found(ray, t, (ray.origin + ray.direction * t - c).normalized, ref hit);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override bool Hit(Ray ray, float distance, ref RaycastHit hit)
		{
			Vector3 o, d;
			float enter, leave;
			int axis;
			Local(ray, out o, out d);
			if (!Slab(o, d, center - size * 0.5f, center + size * 0.5f, out enter, out leave, out axis) || enter < 0 || enter > distance)
				return false;
			float[] ds = { d.x, d.y, d.z };
			Vector3 n = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
			return Found(ray, enter, transform.rotation * (ds[axis] > 0 ? -n : n), ref hit);
		}
	}

	/// <summary>
	/// Holds only freezeRotation and simulates nothing, unlike Unity's Rigidbody, which has mass,
	/// velocity and forces and is moved by the physics engine.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool freezeRotation;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		// the first enabled camera of a live object tagged MainCamera
		public static Camera main {
			get {
				foreach (Component c in EngineHost.components) {
					Camera cam = c as Camera;
					if (cam != null && cam.enabled && cam.gameObject.tag == "MainCamera" && cam.Live)
						return cam;
				}
				return null;
			}
		}
		public static Camera mainCamera { get { return main; } }

		float TanHalf { get { return (float)Math.Tan(fieldOfView * Math.PI / 360); } }
		static float Aspect { get { return (float)Screen.width / Screen.height; } }

		// screen pixels, origin bottom-left; the ray starts at the camera
		public Ray ScreenPointToRay(Vector3 position)
		{
			float x = (position.x / Screen.width * 2 - 1) * TanHalf * Aspect, y = (position.y / Screen.height * 2 - 1) * TanHalf;
			return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
		}

		// z is the distance along the camera's forward
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((l.x / (l.z * TanHalf * Aspect) + 1) * 0.5f * Screen.width, (l.y / (l.z * TanHalf) + 1) * 0.5f * Screen.height, l.z);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1024 by 768 in this stub, unlike Unity, where Screen.width and Screen.height
		/// give the current size of the game window or screen.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static bool showCursor = true;
	}
}
