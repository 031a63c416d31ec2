// Stand-in for UnityEngine.Bounds (Unity engine): an axis-aligned box, as Collider.bounds gives it.
namespace UnityEngine
{
	public struct Bounds
	{
		internal Vector3 center;
		public Vector3 extents;

		internal Bounds(Vector3 center, Vector3 extents)
		{
			this.center = center;
			this.extents = extents;
		}
	}
}
