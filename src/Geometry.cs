/*
 * Plain 2D geometry types built on Unity's Vector2. Edge is a two-point segment that can be
 * ordered left to right, shifted by an offset, and intersected as an infinite line with another
 * line. Polygon stores four corners plus flags and exposes its top side as an Edge, and
 * PolygonSoup only holds a list of them. Island keeps a top chain and a bottom chain of points,
 * turns either chain into consecutive edges, finds the segment that spans a given x, and joins
 * both chains into one outline.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Edge
{
    public Vector2 a;
    public Vector2 b;

    public Edge()
    {
    }

    /// <summary>
    /// Swaps the endpoints so that a has the smaller x. If both x values are equal, the order stays
    /// as it is.
    /// </summary>
    public void EnsureLeft()
    {
        if (a.x > b.x)
        {
            Vector2 c = a;
            a = b;
            b = c;
        }
    }

    public Edge MoveDown(float amount, bool angle)
    {
        Edge newedge = new Edge();
        Vector2 dir = (b - a).normalized;
        // Rotates the unit direction by -90 degrees, so (x,y) becomes (y,-x). For a left-to-right
        // edge this points downward; for example, direction (1,0) gives (0,-1).
        float tmp = dir.x;
        dir.x = dir.y;
        dir.y = -tmp;

        // Without angle, the offset is straight down, whatever the edge's slope.
        if (!angle)
            dir = new Vector2(0, -1);

        newedge.a = a + dir * amount;
        newedge.b = b + dir * amount;

        return newedge;
    }

	/// <summary>
	/// Intersects this edge's infinite line with the vertical line at x, so the point need not lie
	/// between a and b.
	/// </summary>
	public Vector2 LineIntersectionPoint(float x) {
		return LineIntersectionPoint (new Edge () {
			a = new Vector2 (x, 0),
			b = new Vector2 (x, 1)
		});
	}

	public Vector2 LineIntersectionPointY(float y) {
		return LineIntersectionPoint (new Edge () {
			a = new Vector2 (0, y),
			b = new Vector2 (1, y)
		});
	}

	public Vector2 LineIntersectionPoint(Edge second)
    {
        /*A1x + B1y = C1
         * A2x + B2y = C2
         * 
         * A = y2 - y1
         * B = x1 - x2
         * C = Ax1 + By1
         */
        
        float A1 = this.b.y - this.a.y;
        float B1 = this.a.x - this.b.x;
        // Each line is written as A*x + B*y = C through its endpoint a; for example, a=(0,0) and
        // b=(2,2) give A=2, B=-2, C=0.
        float C1 = A1*a.x+B1*a.y;

        float A2 = second.b.y - second.a.y;
        float B2 = second.a.x - second.b.x;
        float C2 = A2 * second.a.x + B2 * second.a.y;

        float d =A1 * B2 - A2 * B1;
        // d is zero when the lines are parallel or an edge has zero length. In that case endpoint
        // a is returned instead of an intersection.
        if (d == 0)
            return a; // return original

        // Cramer's rule: the line y=x (A1=2, B1=-2, C1=0) against x=1 (A2=1, B2=0, C2=1) gives d=2
        // and the point (1,1).
        return new Vector2((B2 * C1 - B1 * C2) / d, (A1 * C2 - A2 * C1) / d);
    }

    public override string ToString()
    {
        return string.Format("[Edge a:{0} b:{1}", a, b);
    }
}

public class Polygon
{
    public Vector2 topLeft;
    public Vector2 topRight;
    public Vector2 bottomLeft;
    public Vector2 bottomRight;
    public bool LeftPoly;
    public bool RightPoly;
    public string objectType;
    public int boostID = -1;
    public int group;

    public float TopLength {
        get {
            return (topRight - topLeft).magnitude;
        }
    }

    public float BottomLength {
        get {
            return (bottomRight - bottomLeft).magnitude;
        }
    }

    public Edge TopEdge()
    {
        Edge e = new Edge();

        e.a = this.topLeft;
        e.b = this.topRight;

        return e;
    }
}

public class PolygonSoup
{
    public List<Polygon> m_polygons = new List<Polygon>();
}

public class Island
{
    public List<Vector2> m_topPoints = new List<Vector2>();
    public List<Vector2> m_bottomPoints = new List<Vector2>();
    private List<Vector2> m_fulllist = null;
    public LevelChallengeObjectType m_objectType;
    public int m_group;
    public int m_boost;

    /// <summary>
    /// Builds the outline once: the top points in order, then the bottom points reversed, so it
    /// runs along the top and back along the bottom. The result is cached, so later changes to
    /// either point list are not picked up, and ToArray hands each caller a new array.
    /// </summary>
    public Vector2[] GetFullPoints()
    {
        if (m_fulllist == null)
        {
            List<Vector2> tmp = new List<Vector2>(m_bottomPoints);
            tmp.Reverse();
            m_fulllist = new List<Vector2>(m_topPoints);
            m_fulllist.AddRange(tmp);
        }

        return m_fulllist.ToArray();
    }

    //! Get a list of lists
    /*! This function is for a string of points that represent line edges
     * e.g. each point is the endpoint of a line and the start of the next
    */
    public List<List<Edge>> GetTopEdgeList()
    {
        List<List<Edge>> listout = new List<List<Edge>>();
        List<Edge> listin = new List<Edge>();

        // n points give n-1 edges, and fewer than two points leave the single inner list empty.
        for (int i = 0; i < m_topPoints.Count - 1; i++)
        {
            listin.Add(new Edge() { a = m_topPoints[i], b = m_topPoints[i + 1] });
        }
        listout.Add(listin);

        return listout;
    }

    public Edge GetMatchingBottomX(float x)
    {
        
        // Returns the first segment whose endpoints bracket x, which relies on the points rising
        // in x. An x that falls exactly on a shared point matches the earlier segment.
        for (int i = 0; i < m_bottomPoints.Count - 1; i++)
        {
            if (x >= m_bottomPoints[i].x && x <= m_bottomPoints[i + 1].x)
                return new Edge() { a = m_bottomPoints[i], b = m_bottomPoints[i + 1] };
        }

        // Not found
        return new Edge();
    }

    public Edge GetMatchingTopX(float x)
    {
        
        // Same search as GetMatchingBottomX, applied to the top chain.
        for (int i = 0; i < m_topPoints.Count - 1; i++)
        {
            if (x >= m_topPoints[i].x && x <= m_topPoints[i + 1].x)
                return new Edge() { a = m_topPoints[i], b = m_topPoints[i + 1] };
        }

        // Not found
        return new Edge();
    }

    //! Get a list of lists
    /*! This function is for a string of points that represent line edges
     * e.g. each point is the endpoint of a line and the start of the next
    */
    public List<List<Edge>> GetBottomEdgeList()
    {
        List<List<Edge>> listout = new List<List<Edge>>();
        List<Edge> listin = new List<Edge>();

        for (int i = 0; i < m_bottomPoints.Count - 1; i++)
        {
            listin.Add(new Edge() { a = m_bottomPoints[i], b = m_bottomPoints[i + 1] });
        }
        listout.Add(listin);

        return listout;
    }
}

public class GeometryResult
{
    public List<Island> m_islands;
    public List<Island> m_boosts;
    public List<List<Vector2>> m_preIslandBottomPoints;
    public List<List<Vector2>> m_preIslandTopPoints;
    public List<List<Edge>> m_bottomEdges;
    public PolygonSoup m_soup;
}
