// Stands in for the Triangulator script (ear-clipping triangulation of a simple polygon given by its
// points in order, in the x/y plane). Triangulate gives the triangles as index triples into the points.
using System.Collections.Generic;
using UnityEngine;

public class Triangulator
{
    private readonly List<Vector3> points;

    public Triangulator(List<Vector3> points)
    {
        this.points = points;
    }

    public List<int> Triangulate()
    {
        List<int> indices = new List<int>();
        int n = points.Count;
        if (n < 3)
        {
            return indices;
        }

        // Work on a counter-clockwise ring of point indices.
        List<int> ring = new List<int>(n);
        bool counterClockwise = SignedArea() > 0f;
        for (int i = 0; i < n; i++)
        {
            ring.Add(counterClockwise ? i : n - 1 - i);
        }

        int guard = 2 * ring.Count;
        int current = 0;
        while (ring.Count > 2)
        {
            if (guard-- <= 0)
            {
                // No ear found in a whole round: the polygon is not simple; stop with what we have.
                break;
            }
            int count = ring.Count;
            int prev = ring[(current + count - 1) % count];
            int here = ring[current % count];
            int next = ring[(current + 1) % count];
            if (IsEar(ring, prev, here, next))
            {
                indices.Add(prev);
                indices.Add(here);
                indices.Add(next);
                ring.RemoveAt(current % count);
                guard = 2 * ring.Count;
                current = current % ring.Count;
            }
            else
            {
                current = (current + 1) % count;
            }
        }
        return indices;
    }

    private float SignedArea()
    {
        float area = 0f;
        for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
        {
            area += points[j].x * points[i].y - points[i].x * points[j].y;
        }
        return area * 0.5f;
    }

    private bool IsEar(List<int> ring, int a, int b, int c)
    {
        Vector3 pa = points[a], pb = points[b], pc = points[c];
        float cross = (pb.x - pa.x) * (pc.y - pa.y) - (pb.y - pa.y) * (pc.x - pa.x);
        if (cross <= 0f)
        {
            return false;
        }
        foreach (int other in ring)
        {
            if (other == a || other == b || other == c)
            {
                continue;
            }
            if (Inside(pa, pb, pc, points[other]))
            {
                return false;
            }
        }
        return true;
    }

    private static bool Inside(Vector3 a, Vector3 b, Vector3 c, Vector3 p)
    {
        float ab = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
        float bc = (c.x - b.x) * (p.y - b.y) - (c.y - b.y) * (p.x - b.x);
        float ca = (a.x - c.x) * (p.y - c.y) - (a.y - c.y) * (p.x - c.x);
        return ab >= 0f && bc >= 0f && ca >= 0f;
    }
}
