/*
 * Composes two affine transforms, each stored as 12 doubles in four rows of three. Rows 0–2 hold
 * the 3x3 linear part and row 3 holds the translation, applied to row vectors as p' = p·R + t. The
 * result applies trans2 first and then trans1. Null is returned unless both arrays hold exactly 12
 * values.
 */
namespace UnifiedGUI.Services
{
    public static class MathsService
    {
        public static double[] MultiplyTransforms(double[] trans1, double[] trans2)
        {
            double[,] m1 = new double[4, 3];
            double[,] m2 = new double[4, 3];
            double[,] m = new double[4, 3];
            double[] mt = new double[12];

            if (trans1.Length != 12 || trans2.Length != 12)
                return null;

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    m1[i, j] = trans1[i * 3 + j];
                    m2[i, j] = trans2[i * 3 + j];
                }
            }

            // The linear part is R2·R1, so a point goes through trans2's matrix before trans1's.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    m[i, j] = 0.0;
                    for (int k = 0; k < 3; k++)
                        m[i, j] += m2[i, k] * m1[k, j];
                }
            }

            // The translation is t2·R1 + t1. With identity linear parts, t1 = (1,0,0) and t2 =
            // (0,2,0) give (1,2,0).
            for (int j = 0; j < 3; j++)
            {
                m[3, j] = m1[3, j];
                for (int k = 0; k < 3; k++)
                    m[3, j] += m1[k, j] * m2[3, k];
            }

            int l = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    mt[l++] = m[i, j];
                }
            }

            return mt;
        }
    }
}
