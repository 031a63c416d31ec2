// Stand-in for Vectrosity.VectorLine (Vectrosity line drawing library): takes the line's data and draws nothing.
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous,
		Discrete
	}

	public class VectorLine
	{
		public Transform drawTransform;

		public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType)
		{
		}

		public void Draw3DAuto()
		{
		}

		public void SetColor(Color color)
		{
		}

		public static void Destroy(ref VectorLine line, GameObject go)
		{
			line = null;
			if (go != null)
			{
				UnityEngine.Object.Destroy(go);
			}
		}
	}
}
