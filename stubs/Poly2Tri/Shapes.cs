// Stand-in for Poly2Tri's points, triangles and shapes (Poly2Tri triangulation library): the inputs and results of P2T.Triangulate.
using System.Collections.Generic;

namespace Poly2Tri
{
	public class TriangulationPoint
	{
		public double X, Y;

		internal TriangulationPoint(double x, double y)
		{
			X = x;
			Y = y;
		}
	}

	public class PolygonPoint : TriangulationPoint
	{
		public PolygonPoint(double x, double y) : base(x, y)
		{
		}
	}

	// Three corners, counter-clockwise.
	public class DelaunayTriangle
	{
		internal DelaunayTriangle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
		{
			Points = new TriangulationPoint[] { a, b, c };
		}

		public TriangulationPoint[] Points { get; private set; }
	}

	public interface ITriangulatable
	{
		IList<TriangulationPoint> Points { get; }
		IList<DelaunayTriangle> Triangles { get; }
	}

	// A simple outline (no holes), either winding.
	public class Polygon : ITriangulatable
	{
		public Polygon(IList<PolygonPoint> points)
		{
			Points = new List<TriangulationPoint>(points);
			Triangles = new List<DelaunayTriangle>();
		}

		public IList<TriangulationPoint> Points { get; private set; }
		public IList<DelaunayTriangle> Triangles { get; private set; }
	}

	public class PolygonSet
	{
		List<Polygon> polygons = new List<Polygon>();

		public void Add(Polygon p)
		{
			polygons.Add(p);
		}

		public IEnumerable<Polygon> Polygons { get { return polygons; } }
	}

	// Loose points: triangulated over their convex hull.
	public class PointSet : ITriangulatable
	{
		public PointSet(IList<TriangulationPoint> points)
		{
			Points = new List<TriangulationPoint>(points);
			Triangles = new List<DelaunayTriangle>();
		}

		public IList<TriangulationPoint> Points { get; private set; }
		public IList<DelaunayTriangle> Triangles { get; private set; }
	}

	// Points with constraint edges given as index pairs (a0, b0, a1, b1, ...); the edges chain into one closed outline,
	// which is triangulated like a Polygon. Without edges the points in order are the outline.
	public class ConstrainedPointSet : PointSet
	{
		public ConstrainedPointSet(IList<TriangulationPoint> points, int[] index) : base(points)
		{
			EdgeIndex = index;
		}

		int[] EdgeIndex { get; }

		internal List<TriangulationPoint> Outline()
		{
			if (EdgeIndex == null || EdgeIndex.Length < 2)
			{
				return new List<TriangulationPoint>(Points);
			}
			var links = new Dictionary<int, List<int>>();
			for (int i = 0; i + 1 < EdgeIndex.Length; i += 2)
			{
				Link(links, EdgeIndex[i], EdgeIndex[i + 1]);
				Link(links, EdgeIndex[i + 1], EdgeIndex[i]);
			}
			var outline = new List<TriangulationPoint>();
			int start = EdgeIndex[0], prev = -1, cur = start;
			while (outline.Count < Points.Count)
			{
				outline.Add(Points[cur]);
				int next = -1;
				foreach (int n in links[cur])
				{
					if (n != prev)
					{
						next = n;
						break;
					}
				}
				if (next < 0 || next == start)
				{
					break;
				}
				prev = cur;
				cur = next;
			}
			return outline;
		}

		static void Link(Dictionary<int, List<int>> links, int a, int b)
		{
			List<int> l;
			if (!links.TryGetValue(a, out l))
			{
				links[a] = l = new List<int>();
			}
			l.Add(b);
		}
	}
}
