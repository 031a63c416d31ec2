// Stand-in for UnityEngine.Quaternion (Unity engine): unit quaternion rotations, Euler order Z, X, Y (q = qY * qX * qZ).
using System;

namespace UnityEngine
{
	/// <summary>
	/// The x, y, z and w components are private and eulerAngles has no setter, unlike Unity's
	/// Quaternion. Rotations are therefore made through the static builders and operators, and read
	/// through eulerAngles or a rotated vector.
	/// </summary>
	public struct Quaternion
	{
		const float kEpsilon = 0.000001f;
		float x, y, z, w;

		Quaternion(float x, float y, float z, float w)
		{
			this.x = x; this.y = y; this.z = z; this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public Vector3 eulerAngles
		{
			get
			{
				// R = Ry * Rx * Rz, so m12 = -sin(x), m02/m22 give y and m10/m11 give z; computed in double.
				double qx = x, qy = y, qz = z, qw = w;
				double m12 = 2.0 * (qy * qz - qw * qx);
				double ex, ey, ez;
				if (Math.Abs(m12) < 0.999999)
				{
					ex = Math.Asin(-m12);
					ey = Math.Atan2(2.0 * (qx * qz + qw * qy), 1.0 - 2.0 * (qx * qx + qy * qy));
					ez = Math.Atan2(2.0 * (qx * qy + qw * qz), 1.0 - 2.0 * (qx * qx + qz * qz));
				}
				else
				{
					ex = m12 < 0.0 ? Math.PI * 0.5 : -Math.PI * 0.5;
					ey = Math.Atan2(-2.0 * (qx * qz - qw * qy), 1.0 - 2.0 * (qy * qy + qz * qz));
					ez = 0.0;
				}
				const double toDeg = 180.0 / Math.PI;
				return new Vector3(Positive(ex * toDeg), Positive(ey * toDeg), Positive(ez * toDeg));
			}
		}

		static float Positive(double deg)
		{
			float d = (float)(deg < 0.0 ? deg + 360.0 : deg);
			return d >= 360f ? 0f : d + 0f;
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			// qY * qX * qZ written out.
			double h = Math.PI / 360.0;
			float sx = (float)Math.Sin(x * h), cx = (float)Math.Cos(x * h);
			float sy = (float)Math.Sin(y * h), cy = (float)Math.Cos(y * h);
			float sz = (float)Math.Sin(z * h), cz = (float)Math.Cos(z * h);
			return new Quaternion(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz,
				cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
		}

		public static Quaternion Euler(Vector3 e)
		{
			return Euler(e.x, e.y, e.z);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			if (n.sqrMagnitude == 0f)
				return identity;
			float h = angle * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(h);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			// A zero forward gives identity silently here, while Unity returns identity but also
			// logs that the viewing vector is zero.
			if (f.sqrMagnitude == 0f)
				return identity;
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1e-10f)
			{
				// forward parallel to up: Unity turns +Z onto forward the shortest way (half a turn about X if opposite).
				Vector3 axis = Vector3.Cross(Vector3.forward, f);
				if (axis.sqrMagnitude < 1e-12f)
					return f.z > 0f ? identity : new Quaternion(1f, 0f, 0f, 0f);
				return AngleAxis(Vector3.Angle(Vector3.forward, f), axis);
			}
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		// Columns of the rotation matrix are the images of +X, +Y, +Z.
		static Quaternion FromBasis(Vector3 c0, Vector3 c1, Vector3 c2)
		{
			float m00 = c0.x, m10 = c0.y, m20 = c0.z;
			float m01 = c1.x, m11 = c1.y, m21 = c1.z;
			float m02 = c2.x, m12 = c2.y, m22 = c2.z;
			float tr = m00 + m11 + m22;
			Quaternion q;
			if (tr > 0f)
			{
				float s = (float)Math.Sqrt(tr + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize(q);
		}

		static Quaternion Normalize(Quaternion q)
		{
			float m = (float)Math.Sqrt(Dot(q, q));
			if (m < 1e-20f)
				return identity;
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		static float Angle(Quaternion a, Quaternion b)
		{
			float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
			return d > 1f - kEpsilon ? 0f : (float)Math.Acos(d) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float s = Dot(a, b) < 0f ? -1f : 1f;
			return Normalize(new Quaternion(a.x + (s * b.x - a.x) * t, a.y + (s * b.y - a.y) * t,
				a.z + (s * b.z - a.z) * t, a.w + (s * b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float d = Dot(a, b);
			if (d < 0f)
			{
				d = -d;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			float ka, kb;
			if (d > 0.9995f)
			{
				ka = 1f - t;
				kb = t;
			}
			else
			{
				double th = Math.Acos(d), sn = Math.Sin(th);
				ka = (float)(Math.Sin((1.0 - t) * th) / sn);
				kb = (float)(Math.Sin(t * th) / sn);
			}
			return Normalize(new Quaternion(ka * a.x + kb * b.x, ka * a.y + kb * b.y, ka * a.z + kb * b.z, ka * a.w + kb * b.w));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Angle(from, to);
			if (angle == 0f)
				return to;
			return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 1f - kEpsilon; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public override bool Equals(object other)
		{
			return other is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
