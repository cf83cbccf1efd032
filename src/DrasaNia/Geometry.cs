/*
 * Point-in-polygon tests for the 2D map. IsInsidePoly splits a convex polygon into a fan of
 * triangles around its first vertex and asks PointInTriangle about each one, which in turn uses
 * SameSide on each edge.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DrasaNia
{
    public static class Geometry
    {
        /// <summary>
        /// Calculates the magnitude of a vector as the largest of its absolute components
        /// </summary>
        /// <param name="v">The v.</param>
        /// <returns></returns>
        public static float ChebyshevMagnitude(this Vector2 v)
        {
            // For example (3,-4) gives 4.
            return Mathf.Max(Mathf.Abs(v.x), Mathf.Abs(v.y));
        }

        public static bool IsInsidePoly(Vector2 point, IList<Vector2> convexPolygon)
        {
            var center = convexPolygon[0];

            // A square (0,0),(1,0),(1,1),(0,1) gives triangles (1,0)-(1,1) and (1,1)-(0,1) around
            // (0,0). Fewer than three vertices skip the loop and return false, and an empty list
            // throws.
            for (int i = 1; i < convexPolygon.Count - 1; i++)
            {
                var v1 = convexPolygon[i];
                var v2 = convexPolygon[i + 1];
                if (PointInTriangle(point, v1, v2, center))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool SameSide(Vector2 point1, Vector2 point2, Vector2 a, Vector2 b)
        {
            var cp1 = (b.x - a.x)*(point1.y - a.y) - (point1.x - a.x)*(b.y - a.y);
            var cp2 = (b.x - a.x)*(point2.y - a.y) - (point2.x - a.x)*(b.y - a.y);
            // A zero product counts as the same side, so points on an edge are inside.
            return cp1*cp2 >= 0;
        }

        public static bool PointInTriangle(Vector2 point, Vector2 a, Vector2 b, Vector2 c)
        {
            return SameSide(point, a, b, c) && SameSide(point, b, a, c) && SameSide(point, c, a, b);
        }
    }
}
