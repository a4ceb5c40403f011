using System;
using MathNet.Numerics.LinearAlgebra;

namespace LORVETRO.Propulsion.DotNetMatrix
{
    /// <summary>
    /// A dense matrix given as rows of a jagged array. Solve hands the linear algebra to
    /// MathNet.Numerics: a square system is solved by LU, any other by least squares (QR).
    /// </summary>
    class GeneralMatrix : IDisposable
    {
        private readonly Matrix<double> matrix;

        public GeneralMatrix(double[][] rows)
        {
            matrix = Matrix<double>.Build.DenseOfRowArrays(rows);
        }

        private GeneralMatrix(Matrix<double> value)
        {
            matrix = value;
        }

        public double[][] Array
        {
            get { return matrix.ToRowArrays(); }
        }

        public GeneralMatrix Solve(GeneralMatrix b)
        {
            return new GeneralMatrix(matrix.RowCount == matrix.ColumnCount ? matrix.LU().Solve(b.matrix) : matrix.QR().Solve(b.matrix));
        }

        public void Dispose()
        {
        }
    }
}
