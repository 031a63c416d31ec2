// Stand-in for UnityEngine.Transform (Unity engine): the hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTr;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero, scale = Vector3.one;
		Quaternion localRot = Quaternion.identity;

		internal Transform() { }

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return scale; } set { scale = value; } }

		public Vector3 position
		{
			get { return parentTr == null ? localPos : parentTr.TransformPoint(localPos); }
			set { localPos = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTr == null ? localRot : parentTr.rotation * localRot; }
			set { localRot = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
		}

		internal Vector3 lossyScale
		{
			// Multiplies the scales axis by axis and ignores rotation. Unity's lossyScale comes
			// from the world matrix, so the two differ under a rotated, non-uniformly scaled
			// parent.
			get { return parentTr == null ? scale : Mul(parentTr.lossyScale, scale); }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		internal Transform Root { get { Transform t = this; while (t.parentTr != null) t = t.parentTr; return t; } }

		// Unity's parent setter keeps the world position, rotation and (as far as possible) scale.
		public Transform parent
		{
			get { return parentTr; }
			set
			{
				if (value == parentTr) return;
				for (Transform t = value; t != null; t = t.parentTr) if (t == this) return;
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				AttachTo(value);
				position = p;
				rotation = r;
				scale = value == null ? s : Div(s, value.lossyScale);
				UnityHost.RefreshTree(go);
			}
		}

		// relinks without keeping world values and without activation messages (used while cloning)
		internal void AttachTo(Transform p)
		{
			if (parentTr != null) parentTr.children.Remove(this);
			parentTr = p;
			if (p != null) p.children.Add(this);
		}

		internal void SetLocal(Vector3 p, Quaternion r, Vector3 s) { localPos = p; localRot = r; scale = s; }

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int i)
		{
			// Unity throws UnityException with this message, while this stub throws
			// ArgumentOutOfRangeException.
			if (i < 0 || i >= children.Count) throw new ArgumentOutOfRangeException("i", "Transform child out of bounds");
			return children[i];
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children) if (c.go.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string path) { return Find(path); }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude < 1e-12f) return;
			rotation = Quaternion.LookRotation(d, worldUp);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = localPos + localRot * Mul(scale, p);
			return parentTr == null ? q : parentTr.TransformPoint(q);
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = parentTr == null ? p : parentTr.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(localRot) * (q - localPos), scale);
		}

		internal Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		// Unity's enumerator walks the live child list by index.
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}

		static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z)); }
		static float D(float a, float b) { return b == 0f ? 0f : a / b; }
	}
}
