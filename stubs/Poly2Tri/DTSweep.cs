// Stand-in for Poly2Tri's triangulation context and sweep (Poly2Tri triangulation library): plain ear clipping for outlines,
// and for loose points a fan over the convex hull with each inner point splitting the triangle (or edge) it lies in.
using System.Collections.Generic;

namespace Poly2Tri
{
	public enum TriangulationAlgorithm
	{
		DTSweep
	}

	public abstract class TriangulationContext
	{
		public abstract TriangulationAlgorithm Algorithm { get; }
		internal ITriangulatable Triangulatable { get; private set; }

		public virtual void PrepareTriangulation(ITriangulatable t)
		{
			Triangulatable = t;
			t.Triangles.Clear();
		}
	}

	public class DTSweepContext : TriangulationContext
	{
		public override TriangulationAlgorithm Algorithm { get { return TriangulationAlgorithm.DTSweep; } }
	}

	public static class DTSweep
	{
		/// <summary>
		/// The triangles produced here are not a Delaunay triangulation, since no edges are
		/// flipped, unlike Poly2Tri, whose sweep yields a constrained Delaunay triangulation;
		/// triangle shapes can therefore differ from the library's for the same input.
		/// </summary>
		public static void Triangulate(DTSweepContext tcx)
		{
			ITriangulatable t = tcx.Triangulatable;
			List<TriangulationPoint[]> tris;
			if (t is ConstrainedPointSet)
			{
				tris = EarClip(((ConstrainedPointSet)t).Outline());
			}
			else if (t is PointSet)
			{
				tris = HullSplit(t.Points);
			}
			else
			{
				tris = EarClip(new List<TriangulationPoint>(t.Points));
			}
			foreach (TriangulationPoint[] p in tris)
			{
				t.Triangles.Add(new DelaunayTriangle(p[0], p[1], p[2]));
			}
		}

		// > 0 when a, b, c turn counter-clockwise.
		static double Orient(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
		{
			return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
		}

		static bool Same(TriangulationPoint a, TriangulationPoint b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		static List<TriangulationPoint[]> EarClip(List<TriangulationPoint> v)
		{
			var tris = new List<TriangulationPoint[]>();
			for (int i = v.Count - 1; i >= 0 && v.Count > 1; i--)
			{
				if (Same(v[i], v[(i + 1) % v.Count]))
				{
					v.RemoveAt(i);
				}
			}
			double area = 0;
			for (int i = 0; i < v.Count; i++)
			{
				TriangulationPoint a = v[i], b = v[(i + 1) % v.Count];
				area += a.X * b.Y - b.X * a.Y;
			}
			if (area < 0)
			{
				v.Reverse();
			}
			while (v.Count > 3)
			{
				int n = v.Count, ear = -1, flat = -1, convex = -1;
				for (int i = 0; i < n && ear < 0; i++)
				{
					TriangulationPoint a = v[(i + n - 1) % n], b = v[i], c = v[(i + 1) % n];
					double o = Orient(a, b, c);
					if (o == 0)
					{
						flat = flat < 0 ? i : flat;
						continue;
					}
					if (o < 0)
					{
						continue;
					}
					convex = convex < 0 ? i : convex;
					bool empty = true;
					for (int j = 0; j < n && empty; j++)
					{
						TriangulationPoint p = v[j];
						if (j == i || j == (i + 1) % n || j == (i + n - 1) % n || Same(p, a) || Same(p, b) || Same(p, c))
						{
							continue;
						}
						empty = !(Orient(a, b, p) >= 0 && Orient(b, c, p) >= 0 && Orient(c, a, p) >= 0);
					}
					if (empty)
					{
						ear = i;
					}
				}
				if (ear < 0 && flat >= 0)
				{
					v.RemoveAt(flat);
					continue;
				}
				ear = ear < 0 ? convex : ear;
				if (ear < 0)
				{
					return tris;
				}
				tris.Add(new TriangulationPoint[] { v[(ear + n - 1) % n], v[ear], v[(ear + 1) % n] });
				v.RemoveAt(ear);
			}
			if (v.Count == 3 && Orient(v[0], v[1], v[2]) > 0)
			{
				tris.Add(new TriangulationPoint[] { v[0], v[1], v[2] });
			}
			return tris;
		}

		static List<TriangulationPoint[]> HullSplit(IList<TriangulationPoint> points)
		{
			var tris = new List<TriangulationPoint[]>();
			var sorted = new List<TriangulationPoint>(points);
			sorted.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
			var hull = new List<TriangulationPoint>();
			for (int pass = 0; pass < 2; pass++)
			{
				int floor = hull.Count;
				for (int i = 0; i < sorted.Count; i++)
				{
					TriangulationPoint p = sorted[pass == 0 ? i : sorted.Count - 1 - i];
					while (hull.Count >= floor + 2 && Orient(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
					{
						hull.RemoveAt(hull.Count - 1);
					}
					hull.Add(p);
				}
				hull.RemoveAt(hull.Count - 1);
			}
			if (hull.Count < 3)
			{
				return tris;
			}
			for (int i = 1; i + 1 < hull.Count; i++)
			{
				tris.Add(new TriangulationPoint[] { hull[0], hull[i], hull[i + 1] });
			}
			foreach (TriangulationPoint p in points)
			{
				if (!hull.Contains(p))
				{
					Insert(tris, p);
				}
			}
			return tris;
		}

		static void Insert(List<TriangulationPoint[]> tris, TriangulationPoint p)
		{
			for (int k = 0; k < tris.Count; k++)
			{
				TriangulationPoint[] t = tris[k];
				double o0 = Orient(t[0], t[1], p), o1 = Orient(t[1], t[2], p), o2 = Orient(t[2], t[0], p);
				if (o0 < 0 || o1 < 0 || o2 < 0)
				{
					continue;
				}
				int zeros = (o0 == 0 ? 1 : 0) + (o1 == 0 ? 1 : 0) + (o2 == 0 ? 1 : 0);
				if (zeros > 1)
				{
					return;
				}
				if (zeros == 0)
				{
					tris[k] = new TriangulationPoint[] { t[0], t[1], p };
					tris.Add(new TriangulationPoint[] { t[1], t[2], p });
					tris.Add(new TriangulationPoint[] { t[2], t[0], p });
					return;
				}
				int e = o0 == 0 ? 0 : (o1 == 0 ? 1 : 2);
				TriangulationPoint u = t[e], w = t[(e + 1) % 3], q = t[(e + 2) % 3];
				tris[k] = new TriangulationPoint[] { u, p, q };
				tris.Add(new TriangulationPoint[] { p, w, q });
				for (int m = 0; m < tris.Count - 1; m++)
				{
					TriangulationPoint[] s = tris[m];
					for (int j = 0; j < 3; j++)
					{
						if (s[j] == w && s[(j + 1) % 3] == u)
						{
							TriangulationPoint r = s[(j + 2) % 3];
							tris[m] = new TriangulationPoint[] { w, p, r };
							tris.Add(new TriangulationPoint[] { p, u, r });
							return;
						}
					}
				}
				return;
			}
		}
	}
}
