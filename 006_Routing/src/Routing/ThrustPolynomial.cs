/*
 * Evaluates two polynomials in an advance ratio whose coefficients are themselves fixed
 * polynomials in a blade count z, an area ratio ar and a pitch ratio p. ComputeCoefficients fills
 * one shared ten-slot array, slots 0 to 4 for EvaluateThrust and 5 to 9 for EvaluateSecondary.
 * Both evaluators rebuild it only when the geometry triple differs from the cached one, so
 * repeated calls for one geometry only evaluate the powers of the advance ratio.
 */
namespace Routing {
  internal class ThrustPolynomial {
    /// <summary>
    /// Geometry key for the current coefficient array; it is compared by exact equality, so any
    /// change, however small, triggers a full recompute.
    /// </summary>
    private int cachedBladeCount;
    private double cachedAreaRatio;
    private double cachedPitchRatio;
    /// <summary>
    /// Within each five-slot half, slot k multiplies the advance ratio raised to the power k.
    /// </summary>
    private readonly double[] coefficients = new double[10];
    public ThrustPolynomial() {
    }
    /// <summary>
    /// Powers are computed once and reused across the ten sums; p appears only to the powers 1, 2,
    /// 3 and 6, while ar and z go no higher than squares. The integer blade count arrives here as a
    /// double.
    /// </summary>
    private void ComputeCoefficients(double z, double ar, double p) {
      double p2 = PowerFunctions.Square(p);
      double p3 = PowerFunctions.Cube(p);
      double p6 = PowerFunctions.Sixth(p);
      double ar2 = PowerFunctions.Square(ar);
      double z2 = PowerFunctions.Square(z);
      coefficients[0] = 0.00880496 + 0.166351 * p + 0.158114 * p2 + 0.415437 * p2 * ar + 0.0144043 * z + 0.0143481 * p * z - 0.0125894 * ar * z - 0.133698 * p3 + 0.00638407 * p6 - 0.0507214 * ar2 - 0.00841728 * p3 * z - 0.0317791 * p3 * ar * z - 0.00410798 * p2 * ar2 * z - 0.000606848 * z2 + 0.000690904 * ar * z2 + 0.00421749 * p3 * ar * z2 - 0.00146564 * p3 * ar2 * z2;
      coefficients[1] = -0.204554 - 0.481497 * p * ar + 0.0606826 * p * z + 0.0109689 * ar * z + 0.010465 * p6 * ar2 + 0.0168424 * p3 * z + 0.018604 * ar2 * z - 0.0049819 * z2 - 0.00163652 * p2 * z2 - 0.000328787 * p6 * z2;
      coefficients[2] = -0.147581 * ar - 0.0530054 * z - 0.00132718 * p6 + 0.0854559 * ar2 - 0.00648272 * p6 * ar2 + 0.0025983 * z2 + 0.000116502 * p6 * z2;
      coefficients[3] = 0.168496 * ar - 0.0504475 * ar2 - 0.00102296 * p3 * z - 0.000560528 * z2 + 5.65229e-05 * p6 * ar * z2;
      coefficients[4] = 0d;
      coefficients[5] = 0.00379368 + 0.00344778 * p2 - 0.0408811 * p * ar + 0.188561 * p2 * ar + 0.00513696 * p * z - 0.0269403 * p2 * ar * z + 0.0161886 * p3 * ar + 0.015896 * ar2 - 0.0502782 * p * ar2 - 0.0397722 * p3 * ar2 - 0.00350024 * p6 * ar2 - 0.000313912 * p6 * z - 0.00142121 * p6 * ar * z + 0.0126803 * p2 * ar2 * z + 0.00334268 * p6 * ar2 * z + 0.00155334 * p2 * ar * z2 + 0.000302683 * p6 * ar * z2 - 0.0001843 * ar2 * z2 - 0.000425399 * p3 * ar2 * z2 - 0.0004659 * p6 * ar2 * z2;
      coefficients[6] = -0.032241 * p - 0.108009 * p * ar - 0.00370871 * z + 0.0209449 * p * z + 0.00438388 * p * ar * z + 0.00318086 * p3 * ar + 0.0471729 * ar2 - 0.00383637 * ar2 * z - 0.00183491 * p * z2 + 0.000269551 * ar * z2 + 5.54194e-05 * p6 * ar2 * z2;
      coefficients[7] = 0.00886523 - 0.0885381 * p * ar + 0.00474319 * p * z - 0.00723408 * ar * z + 0.0417122 * p2 * ar2 - 0.00318278 * p3 * ar2 * z + 0.00083265 * ar * z2;
      coefficients[8] = 0.0558082 * ar + 0.0196283 * ar2 - 0.030055 * p * ar2 - 0.0106854 * z + 0.00110903 * p3 * z + 0.0035985 * ar * z + 0.000112451 * p2 * z2 - 2.97228e-05 * p6 * z2 + 8.69243e-05 * p3 * ar2 * z2;
      coefficients[9] = 0d;
    }
    public double EvaluateThrust(int bladeCount, double areaRatio, double pitchRatio, double advanceRatio) {
      // All ten slots are rebuilt together, so this call also refreshes the slots
      // EvaluateSecondary reads.
      if (bladeCount != cachedBladeCount || (areaRatio != cachedAreaRatio || pitchRatio != cachedPitchRatio)) {
        ComputeCoefficients(bladeCount, areaRatio, pitchRatio);
        cachedBladeCount = bladeCount;
        cachedAreaRatio = areaRatio;
        cachedPitchRatio = pitchRatio;
      }
      double j2 = advanceRatio * advanceRatio;
      double j3 = j2 * advanceRatio;
      double j4 = j3 * advanceRatio;
      // At an advance ratio of 0 this reduces to coefficients[0].
      return coefficients[0] + coefficients[1] * advanceRatio + coefficients[2] * j2 + coefficients[3] * j3 + coefficients[4] * j4;
    }
    /// <summary>
    /// Shares the cache with EvaluateThrust, so alternating between the two for one geometry
    /// computes the coefficients once, while alternating between geometries recomputes them on
    /// every switch.
    /// </summary>
    public double EvaluateSecondary(int bladeCount, double areaRatio, double pitchRatio, double advanceRatio) {
      if (bladeCount != cachedBladeCount || (areaRatio != cachedAreaRatio || pitchRatio != cachedPitchRatio)) {
        ComputeCoefficients(bladeCount, areaRatio, pitchRatio);
        cachedBladeCount = bladeCount;
        cachedAreaRatio = areaRatio;
        cachedPitchRatio = pitchRatio;
      }
      double j2 = advanceRatio * advanceRatio;
      double j3 = j2 * advanceRatio;
      double j4 = j3 * advanceRatio;
      return coefficients[5] + coefficients[6] * advanceRatio + coefficients[7] * j2 + coefficients[8] * j3 + coefficients[9] * j4;
    }
  }
}
