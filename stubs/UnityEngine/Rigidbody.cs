// Stand-in for UnityEngine.Rigidbody and ForceMode (Unity engine): plain integration of forces, drag and gravity.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity also has Impulse (1) and Acceleration (5). Here any mode other than Force is applied
	/// as VelocityChange, with no division by mass.
	/// </summary>
	public enum ForceMode
	{
		Force = 0,
		VelocityChange = 2,
	}

	public class Rigidbody : Component
	{
		const float maxAngularVelocity = 7f;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public Vector3 velocity { get; set; }
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		internal float angularDrag = 0.05f;
		internal Vector3 angularVelocity;
		Vector3 acceleration, velocityChange, angularAcceleration;

		float InverseMass { get { return 1f / MathF.Max(mass, 1e-7f); } }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: acceleration += force * InverseMass; break;
				default: velocityChange += force; break;
			}
		}

		// The inertia tensor is taken as mass times identity.
		public void AddTorque(Vector3 torque) { angularAcceleration += torque * InverseMass; }

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 d = transform.position - explosionPosition;
			float dist = d.magnitude;
			if (explosionRadius > 0f && dist > explosionRadius) return;
			float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
			if (dist > 1e-6f) AddForce(d * (f / dist));
		}

		internal void Integrate(float dt)
		{
			Vector3 a = acceleration, dv = velocityChange, aa = angularAcceleration;
			acceleration = velocityChange = angularAcceleration = Vector3.zero;
			if (isKinematic) return;
			if (useGravity) a += Physics.gravity;
			velocity = (velocity + dv + a * dt) * Math.Clamp(1f - drag * dt, 0f, 1f);
			Vector3 w = (angularVelocity + aa * dt) * Math.Clamp(1f - angularDrag * dt, 0f, 1f);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			angularVelocity = w;
			if (velocity.sqrMagnitude > 0f) transform.position += velocity * dt;
			float angle = w.magnitude * dt * (180f / MathF.PI);
			if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle, w.normalized) * transform.rotation;
		}

		internal override void OnCloned()
		{
			acceleration = velocityChange = angularAcceleration = Vector3.zero;
		}
	}
}
