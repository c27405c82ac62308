using System;
using UnifiedGUI.Services;

namespace UnifiedGUI.TALLANEX.Model
{
    public static class TransformExtensions
    {
        #region Constants

        /// <summary>
        /// Property key for the comparison tolerance; 0.0001 is used when it is not set.
        /// </summary>
        private const string TRANS_TOL = "Transform.Tolerance";

        #endregion

        #region Public Methods

        /// <summary>
        /// Traverses two transformations and determines if they are within a small tolerance of 
        /// each other.
        /// </summary>
        /// <param name="t1">The first transformation matrix.</param>
        /// <param name="t2">The second transformation matrix.</param>
        /// <returns>True if the transformations are functionally equivalent.</returns>
        public static bool IsEquivalent(this double[] t1, double[] t2)
        {
            // Lengths must match exactly; a shorter array is an error, not a partial compare.
            if (t1.Length != t2.Length)
            {
                throw new ArgumentException("The transformation matrix has an invalid length.");
            }
            // Absolute tolerance per element, e.g. 1.00005 against 1.0 counts as equal.
            double tolerance = ServiceLocator.Property.Get<double>(TRANS_TOL, 0.0001);
            for (int i = 0; i < t1.Length; i++)
            {
                if (Math.Abs(t1[i] - t2[i]) > tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether or not the passed in transformation is the identity matrix.
        /// </summary>
        /// <param name="trans">The double array that contains the transformation matrix. The first 
        /// 9 values must identify a rotation matrix, while the following 3 values identify a 
        /// position offset.</param>
        /// <returns>True if the transformation is the identity matrix.</returns>
        public static bool IsIdentityMatrix(this double[] trans)
        {
            if (trans.Length < 9)
            {
                throw new ArgumentException("The transformation matrix has an invalid length.");
            }
            double tolerance = ServiceLocator.Property.Get<double>(TRANS_TOL, 0.0001);
            // Rows of the 3x3 block are stored in order, so indexes 0, 4 and 8 (i % 4 == 0) are
            // the diagonal and must be 1.
            for (int i = 0; i < 9; i++)
            {
                if (Math.Abs(trans[i] - ((i % 4 == 0) ? 1 : 0)) > tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsPositionAtOrigin(this double[] trans)
        {
            if (trans.Length < 12)
            {
                throw new ArgumentException("The transformation matrix has an invalid length.");
            }
            double tolerance = ServiceLocator.Property.Get<double>(TRANS_TOL, 0.0001);
            // Elements 9 to 11 hold the position offset.
            for (int i = 9; i < 12; i++)
            {
                if (Math.Abs(trans[i]) > tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Method to get a string representation of the transformation matrix.
        /// </summary>
        /// <param name="trans">The transformation matrix.</param>
        /// <returns>A string representation of the transformation matrix.</returns>
        public static string ToMatrixString(this double[] trans)
        {
            if (trans.Length < 9)
            {
                throw new ArgumentException("The transformation matrix has an invalid length.");
            }
            // Written with a decimal point whatever the culture, so a decimal comma never mixes
            // with the comma separator.
            return FormattableString.Invariant($"{trans[0]},{trans[1]},{trans[2]},{trans[3]},{trans[4]},{trans[5]},{trans[6]},{trans[7]},{trans[8]}");
        }

        /// <summary>
        /// Method to get a string representation of the position offset.
        /// </summary>
        /// <param name="trans">The transformation matrix.</param>
        /// <returns>A string representation of the position offset.</returns>
        public static string ToPositionString(this double[] trans)
        {
            if (trans.Length < 12)
            {
                throw new ArgumentException("The transformation matrix has an invalid length.");
            }
            return FormattableString.Invariant($"{trans[9]},{trans[10]},{trans[11]}");
        }

        #endregion
    }
}
