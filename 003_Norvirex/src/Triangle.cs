/*
 * Defines a 3D point type with subtraction and length, and a triangle that copies another triangle
 * and computes a unit face normal from the cross product of two edges.
 */
using System;

namespace Norvirex
{
public struct Vertex
{

    public float x;
    public float y;
    public float z;
    public Vertex(float _x, float _y, float _z)
    {
        x = _x;
        y = _y;
        z = _z;
    }
    public float length()
    {
        return (float) Math.Sqrt( (x*x) + (y*y) + (z*z) );
    }

    public static Vertex operator -(Vertex lpt, Vertex rpt)
    {
        return new Vertex(lpt.x - rpt.x, lpt.y - rpt.y, lpt.z - rpt.z);
    }

}

public struct Triangle
{

    public Vertex[] Vertices;
    public Vertex normal;
    public ushort attribute;

    /// <summary>
    /// A fresh array is allocated, so the copy shares no vertex storage with t; t.Vertices must
    /// hold at least three entries.
    /// </summary>
    public Triangle(Triangle t)
    {
        Vertices = new Vertex[3];
        for (int i = 0; i < 3; i++)
        {
            Vertices[i].x = t.Vertices[i].x;
            Vertices[i].y = t.Vertices[i].y;
            Vertices[i].z = t.Vertices[i].z;
        }

        normal = new Vertex();
        normal.x = t.normal.x;
        normal.y = t.normal.y;
        normal.z = t.normal.z;

        attribute = t.attribute;
    }

    public Vertex find_normal()
    {

        // Both edges start at vertex 2, e.g. (1,0,0),(0,1,0),(0,0,0) gives (0,0,1); a degenerate
        // triangle gives length zero, so NaN components.
        Vertex ab = Vertices[0] - Vertices[2], ac = Vertices[1] - Vertices[2];
        // The result is returned, not stored in the normal field.
        Vertex faceNormal = cross(ab, ac);
        float length = faceNormal.length();
        faceNormal.x = faceNormal.x / length;
        faceNormal.y = faceNormal.y / length;
        faceNormal.z = faceNormal.z / length;
        return faceNormal;

    }

    private Vertex cross(Vertex p, Vertex q)
    {

        return new Vertex() {
                x = (p.y * q.z - p.z * q.y),
                y = (p.z * q.x - p.x * q.z),
                z = (p.x * q.y - p.y * q.x)
        };

    }
}

}
