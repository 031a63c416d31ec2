/*
 * Static entry point for triangulating polygon sets, polygons, constrained point sets and point
 * sets. Every overload ends in the DTSweep algorithm, because both CreateContext and the dispatch
 * switch map every algorithm value to DTSweep.
 */
using System.Diagnostics;
using Debug = System.Diagnostics.Debug;

namespace Poly2Tri
{
    public static class P2T
    {
        private static TriangulationAlgorithm _defaultAlgorithm = TriangulationAlgorithm.DTSweep;

        public static void Triangulate(PolygonSet ps)
        {
            // Each polygon is triangulated separately, with a fresh context of its own.
            foreach (Polygon p in ps.Polygons)
                Triangulate(p);
        }

        public static void Triangulate(Polygon p)
        {
            Triangulate(_defaultAlgorithm, p);
        }

        public static void Triangulate(ConstrainedPointSet cps)
        {
            Triangulate(_defaultAlgorithm, cps);
        }

        public static void Triangulate(PointSet ps)
        {
            Triangulate(_defaultAlgorithm, ps);
        }

        public static TriangulationContext CreateContext(TriangulationAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case TriangulationAlgorithm.DTSweep:
                default:
                    return new DTSweepContext();
            }
        }

        public static void Triangulate(TriangulationAlgorithm algorithm, ITriangulatable t)
        {
            TriangulationContext tcx = CreateContext(algorithm);
            // The input must be loaded into the context before the sweep runs.
            tcx.PrepareTriangulation(t);
            Triangulate(tcx);
        }

        public static void Triangulate(TriangulationContext tcx)
        {
            switch (tcx.Algorithm)
            {
              case TriangulationAlgorithm.DTSweep:
              default:
                  // The cast relies on the context being a DTSweepContext, which is the only type
                  // CreateContext returns.
                  DTSweep.Triangulate((DTSweepContext)tcx);
                  break;
            }
        }

        public static void Warmup()
        {

        }
    }

}
