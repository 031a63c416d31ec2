// Stand-in for UnityEngine.Camera (Unity engine): perspective projection from the camera's transform, nothing is rendered.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		float nearClipPlane { get; } = 0.3f;
		public RenderTexture targetTexture { get; set; }

		// The enabled camera on the first active GameObject tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in UnityHost.ActiveComponents<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public float aspect { get { return PixelWidth / PixelHeight; } }

		float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); } }

		// x, y across the view; z is the distance along the camera's forward.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = transform.InverseTransformDirection(position - transform.position);
			float t = TanHalfFov;
			return new Vector3(0.5f + 0.5f * v.x / (v.z * t * aspect), 0.5f + 0.5f * v.y / (v.z * t), v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float t = TanHalfFov;
			Vector3 v = new Vector3((position.x - 0.5f) * 2f * position.z * t * aspect, (position.y - 0.5f) * 2f * position.z * t, position.z);
			return transform.position + transform.TransformDirection(v);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		// From the near clip plane, away from the camera.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, origin - transform.position);
		}
	}
}
