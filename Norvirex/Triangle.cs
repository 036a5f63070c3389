namespace Norvirex
{
    public struct Triangle
    {
        //Koordinat tiap-tiap vertex dari triangle
        public Vertex[] Vertices;
        
        //Koordinat normal/garis tegak luar triangle
        public Vertex normal;

        //Jumlah attribute byte untuk format binary saja
        public ushort attribute;

        //Syarat wajib, pastikan argumen sudah di-instans-kan
        public Triangle(Triangle t)
        {
            // A new array is needed because a plain struct copy would share t's Vertices array, so
            // editing one triangle's corners would change the other.
            Vertices = new Vertex[3];//Alokasi heap
            for (int i = 0; i < 3; ++i)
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

        //menentukan vektor normal
        public Vertex find_normal()
        {
            //Ambil 2 buah vektor dengan chain-rule
            //P3->P1 = P1 - P3
            //P3->P2 = P2 - P3
            Vertex a = Vertices[0] - Vertices[2];
            // Swapping a and b flips the normal. Corners (1,0,0), (0,1,0), (0,0,0) give the normal
            // (0,0,1).
            Vertex b = Vertices[1] - Vertices[2];
            //hitung cross product antara a dan b
            Vertex n =  cross(a, b);

            // Collinear corners give zero here, and the divisions below then yield NaN.
            float n_mag= n.length();

            n.x = n.x / n_mag;
            n.y = n.y / n_mag;
            n.z = n.z / n_mag;

            return n;
        }
        //Perhitungan cross product
        private Vertex cross(Vertex p, Vertex q)
        {
            return new Vertex {
                x = p.y * q.z - p.z * q.y,
                y = p.z * q.x - p.x * q.z,
                z = p.x * q.y - p.y * q.x
            };
        }
    }
}
