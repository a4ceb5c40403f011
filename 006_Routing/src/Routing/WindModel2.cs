/*
 * Computes wind resistance on a ship from curves of drag coefficient against relative wind
 * direction, each curve tagged with a height. Curves come either from LoadSamples or from
 * BuildShipTypeCurves, which builds them from built-in parameter rows using fixed linear formulas
 * scaled by the configured beam. The mCleared flag makes the first LoadSamples after a built-in
 * build discard those curves. ComputeResistance folds the direction into 0..180, can rescale the
 * wind for anemometer height, picks a pair of neighbouring height curves, interpolates coefficient
 * and area factor, and scales by air density and squared wind speed. ComputePower stores its
 * arguments in fields and lets a Brent–Dekker solver call GetResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVETRO.Propulsion;

namespace Routing {
    internal sealed class WindModel2 : IWindResistanceModel {
        private const double DEGREE_TO_RAD = Math.PI/180;
        private const double RAD_TO_DEGREE = 180/Math.PI;

        /// <summary>
        /// Kept ascending by Height whenever LoadSamples has run. ComputeResistance searches it by
        /// Height and needs at least one entry.
        /// </summary>
        private List<WindCoefficient> mWindCoeff;

        /// <summary>
        /// Set whenever built-in curves are made. The next LoadSamples clears the list and resets
        /// the flag, so later LoadSamples calls add to the loaded set instead of replacing it.
        /// </summary>
        private bool mCleared;
        /// <summary>
        /// Supplies AnemometerHeight, Beam, MidshipDraft and BulbDraft to the calculations.
        /// </summary>
        private readonly ResistanceModel mConfiguration;

        // wind variables
        private double Vr;
        /// <summary>
        /// These fields and Vr carry the ComputePower arguments to GetResult, because the solver
        /// calls GetResult with only one parameter. Every ComputePower call overwrites them.
        /// </summary>
        private double Vav;
        private double Qr;
        private double Qav;
        private double W;
        private double WindCx;

        /// <summary>
        /// Ascending break values. GetCoefficient returns midpoints between neighbours, and
        /// ClassifySeaState returns the bin a value falls in. Both rely on the ascending order and
        /// on exactly 14 entries.
        /// </summary>
        private readonly double[] mT = {
                                           0,
                                           0.25,
                                           1.55,
                                           3.35,
                                           5.45,
                                           7.95,
                                           10.75,
                                           13.85,
                                           17.15,
                                           20.75,
                                           24.45,
                                           28.45,
                                           32.65,
                                           36.30
                                       };

        public WindModel2(ResistanceModel configuration) {
            mConfiguration = configuration;
        }

        public List<WindCoefficient> WindCoeff {
            get {
                return mWindCoeff;
            }
            set {
                mWindCoeff = value;
            }
        }

        /// <summary>
        /// Orders curves by ascending Height for WindCoeff.Sort. A null entry throws
        /// ArgumentNullException instead of sorting first.
        /// </summary>
        private class WindCoefficientComparer : IComparer<WindCoefficient> {
            public int Compare(WindCoefficient x, WindCoefficient y) {
                if (x == null || y == null) {
                    throw new ArgumentNullException(x == null ? "x" : "y");
                }

                return x.Height.CompareTo(y.Height);
            }
        }

        /// <summary>
        /// Orders samples by ascending Dir, and throws on null in the same way.
        /// </summary>
        private class DirectionPointComparer : IComparer<WindCoefficientModel> {
            public int Compare(WindCoefficientModel x, WindCoefficientModel y) {
                if (x == null || y == null) {
                    throw new ArgumentNullException(x == null ? "x" : "y");
                }

                return x.Dir.CompareTo(y.Dir);
            }
        }

        /// <summary>
        /// Replaces all curves with the built-in set for index, so the next LoadSamples starts from
        /// an empty list.
        /// </summary>
        public void SetShipType(long index) {
            BuildShipTypeCurves(index);
            mCleared = true;
        }

        /// <summary>
        /// Adds one curve at height. The points list is stored as given, not copied, and its Dir
        /// values are made non-negative in place, so -30 and 30 become the same direction. After
        /// each add, the whole list is re-sorted by Height, so samples can be loaded in any height
        /// order.
        /// </summary>
        public void LoadSamples(double height, double areaFactor, List<WindCoefficientModel> points) {
            if (WindCoeff == null) {
                WindCoeff = new List<WindCoefficient>();
            }

            if (mCleared) {
                WindCoeff.Clear();
                mCleared = false;
            }

            points.ForEach(x => x.Dir = Math.Abs(x.Dir));
            WindCoeff.Add(
                          new WindCoefficient
                          {
                              Height = height, AreaFactor = areaFactor, Point = points
                          });

            // The interpolator receives the samples in their given order, and the sort on the next
            // line reorders only the Point list.
            WindCoeff.Last().BuildInterpolator();
            WindCoeff.Last().Point.Sort(new DirectionPointComparer());
            WindCoeff.Sort(new WindCoefficientComparer());
        }

        /// <summary>
        /// draft serves both as the height looked up in the curves and as the amount subtracted
        /// from AnemometerHeight. A NaN result is returned as 0. With an empty curve list the index
        /// below is -1 and the lookup throws.
        /// </summary>
        public double ComputeResistance(double draft, double shipSpeed, double temperature, double pressure, double windSpeed, double windDirection) {
            double iasM_sec = draft;
            // Folds the direction into 0..180 so that directions mirrored about 0 share a
            // coefficient. For example, -30 becomes 330 and then 30, and 200 becomes 160. Each
            // step runs once, so -400 comes out as -40.
            if (windDirection < 0) {
                windDirection += 360;
            }

            if (windDirection > 180) {
                windDirection = 360 - windDirection;
            }

            double true_windspeed, true_winddir;
            // Only a positive anemometer height rescales the wind, using the anemometer's height
            // above the draft. Otherwise the given speed and direction are used unchanged.
            if (mConfiguration.AnemometerHeight > 0) {
                ApplyPowerLawProfile(shipSpeed, windSpeed, windDirection, mConfiguration.AnemometerHeight - iasM_sec, out true_windspeed, out true_winddir);
            } else {
                true_windspeed = windSpeed;
                true_winddir = windDirection;
            }

            // The first curve higher than draft is the upper end of the pair. If no curve is
            // higher, the last curve is used, and a match on the first curve is moved to 1 so that
            // index-1 exists. With heights 5 and 12, a draft of 8, 3 or 15 always selects index 1,
            // the pair 0 and 1.
            int t_low_av = WindCoeff.FindIndex(x => x.Height > iasM_sec);
            int indexTemperature = (t_low_av == -1) ? WindCoeff.Count - 1 : t_low_av;

            if ((WindCoeff.Count > 1) && (indexTemperature == 0)) {
                indexTemperature++;
            }

            // Coefficient of the upper curve at the corrected direction.
            double cx = InterpolateCoefficient(true_winddir, indexTemperature);

            int count = WindCoeff.Count;
            double cb_af, speedratio;
            // With a single curve, the area factor is adjusted by the beam times the height
            // difference. For example, AreaFactor 800, Height 10, draft 8 and Beam 30 give 800 + 2
            // * 30 = 860.
            if (count.Equals(1)) {
                cb_af = WindCoeff[indexTemperature].AreaFactor + ((WindCoeff[indexTemperature].Height - iasM_sec) * mConfiguration.Beam);
                speedratio = cx;
            } else {
                cb_af = Interpolation.Interpolate(WindCoeff[indexTemperature - 1].Height, WindCoeff[indexTemperature].Height, iasM_sec, WindCoeff[indexTemperature - 1].AreaFactor, WindCoeff[indexTemperature].AreaFactor);

                // cx_t_low_av blends the two curves' coefficients by where draft lies between
                // their heights. speedratio then blends that value with the upper curve's cx in
                // the same way.
                double cx_t_low_av = Interpolation.Interpolate(WindCoeff[indexTemperature - 1].Height, WindCoeff[indexTemperature].Height, iasM_sec, InterpolateCoefficient(true_winddir, indexTemperature - 1), InterpolateCoefficient(true_winddir, indexTemperature));

                speedratio = Interpolation.Interpolate(WindCoeff[indexTemperature - 1].Height, WindCoeff[indexTemperature].Height, iasM_sec, cx_t_low_av, cx);
            }

            // Dry-air density from the ideal gas law with R = 287.05 J/(kg K). Pressure is
            // multiplied by 100000, so it is read in bar, and temperature is in degrees Celsius.
            // For example, 1.01325 bar at 15 C gives about 1.225.
            double dp = (100000d * pressure) / (287.05 * (temperature + 273.15d));
            // Computes -0.5 × density × area × speed² × coefficient. For example, density 1.225,
            // cb_af 860, speed 10 and speedratio 0.8 give -0.5 * 1.225 * 860 * 100 * 0.8 = -42140.
            double r = (-0.5) * dp * cb_af * true_windspeed * true_windspeed * speedratio;
            return double.IsNaN(r) ? 0 : r;
        }

        /// <summary>
        /// Reads curve index at a direction in degrees. An index outside the list throws from the
        /// List indexer.
        /// </summary>
        public double InterpolateCoefficient(double direction, int index) {
            return WindCoeff[index].Interpolator.Interpolate(direction);
        }

        /// <summary>
        /// Rescales wind observed at height to the 10 m level with a power law of exponent 0.11.
        /// The wind is first made a vector relative to the ship speed. Its length is then divided
        /// by (height/10)^0.11, and the ship speed is removed again. For example, at height 40 the
        /// divisor is about 1.165, so a relative speed of 10 becomes about 8.59.
        /// </summary>
        public static void ApplyPowerLawProfile(double shipSpeed, double windSpeed, double windDirection, double height, out double true_windspeed, out double true_winddir) {
            // Returns the input unchanged when height is exactly 10, when both speeds are zero, or
            // when the wind equals the ship speed from direction 0. The last two cases would
            // otherwise give a zero-length vector and a 0/0 below.
            if (((windDirection.Equals(0) && windSpeed.Equals(shipSpeed)) || height.Equals(10)) || (shipSpeed.Equals(0) && windSpeed.Equals(0))) {
                true_windspeed = windSpeed;
                true_winddir = windDirection;
            } else {
                double p = shipSpeed - (windSpeed * Math.Cos(windDirection * Math.PI / 180));
                double p2 = windSpeed * Math.Sin(windDirection * Math.PI / 180);
                double speed = Math.Sqrt((p * p) + (p2 * p2));
                double speed_10m_1 = speed / Math.Pow(height / 10.0, 0.11);
                double x = p * (speed_10m_1 / speed);
                double y = p2 * (speed_10m_1 / speed);
                double atas = shipSpeed - x;
                double atas2 = y;
                true_windspeed = Math.Sqrt((atas * atas) + (atas2 * atas2));
                true_winddir = Math.Atan2(atas2, atas) * 180 / Math.PI;
                if(y < 0.0)
                    true_winddir = 360.0 - true_winddir;
            }

            // A negative height makes Math.Pow return NaN, which reaches the direction and is
            // raised here as PropulsionModuleException.
            if (double.IsNaN(true_winddir) || double.IsInfinity(true_winddir)){
                throw new PropulsionModuleException(ResourceStrings.GetString(401178));
            }
        }

        /// <summary>
        /// Combines windSpeed with boatSpeed at winddir degrees into a magnitude pa_w and an angle
        /// pa_wd in 0..360. The angle comes from acos(-atas/pa_w) and is mirrored to 360 minus the
        /// angle when the sine part is negative. A zero-length result gets angle 0 so that nothing
        /// is divided by zero. For example, windSpeed 10 with boatSpeed 0 gives pa_w 10 and pa_wd
        /// 180.
        /// </summary>
        public static void ConvertToPolar(double windSpeed, double boatSpeed, double winddir, out double pa_w, out double pa_wd) {
            double atas = windSpeed - (boatSpeed * Math.Cos(winddir * Math.PI / 180));
            double atas2 = boatSpeed * Math.Sin(winddir * Math.PI / 180);
            pa_w = Math.Sqrt((atas * atas) + (atas2 * atas2));
            if (Math.Abs(pa_w - 0.0) > double.Epsilon) {
                pa_wd = Math.Acos(-atas / pa_w) * 180 / Math.PI;
            } else {
                pa_wd = 0.0;
            }

            if (atas2 < 0) {
                pa_wd = 360 - pa_wd;
            }
        }

        /// <summary>
        /// Adds a vector of length speed at angle direction minus heading to baseSpeed along the 0
        /// axis. This gives length k and an angle in degrees within [0, 360). Atan is resolved by
        /// the signs of both parts, and zero-length input gives angle 0. For example, baseSpeed 10,
        /// speed 10, heading 0 and direction 90 give k ≈ 14.14 and angle 45.
        /// </summary>
        public static void ComputeResultantVector(double baseSpeed, double heading, double speed, double direction, out double k, out double angle) {
            double psi = DegreeToRad(heading, direction);

            double sinPsi = speed * Math.Sin(psi);
            double cosPsi = baseSpeed + (speed * Math.Cos(psi));

            k = Math.Sqrt((sinPsi * sinPsi) + (cosPsi * cosPsi));
            if (sinPsi > 0) {
                if (cosPsi > 0) {
                    angle = Math.Atan(sinPsi / cosPsi) * RAD_TO_DEGREE;
                } else if (cosPsi < 0) {
                    angle = 180 + (Math.Atan(sinPsi / cosPsi) * RAD_TO_DEGREE);
                } else {
                    angle = 90;
                }
            } else if (sinPsi < 0) {
                if (cosPsi > 0) {
                    // In the fourth quadrant atan is negative, so adding 360 keeps the angle
                    // positive. For example, -45 becomes 315.
                    angle = 360 + (Math.Atan(sinPsi / cosPsi) * RAD_TO_DEGREE);
                } else if (cosPsi < 0) {
                    angle = 180 + (Math.Atan(sinPsi / cosPsi) * RAD_TO_DEGREE);
                } else {
                    angle = 270;
                }
            } else {
                if (cosPsi > 0) {
                    angle = 0;
                } else if (cosPsi < 0) {
                    angle = 180;
                } else {
                    angle = 0;
                }
            }
        }

        /// <summary>
        /// Only one 360 is added, so angles below -360 stay negative. The sine and cosine applied
        /// afterwards are periodic, so results are unaffected.
        /// </summary>
        private static double DegreeToRad(double totalHeading, double windDirection) {
            double psi = windDirection - totalHeading;
            if (psi < 0) {
                psi += 360;
            }

            return psi*DEGREE_TO_RAD;
        }

        /// <summary>
        /// Rebuilds mWindCoeff from the built-in rows. Types 2, 4, 6 and 8 get two curves: the next
        /// row at BulbDraft is added before their own row at MidshipDraft. Types 1, 10 and 11 get
        /// one curve at MidshipDraft, and any other value leaves the list empty. The list is not
        /// sorted here, so curves keep the order added.
        /// </summary>
        public void BuildShipTypeCurves(long wind_config_index) {
            if (mWindCoeff == null) {
                mWindCoeff = new List<WindCoefficient>();
            } else {
                mWindCoeff.Clear();
            }

            switch (wind_config_index) {
                case 1:
                    AddBuiltInCurve((int) wind_config_index, mConfiguration.MidshipDraft);
                    break;
                case 2:
                    AddBuiltInCurve((int) wind_config_index + 1, mConfiguration.BulbDraft);
                    AddBuiltInCurve((int) wind_config_index, mConfiguration.MidshipDraft);
                    break;
                case 4:
                    AddBuiltInCurve((int) wind_config_index + 1, mConfiguration.BulbDraft);
                    AddBuiltInCurve((int) wind_config_index, mConfiguration.MidshipDraft);
                    break;
                case 6:
                    AddBuiltInCurve((int) wind_config_index + 1, mConfiguration.BulbDraft);
                    AddBuiltInCurve((int) wind_config_index, mConfiguration.MidshipDraft);
                    break;
                case 8:
                    AddBuiltInCurve((int) wind_config_index + 1, mConfiguration.BulbDraft);
                    AddBuiltInCurve((int) wind_config_index, mConfiguration.MidshipDraft);
                    break;
                case 10:
                    AddBuiltInCurve((int) wind_config_index, mConfiguration.MidshipDraft);
                    break;
                case 11:
                    AddBuiltInCurve((int) wind_config_index, mConfiguration.MidshipDraft);
                    break;
            }

            mCleared = true;
        }

        /// <summary>
        /// Appends a curve of 19 samples at 0, 10, ..., 180 degrees, each coefficient a fixed
        /// linear combination of the entries in table row index. Row 0 holds a single entry, so
        /// index 0 throws at the [1] read, as does any index past 11.
        /// </summary>
        public void AddBuiltInCurve(int index, double height) {
            double[][] table = new[]
            {
                new double[]
                {
                    // INDEX 0
                    0
                },
                new double[]
                {
                    // INDEX 1
                    0.192,
                    1.95,
                    7.66,
                    1.44,
                    0.492,
                    0.398,
                    2
                },
                new double[]
                {
                    // INDEX 2
                    0.111,
                    1.67,
                    7.8,
                    1.51,
                    0.49,
                    0.258,
                    4
                },
                new double[]
                {
                    // INDEX 3
                    0.149,
                    2.04,
                    7.8,
                    1.58,
                    0.489,
                    0.188,
                    0
                },
                new double[]
                {
                    // INDEX 4
                    0.122,
                    1.75,
                    7.8,
                    1.51,
                    0.55,
                    0.253,
                    0
                },
                new double[]
                {
                    // INDEX 5
                    0.151,
                    2.06,
                    7.8,
                    1.58,
                    0.526,
                    0.175,
                    5
                },
                new double[]
                {
                    // INDEX 6
                    0.076,
                    1.03,
                    7.46,
                    1.33,
                    0.547,
                    0.252,
                    3
                },
                new double[]
                {
                    // INDEX 7
                    0.117,
                    1.43,
                    7.46,
                    1.4,
                    0.522,
                    0.161,
                    0
                },
                new double[]
                {
                    // INDEX 8
                    0.1,
                    1.59,
                    7.46,
                    1.33,
                    0.568,
                    0.211,
                    0
                },
                new double[]
                {
                    // INDEX 9
                    0.121,
                    1.68,
                    7.46,
                    1.4,
                    0.537,
                    0.139,
                    0
                },
                new double[]
                {
                    // INDEX 10
                    0.166,
                    1.8,
                    6.47,
                    1.45,
                    0.476,
                    0.229,
                    0
                },
                new double[]
                {
                    // INDEX 11
                    0.236,
                    1.43,
                    4.05,
                    1.86,
                    0.405,
                    0.396,
                    0
                },
            };

            // counter is the new curve's position, so the accesses below always reach this curve
            // even when earlier curves exist.
            int counter = mWindCoeff.Count;

            mWindCoeff.Add(new WindCoefficient());
            mWindCoeff[counter].Point = new List<WindCoefficientModel>();

            for (int i = 0; i <= 18; i++) {
                mWindCoeff[counter].Point.Add(
                                              new WindCoefficientModel
                                              {
                                                  Dir = i*10
                                              });
            }

            mWindCoeff[counter].Height = height;
            // For example, Beam 30 with row 1 gives 0.5 * 30 * 30 * 1.95 = 877.5.
            mWindCoeff[counter].AreaFactor = 0.5*mConfiguration.Beam*mConfiguration.Beam*table[index][1];

            // Point[i] is the sample at i*10 degrees. For example, row 1 gives -2.152 + 5 * 0.192
            // - 0.243 * 1.95 + 0.164 * 7.66 ≈ -0.410 here.
            mWindCoeff[counter].Point[0].Cx = -2.152 + (5 * table[index][0]) - (0.243 * table[index][1]) + (0.164 * table[index][2]);
            mWindCoeff[counter].Point[1].Cx = -1.714 + (3.33 * table[index][0]) - (0.145 * table[index][1]) + (0.121 * table[index][2]);
            mWindCoeff[counter].Point[2].Cx = -1.818 + (3.97 * table[index][0]) - (0.211 * table[index][1]) + (0.143 * table[index][2]) - (0.033 * table[index][5]);
            mWindCoeff[counter].Point[3].Cx = -1.965 + (4.81 * table[index][0]) - (0.243 * table[index][1]) + (0.154 * table[index][2]) - (0.041 * table[index][5]);
            mWindCoeff[counter].Point[4].Cx = -2.333 + (5.99 * table[index][0]) - (0.247 * table[index][1]) + (0.19 * table[index][2]) - (0.042 * table[index][5]);
            mWindCoeff[counter].Point[5].Cx = -1.726 + (6.54 * table[index][0]) - (0.189 * table[index][1]) + (0.173 * table[index][2]) - (0.348 * table[index][3]) - (0.048 * table[index][5]);
            mWindCoeff[counter].Point[6].Cx = -0.913 + (4.68 * table[index][0]) + (0.104 * table[index][2]) - (0.482 * table[index][3]) - (0.052 * table[index][5]);
            mWindCoeff[counter].Point[7].Cx = -0.457 + (2.88 * table[index][0]) + (0.068 * table[index][2]) - (0.346 * table[index][3]) - (0.043 * table[index][5]);
            mWindCoeff[counter].Point[8].Cx = -0.341 + (0.91 * table[index][0]) + (0.031 * table[index][2]) - (0.032 * table[index][5]);
            mWindCoeff[counter].Point[9].Cx = -0.355 + (0.247 * table[index][3]) - (0.018 * table[index][5]);
            mWindCoeff[counter].Point[10].Cx = -0.601 + (0.372 * table[index][3]) + (0.02 * table[index][5]);
            mWindCoeff[counter].Point[11].Cx = -0.651 - (1.29 * table[index][0]) + (0.582 * table[index][3]) + (0.031 * table[index][5]);
            mWindCoeff[counter].Point[12].Cx = -0.564 - (2.54 * table[index][0]) + (0.748 * table[index][3]) + (0.024 * table[index][5]);
            mWindCoeff[counter].Point[13].Cx = 0.142 - (3.58 * table[index][0]) - (0.047 * table[index][2]) + (0.7 * table[index][3]) + (0.028 * table[index][5]);
            mWindCoeff[counter].Point[14].Cx = 0.677 - (3.64 * table[index][0]) - (0.069 * table[index][2]) + (0.529 * table[index][3]) + (0.032 * table[index][5]);
            mWindCoeff[counter].Point[15].Cx = 0.723 - (3.14 * table[index][0]) - (0.064 * table[index][2]) + (0.475 * table[index][3]) + (0.032 * table[index][5]);
            mWindCoeff[counter].Point[16].Cx = 2.148 - (2.56 * table[index][0]) - (0.081 * table[index][2]) - (1.27 * table[index][4]) + (0.027 * table[index][5]);
            mWindCoeff[counter].Point[17].Cx = 2.707 - (3.97 * table[index][0]) + (0.175 * table[index][1]) - (0.126 * table[index][2]) - (1.81 * table[index][4]);
            mWindCoeff[counter].Point[18].Cx = 2.529 - (3.76 * table[index][0]) + (0.174 * table[index][1]) - (0.128 * table[index][2]) - (1.55 * table[index][4]);

            // Runs after every Cx is set, because each interpolator point is built from the Cx
            // value at call time.
            mWindCoeff[counter].BuildInterpolator();
        }

        /// <summary>
        /// Lets a BrentDekkerSolver drive GetResult, passing 0, 25, draft and true to
        /// SolveForTarget, and returns what it gives. Any exception is rethrown as
        /// PropulsionModuleException, with the original message appended to the resource text.
        /// </summary>
        public double ComputePower(double va, double cb, double qav, double qr, double w, double wd, double draft) {
            // GetResult uses va as the draft, cb as the ship speed, qav as the temperature, qr as
            // the pressure, w as the heading and wd as the wind direction.
            Vav = va;
            Vr = cb;
            Qav = qav;
            Qr = qr;
            W = w;
            WindCx = wd;

            SolverBase gs = new BrentDekkerSolver(new Transform(GetResult), 100, 0.1);
            try {
                return gs.SolveForTarget(0, 25, draft, true);

            } catch (Exception ex) {
                throw new PropulsionModuleException(ResourceStrings.GetString(401422) + ex.Message);
            }
        }

        /// <summary>
        /// The solver calls this with a trial wind speed. It is combined with ship speed Vr at
        /// direction WindCx relative to heading W, and the resistance for the resulting speed and
        /// angle is returned.
        /// </summary>
        private double GetResult(double result) {
            double speed, angle;
            ComputeResultantVector(Vr, W, result, WindCx, out speed, out angle);
            return ComputeResistance(Vav, Vr, Qav, Qr, speed, angle);
        }

        /// <summary>
        /// Returns the midpoint of one mT bin. A negative index gives mT[0], which is 0. Indexes 0
        /// to 11 give (mT[index] + mT[index+1]) / 2, and 12 or more give the last bin's midpoint.
        /// For example, index 2 gives 2.45 and index 20 gives 34.475.
        /// </summary>
        public double GetCoefficient(int index) {
            if (index < 0) {
                return mT[0];
            }

            return index < 12 ? (mT[index] + mT[index + 1]) / 2 : (mT[12] + mT[13]) / 2;
        }

        /// <summary>
        /// Returns how many mT entries are at or below the value, minus one, so results run 0..13.
        /// For example, 5.0 passes 0, 0.25, 1.55 and 3.35, giving 3. A value of 0.1 gives 0, and
        /// 36.30 or more gives 13.
        /// </summary>
        public int ClassifySeaState(double index) {
            if (index < 0) {
                return 0;
            }

            return index < mT[13] ? mT.TakeWhile(t => t <= index).Count() - 1 : 13;
        }
    }
}
