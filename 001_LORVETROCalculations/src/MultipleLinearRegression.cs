/*
 * Fits y as a weighted least-squares combination β·x of K inputs, with no separate constant term,
 * and reports goodness-of-fit figures. AddPoint checks the input length, drops non-finite or
 * non-positive-weight points, tracks per-input ranges and stores the point; Calculate runs lazily
 * on the first result read after a change. One point gets a minimum-norm solution; more use a
 * singular value decomposition, with rows scaled by square-root weights once any weight differs
 * from 1. R is the correlation of fitted and observed Y, from which R², F and its upper-tail P
 * follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Statistics;

namespace LORVETRO.Calculations
{
    public class MultipleLinearRegression
    {
        /// <summary>
        /// Turns true as soon as a point with a weight other than 1 arrives and then stays true.
        /// </summary>
        private bool isWeighted;
        private string[] parameterNames;

        private bool isCalculated;
        /// <summary>
        /// One coefficient per input, in input order; regressorVector holds the same values for dot
        /// products.
        /// </summary>
        private double[] regressor;
        private Vector<double> regressorVector;
        private double n;
        private double f;
        private double p;
        private double r;
        private double r2;
        private double stdev;
        private double[] meanX;
        private double meanY;

        public MultipleLinearRegression(string name, uint k, string[] parameterNames = null)
        {
            Name = name;
            K = k;
            Points = new List<SamplePoint>();
            // Must follow the K assignment, because the setter sizes the name array from K.
            ParameterNames = parameterNames;
            isWeighted = false;
        }

        public uint K { get; private set; }

        public string Name { get; set; }

        public string[] ParameterNames
        {
            get => parameterNames;
            set
            {
                // A null value leaves every name null; a short array is padded and extra names
                // ignored, e.g. K = 3 and ["a"] give a, par[1], par[2].
                parameterNames = new string[K];
                if (value != null)
                    for (var i = 0; i < K; i++)
                        parameterNames[i] = i < value.Length ? value[i] : $"par[{i}]";
            }
        }

        public List<SamplePoint> Points { get; set; }

        public int Count => Points.Count;

        public void AddPoint(double[] x, double y, double weight = 1.0)
        {
            AddPoint(new SamplePoint(x, y, weight));
        }

        public void AddPoint(SamplePoint point)
        {
            isWeighted = isWeighted || Math.Abs(point.W - 1.0) > Double.Epsilon;
            
            // The length check precedes the finiteness check, so a wrong-length point throws even
            // if it would otherwise be dropped.
            if (point.X.Length != K)
                throw new ArgumentException("Length of data point must match degrees of freedom (N)");

            var xList = point.X.ToList();
            
            if (point.W <= 0.0 ||
                xList.Exists(double.IsNaN) ||
                double.IsNaN(point.Y) ||
                xList.Exists(double.IsInfinity) ||
                double.IsInfinity(point.Y))
                return;

            isCalculated = false;

            //Set min/max of regression
            if (Points.Count == 0)
            {
                // Copies, so widening the ranges never alters the stored point's X.
                MaxX = (double[])point.X.Clone();
                MinX = (double[])point.X.Clone();
                MaxY = point.Y;
                MinY = point.Y;
            }
            else
            {
                for (var i = 0; i < K; i++)
                {
                    if (point.X[i] > MaxX[i])
                        MaxX[i] = point.X[i];
                    if (point.X[i] < MinX[i])
                        MinX[i] = point.X[i];
                }

                if (point.Y > MaxY)
                    MaxY = point.Y;
                if (point.Y < MinY)
                    MinY = point.Y;
            }

            Points.Add(point);
        }

        public void AddRange(IEnumerable<SamplePoint> points)
        {
            foreach (var p in points)
                AddPoint(p);
        }

        public double MaxY { get; private set; }

        public double MinY { get; private set; }

        public double[] MinX { get; private set; }

        public double[] MaxX { get; private set; }

        private void Calculate()
        {
            if (Points.Count == 0)
                return;

            try
            {
                var sumW = Points.Sum(point => point.W);
                // Weighted mean of each input column and of Y.
                meanX = Enumerable.Range(0, (int)K).Select(i => Points.Sum(point => point.W * point.X[i]) / sumW).ToArray();
                meanY = Points.Sum(point => point.W * point.Y) / sumW;

                // A single point gives the minimum-norm coefficients that reproduce its Y.
                if (Points.Count == 1)
                {
                    var x0 = Points[0].X;
                    var sumSq = x0.Sum(v => v * v);
                    // For x = (1, 2) and y = 10, sumSq is 5 and β = (2, 4), giving 2 + 8 = 10; an
                    // all-zero x divides by zero and is caught by the non-finite check below.
                    regressor = x0.Select(v => v * Points[0].Y / sumSq).ToArray();
                    stdev = 0.0;
                    r2 = 1.0;
                }
                else
                {
                    if (Points.Count < K)
                        throw new NotImplementedException("Overdetermined case is not implemented yet");

                    var vecNcol = Matrix<double>.Build;
                    var vecProd = Vector<double>.Build;
                    // Each point becomes a column, giving a K × points matrix; it is transposed
                    // below to one row per point.
                    var xMatrix = vecNcol.DenseOfColumnArrays(Points.Select(p => p.X).ToArray());
                    var residVec = vecProd.DenseOfArray(Points.Select(p => p.Y).ToArray());

                    if (isWeighted)
                    {
                        var weightVec = Points.Select(p => Math.Sqrt(p.W)).ToArray();
                        var weightMat = vecNcol.DenseOfDiagonalArray(weightVec);

                        // Solves W·X·β = W·y with W holding √w, so squared residuals are weighted by w.
                        var xMatProd = weightMat.Multiply(residVec);
                        var xMatLeftConst = weightMat.Multiply(xMatrix.Transpose());
                        regressor = xMatLeftConst
                            .Svd(true)
                            .Solve(xMatProd)
                            .ToArray();
                    }
                    else
                    {
                        // Rows are the points' X arrays; false requests no intercept column.
                        regressor = MultipleRegression.Svd(Points.Select(p => p.X).ToArray(),
                            Points.Select(p => p.Y).ToArray(), false);
                    }
                }

                // Only Stdev and R2 are reset here; the other results keep what they held before.
                if (regressor.Any(d => double.IsInfinity(d) || double.IsNaN(d)))
                {
                    stdev = double.NaN;
                    r2 = double.NaN;
                    return;
                }
                
                regressorVector = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(regressor);

                // Weighted sum of squared residuals; stdev is its root mean per unit weight.
                var chisq = Points.Sum(point => point.W * Math.Pow(GetLinearRegressionYInternal(point.X) - point.Y, 2));
                // n is the total weight, not the point count; the degrees of freedom used for F
                // come from the point count.
                n = Points.Sum(point => point.W);
                stdev = Math.Sqrt(chisq / n);

                var model = Points.Select(point => GetLinearRegressionYInternal(point.X));
                var experimental = Points.Select(point => point.Y);

                if (isWeighted)
                {
                    var weight = Points.Select(point => point.W);
                    // Correlation between fitted and observed Y, using each point's weight when
                    // weighting is on.
                    r = Correlation.WeightedPearson(model, experimental, weight);
                }
                else
                {
                    r = Correlation.Pearson(model, experimental);
                }

                // Clamping absorbs r² rounding slightly above 1.
                r2 = Points.Count == 1 ? 1.0 : r * r;
                if (r2 >= 1.0)
                    r2 = 1.0;

                // Points.Count − K mixes int and uint, which C# evaluates as long, so the residual
                // degrees of freedom can go negative without wrapping; no residual freedom or a
                // perfect fit reports F and P as 1.
                if (Points.Count - K - 1 <= 0.0 || Math.Abs(r2 - 1.0) < Double.Epsilon)
                {
                    f = 1.0;
                    p = 1.0;
                    return;
                }

                // F = (R²/K) / ((1 − R²)/(points − K − 1)); e.g. 10 points, K = 2 and R² = 0.8
                // give 0.8·7/0.2/2 = 14.
                f = r2 * (Points.Count - K - 1) / (1 - r2) / K;
                var dist = new FisherSnedecor(K, Points.Count - K - 1);
                // This is the upper-tail probability of F, so larger F gives P nearer 0.
                p = 1.0 - dist.CumulativeDistribution(f);
            }
            finally
            {
                // Runs even when an exception leaves the method, so a failed calculation is not
                // retried on the next read.
                isCalculated = true;
            }
        }

        public double[] Regressor
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return regressor;
            }
        }

        public double N
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return n;
            }
        }

        public double F
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return f;
            }
        }

        public double P
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return p;
            }
        }

        public double R
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return r;
            }
        }

        public double R2
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return r2;
            }
        }

        public double Stdev
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return stdev;
            }
        }

        public double[] MeanX
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return meanX;
            }
        }

        public double MeanY
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return meanY;
            }
        }

        /// <summary>
        /// Reads regressorVector, so it needs a completed Calculate that produced finite
        /// coefficients.
        /// </summary>
        private double GetLinearRegressionYInternal(double[] x) => regressorVector.DotProduct(new MathNet.Numerics.LinearAlgebra.Double.DenseVector(x));

        public double GetLinearRegressionY(double[] x)
        {
            if (x.Length != K)
                throw new ArgumentException("X vector must match degrees of freedom");
            if (!isCalculated)
                Calculate();
            return GetLinearRegressionYInternal(x);
        }

        public override string ToString()
        {
            // Calculate runs here because ParamListString reads the regressor field directly.
            if (!isCalculated)
                Calculate();

            return Name + ": y = " + ParamListString() + "\r\n" +
                   "R² = " + R2.ToString("G7") + ", F = " + F.ToString("G3") + ", " +
                   "p = " + P.ToString("G10") + "";
        }

        private string ParamListString()
        {
            var output = new StringBuilder();
            // Writes no terms when no fit exists; the first coefficient keeps its own sign, later
            // ones print as " + " or " - " and their magnitude, e.g. "1.5 a - 2 b".
            for (uint i = 0; regressor != null && i < K; i++)
            {
                var a = regressor[i];
                output.Append(i == 0 ? a.ToString("G4") : ((a > 0 ? " + " : " - ") + Math.Abs(a).ToString("G4")));
                output.Append(" " + ParameterNames[i]);
            }
            return output.ToString();
        }

        //----------Structures------------
        public struct SamplePoint
        {
            /// <summary>
            /// Internal, so outside the assembly points enter through AddPoint(double[], double,
            /// double); X is copied, so later changes to the caller's array do not reach the point.
            /// </summary>
            internal SamplePoint(double[] x, double y, double w = 1.0)
            {
                if (w <= 0.0)
                    throw new ArgumentOutOfRangeException(nameof(w), "The weight, w, must be greater than 0");
                X = (double[])x.Clone();
                Y = y;
                W = w;
            }

            public double[] X { get; private set; }

            public double Y { get; private set; }

            public double W { get; private set; }
        }
    }
}
