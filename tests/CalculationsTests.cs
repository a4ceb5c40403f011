using System.Linq;
using LORVETRO.Calculations;
using Xunit;

namespace Routing.Tests
{
    public class CalculationsTests
    {
        [Fact]
        public void CubicInterpolatorPassesThroughItsPointsAndBendsBetweenThem()
        {
            // Natural spline through y = x² at x = 0..3: the second derivatives solve to 0, 2.4,
            // 2.4, 0, so at x = 1.5 the value is 2.5 - 0.375 * 4.8 / 6 = 2.2.
            var spline = new CubicInterpolator();
            foreach (var x in new[] { 0.0, 1, 2, 3 })
                spline.AddOffset(new Point(x, x * x));

            // A spline passes through its own points exactly: x = 2 gives 2² = 4.
            Assert.Equal(4.0, spline.Interpolate(2), 10);
            Assert.Equal(2.2, spline.Interpolate(1.5), 10);
        }

        [Fact]
        public void HistogramBinsOnARoundedGridWithMeanMedianAndMode()
        {
            // Nine values: the square-root rule asks for 3 bins of raw width 8/3, rounded to 2,
            // and the grid from 0 to 10 then holds 5 bins.
            var histogram = new Histogram(new[] { 1.0, 2, 2, 3, 3, 3, 4, 8, 9 });

            // Bins are half-open [lower, lower + 2). That gives 1 in [0,2), 5 in [2,4)
            // (2,2,3,3,3), 1 in [4,6), none in [6,8) and 2 in [8,10).
            Assert.Equal(2, histogram.BinSize);
            Assert.Equal(5, histogram.Bins.Length);
            // The sum 1+2+2+3+3+3+4+8+9 is 35, spread over nine values.
            Assert.Equal(35.0 / 9, histogram.Mean, 10);
            // The median is the 5th of the nine sorted values.
            Assert.Equal(3, histogram.Median);
            // The mode is the fullest bin, [2,4) with five values, reported by its lower bound.
            Assert.Equal(2, histogram.Mode.LowerValue);
            Assert.Equal(new[] { 1, 5, 1, 0, 2 }, histogram.Bins.Select(b => b.Count));
        }

        [Fact]
        public void LinearRegressionFitsALineAndItsPrincipalAxis()
        {
            var regression = new LinearRegression("line");
            regression.AddPoint(0, 1);
            regression.AddPoint(1, 3);
            regression.AddPoint(2, 5);

            Assert.Equal(2, regression.Slope, 10);
            Assert.Equal(1, regression.Intercept, 10);
            // This is the inverse of the fit: y = 11 gives x = (11 - 1) / 2 = 5.
            Assert.Equal(5, regression.GetLinearRegressionX(11), 10);
            // All points on y = 2x + 1, so the principal axis points along (1, 2) / √5.
            Assert.Equal(1 / System.Math.Sqrt(5), regression.EigenVector1.X, 10);
            Assert.Equal(2 / System.Math.Sqrt(5), regression.EigenVector1.Y, 10);
        }

        [Fact]
        public void MultipleLinearRegressionRecoversCoefficients()
        {
            // y = 2 a + 3 b, no intercept.
            var regression = new MultipleLinearRegression("plane", 2);
            regression.AddPoint(new[] { 1.0, 0 }, 2);
            regression.AddPoint(new[] { 0.0, 1 }, 3);
            regression.AddPoint(new[] { 1.0, 1 }, 5);
            regression.AddPoint(new[] { 2.0, 1 }, 7);

            // With no intercept term, the regressor has one coefficient per input dimension, here
            // two.
            Assert.Equal(2, regression.Regressor[0], 10);
            Assert.Equal(3, regression.Regressor[1], 10);
            // The prediction is 2·2 + 3·3 = 13.
            Assert.Equal(13, regression.GetLinearRegressionY(new[] { 2.0, 3 }), 10);
        }

        [Fact]
        public void LinearRegressionOfPointsOnOneXGivesTheirSpreadAndAVerticalAxis()
        {
            var regression = new LinearRegression("vertical");
            regression.AddPoint(1, 0);
            regression.AddPoint(1, 2);

            // The y values 0 and 2 lie 1 from their mean of 1. A spread of 1 means the sum is
            // divided by n, not n − 1 (which would give √2).
            Assert.Equal(1, regression.Stdev, 10);
            // All the variance is along y, so the principal axis is (0, 1) with no x part.
            Assert.Equal(0, regression.EigenVector1.X, 10);
            Assert.Equal(1, regression.EigenVector1.Y, 10);
        }

        [Fact]
        public void MultipleLinearRegressionWeighsPointsAndGivesASmallPForAStrongFit()
        {
            // Weighted least squares: (1·1·1 + 3·1·3) / (1 + 3) = 2.5.
            var weighted = new MultipleLinearRegression("weighted", 1);
            // The third argument is the point's weight.
            weighted.AddPoint(new[] { 1.0 }, 1, 1);
            weighted.AddPoint(new[] { 1.0 }, 3, 3);
            Assert.Equal(2.5, weighted.Regressor[0], 10);

            // y close to 2x, so the fit is significant.
            var strong = new MultipleLinearRegression("strong", 1);
            var noise = new[] { 0.1, -0.1, 0.05, -0.05, 0.1, -0.1 };
            for (var i = 0; i < noise.Length; i++)
                strong.AddPoint(new[] { i + 1.0 }, 2 * (i + 1) + noise[i]);
            // Six points with residuals of 0.1 at most, so the fit leaves almost nothing
            // unexplained.
            Assert.True(strong.P < 0.001);
        }
    }
}
