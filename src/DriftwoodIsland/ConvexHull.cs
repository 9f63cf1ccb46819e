/*
 * Computes the convex hull of a set of points from their x and y only, with a monotone chain scan:
 * the points are sorted, then a lower chain and an upper chain are built and joined. The z values
 * are carried along but play no part in the turn test.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace DriftwoodIsland
{
    public static class ConvexHull
    {
        /// <summary>
        /// Twice the signed area of the triangle O, A, B. It is positive for a counter-clockwise
        /// turn: O(0,0), A(1,0), B(1,1) gives 1*1 - 0*1 = 1.
        /// </summary>
        public static float cross(Vector2 O, Vector2 A, Vector2 B)
        {
            return (A.x - O.x) * (B.y - O.y) - (A.y - O.y) * (B.x - O.x);
        }

        public static List<Vector3> convex_hull(List<Vector3> P)
        {
            if (P.Count < 2)
            {
                // With fewer than two points the result is null, not an empty list.
                return null;
            }

            // Sorts the caller's list in place, by x and then by y.
            P.Sort((a, b) =>
                a.x == b.x ? a.y.CompareTo(b.y) : a.x > b.x ? 1 : -1
            );

            var H = new List<Vector3>();

            // Build lower hull
            for (var i = 0; i < P.Count; ++i)
            {
                // Using "<= 0" also pops points that are collinear, so they are left off the hull.
                while (H.Count >= 2 && cross(H[H.Count - 2], H[H.Count - 1], P[i]) <= 0)
                {
                    H.RemoveAt(H.Count - 1);
                }
                H.Add(P[i]);
            }

            // Build upper hull
            var upper = new List<Vector3>();
            for (var i = P.Count - 1; i >= 0; --i)
            {
                while (upper.Count >= 2 && cross(upper[upper.Count - 2], upper[upper.Count - 1], P[i]) <= 0)
                {
                    upper.RemoveAt(upper.Count - 1);
                }
                upper.Add(P[i]);
            }

            // The last point of each chain is the first point of the other chain, so both are
            // dropped before the join to avoid duplicates.
            H.RemoveAt(H.Count - 1);
            upper.RemoveAt(upper.Count - 1);
            H.AddRange(upper);
            return H;
        }
    }
}
