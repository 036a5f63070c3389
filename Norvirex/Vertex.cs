/*
 * A three-float value type used as both point and vector; subtracting two points gives the vector
 * between them, and length gives its Euclidean magnitude.
 */
using System;

namespace Norvirex
{
    public struct Vertex
    {
        public float x, y, z;

        public Vertex(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public float length()
        {
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// Works component by component: (3,4,0) minus (0,0,0) gives (3,4,0), whose length is 5.
        /// </summary>
        public static Vertex operator -(Vertex lpt, Vertex rpt)
        {
            return new Vertex(lpt.x - rpt.x, lpt.y - rpt.y, lpt.z - rpt.z);
        }
    }
}
