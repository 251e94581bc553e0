/*
 * Stores a rectangular grid of Complex values and offers transposition, multiplication,
 * determinant and inverse. Determinant and Inverse share one Gauss-Jordan routine, Eliminate. It
 * works on a copy of the values and can repeat every row operation on a second matrix. When that
 * second matrix starts as the identity, it ends as the inverse. Callers address elements from 1,
 * while the storage is 0-based.
 */
using System;

namespace ImageLib.Matrix
{
    /// <summary>
    /// Dense matrix of Complex with 1-based [row, column] indexing, as RansacCircleFit and LevelGHT
    /// use it for their least-squares fits.
    /// </summary>
    public class Matrix
    {
        private readonly Complex[,] _values;

        public Matrix(int rows, int columns)
        {
            _values = new Complex[rows, columns];
        }

        private int RowCount { get { return _values.GetLength(0); } }
        private int ColumnCount { get { return _values.GetLength(1); } }

        public Complex this[int row, int column]
        {
            // Index 1 maps to storage index 0, so m[1, 1] is the top-left element. An index of 0
            // throws IndexOutOfRangeException.
            get { return _values[row - 1, column - 1]; }
            set { _values[row - 1, column - 1] = value; }
        }

        public Matrix Transpose()
        {
            Matrix result = new Matrix(ColumnCount, RowCount);
            for (int i = 0; i < RowCount; i++)
                for (int j = 0; j < ColumnCount; j++)
                    result._values[j, i] = _values[i, j];
            return result;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            // For example, a 3x2 times a 2x1 gives a 3x1, while a 3x2 times a 3x1 throws.
            if (a.ColumnCount != b.RowCount)
                throw new ArgumentException("Matrix dimensions do not match.");

            Matrix result = new Matrix(a.RowCount, b.ColumnCount);
            for (int i = 0; i < a.RowCount; i++)
                for (int j = 0; j < b.ColumnCount; j++)
                {
                    Complex sum = Complex.Zero;
                    for (int k = 0; k < a.ColumnCount; k++)
                        sum += a._values[i, k] * b._values[k, j];
                    result._values[i, j] = sum;
                }
            return result;
        }

        /// <summary>
        /// Determinant by Gaussian elimination with partial pivoting.
        /// </summary>
        public Complex Determinant()
        {
            Complex det;
            Eliminate(null, out det);
            return det;
        }

        /// <summary>
        /// Inverse by Gauss-Jordan elimination; throws when the matrix is singular.
        /// </summary>
        public Matrix Inverse()
        {
            // Builds an identity with the row count. A non-square matrix is rejected inside
            // Eliminate.
            Matrix inverse = new Matrix(RowCount, RowCount);
            for (int i = 0; i < RowCount; i++)
                inverse._values[i, i] = new Complex(1);

            Complex det;
            Eliminate(inverse, out det);
            // Only an exact zero pivot marks the matrix singular. Eliminate then returns early and
            // leaves the inverse half reduced, so it is not returned.
            if (det == Complex.Zero)
                throw new InvalidOperationException("Matrix is singular.");
            return inverse;
        }

        // Reduces a copy of this square matrix to the identity, applying the same row operations to
        // 'other' when given, and returns the determinant.
        private void Eliminate(Matrix other, out Complex det)
        {
            int n = RowCount;
            if (n != ColumnCount)
                throw new InvalidOperationException("Matrix is not square.");

            // Works on a clone, so Determinant and Inverse leave this matrix unchanged.
            Complex[,] a = (Complex[,])_values.Clone();
            det = new Complex(1);
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                // Partial pivoting: this picks the row with the largest magnitude at or below the
                // diagonal in this column.
                for (int row = col + 1; row < n; row++)
                    if (a[row, col].Abs() > a[pivot, col].Abs())
                        pivot = row;

                if (a[pivot, col] == Complex.Zero)
                {
                    det = Complex.Zero;
                    return;
                }

                if (pivot != col)
                {
                    SwapRows(a, pivot, col);
                    if (other != null)
                        SwapRows(other._values, pivot, col);
                    // Each row swap flips the determinant's sign. For [[0,2],[3,4]], the rows swap
                    // and det becomes -1. Pivot 3 makes det -3, and the next pivot, 2, makes det
                    // -6, which equals 0·4 − 2·3.
                    det = Complex.Zero - det;
                }

                Complex p = a[col, col];
                // The determinant is the product of the pivots, so each pivot is multiplied in
                // before its row is divided by it.
                det *= p;
                for (int j = 0; j < n; j++)
                {
                    a[col, j] /= p;
                    if (other != null)
                        other._values[col, j] /= p;
                }

                for (int row = 0; row < n; row++)
                {
                    // Clears the column in every other row, above as well as below the pivot, so
                    // the left side ends as the identity.
                    if (row == col || a[row, col] == Complex.Zero)
                        continue;
                    // The factor is copied first because the inner loop overwrites a[row, col]
                    // when j reaches col.
                    Complex f = a[row, col];
                    for (int j = 0; j < n; j++)
                    {
                        a[row, j] -= f * a[col, j];
                        if (other != null)
                            other._values[row, j] -= f * other._values[col, j];
                    }
                }
            }
        }

        private static void SwapRows(Complex[,] a, int r1, int r2)
        {
            for (int j = 0; j < a.GetLength(1); j++)
            {
                Complex t = a[r1, j];
                a[r1, j] = a[r2, j];
                a[r2, j] = t;
            }
        }
    }
}
