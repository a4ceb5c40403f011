/*
 * Derives motion statistics at one point, per degree of freedom, from two amplitude-weighted sets
 * of drift terms: spectral moments, RMS, a mean period, and the most probable maximum over a
 * duration and at a chosen probability. MotionVector holds one value per degree of freedom: surge,
 * sway, heave, roll, pitch and yaw. It supplies the component-wise arithmetic that the
 * MotionStatistics constructor chains together. DriftTerm builds squared and cross terms from a
 * MotionResponse, and the constructor evaluates each term at a MotionOffset. Every result is
 * computed once in the constructor and then only read.
 */
using System;

namespace Routing
{
        public partial class CumulativeTables : IWaveResponseModel
        {
		
				public struct MotionStatistics
				{
					private readonly MotionOffset evaluationPoint;
					private readonly MotionVector zerothMoment;
					private readonly MotionVector secondMoment;
					private readonly MotionVector rms;

					private readonly double duration;
					private readonly MotionVector mpm;
					
					private readonly double fractile;
					private readonly MotionVector mpmq;



                    internal MotionStatistics(DriftTerm firstZeroth,
																DriftTerm firstSecond,
																DriftTerm secondZeroth,
																DriftTerm secondSecond,
                                                                 MotionOffset point, double firstAmplitude, double secondAmplitude, double hours,
																 double probability) : this()
                    {
						// The probability must lie in (0, 1]; exactly 1 makes ln(probability)
						// zero, so MPMq then equals MPM.
						if (probability > 1.0 | probability <= 0.0) { throw new ArgumentException(ResourceStrings.GetString(470252)); }
						// Hours must be positive so the logarithm in q is defined.
						if (hours <= 0.0) { throw new ArgumentException(ResourceStrings.GetString(470335)); }
						
						fractile = probability;
						duration = hours;
						evaluationPoint = point;
                        // Each set's moments are weighted by its amplitude squared, so the
                        // amplitude's sign has no effect; amplitudes 2 and 1 give weights 4 and 1.
                        var firstWeight = PowerFunctions.Square(firstAmplitude);
                        var secondWeight = PowerFunctions.Square(secondAmplitude);
                        zerothMoment = MotionVector.Add(MotionVector.Scale(firstWeight, firstZeroth.ToMotionVector(point)), MotionVector.Scale(secondWeight, secondZeroth.ToMotionVector(point)));
                        secondMoment = MotionVector.Add(MotionVector.Scale(firstWeight, firstSecond.ToMotionVector(point)), MotionVector.Scale(secondWeight, secondSecond.ToMotionVector(point)));
                        rms = M0.Sqrt;
                        var twoPi = 2.0 * Math.PI;
                        // T = 2π·sqrt(M0/M2) per component; where an M2 component is exactly zero,
                        // Divide yields +infinity, so T for that component is infinite.
                        var T = MotionVector.Scale(twoPi, MotionVector.Divide(M0, M2).Sqrt);
						// q = ln(seconds / T), with the duration converted from hours to seconds.
						// Where the duration is shorter than T, q is negative
						// and the later square roots give NaN for that component.
						var q = MotionVector.Subtract(Math.Log(hours * 3600.0), T.Apply(Math.Log));

						// Computes sqrt(2q)·RMS per component; for 3 hours and T = 10 s, q =
						// ln(1080) ≈ 6.985, giving MPM ≈ 3.74·RMS.
						mpm = MotionVector.Scale(MotionVector.Scale(Math.Sqrt(2), RMS), q.Sqrt);
                        // Subtracting ln(probability), which is never positive here, enlarges the
                        // root's argument; with the example above and probability 0.01, 6.985 +
                        // 4.605 = 11.59, giving MPMq ≈ 4.81·RMS.
                        mpmq = MotionVector.Scale(MotionVector.Scale(Math.Sqrt(2), RMS), MotionVector.Subtract(q, Math.Log(probability)).Sqrt);
                    }

					public MotionOffset EvaluationPoint { get { return evaluationPoint; } }

					/// <summary>
					/// M0 and M2 are the amplitude-weighted sums of the two zeroth and the two
					/// second terms evaluated at the point.
					/// </summary>
					public MotionVector M0 { get { return zerothMoment; } }
					
					public MotionVector M2 { get { return secondMoment; } }
					
					public MotionVector RMS { get { return rms; } }


					/// <summary>
					/// Duration is kept in hours as passed; it is converted to seconds only inside
					/// q.
					/// </summary>
					public double Duration { get { return duration; } }

					public MotionVector MPM  { get { return mpm; } }


					public double Fractile { get { return fractile; } }

					public MotionVector MPMq  { get { return mpmq; } }
				}
	

			
				/// <summary>
				/// A mutable point with three coordinates and a name, whose default is null. Being
				/// a struct, it is copied into MotionStatistics when stored as the evaluation
				/// point.
				/// </summary>
				public struct MotionOffset
				{
					private double xCoordinate;
					private double yCoordinate;
					private double zCoordinate;
					private string pointName;

					public double X
					{
						get { return xCoordinate; }
						set { xCoordinate = value; }
					}

					public double Y
					{
						get { return yCoordinate; }
						set { yCoordinate = value; }
					}
					
					public double Z
					{
						get { return zCoordinate; }
						set { zCoordinate = value; }
					}
					
					public string Name
					{
						get { return pointName; }
						set { pointName = value; }
					}
				}
	

				/// <summary>
				/// Six mutable components that start at zero; every operator below returns a new
				/// vector and leaves its inputs unchanged.
				/// </summary>
				public struct MotionVector
				{
					private double surge;
					private double sway;

					private double heave;
					private double roll;

					private double pitch;
					private double yaw;



					public double Surge
					{
						get { return surge; }
						set	{ surge = value; }
					}


					public double Sway
					{
						get { return sway; }
						set { sway = value; }
					}


					public double Heave
					{
						get { return heave; }
						set	{ heave = value; }
					}
					 

					public double Roll
					{
						get { return roll; }
						set { roll = value; }
					}


					public double Pitch
					{
						get { return pitch; }
						set	{ pitch = value; }
					}
					
					
					public double Yaw
					{
						get { return yaw; }
						set	{ yaw = value; }
					}

					public delegate double ScalarFunction(double x);
					
					/// <summary>
					/// Maps a scalar function over all six components; Sqrt passes Math.Sqrt, so
					/// negative components become NaN.
					/// </summary>
					public MotionVector Apply(ScalarFunction function)
					{
						return new MotionVector() { Surge = function(Surge), Sway = function(Sway), Heave = function(Heave), Roll = function(Roll), Pitch = function(Pitch), Yaw = function(Yaw) };
					}

					public static MotionVector Add(MotionVector left, MotionVector right)
					{
						return new MotionVector() { Surge = left.Surge + right.Surge, Sway = left.Sway + right.Sway, Heave = left.Heave + right.Heave, Roll = left.Roll + right.Roll, Pitch = left.Pitch + right.Pitch, Yaw = left.Yaw + right.Yaw };
					}

					public static MotionVector Subtract(MotionVector left, MotionVector right)
					{
						return new MotionVector() { Surge = left.Surge - right.Surge, Sway = left.Sway - right.Sway, Heave = left.Heave - right.Heave, Roll = left.Roll - right.Roll, Pitch = left.Pitch - right.Pitch, Yaw = left.Yaw - right.Yaw };
					}



					public static MotionVector Add(double left, MotionVector right)
					{
						return new MotionVector() { Surge = left + right.Surge, Sway = left + right.Sway, Heave = left + right.Heave, Roll = left + right.Roll, Pitch = left + right.Pitch, Yaw = left + right.Yaw };
					}

					/// <summary>
					/// Addition of a scalar is commutative, so this reuses the scalar-first
					/// overload.
					/// </summary>
					public static MotionVector Add(MotionVector left, double right)
					{
						return Add(right, left);
					}

					public static MotionVector Subtract(double left, MotionVector right)
					{
						return new MotionVector() { Surge = left - right.Surge, Sway = left - right.Sway, Heave = left - right.Heave, Roll = left - right.Roll, Pitch = left - right.Pitch, Yaw = left - right.Yaw };
					}

					public static MotionVector Subtract(MotionVector left, double right)
					{
						// Computes 0 − (right − left) per component, which equals left − right;
						// for Surge 5 and right 2, Subtract gives −3 and Negate restores 3.
						return Negate(Subtract(right, left));
					}

					public static MotionVector Negate(MotionVector value)
					{
						// Subtracts each component from zero.
						return Subtract(0.0, value);
					}
					public static MotionVector Scale(double left, MotionVector right)
					{
						return new MotionVector() { Surge = left * right.Surge, Sway = left * right.Sway, Heave = left * right.Heave, Roll = left * right.Roll, Pitch = left * right.Pitch, Yaw = left * right.Yaw };
					}

					public static MotionVector Scale(MotionVector left, double right)
					{
						return Scale(right, left);
					}
					  
					/// <summary>
					/// Component-wise product, not a dot product; Square relies on it.
					/// </summary>
					public static MotionVector Scale(MotionVector left, MotionVector right)
					{
						return new MotionVector() { Surge = left.Surge * right.Surge, Sway = left.Sway * right.Sway, Heave = left.Heave * right.Heave, Roll = left.Roll * right.Roll, Pitch = left.Pitch * right.Pitch, Yaw = left.Yaw * right.Yaw };
					}

					/// <summary>
					/// Every component goes through SafeDivide, so a zero denominator gives an
					/// infinity rather than an exception or NaN.
					/// </summary>
					public static MotionVector Divide(MotionVector left, MotionVector right)
					{
						return new MotionVector() { Surge = SafeDivide(left.Surge, right.Surge), Sway = SafeDivide(left.Sway, right.Sway), Heave = SafeDivide(left.Heave, right.Heave), Roll = SafeDivide(left.Roll, right.Roll), Pitch = SafeDivide(left.Pitch, right.Pitch), Yaw = SafeDivide(left.Yaw, right.Yaw) };
					}

                 
					/// <summary>
					/// Strict on all six components, so one equal or NaN component makes the result
					/// false; AllGreater and AllLess can both be false for the same pair.
					/// </summary>
					public static bool AllGreater(MotionVector left, MotionVector right)
					{
						return left.Surge > right.Surge && left.Sway > right.Sway && left.Heave > right.Heave && left.Roll > right.Roll && left.Pitch > right.Pitch && left.Yaw > right.Yaw;
                    }

                    public static bool AllLess(MotionVector left, MotionVector right)
                    {
                        return left.Surge < right.Surge && left.Sway < right.Sway && left.Heave < right.Heave && left.Roll < right.Roll && left.Pitch < right.Pitch && left.Yaw < right.Yaw;
                    }

					public MotionVector Sqrt
					{
						get { return Apply(Math.Sqrt); }
					}

					public MotionVector Square
					{
						get { return Scale(this, this); }
					}

					/// <summary>
					/// An infinite denominator returns 0 even when the numerator is also infinite.
					/// Math.Abs below double.Epsilon holds only for zero, and then the numerator's
					/// sign picks the infinity, so 0/0 gives +infinity. A NaN denominator falls
					/// through to ordinary division.
					/// </summary>
					private static double SafeDivide(double numerator, double denominator)
					{
						if (double.IsInfinity(denominator)) { return 0.0; }

						if (Math.Abs(denominator) < double.Epsilon)
						{
							if (numerator >= 0.0) { return double.PositiveInfinity; }

							return double.NegativeInfinity;
						}

						return numerator / denominator;
					}
                }


		
				public partial struct DriftTerm
				{
					/// <summary>
					/// The first six fields hold per-degree-of-freedom terms; the next nine hold
					/// the coupled pairs filled by the constructor.
					/// </summary>
					private double surge2;
					private double sway2;
					private double heave2;
					private double roll2;
					private double pitch2;
					private double yaw2;
					private double surgePitch;
					private double surgeYaw;
					private double pitchYaw;
					private double swayRoll;
					private double swayYaw;
					private double rollYaw;
					private double heaveRoll;
					private double heavePitch;
					private double rollPitch;

					/// <summary>
					/// Squares each of the six RAOs, then builds nine pair terms from two RAOs and
					/// their phases. The pairs are surge/sway/roll with yaw, surge/heave/roll with
					/// pitch, sway/heave with roll, and pitch with yaw. The ': this()' zeroes all
					/// fields before the property setters run.
					/// </summary>
					public DriftTerm(MotionResponse response) : this()
					{
						Surge2 = Square(response.SurgeRAO);
						Sway2 = Square(response.SwayRAO);
						Heave2 = Square(response.HeaveRAO);
						Roll2 = Square(response.RollRAO);
						Pitch2 = Square(response.PitchRAO);
						Yaw2 = Square(response.YawRAO);

						SurgePitch = CosineTerm(response.SurgeRAO, response.SurgePhase, response.PitchRAO, response.PitchPhase);
						SurgeYaw = CosineTerm(response.SurgeRAO, response.SurgePhase, response.YawRAO, response.YawPhase);
						PitchYaw = CosineTerm(response.PitchRAO, response.PitchPhase, response.YawRAO, response.YawPhase);

						SwayRoll = CosineTerm(response.SwayRAO, response.SwayPhase, response.RollRAO, response.RollPhase);
						SwayYaw = CosineTerm(response.SwayRAO, response.SwayPhase, response.YawRAO, response.YawPhase);
						RollYaw = CosineTerm(response.RollRAO, response.RollPhase, response.YawRAO, response.YawPhase);

						HeaveRoll = CosineTerm(response.HeaveRAO, response.HeavePhase, response.RollRAO, response.RollPhase);
						HeavePitch = CosineTerm(response.HeaveRAO, response.HeavePhase, response.PitchRAO, response.PitchPhase);

						RollPitch = CosineTerm(response.RollRAO, response.RollPhase, response.PitchRAO, response.PitchPhase);
					}
				}
		}
}
