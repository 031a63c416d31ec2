// Stand-in for UnityEngine.Collision, ContactPoint and RaycastHit (Unity engine): what contact messages and queries hand back.
namespace UnityEngine
{
	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
	}
}
