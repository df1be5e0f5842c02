using System;
using System.Text;

namespace TMQuickControl
{
    /// <summary>
    /// A dense matrix of doubles. Dimension mismatches throw MatrixCsException. Angles are in
    /// degrees, and rotations from X, Y, Z angles are composed as R = Rz * Ry * Rx.
    /// </summary>
    public class MatrixCS
    {
        /// <summary>Tolerance for the rotation check and the unit-quaternion check.</summary>
        public const double ZERO_LIMIT = 1.0e-6;

        /// <summary>
        /// Indexed [row, col]. RowDim and ColumnDim read the array bounds, so a matrix's shape
        /// never changes after construction.
        /// </summary>
        private double[,] content;

        public MatrixCS(int rows, int cols)
        {
            content = new double[rows, cols];
        }

        /// <summary>Copies the array.</summary>
        public MatrixCS(double[,] content)
        {
            this.content = (double[,])content.Clone();
        }

        /// <summary>copy 0 takes the array itself, any other value a copy of it.</summary>
        public MatrixCS(double[,] content, int copy)
        {
            // With copy 0 the matrix and the caller share one array, so a later change through
            // either shows in the other. The statics below pass copy 0 only for arrays they have
            // just built.
            this.content = copy == 0 ? content : (double[,])content.Clone();
        }

        public int RowDim { get { return content.GetLength(0); } }

        public int ColumnDim { get { return content.GetLength(1); } }

        /// <summary>Set by CheckRotational: the top-left 3*3 block is a rotation.</summary>
        public bool IsRT { get; private set; }

        public double getElement(int row, int col)
        {
            return content[row, col];
        }

        public void setElement(int row, int col, double value)
        {
            content[row, col] = value;
        }

        public double[,] getContent()
        {
            // This returns a copy, so changing the result never changes the matrix.
            return (double[,])content.Clone();
        }

        /// <summary>All elements, row after row, separated by commas.</summary>
        public string getContents()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < RowDim; i++)
            {
                for (int j = 0; j < ColumnDim; j++)
                {
                    // The comma goes before every element but the first: [[1, 2], [3, 4]] gives
                    // "1,2,3,4", and a matrix with no elements gives "".
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(content[i, j].ToString());
                }
            }
            return sb.ToString();
        }

        public MatrixCS getColumn(int col)
        {
            MatrixCS column = new MatrixCS(RowDim, 1);
            for (int i = 0; i < RowDim; i++)
            {
                column.content[i, 0] = content[i, col];
            }
            return column;
        }

        public void setColumn(int col, MatrixCS column)
        {
            // Only the column's shape is checked. A col outside 0..ColumnDim-1 reaches the array
            // and throws IndexOutOfRangeException.
            if (column.RowDim != RowDim || column.ColumnDim != 1)
                throw new MatrixCsException("The column has a wrong dimension![setColumn()]");
            for (int i = 0; i < RowDim; i++)
            {
                content[i, col] = column.content[i, 0];
            }
        }

        /// <summary>
        /// Sets IsRT when the top-left 3*3 block is orthonormal with determinant +1, so scaled and
        /// reflecting matrices are not rotations.
        /// </summary>
        public void CheckRotational()
        {
            // Cleared first, so every early return below leaves it false.
            IsRT = false;
            if (RowDim < 3 || ColumnDim < 3) return;
            MatrixCS R = new MatrixCS(3, 3);
            // Only this block counts. For a 4*4 homogeneous transform, the translation column and
            // the bottom row are ignored.
            extractSUBMatrix(0, 0, R, this);
            // R^T * R is the identity exactly when the columns have unit length and are mutually
            // perpendicular.
            MatrixCS I = (~R) * R;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (Math.Abs(I.content[i, j] - (i == j ? 1.0 : 0.0)) > ZERO_LIMIT) return;
                }
            }
            // This is the scalar triple product c0 · (c1 × c2), which equals the determinant; * on
            // two 3*1 vectors is the cross product. An orthonormal block has det +1 or -1, and -1
            // is a reflection such as diag(1, 1, -1).
            double det = R.getColumn(0) ^ (R.getColumn(1) * R.getColumn(2));
            IsRT = Math.Abs(det - 1.0) <= ZERO_LIMIT;
        }

        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>The p-norm of all elements; Norm(v, 2) is the length of a vector.</summary>
        public static double Norm(MatrixCS m, int p)
        {
            // Every element counts, whatever the shape. For example, (3, 4) with p = 2 gives
            // sqrt(9 + 16) = 5.
            double sum = 0.0;
            foreach (double v in m.content)
            {
                sum += Math.Pow(Math.Abs(v), p);
            }
            return Math.Pow(sum, 1.0 / p);
        }

        public static MatrixCS normlize_vector(MatrixCS v)
        {
            // A zero vector has norm 0, so the factor is infinity and every element becomes NaN (0
            // * infinity); nothing throws.
            return (1.0 / Norm(v, 2)) * v;
        }

        /// <summary>Rotation matrix from X, Y, Z angles in degrees (3*1): R = Rz * Ry * Rx.</summary>
        public static MatrixCS composeR_fXYZAng(MatrixCS angles)
        {
            double a = ToRadians(angles.content[0, 0]), b = ToRadians(angles.content[1, 0]), c = ToRadians(angles.content[2, 0]);
            double ca = Math.Cos(a), sa = Math.Sin(a), cb = Math.Cos(b), sb = Math.Sin(b), cc = Math.Cos(c), sc = Math.Sin(c);
            // For example, angles (0, 0, 90) give cc = 0 and sc = 1, so the first column is (0, 1,
            // 0) and X maps onto Y.
            return new MatrixCS(new double[,]
            {
                { cc * cb, cc * sb * sa - sc * ca, cc * sb * ca + sc * sa },
                { sc * cb, sc * sb * sa + cc * ca, sc * sb * ca - cc * sa },
                { -sb, cb * sa, cb * ca },
            }, 0);
        }

        /// <summary>X, Y, Z angles in degrees (3*1) of R = Rz * Ry * Rx; at Y = ±90 Z is taken as 0.</summary>
        public static MatrixCS getXYZAng_fR(MatrixCS R)
        {
            double[,] r = R.content;
            // Since r00 = cos z cos y and r10 = sin z cos y, this is |cos y|. Because it is never
            // negative, Atan2 keeps y within -90..90.
            double cb = Math.Sqrt(r[0, 0] * r[0, 0] + r[1, 0] * r[1, 0]);
            double x, y = Math.Atan2(-r[2, 0], cb), z;
            // Near Y = ±90 only a combined angle is defined. With z taken as 0, x carries x - z at
            // +90 and x + z at -90; for example, (30, 90, 10) comes back as (20, 90, 0).
            if (cb > ZERO_LIMIT)
            {
                x = Math.Atan2(r[2, 1], r[2, 2]);
                z = Math.Atan2(r[1, 0], r[0, 0]);
            }
            else
            {
                x = Math.Atan2(-r[1, 2], r[1, 1]);
                z = 0.0;
            }
            return new MatrixCS(new double[,] { { ToDegrees(x) }, { ToDegrees(y) }, { ToDegrees(z) } }, 0);
        }

        /// <summary>4*4 homogeneous transform of a pose X, Y, Z, Rx, Ry, Rz (angles in degrees).</summary>
        public static MatrixCS ConvertTSFtoH(double[] pose)
        {
            // pose needs at least 6 entries: 0..2 are the translation and 3..5 the X, Y, Z angles.
            MatrixCS R = composeR_fXYZAng(new MatrixCS(new double[,] { { pose[3] }, { pose[4] }, { pose[5] } }, 0));
            MatrixCS H = new MatrixCS(4, 4);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    H.content[i, j] = R.content[i, j];
                }
                H.content[i, 3] = pose[i];
            }
            // The new matrix starts all zero, so this single write makes the bottom row 0, 0, 0,
            // 1.
            H.content[3, 3] = 1.0;
            return H;
        }

        /// <summary>Fills dest with the block of src that starts at (row, col).</summary>
        public static void extractSUBMatrix(int row, int col, MatrixCS dest, MatrixCS src)
        {
            // Negative row or col is not checked here; it reaches the array and throws
            // IndexOutOfRangeException.
            if (row + dest.RowDim > src.RowDim || col + dest.ColumnDim > src.ColumnDim)
                throw new MatrixCsException("The sub matrix is out of the source![extractSUBMatrix()]");
            for (int i = 0; i < dest.RowDim; i++)
            {
                for (int j = 0; j < dest.ColumnDim; j++)
                {
                    dest.content[i, j] = src.content[row + i, col + j];
                }
            }
        }

        /// <summary>Transpose.</summary>
        public static MatrixCS operator ~(MatrixCS m)
        {
            MatrixCS t = new MatrixCS(m.ColumnDim, m.RowDim);
            for (int i = 0; i < m.RowDim; i++)
            {
                for (int j = 0; j < m.ColumnDim; j++)
                {
                    t.content[j, i] = m.content[i, j];
                }
            }
            return t;
        }

        /// <summary>Matrix product; for two 3*1 vectors, the cross product.</summary>
        public static MatrixCS operator *(MatrixCS a, MatrixCS b)
        {
            // Two 3*1 operands are always crossed, never multiplied, so this pair never throws.
            // Order matters: a × b = -(b × a).
            if (a.RowDim == 3 && a.ColumnDim == 1 && b.RowDim == 3 && b.ColumnDim == 1)
            {
                double[,] u = a.content, v = b.content;
                return new MatrixCS(new double[,]
                {
                    { u[1, 0] * v[2, 0] - u[2, 0] * v[1, 0] },
                    { u[2, 0] * v[0, 0] - u[0, 0] * v[2, 0] },
                    { u[0, 0] * v[1, 0] - u[1, 0] * v[0, 0] },
                }, 0);
            }
            if (a.ColumnDim != b.RowDim)
                throw new MatrixCsException("The dimensions do not match![operator *]");
            MatrixCS p = new MatrixCS(a.RowDim, b.ColumnDim);
            for (int i = 0; i < a.RowDim; i++)
            {
                for (int j = 0; j < b.ColumnDim; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < a.ColumnDim; k++)
                    {
                        sum += a.content[i, k] * b.content[k, j];
                    }
                    p.content[i, j] = sum;
                }
            }
            return p;
        }

        /// <summary>
        /// The scalar goes only on the left: write 2.0 * m, because m * 2.0 has no operator here.
        /// </summary>
        public static MatrixCS operator *(double s, MatrixCS m)
        {
            MatrixCS p = new MatrixCS(m.RowDim, m.ColumnDim);
            for (int i = 0; i < m.RowDim; i++)
            {
                for (int j = 0; j < m.ColumnDim; j++)
                {
                    p.content[i, j] = s * m.content[i, j];
                }
            }
            return p;
        }

        public static MatrixCS operator +(MatrixCS a, MatrixCS b)
        {
            if (a.RowDim != b.RowDim || a.ColumnDim != b.ColumnDim)
                throw new MatrixCsException("The dimensions do not match![operator +]");
            MatrixCS s = new MatrixCS(a.RowDim, a.ColumnDim);
            for (int i = 0; i < a.RowDim; i++)
            {
                for (int j = 0; j < a.ColumnDim; j++)
                {
                    s.content[i, j] = a.content[i, j] + b.content[i, j];
                }
            }
            return s;
        }

        /// <summary>Dot product of two vectors of the same dimension.</summary>
        public static double operator ^(MatrixCS a, MatrixCS b)
        {
            // Both operands need the same shape, with one dimension equal to 1. A row and a column
            // vector of equal length still throw.
            if (a.RowDim != b.RowDim || a.ColumnDim != b.ColumnDim || (a.RowDim != 1 && a.ColumnDim != 1))
                throw new MatrixCsException("The dimensions do not match![operator ^]");
            double sum = 0.0;
            for (int i = 0; i < a.RowDim; i++)
            {
                for (int j = 0; j < a.ColumnDim; j++)
                {
                    sum += a.content[i, j] * b.content[i, j];
                }
            }
            return sum;
        }
    }
}
