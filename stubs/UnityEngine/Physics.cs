// Stand-in for UnityEngine.Physics (Unity engine): the fixed-step simulation (integration, overlap contacts and their
// messages) and the ray, sphere-cast and overlap queries. Gravity and the layer collision matrix come from
// ProjectSettings/DynamicsManager.asset when the project has one (else Unity's defaults: -9.81 and all layers collide).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public static partial class Physics
	{
		const int AllLayers = -1;
		const int DefaultRaycastLayers = ~4;
		internal static Vector3 gravity;
		static uint[] layerMatrix;
		static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

		class Contact
		{
			public Collider a, b;
			public Rigidbody ra, rb;
			public bool trigger;
			public Vector3 point;
		}

		internal static void ResetAll()
		{
			contacts.Clear();
			layerMatrix = null;
		}

		static void LoadSettings()
		{
			if (layerMatrix != null) return;
			gravity = new Vector3(0f, -9.81f, 0f);
			layerMatrix = new uint[32];
			for (int i = 0; i < 32; i++) layerMatrix[i] = uint.MaxValue;
			string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "DynamicsManager.asset");
			if (!File.Exists(path)) return;
			string text = File.ReadAllText(path);
			Match g = Regex.Match(text, @"m_Gravity:\s*\{x:\s*([-\d.eE]+),\s*y:\s*([-\d.eE]+),\s*z:\s*([-\d.eE]+)\}");
			if (g.Success) gravity = new Vector3(F(g.Groups[1].Value), F(g.Groups[2].Value), F(g.Groups[3].Value));
			Match m = Regex.Match(text, @"m_LayerCollisionMatrix:\s*([0-9a-fA-F]{256})");
			if (m.Success)
			{
				for (int i = 0; i < 32; i++)
				{
					// each layer's mask is a little-endian uint32 written as 4 hex bytes
					uint v = 0;
					for (int k = 0; k < 4; k++) v |= Convert.ToUInt32(m.Groups[1].Value.Substring(i * 8 + k * 2, 2), 16) << (8 * k);
					layerMatrix[i] = v;
				}
			}
		}

		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static bool LayersCollide(int a, int b) { return (layerMatrix[a & 31] & (1u << (b & 31))) != 0; }

		static long Key(Collider a, Collider b)
		{
			int lo = Math.Min(a.physId, b.physId), hi = Math.Max(a.physId, b.physId);
			return ((long)lo << 32) | (uint)hi;
		}

		static List<Collider> Candidates(int layerMask)
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in UnityHost.ActiveComponents<Collider>())
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) list.Add(c);
			return list;
		}

		internal static void Simulate(float dt)
		{
			LoadSettings();
			foreach (Rigidbody r in UnityHost.ActiveComponents<Rigidbody>()) r.Integrate(dt);

			List<Collider> cols = Candidates(AllLayers);
			int n = cols.Count;
			Shape[] shapes = new Shape[n];
			Rigidbody[] bodies = new Rigidbody[n];
			for (int i = 0; i < n; i++)
			{
				shapes[i] = cols[i].GetShape();
				bodies[i] = cols[i].attachedRigidbody;
			}
			List<KeyValuePair<long, Contact>> found = new List<KeyValuePair<long, Contact>>();
			for (int i = 0; i < n; i++)
			{
				for (int j = i + 1; j < n; j++)
				{
					Rigidbody ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null) continue;
					if (ra != null && ReferenceEquals(ra, rb)) continue;
					if (!LayersCollide(cols[i].gameObject.layer, cols[j].gameObject.layer)) continue;
					bool trigger = cols[i].isTrigger || cols[j].isTrigger;
					if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
					// Overlaps are only detected and reported here; nothing in this method pushes
					// the bodies apart, while Unity's solver separates colliding non-kinematic
					// bodies.
					if (!shapes[i].Overlaps(shapes[j])) continue;
					Vector3 point = (shapes[i].Closest(shapes[j].c) + shapes[j].Closest(shapes[i].c)) * 0.5f;
					found.Add(new KeyValuePair<long, Contact>(Key(cols[i], cols[j]),
						new Contact { a = cols[i], b = cols[j], ra = ra, rb = rb, trigger = trigger, point = point }));
				}
			}

			// Only Enter and Stay messages come out of this step: a pair missing from found is
			// dropped along with previous, so OnTriggerExit and OnCollisionExit are never sent,
			// unlike Unity.
			Dictionary<long, Contact> previous = contacts;
			contacts = new Dictionary<long, Contact>();
			foreach (KeyValuePair<long, Contact> kv in found) contacts[kv.Key] = kv.Value;
			foreach (KeyValuePair<long, Contact> kv in found)
			{
				Contact c = kv.Value, old;
				bool stay = previous.TryGetValue(kv.Key, out old) && old.trigger == c.trigger;
				if (c.trigger)
				{
					string msg = stay ? "OnTriggerStay" : "OnTriggerEnter";
					Send(c.a, c.ra, msg, c.b);
					Send(c.b, c.rb, msg, c.a);
				}
				else
				{
					string msg = stay ? "OnCollisionStay" : "OnCollisionEnter";
					Send(c.a, c.ra, msg, c.b, c.rb, c.point);
					Send(c.b, c.rb, msg, c.a, c.ra, c.point);
				}
			}
		}

		static bool Alive(GameObject g) { return g != null && g.activeInHierarchy; }

		static void Send(Collider self, Rigidbody body, string message, Collider other, Rigidbody otherBody, Vector3 point)
		{
			if (self == null || other == null) return;
			Collision collision = new Collision
			{
				collider = other,
				rigidbody = otherBody,
				contacts = new[] { new ContactPoint { point = point } },
			};
			Send(self, body, message, collision);
		}

		static void Send(Collider self, Rigidbody body, string message, object arg)
		{
			if (self == null || (arg is Collider && (Collider)arg == null)) return;
			GameObject g = self.gameObject;
			if (Alive(g)) g.Dispatch(message, arg);
			if (body != null && !ReferenceEquals(body.gameObject, g) && Alive(body.gameObject)) body.gameObject.Dispatch(message, arg);
		}

		static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (Collider c in Candidates(layerMask))
			{
				float t = c.GetShape().Cast(ray.origin, ray.direction, radius);
				if (t >= 0f && t <= maxDistance && t < best)
				{
					best = t;
					// The hit carries only the collider; Unity's RaycastHit also reports point,
					// normal and distance.
					hitInfo.collider = c;
				}
			}
			return hitInfo.collider != null;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray, 0f, out hitInfo, maxDistance, layerMask);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray, radius, out hitInfo, maxDistance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> hits = new List<Collider>();
			foreach (Collider c in Candidates(layerMask))
				if (c.GetShape().Touches(position, radius)) hits.Add(c);
			return hits.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider c in Candidates(layerMask))
				if (c.GetShape().Touches(position, radius)) return true;
			return false;
		}
	}
}
