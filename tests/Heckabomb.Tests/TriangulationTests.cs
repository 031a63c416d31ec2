using System.Collections.Generic;
using System.Linq;
using Poly2Tri;
using Xunit;

// src/Poly2Tri.cs's P2T over the Poly2Tri stand-in: the triangles cover each shape once.
public class TriangulationTests
{
	public TriangulationTests() { UnityEngine.UnityHost.Reset(); }

	static List<PolygonPoint> Pts(params double[] xy)
	{
		List<PolygonPoint> l = new List<PolygonPoint>();
		for (int i = 0; i < xy.Length; i += 2) l.Add(new PolygonPoint(xy[i], xy[i + 1]));
		return l;
	}

	/// <summary>
	/// Shoelace formula, positive for counter-clockwise order: the unit square taken that way gives
	/// 1.
	/// </summary>
	static double Area(IList<TriangulationPoint> p)
	{
		double a = 0;
		for (int i = 0; i < p.Count; i++) a += p[i].X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * p[i].Y;
		return a / 2;
	}

	/// <summary>
	/// Even-odd ray test: each edge that straddles y and lies right of x flips the result.
	/// </summary>
	static bool Inside(IList<TriangulationPoint> p, double x, double y)
	{
		bool inside = false;
		for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
			if ((p[i].Y > y) != (p[j].Y > y) && x < p[j].X + (y - p[j].Y) * (p[i].X - p[j].X) / (p[i].Y - p[j].Y)) inside = !inside;
		return inside;
	}

	// count triangles, each counter-clockwise, made of the shape's points, inside the outline, their areas adding up to it
	static void AssertCovers(ITriangulatable t, IList<TriangulationPoint> outline, int count)
	{
		Assert.Equal(count, t.Triangles.Count);
		double sum = 0;
		foreach (DelaunayTriangle tri in t.Triangles)
		{
			double a = Area(tri.Points);
			Assert.True(a > 0);
			Assert.All(tri.Points, p => Assert.Contains(p, t.Points));
			// The centroid of each triangle must fall inside the outline.
			Assert.True(Inside(outline, tri.Points.Average(p => p.X), tri.Points.Average(p => p.Y)));
			sum += a;
		}
		// Abs, since the outline may be clockwise, as the L is.
		Assert.Equal(System.Math.Abs(Area(outline)), sum, 9);
	}

	[Fact]
	public void PolygonsPolygonSetsAndPointSetsAreCoveredByTheirTriangles()
	{
		// an L given clockwise: 6 corners, 4 triangles
		Polygon ell = new Polygon(Pts(0, 0, 0, 2, 1, 2, 1, 1, 2, 1, 2, 0));
		P2T.Triangulate(ell);
		AssertCovers(ell, ell.Points, 4);

		// a set: a U (8 corners, 6 triangles) and a triangle
		Polygon u = new Polygon(Pts(0, 0, 3, 0, 3, 2, 2, 2, 2, 1, 1, 1, 1, 2, 0, 2)), tri = new Polygon(Pts(5, 0, 6, 0, 5, 1));
		PolygonSet set = new PolygonSet();
		set.Add(u);
		set.Add(tri);
		P2T.Triangulate(set);
		AssertCovers(u, u.Points, 6);
		AssertCovers(tri, tri.Points, 1);

		// loose points: a square hull, a point on its edge, two inside: 2n - (hull points) - 2 = 14 - 5 - 2 triangles
		List<TriangulationPoint> loose = new List<TriangulationPoint>(Pts(0, 0, 4, 0, 4, 4, 0, 4, 2, 0, 1, 1, 3, 2));
		PointSet ps = new PointSet(loose);
		P2T.Triangulate(ps);
		// The first four points are the square's corners in counter-clockwise order, which forms
		// the hull outline.
		AssertCovers(ps, loose.GetRange(0, 4), 7);

		// constrained points: the edges, given out of order, chain into the outline
		List<TriangulationPoint> square = new List<TriangulationPoint>(Pts(0, 0, 2, 0, 2, 2, 0, 2));
		// Index pairs are the edges: (0,1), (2,3), (1,2), (3,0).
		ConstrainedPointSet cps = new ConstrainedPointSet(square, new[] { 0, 1, 2, 3, 1, 2, 3, 0 });
		P2T.Triangulate(cps);
		AssertCovers(cps, square, 2);

		// triangulating again starts over
		P2T.Triangulate(ell);
		AssertCovers(ell, ell.Points, 4);
	}
}
