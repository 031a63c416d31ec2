// Stand-in for Vectrosity.VectorLine (Vectrosity line drawing library): keeps the line's data and draws nothing. The getters are read by the host.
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
			this.name = name;
			points3 = points;
			this.color = color;
			this.material = material;
			lineWidth = width;
			this.lineType = lineType;
		}

		public string name { get; private set; }
		public Vector3[] points3 { get; private set; }
		public Color color { get; private set; }
		public Material material { get; private set; }
		public float lineWidth { get; private set; }
		public LineType lineType { get; private set; }
		public bool isAutoDrawing { get; private set; }

		public void Draw3DAuto()
		{
			isAutoDrawing = true;
		}

		public void SetColor(Color color)
		{
			this.color = color;
		}

		public static void Destroy(ref VectorLine line, GameObject go)
		{
			if (line != null)
			{
				line.isAutoDrawing = false;
			}
			line = null;
			if (go != null)
			{
				UnityEngine.Object.Destroy(go);
			}
		}
	}
}
