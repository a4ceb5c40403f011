/*
 * Converts latitudes between related forms using trigonometric transforms whose factors and
 * thresholds come from the Numbers table. Each method passes its input through
 * MathExtensions.ScaleDown before any trigonometry and returns the result through ScaleUp, so
 * inputs and outputs share one scale. The divide and multiply methods rescale the tangent of the
 * latitude and map it back with Atan. IsometricLatitude evaluates a closed-form expression
 * directly. GeodeticFromConformal iterates until an expression of that same form, taken at its
 * estimate, matches the input. No state is shared, so calls may come in any order.
 */
namespace Routing
{
    using System;

    internal static class GeoProjection
    {
        public const Double SemiMajorAxis = 6378137.0;
        public const Double SemiMinorAxis = 6356752.3142;
        public const Double AxisRatio = 0.996647189328169;
        public const Double SemiMajorAxisAlt = 6378137.0;
        public const Double SemiMinorAxisAlt = 6356752.3142;
        public const Double EccentricitySquared = 0.006694380004260835;
        public const Double SqrtOneMinusEccentricitySquared = 0.9983242984492565;
        public const Double ConformalSeriesTerm1 = 0.0025146070658313307;
        public const Double ConformalSeriesTerm2 = 2.6390466054977716E-06;
        public const Double ConformalSeriesTerm3 = 3.4180461082234063E-09;

        public static Double LatitudeDivideSmall(Double latitude)
        {
            // Scaling the tangent and taking Atan back keeps the result inside Atan's open range,
            // whatever the range of the input.
            return MathExtensions.ScaleUp(Math.Atan(Math.Tan(MathExtensions.ScaleDown(latitude))/Numbers.GetDouble(2067)));
        }
        public static Double LatitudeDivideLarge(Double latitude)
        {
            return MathExtensions.ScaleUp(Math.Atan(Math.Tan(MathExtensions.ScaleDown(latitude))/Numbers.GetDouble(2075)));
        }
        public static Double LatitudeMultiplyFirst(Double latitude)
        {
            return MathExtensions.ScaleUp(Math.Atan(Math.Tan(MathExtensions.ScaleDown(latitude))*Numbers.GetDouble(2083)));
        }
        public static Double GeodeticFromConformal(Double conformalLatitude)
        {
            // The sign is stripped here and restored on return, so inputs of equal size and
            // opposite sign give results of equal size and opposite sign.
            Boolean negate = conformalLatitude < Numbers.GetDouble(2091);
            Double latitude = MathExtensions.ScaleDown(negate ? -conformalLatitude : conformalLatitude);
            // Starting estimate for the iteration, built from Atan(Exp(latitude)) shifted and
            // scaled by table values.
            Double tanhLatitude = (Math.Atan(Math.Exp(latitude))-Numbers.GetDouble(2099))*Numbers.GetDouble(2107);
            Double absTanhLatitude = Math.Abs(tanhLatitude);
            
            Double epsilon;
            // The stopping tolerance depends on the size of the starting estimate, picked from
            // four bands whose bounds are table thresholds.
            if(absTanhLatitude < Numbers.GetDouble(2115))
                epsilon = Numbers.GetDouble(2123);
            else if(absTanhLatitude < Numbers.GetDouble(2131))
                epsilon = Numbers.GetDouble(2139);
            else if(absTanhLatitude < Numbers.GetDouble(2147))
                epsilon = Numbers.GetDouble(2155);
            else
                epsilon = Numbers.GetDouble(2163);
                      
            // The iteration count is capped by table bounds; if the residual never drops below
            // epsilon, the last estimate is returned without any error.
            for(int i = Numbers.GetInt32(2171); i < Numbers.GetInt32(2259); i += Numbers.GetInt32(2255))
            {
                Double sinTanhLatitude = Math.Sin(tanhLatitude);
                Double e = Numbers.GetDouble(2175) * sinTanhLatitude * sinTanhLatitude;
                // The same form of expression as in IsometricLatitude, taken at the current
                // estimate; delta is how far it misses the target value.
                Double fi = Math.Log(Math.Tan(Numbers.GetDouble(2183) + tanhLatitude/Numbers.GetDouble(2191))) - Numbers.GetDouble(2199) * sinTanhLatitude * (Numbers.GetDouble(2207) + e * (Numbers.GetDouble(2215) + e / Numbers.GetDouble(2223)));
                Double delta = latitude - fi;
                if(Math.Abs(delta) < epsilon)
                    break;
                
                // The factor turns the residual into a correction of the estimate, much like a
                // Newton step, using the sine and cosine of the current estimate.
                Double p = Math.Cos(tanhLatitude)*(Numbers.GetDouble(2231) - Numbers.GetDouble(2239) * sinTanhLatitude * sinTanhLatitude) / Math.Pow(SqrtOneMinusEccentricitySquared, Numbers.GetDouble(2247));
                Double derivative = delta * p;               
                tanhLatitude += derivative;
            }
            return MathExtensions.ScaleUp(negate ? -tanhLatitude : tanhLatitude);
        }
        public static Double IsometricLatitude(Double geodeticLatitude)
        {
            // Mirrored as in GeodeticFromConformal: the expression runs on the mirrored value, and
            // the same comparison restores the sign at the end.
            Double latitude = MathExtensions.ScaleDown(geodeticLatitude < Numbers.GetDouble(2263) ? -geodeticLatitude : geodeticLatitude);
            Double sinTanhLatitude = Math.Sin(latitude);
            Double e = Numbers.GetDouble(2271) * sinTanhLatitude * sinTanhLatitude;
            Double fi = Math.Log(Math.Tan(Numbers.GetDouble(2279) + latitude/Numbers.GetDouble(2287))) - Numbers.GetDouble(2295) * sinTanhLatitude * (Numbers.GetDouble(2303) + e * (Numbers.GetDouble(2311) + e / Numbers.GetDouble(2319)));
            return MathExtensions.ScaleUp(geodeticLatitude < Numbers.GetDouble(2263) ? -fi : fi);
        }
        public static Double LatitudeDivideOther(Double latitude)
        {
            return MathExtensions.ScaleUp(Math.Atan(Math.Tan(MathExtensions.ScaleDown(latitude))/Numbers.GetDouble(2327)));
        }
        public static Double LatitudeMultiplyTwice(Double latitude)
        {
            // The two factors are applied in turn to the tangent before Atan maps it back.
            return MathExtensions.ScaleUp(Math.Atan(Math.Tan(MathExtensions.ScaleDown(latitude))*Numbers.GetDouble(2335)*Numbers.GetDouble(2343)));
        }
        public static Double LatitudeMultiplyOther(Double latitude)
        {
            return MathExtensions.ScaleUp(Math.Atan(Math.Tan(MathExtensions.ScaleDown(latitude))*Numbers.GetDouble(2351)));
        }
    }
}
