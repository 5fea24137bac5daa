/*
 * Holds an immutable 4x4 matrix of doubles in sixteen named elements Mrc, with r the row and c the
 * column. ToArray lays these out as a [row, column] array, and both inversion and equality work on
 * that array. Invert hands it to Math.NET Numerics and copies the inverse back element by element.
 * Equals compares the two arrays cell by cell.
 */
using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A 4x4 matrix of doubles, row-major, for row vectors (v * M): the fourth row holds the
    /// translation.
    /// </summary>
    public readonly struct Matrix : IEquatable<Matrix> {
        /// <summary>
        /// Arguments go in row order: m11 to m14 form the first row and m41 to m44 the fourth.
        /// </summary>
        public Matrix(double m11, double m12, double m13, double m14,
                      double m21, double m22, double m23, double m24,
                      double m31, double m32, double m33, double m34,
                      double m41, double m42, double m43, double m44) {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public double M11 { get; } public double M12 { get; } public double M13 { get; } public double M14 { get; }
        public double M21 { get; } public double M22 { get; } public double M23 { get; } public double M24 { get; }
        public double M31 { get; } public double M32 { get; } public double M33 { get; } public double M34 { get; }
        public double M41 { get; } public double M42 { get; } public double M43 { get; } public double M44 { get; }

        /// <summary>
        /// Ones on the diagonal and zeros elsewhere; Vector3.Transform with it returns the vector
        /// unchanged, since the fourth row adds no translation.
        /// </summary>
        public static Matrix Identity => new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        /// <summary>
        /// The inverse matrix; a singular matrix gives non-finite elements.
        /// </summary>
        public static Matrix Invert(Matrix matrix) {
            // DenseOfArray reads the array as [row, column], the same layout ToArray uses, so m[r,
            // c] maps back to element M(r+1)(c+1).
            var m = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfArray(matrix.ToArray()).Inverse();
            return new Matrix(
                m[0, 0], m[0, 1], m[0, 2], m[0, 3],
                m[1, 0], m[1, 1], m[1, 2], m[1, 3],
                m[2, 0], m[2, 1], m[2, 2], m[2, 3],
                m[3, 0], m[3, 1], m[3, 2], m[3, 3]);
        }

        /// <summary>
        /// Builds a new array on each call, so changing it leaves the matrix as it was; the row
        /// index comes first, so [1, 2] holds M23.
        /// </summary>
        public double[,] ToArray() => new[,] {
            { M11, M12, M13, M14 },
            { M21, M22, M23, M24 },
            { M31, M32, M33, M34 },
            { M41, M42, M43, M44 },
        };

        /// <summary>
        /// Uses double.Equals, so two matrices that both hold NaN in the same cell are equal, where
        /// == on the doubles would say they differ.
        /// </summary>
        public bool Equals(Matrix other) {
            var a = ToArray();
            var b = other.ToArray();
            for (var r = 0; r < 4; r++)
                for (var c = 0; c < 4; c++)
                    if (!a[r, c].Equals(b[r, c])) return false;
            return true;
        }

        public override bool Equals(object obj) => obj is Matrix other && Equals(other);

        /// <summary>
        /// HashCode.Combine takes at most eight values, so each row is hashed on its own and the
        /// four row hashes are then combined.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(HashCode.Combine(M11, M12, M13, M14), HashCode.Combine(M21, M22, M23, M24),
                                                              HashCode.Combine(M31, M32, M33, M34), HashCode.Combine(M41, M42, M43, M44));
    }
}
