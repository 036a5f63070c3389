/*
 * Defines small data types: an RGB byte colour, a set of three PrintMode settings, and a 4x4
 * double matrix for placing models. ModelMatrix stores elements as [row, column] and multiplies
 * column vectors, with translation in the fourth column. A product therefore applies its
 * right-hand operand first. A separate scale array travels with the matrix. The product copies it
 * from the right operand, Inverse leaves it unchanged, and no transform method here applies it.
 */
namespace Norvirex
{
    public struct NorvirexColor
    {
        public byte red;
        public byte green;
        public byte blue;

        public NorvirexColor(byte _red, byte _green, byte _blue)
        {
            red = _red;
            green = _green;
            blue = _blue;
        }
    }

    public class ConfigMaterial
    {
        public PrintMode Hollow = new PrintMode();
        public PrintMode Strong = new PrintMode();
        public PrintMode Solid = new PrintMode();
    }

    public class ModelMatrix
    {
        /// <summary>
        /// Builds a new float array on every read, so writes to the returned array do not change
        /// matrixData. Values are narrowed from double to float precision.
        /// </summary>
        public float[,] fMatrixData
        {
            get
            {
                float[,] temp = new float[4, 4];

                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        temp[j, k] = (float)matrixData[j, k];
                    }
                }

                return temp;
            }
        }

        /// <summary>
        /// Row 3 is expected to be 0, 0, 0, 1; GetTransformedVertex never reads it, and Inverse
        /// overwrites it with those values.
        /// </summary>
        public double[,] matrixData = new double[4, 4];

        public double[] scale = new double[3];

        public ModelMatrix()
        {
            SetToIdentity();
        }

        /// <summary>
        /// Does not chain to the default constructor. The field initializers allocate fresh arrays
        /// and every element is copied, so the copy shares no array with src.
        /// </summary>
        public ModelMatrix(ModelMatrix src) // Copy constructor
        {
            for (int j = 0; j < 4; j++)
                for (int k = 0; k < 4; k++)
                    matrixData[j, k] = src.matrixData[j, k];

            scale[0] = src.scale[0];
            scale[1] = src.scale[1];
            scale[2] = src.scale[2];
        }

        public void SetToIdentity()
        {
            // set matrix to identity
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (i == j)
                        matrixData[i, j] = 1.0;
                    else
                        matrixData[i, j] = 0.0;
                }
            }

            // no scaling.
            scale[0] = 1.0;
            scale[1] = 1.0;
            scale[2] = 1.0;
        }

        /// <summary>
        /// Element (i, j) is row i of m1 dotted with column j of m2. Applied to a point, m1 * m2
        /// performs m2's transform first, then m1's. The result keeps m2's scale and drops m1's.
        /// </summary>
        public static ModelMatrix operator *(ModelMatrix m1, ModelMatrix m2)
        {
            ModelMatrix resultMatrix = new ModelMatrix();

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0.00;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += m1.matrixData[i, k] * m2.matrixData[k, j];
                    }

                    resultMatrix.matrixData[i, j] = sum;
                }
            }

            resultMatrix.scale[0] = m2.scale[0];
            resultMatrix.scale[1] = m2.scale[1];
            resultMatrix.scale[2] = m2.scale[2];

            return resultMatrix;
        }

        /// <summary>
        /// Treats the input as a point with w = 1, so column 3 adds the translation. Row 3 is not
        /// used and there is no division by w. Example: a translation of (2, 3, 4) maps (1, 1, 1)
        /// to (3, 4, 5).
        /// </summary>
        public void GetTransformedVertex(float[] InVertex, float[] OutVertex)
        {
            OutVertex[0] = (float)(matrixData[0, 0] * InVertex[0] + matrixData[0, 1] * InVertex[1] + matrixData[0, 2] * InVertex[2] + matrixData[0, 3] * 1f);
            OutVertex[1] = (float)(matrixData[1, 0] * InVertex[0] + matrixData[1, 1] * InVertex[1] + matrixData[1, 2] * InVertex[2] + matrixData[1, 3] * 1f);
            OutVertex[2] = (float)(matrixData[2, 0] * InVertex[0] + matrixData[2, 1] * InVertex[1] + matrixData[2, 2] * InVertex[2] + matrixData[2, 3] * 1f);
        }

        /// <summary>
        /// Uses all four components and also writes w, so both arrays need at least four entries.
        /// </summary>
        public void GetTransformedHVertex(float[] InVertex, float[] OutVertex)
        {
            OutVertex[0] = (float)(matrixData[0, 0] * InVertex[0] + matrixData[0, 1] * InVertex[1] + matrixData[0, 2] * InVertex[2] + matrixData[0, 3] * InVertex[3]);
            OutVertex[1] = (float)(matrixData[1, 0] * InVertex[0] + matrixData[1, 1] * InVertex[1] + matrixData[1, 2] * InVertex[2] + matrixData[1, 3] * InVertex[3]);
            OutVertex[2] = (float)(matrixData[2, 0] * InVertex[0] + matrixData[2, 1] * InVertex[1] + matrixData[2, 2] * InVertex[2] + matrixData[2, 3] * InVertex[3]);
            OutVertex[3] = (float)(matrixData[3, 0] * InVertex[0] + matrixData[3, 1] * InVertex[1] + matrixData[3, 2] * InVertex[2] + matrixData[3, 3] * InVertex[3]);
        }

        /// <summary>
        /// Uses only the upper 3x3 block, so translation is ignored; this suits directions rather
        /// than positions.
        /// </summary>
        public void GetTransformedVector(float[] InVector, float[] OutVector)
        {
            OutVector[0] = (float)(matrixData[0, 0] * InVector[0] + matrixData[0, 1] * InVector[1] + matrixData[0, 2] * InVector[2]);
            OutVector[1] = (float)(matrixData[1, 0] * InVector[0] + matrixData[1, 1] * InVector[1] + matrixData[1, 2] * InVector[2]);
            OutVector[2] = (float)(matrixData[2, 0] * InVector[0] + matrixData[2, 1] * InVector[1] + matrixData[2, 2] * InVector[2]);
        }

        /// <summary>
        /// Indices must be 0 to 3; anything else throws IndexOutOfRangeException.
        /// </summary>
        public void SetElementValue(int i, int j, double value)
        {
            matrixData[i, j] = value;
        }

        public double GetElementValue(int i, int j)
        {
            return matrixData[i, j];
        }

        /// <summary>
        /// Inverts in place by assuming the upper 3x3 block is a pure rotation, whose inverse is
        /// its transpose. The new translation is minus the transposed block times the old
        /// translation. Example: a pure translation (2, 3, 4) becomes (-2, -3, -4). With scaling or
        /// shear in the block, the result is not the true inverse.
        /// </summary>
        public void Inverse()
        {
            ModelMatrix inverseMatrix = new ModelMatrix();

            // The identity constructor already set these values; they are written again so the
            // bottom row is 0, 0, 0, 1 whatever this matrix's row 3 held.
            inverseMatrix.matrixData[3, 0] = 0f;
            inverseMatrix.matrixData[3, 1] = 0f;
            inverseMatrix.matrixData[3, 2] = 0f;
            inverseMatrix.matrixData[3, 3] = 1f;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    inverseMatrix.matrixData[i, j] = this.matrixData[j, i];
                }
            }

            for (int i = 0; i < 3; i++)
            {
                // Reads the transposed block just filled in, so this loop has to run after the
                // transpose loop.
                inverseMatrix.matrixData[i, 3] = -(inverseMatrix.matrixData[i, 0] * this.matrixData[0, 3]
                                                            + inverseMatrix.matrixData[i, 1] * this.matrixData[1, 3]
                                                            + inverseMatrix.matrixData[i, 2] * this.matrixData[2, 3]);

            }

            // Copied back only at the end, because both earlier loops still read this matrix's
            // original elements.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    this.matrixData[i, j] = inverseMatrix.matrixData[i, j];
        }
    }
}
