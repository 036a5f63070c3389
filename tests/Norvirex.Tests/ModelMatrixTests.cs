/*
 * Builds matrices as a turn about one axis followed by a move. The tests check the order in which
 * a product applies its factors, that points are moved while vectors and w = 0 points are only
 * turned, and that Inverse undoes a combined turn and move.
 */
using System;
using Norvirex;
using Xunit;

public class ModelMatrixTests
{
    // Rotation by deg about axis (0 = X, 1 = Y, 2 = Z), then a move by t.
    static ModelMatrix M(int axis, double deg, params double[] t)
    {
        var m = new ModelMatrix();
        // a and b are the other two axes in cyclic order; for axis 2 (Z), a = 0 and b = 1, so +sin
        // lands at [1,0] and (1,0,0) turns to (0,1,0) at 90°.
        int a = (axis + 1) % 3, b = (axis + 2) % 3;
        double r = deg * Math.PI / 180;
        m.matrixData[a, a] = m.matrixData[b, b] = Math.Cos(r);
        m.matrixData[b, a] = Math.Sin(r);
        m.matrixData[a, b] = -Math.Sin(r);
        // Entries of t go down column 3 as the move; fewer than three leave the remaining rows
        // untouched.
        for (int i = 0; i < t.Length; i++)
            m.matrixData[i, 3] = t[i];
        return m;
    }

    static void AssertNear(float[] expected, float[] actual)
    {
        for (int i = 0; i < expected.Length; i++)
            Assert.Equal(expected[i], actual[i], 4);
    }

    static float[] Point(ModelMatrix m, params float[] p)
    {
        var o = new float[3];
        m.GetTransformedVertex(p, o);
        return o;
    }

    [Fact]
    public void Product_AppliesTheRightFactorFirst()
    {
        ModelMatrix move = M(2, 0, 1, 2, 3), turn = M(2, 90);
        // move * turn turns (1,0,0) to (0,1,0) and then adds (1,2,3), giving (1,3,3); turn * move
        // gives (2,2,3) and then (-2,2,3).
        AssertNear(new float[] { 1, 3, 3 }, Point(move * turn, 1, 0, 0));
        AssertNear(new float[] { -2, 2, 3 }, Point(turn * move, 1, 0, 0));
    }

    [Fact]
    public void TransformedVertex_IsMovedButAVectorOnlyTurned()
    {
        ModelMatrix m = M(2, 90, 5);
        // (1,0,0) turns to (0,1,0), then x gains 5.
        AssertNear(new float[] { 5, 1, 0 }, Point(m, 1, 0, 0));
        var v = new float[3];
        m.GetTransformedVector(new float[] { 1, 0, 0 }, v);
        AssertNear(new float[] { 0, 1, 0 }, v);
        var h = new float[4];
        // With w = 0, the move column adds nothing.
        m.GetTransformedHVertex(new float[] { 1, 0, 0, 0 }, h);
        AssertNear(new float[] { 0, 1, 0, 0 }, h);
    }

    [Fact]
    public void Inverse_UndoesARotationAndMove()
    {
        ModelMatrix m = M(0, 30, 2, 3, 4) * M(1, 50) * M(2, -70);
        // Copies m so that the original stays available for the round trip.
        var inv = new ModelMatrix(m);
        inv.Inverse();
        AssertNear(new float[] { 7, -8, 9 }, Point(inv, Point(m, 7, -8, 9)));
        ModelMatrix one = inv * m;
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                Assert.Equal(i == j ? 1 : 0, one.matrixData[i, j], 6);
    }
}
