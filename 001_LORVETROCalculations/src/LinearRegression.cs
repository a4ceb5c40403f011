/*
 * Fits a weighted least-squares line y = slope·x + intercept and derives related statistics from
 * the same data. AddPoint drops non-finite or non-positive-weight input, stores the point and
 * folds it into running weighted sums, which Calculate turns into the fit, means, variances and
 * covariance on the first read after a change. The covariance matrix also yields principal axes,
 * spreads along them and an ellipse. The residual histogram and autocorrelation reuse the stored
 * points, whose weights are not kept, so those two count every point equally.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVETRO.Calculations
{
    public class LinearRegression
    {
        /// <summary>
        /// Running weighted sums over accepted points; Calculate reads only these, never Points.
        /// </summary>
        private double sumWeight;
        private double sumX;
        private double sumY;
        private double sumX2;
        private double sumY2;
        private double sumXY;

        /// <summary>
        /// Cleared by each accepted point and set by Calculate, so the getters recompute at most
        /// once per change.
        /// </summary>
        private bool isCalculated;
        private double slope;
        private double intercept;
        private double r;
        private double stdev;
        private double meanX;
        private double meanY;
        private double varX;
        private double varY;
        private double covXY;
        
        public LinearRegression(string name)
        {
            Name = name;
            Points = new List<Point>();
            sumWeight = 0;
            sumX = 0;
            sumY = 0;
            sumX2 = 0;
            sumY2 = 0;
            sumXY = 0;
            MinX = 0;
            MaxX = 0;
            MinY = 0;
            MaxY = 0;
        }

        public string Name { get; set; }

        public List<Point> Points { get; set; }

        public int Count => Points.Count;

        public void AddPoint(double x, double y, double weight)
        {
            AddPoint(new Point(x, y), weight);
        }

        public void AddPoint(double x, double y)
        {
            AddPoint(new Point(x,y));
        }

        public void AddPoint(Point point, double weight = 1.0)
        {
            // Rejected points are dropped without error and leave the sums and ranges unchanged.
            if (weight <= 0.0 || double.IsNaN(point.X) || double.IsNaN(point.Y) || double.IsInfinity(point.X) ||
                double.IsInfinity(point.Y))
                return;

            isCalculated = false;
            
            //Set min/max of regression
            if (Points.Count == 0)
            {
                MaxX = point.X;
                MinX = point.X;
                MaxY = point.Y;
                MinY = point.Y;
            }
            else
            {
                if (point.X > MaxX)
                    MaxX = point.X;
                if (point.X < MinX)
                    MinX = point.X;
                if (point.Y > MaxY)
                    MaxY = point.Y;
                if (point.Y < MinY)
                    MinY = point.Y;
            }
            
            Points.Add(point);
            
            sumWeight += weight;
            sumX += weight * point.X;
            sumX2 += weight * point.X * point.X;
            sumY += weight * point.Y;
            sumY2 += weight * point.Y * point.Y;
            sumXY += weight * point.X * point.Y;
        }

        public void AddRange(IEnumerable<Point> points)
        {
            foreach (var p in points)
                AddPoint(p);
        }

        public double MaxY { get; private set; }

        public double MinY { get; private set; }

        public double MinX { get; private set; }

        public double MaxX { get; private set; }

        private void Calculate()
        {
            // With no points the earlier results, initially 0, are kept and isCalculated stays
            // false.
            if (Points.Count == 0)
                return;

            // Equals sumWeight² · VarX, so it is zero when all X values are equal.
            var determinant = sumWeight * sumX2 - sumX * sumX;
            
            meanX = sumX / sumWeight;
            meanY = sumY / sumWeight;
            varX = sumX2 / sumWeight - meanX * meanX;
            varY = sumY2 / sumWeight - meanY * meanY;
            covXY = sumXY / sumWeight - meanX * meanY;

            var determinantSquared = sumWeight * sumY2 - sumY * sumY;

            if (determinant > 0)
            {
                // With unit weights, points (0,1), (1,3), (2,5) give sums W 3, x 3, x² 5, y 9, xy
                // 13, so determinant 6, slope (39 − 27)/6 = 2 and intercept (45 − 39)/6 = 1.
                var paramSlope = sumWeight * sumXY - sumX * sumY;
                slope = paramSlope / determinant;
                intercept = (sumX2 * sumY - sumX * sumXY) / determinant;
                // Pearson correlation of x and y; 0 when all Y values are equal.
                r = determinantSquared > 0
                    ? paramSlope / Math.Sqrt(determinant) / Math.Sqrt(determinantSquared)
                    : 0;
                // Expanded form of the weighted mean squared residual Σw(y − slope·x −
                // intercept)²/W, so stdev is the root-mean-square residual.
                var o = sumY2 / sumWeight - 2 * slope * sumXY / sumWeight - 2 * intercept * sumY / sumWeight +
                        slope * slope * sumX2 / sumWeight + 2 * slope * intercept * sumX / sumWeight +
                        intercept * intercept;
                stdev = Math.Sqrt(o);
            }
            else
            {
                // All X equal: a horizontal line at the weighted mean Y, and stdev reduces to the
                // standard deviation of Y.
                slope = 0;
                intercept = sumY / sumWeight;
                r = 0;
                stdev = Math.Sqrt(determinantSquared / (sumWeight * sumWeight));
            }
            
            isCalculated = true;
        }

        public double Slope
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return slope;
            }
        }

        public double Intercept
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return intercept;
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

        public double Stdev
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return stdev;
            }
        }

        public double MeanX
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

        public double VarX
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return varX;
            }
        }

        public double VarY
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return varY;
            }
        }

        public double CovXY
        {
            get
            {
                if (!isCalculated)
                    Calculate();
                return covXY;
            }
        }

        public Vector EigenVector1
        {
            get
            {
                if (D > 0)
                {
                    // (VarX − λ2, Cov) and (Cov, VarY − λ2) are eigenvectors for λ1, because the matrix
                    // minus λ2 maps everything onto λ1's direction; the non-zero column is taken.
                    var ev1 = VarX >= VarY ? new Vector(VarX - Lambda2, CovXY) : new Vector(CovXY, VarY - Lambda2);
                    ev1 /= ev1.Length;
                    return ev1;
                }
                // Equal variances with no covariance give a circle, where any direction is an
                // axis, so the X axis is used.
                return new Vector(1, 0);
            }
        }

        public Vector EigenVector2
        {
            get
            {
                var evone = EigenVector1;
                // EigenVector1 turned a quarter turn counter-clockwise, so the two are
                // perpendicular unit vectors.
                return new Vector(-evone.Y, evone.X);
            }
        }

        /// <summary>
        /// Discriminant of the covariance matrix's characteristic equation, equal to (VarX − VarY)²
        /// + 4·CovXY², so it is zero only when the variances match and CovXY is 0.
        /// </summary>
        private double D => (VarX + VarY) * (VarX + VarY) - 4 * (VarX * VarY - CovXY * CovXY);

        /// <summary>
        /// Eigenvalues of the covariance matrix, Lambda1 ≥ Lambda2: the variances along the major
        /// and minor axis.
        /// </summary>
        public double Lambda1 => (VarX + VarY + Math.Sqrt(D)) / 2;

        public double Lambda2 => (VarX + VarY - Math.Sqrt(D)) / 2;

        public double Sigma1 => Math.Sqrt(Lambda1);

        public double Sigma2 => Math.Sqrt(Lambda2);

        public double SigmaX => Math.Sqrt(VarX);

        public double SigmaY => Math.Sqrt(VarY);

        public double GetLinearRegressionY(double x)
        {
            if (!isCalculated)
                Calculate();
            return slope * x + intercept;
        }

        public double GetLinearRegressionX(double y)
        {
            if (!isCalculated)
                Calculate();
            // A zero slope, as when all X are equal, yields an infinity or NaN rather than an
            // exception.
            return (y - intercept) / slope;
        }

        /// <summary>
        /// Returns n points spaced evenly by angle around an ellipse centred on the means, with
        /// semi-axes scale·Sigma1 along EigenVector1 and scale·Sigma2 along EigenVector2; e.g. n =
        /// 4 gives the two ends of each axis, starting at the mean plus scale·Sigma1·EigenVector1.
        /// n = 0 gives an empty list.
        /// </summary>
        public IEnumerable<Point> GetEllipsePoints(uint n, double scale = 1.0)
        {
            var ev1 = EigenVector1;
            var ev2 = EigenVector2;
            var sig1 = Sigma1;
            var sig2 = Sigma2;

            var points = new List<Point>();

            for (uint i = 0; i < n; i++)
            {
                var a = scale * sig1 * Math.Cos(2.0 * Math.PI * i / n);
                var b = scale * sig2 * Math.Sin(2.0 * Math.PI * i / n);

                var v = a * ev1 + b * ev2 + new Vector(MeanX, MeanY);
                points.Add(new Point(v.X, v.Y));
            }

            return points;
        }

        public Histogram GetResidualHistogram()
        {
            // Residual is observed Y minus fitted Y, one per stored point, without weights.
            return new Histogram(Points.Select(p => p.Y - GetLinearRegressionY(p.X)).ToArray())
                {Title = "Residuals"};
        }

        /// <summary>
        /// Averages products of residual pairs grouped by their X distance in steps of resolution,
        /// normalized so lag 0 gives 1.
        /// </summary>
        public Point[] GetAutocorrelation(double resolution)
        {
            if (resolution <= 0.0)
                throw new ArgumentException("Resolution must be greater than zero");

            var residuals = Points
                .Select(p => new Point(p.X, p.Y - GetLinearRegressionY(p.X)))
                .OrderBy(p => p.X)
                .ToArray();

            if (residuals.Length == 0)
                return new Point[0];

            var values = new double[residuals.Length];
            var counts = new uint[residuals.Length];

            // Pairs use j ≥ i over points sorted by X, so every index is non-negative; lags
            // reaching the point count are skipped because the arrays have one slot per point.
            for (var i = 0; i < residuals.Length; i++)
            {
                for (var j = i; j < residuals.Length; j++)
                {
                    var index = (int)Math.Round((residuals[j].X - residuals[i].X) / resolution);
                    if (index >= 0 && index < residuals.Length)
                    {
                        values[index] += residuals[j].Y * residuals[i].Y;
                        counts[index]++;
                    }
                }
            }

            // Lag 0 pairs each residual with itself, so its count is at least the point count and
            // its mean product serves as the variance.
            var variance = values[0] / counts[0];

            // Only lags backed by more than floor(√N) pairs are returned; e.g. 9 residuals need at
            // least 4 pairs.
            var fringe = (int)Math.Floor(Math.Sqrt(residuals.Length));
            var points = new List<Point>();
            for (var i = 0; i < residuals.Length; i++)
                if (counts[i] > fringe)
                    points.Add(new Point(i * resolution, values[i] / counts[i] / variance));
                
            
            return points.ToArray();
        }

        public override string ToString()
        {
            if (!isCalculated)
                Calculate();
            // The intercept prints as its magnitude behind an explicit sign; lines are joined with
            // CRLF.
            return Name + ": y = " + slope.ToString("G4") + " * x " + (intercept > 0 ? "+ " : "- ") +
                Math.Abs(intercept).ToString("G4") + "\r\n" +
                "X ∈ [" + MinX.ToString("G4") + ";" + MaxX.ToString("G4") + "], " +
                "Y ∈ [" + MinY.ToString("G4") + ";" + MaxY.ToString("G4") + "]\r\n" +
                "Correlation coefficient R = " + R.ToString("G7");
        }
    }
}
