// Stand-in for UnityEngine.Collider, SphereCollider and BoxCollider (Unity engine): world-space spheres and oriented boxes.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Colliders here are centred on their transform with no center offset, unlike Unity's
	/// SphereCollider and BoxCollider, which add a local center. Raycast fills in only
	/// hitInfo.collider, and the point, normal and distance that Unity would report stay at their
	/// defaults.
	/// </summary>
	public class Collider : Component
	{
		static int nextId;
		internal int physId = ++nextId;
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public Bounds bounds
		{
			get
			{
				Shape s = GetShape();
				if (s.sphere) return new Bounds(s.c, new Vector3(s.r, s.r, s.r));
				Vector3 e = Vector3.zero;
				for (int i = 0; i < 3; i++)
				{
					Vector3 a = s.ax[i] * s.he[i];
					e += new Vector3(MathF.Abs(a.x), MathF.Abs(a.y), MathF.Abs(a.z));
				}
				return new Bounds(s.c, e);
			}
		}

		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 lo = b.center - b.extents, hi = b.center + b.extents;
			return new Vector3(Math.Clamp(position.x, lo.x, hi.x), Math.Clamp(position.y, lo.y, hi.y), Math.Clamp(position.z, lo.z, hi.z));
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			float t = GetShape().Cast(ray.origin, ray.direction, 0f);
			if (t < 0f || t > maxDistance) return false;
			hitInfo.collider = this;
			return true;
		}

		internal virtual Shape GetShape() { return new Shape { sphere = true, c = transform.position }; }

		internal override void OnCloned() { physId = ++nextId; }
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;

		internal override Shape GetShape()
		{
			Vector3 s = transform.lossyScale;
			float k = MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
			return new Shape { sphere = true, c = transform.position, r = radius * k };
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;

		internal override Shape GetShape()
		{
			Vector3 s = transform.lossyScale;
			Quaternion q = transform.rotation;
			return new Shape
			{
				c = transform.position,
				ax = new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward },
				he = new[] { 0.5f * MathF.Abs(size.x * s.x), 0.5f * MathF.Abs(size.y * s.y), 0.5f * MathF.Abs(size.z * s.z) },
			};
		}
	}

	// A collider's world-space shape: a sphere (c, r) or an oriented box (c, unit axes ax, half extents he).
	internal class Shape
	{
		public bool sphere;
		public Vector3 c;
		public float r;
		public Vector3[] ax;
		public float[] he;

		public float BoundingRadius { get { return sphere ? r : MathF.Sqrt(he[0] * he[0] + he[1] * he[1] + he[2] * he[2]); } }

		public Vector3 Closest(Vector3 p)
		{
			Vector3 d = p - c;
			if (sphere)
			{
				float m = d.magnitude;
				return m <= r ? p : c + d * (r / m);
			}
			Vector3 q = c;
			for (int i = 0; i < 3; i++) q += ax[i] * Math.Clamp(Vector3.Dot(d, ax[i]), -he[i], he[i]);
			return q;
		}

		public bool Touches(Vector3 p, float radius) { return (Closest(p) - p).sqrMagnitude <= radius * radius; }

		public bool Overlaps(Shape o)
		{
			float br = BoundingRadius + o.BoundingRadius;
			if ((o.c - c).sqrMagnitude > br * br) return false;
			if (sphere) return o.Touches(c, r);
			if (o.sphere) return Touches(o.c, o.r);
			Vector3 t = o.c - c;
			for (int i = 0; i < 3; i++)
			{
				if (Separates(o, t, ax[i]) || Separates(o, t, o.ax[i])) return false;
				for (int j = 0; j < 3; j++)
				{
					Vector3 l = Vector3.Cross(ax[i], o.ax[j]);
					if (l.sqrMagnitude > 1e-8f && Separates(o, t, l)) return false;
				}
			}
			return true;
		}

		bool Separates(Shape o, Vector3 t, Vector3 l)
		{
			float ra = 0f, rb = 0f;
			for (int i = 0; i < 3; i++)
			{
				ra += MathF.Abs(Vector3.Dot(ax[i], l)) * he[i];
				rb += MathF.Abs(Vector3.Dot(o.ax[i], l)) * o.he[i];
			}
			return MathF.Abs(Vector3.Dot(t, l)) > ra + rb;
		}

		// Distance along the unit direction where a sphere of radius grow (0 = a ray) first touches the shape; -1 if
		// it never does or the start already touches it (Unity's queries skip colliders they start inside).
		public float Cast(Vector3 origin, Vector3 dir, float grow)
		{
			if (dir.sqrMagnitude < 1e-12f) return -1f;
			dir = dir.normalized;
			Vector3 d = origin - c;
			if (sphere)
			{
				float R = r + grow, b = Vector3.Dot(d, dir), cc = d.sqrMagnitude - R * R;
				if (cc <= 0f) return -1f;
				float disc = b * b - cc;
				if (disc < 0f) return -1f;
				float t = -b - MathF.Sqrt(disc);
				return t >= 0f ? t : -1f;
			}
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float o = Vector3.Dot(d, ax[i]), v = Vector3.Dot(dir, ax[i]), h = he[i] + grow;
				if (MathF.Abs(v) < 1e-9f)
				{
					if (o < -h || o > h) return -1f;
					continue;
				}
				float t1 = (-h - o) / v, t2 = (h - o) / v;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				tmin = MathF.Max(tmin, t1);
				tmax = MathF.Min(tmax, t2);
				if (tmin > tmax) return -1f;
			}
			return tmin >= 0f ? tmin : -1f;
		}
	}
}
