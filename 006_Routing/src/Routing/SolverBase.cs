/*
 * Shared driver for the root solvers. A caller gives a range, optionally widened by ExpandBracket,
 * and the subclass's DoSolve or DoSolveWithGuess searches it; the result is stored in XValue. The
 * target variants temporarily replace F with F minus the target, so a zero of the shifted function
 * is a point where F equals the target. The Safely variants turn exceptions off and, if the search
 * gives NaN, extrapolate a crossing from points near each end of the range. F, OldF, the bounds
 * and the result are instance fields, so calls on one instance must not overlap.
 */
using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing
{
	internal abstract class SolverBase
	{
		public const string InvalidRangeMessage = "Range is illegal or no roots can exist inside range";
		public const string NoConvergenceMessage = "Could not reach required accuracy within specified number of iterations";
		public const string NoRootsFoundMessage = "No roots found within range";
		public const string NotBracketedMessage = "Root is not bracketed";
		public const string OtherErrorMessage = "Other error occurred";
		private const int DefaultMaxNumberIterations = 30;
		private const double DefaultAccuracy = 0.0001;
		private int _maxNumberIterations;
		private double _xGuess;
		private double _xMin;
		private double _xMax;
		private Transform _function;
		/// <summary>
		/// Holds the caller's function while F is replaced by a shifted one; it is set back to null
		/// when that call finishes.
		/// </summary>
		private Transform _oldFunction;
		private double _accuracy;
		private bool _allowExceptionThrown;
		protected abstract double DoSolve();
		protected abstract double DoSolveWithGuess();
		/// <summary>
		/// Fraction of the current width by which ExpandBracket moves one bound outward when Solve
		/// or SolveWithGuess is called with expand true.
		/// </summary>
		private double _expansionFactor = 0.6;
		/// <summary>
		/// Stays NaN until a solve stores its result.
		/// </summary>
		private double _xValue = double.NaN;
		private double _yValue = double.NaN;

		/// <summary>
		/// AllowExceptionThrown starts true, so failures throw until a caller or a Safely method
		/// turns it off.
		/// </summary>
		protected SolverBase(Transform function, int maxNumberIterations = 30, double accuracy = 0.0001)
		{
			AllowExceptionThrown = true;
			F = function;
			MaxNumberIterations = maxNumberIterations;
			Accuracy = accuracy;
		}

		protected static double Epsilon
		{
			get { return 9.99200722162641e-16; }
		}

		protected int MaxNumberIterations
		{
			get { return _maxNumberIterations; }
			set { _maxNumberIterations = value; }
		}

		protected double XGuess
		{
			get { return _xGuess; }
			set { _xGuess = value; }
		}

		protected double XMin
		{
			get { return _xMin; }
			set { _xMin = value; }
		}

		protected double XMax
		{
			get { return _xMax; }
			set { _xMax = value; }
		}

		protected Transform F
		{
			get { return _function; }
			set { _function = value; }
		}

		/// <summary>
		/// Reads the same field as F, so during a target solve it returns the shifted function.
		/// </summary>
		protected Transform Function
		{
			get { return _function; }
		}

		protected Transform OldF
		{
			get { return _oldFunction; }
			set { _oldFunction = value; }
		}

		public double ExpansionFactor
		{
			get { return _expansionFactor; }
			set
			{
				// A zero factor would leave the bounds in place, and a negative one would pull
				// them inward.
				if (value <= 0.0)
				{
					throw new ArgumentOutOfRangeException(ResourceStrings.GetString(112958));
				}
				_expansionFactor = value;
			}
		}

		/// <summary>
		/// This write-only setter checks its value, but MaxNumberIterations and the constructor
		/// accept any value.
		/// </summary>
		public int IterationLimit
		{
			set
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException(ResourceStrings.GetString(112958));
				}
				MaxNumberIterations = value;
			}
		}

		public double Accuracy
		{
			get { return _accuracy; }
			set { _accuracy = value; }
		}

		public bool AllowExceptionThrown
		{
			get { return _allowExceptionThrown; }
			set { _allowExceptionThrown = value; }
		}

		public double XValue
		{
			get { return _xValue; }
			protected set { _xValue = value; }
		}

		public double YValue
		{
			get { return _yValue; }
			protected set { _yValue = value; }
		}

		/// <summary>
		/// Moves the bound with the smaller |F| outward by factor times the width until F changes
		/// sign across the range. For example, lower=0, upper=1 and factor 0.6 moves lower to -0.6.
		/// The new bounds reach the caller through ref. It throws after MaxNumberIterations + 1
		/// widenings, whatever AllowExceptionThrown says.
		/// </summary>
		public bool ExpandBracket(ref double lower, ref double upper, double factor)
		{
			int iteration = 0;
			if (lower >= upper)
			{
				throw new RootSolverException(LogLevel.Debug,
					ResourceStrings.GetString(404686), 0, new Interval2(lower, upper), 0.0);
			}
			double fLower = F(lower);
			double fUpper = F(upper);
			do
			{
				// Sign counts zero as negative, so a bound where F is exactly zero brackets only
				// against a positive value.
				if (Math.Abs(Sign(fLower) - Sign(fUpper)) > double.Epsilon)
				{
					return true;
				}

				if (Math.Abs(fLower) < Math.Abs(fUpper))
				{
					fLower = F(lower = lower + factor*(lower - upper));
				}
				else
				{
					fUpper = F(upper = upper + factor*(upper - lower));
				}
			}
			while (iteration++ < MaxNumberIterations);
			// The Interval2 here holds the two F values, not x bounds.
			throw new RootSolverException(LogLevel.Warning, ResourceStrings.GetString(404976), 
				iteration, new Interval2(fLower, fUpper), 0.0);
		}

		/// <summary>
		/// With expand true, the search runs over the widened bounds; a failed expansion throws
		/// before any search.
		/// </summary>
		public double Solve(double xMin, double xMax, bool expand)
		{
			if (expand)
			{
				ExpandBracket(ref xMin, ref xMax, ExpansionFactor);
			}
			XMin = xMin;
			XMax = xMax;
			XValue = DoSolve();
			return XValue;
		}

		public double SolveWithGuess(double xGuess, double xMin, double xMax, bool expand)
		{
			if (expand)
			{
				ExpandBracket(ref xMin, ref xMax, ExpansionFactor);
			}
			XGuess = xGuess;
			XMin = xMin;
			XMax = xMax;
			// DoSolveWithGuess is the subclass's search seeded from XGuess (BrentSolverWithValues,
			// which every caller uses); solvers without such a search return the guess itself.
			XValue = DoSolveWithGuess();
			return XValue;
		}

		public double SolveForTarget(double xMin, double xMax, double target, bool expand)
		{
			// For example, with F(x)=x*x and target 5, the search looks for x with x*x = 5.
			OldF = F;
			F = UnivariateFunctions.Subtract(OldF, UnivariateFunctions.Constant(target));
			try
			{
				XValue = Solve(xMin, xMax, expand);
			}
			finally
			{
				// F is restored whether Solve returns or throws.
				F = OldF;
				// F is restored whether the solve returns or throws.
				OldF = null;
			}
			if (!double.IsNaN(XValue))
			{
				// Adds target to YValue to undo the subtraction applied to F.
				YValue += target;
			}
			return XValue;
		}

		public double SolveWithGuessForTarget(double xGuess, double xMin, double xMax, double target, bool expand)
		{
			// Same shift and restore as SolveForTarget, around the guess-seeded search.
			OldF = F;
			F = UnivariateFunctions.Subtract(OldF, UnivariateFunctions.Constant(target));
			try
			{
				XValue = SolveWithGuess(xGuess, xMin, xMax, expand);
			}
			finally
			{
				F = OldF;
				OldF = null;
			}
			if (!double.IsNaN(XValue))
			{
				YValue += target;
			}
			return XValue;
		}

		/// <summary>
		/// The solver's own failures never throw here, because AllowExceptionThrown is set to false
		/// and stays false for later calls on this instance. On NaN, it extrapolates a crossing
		/// from the first and last hundredth of the range.
		/// </summary>
		public double SolveSafely(double xMin, double xMax, double target)
		{
			OldF = F;
			F = UnivariateFunctions.Subtract(OldF, UnivariateFunctions.Constant(target));
			AllowExceptionThrown = false;
			XValue = Solve(xMin, xMax, false);
			if (double.IsNaN(XValue))
			{
                // For example, [0, 10] gives a step of 0.1.
                double lostep = Math.Abs(xMax - xMin) / 100; // X-Size of the Scan-Step, using 100 as a default initially
                double? NewXMin = null;
                // Check F(XMin)
                double f1 = F(xMin);
                double f2 = F(xMin + lostep);
                // xMin becomes the candidate outright only when |F(xMin)| is within
                // double.Epsilon, the smallest positive double.
                if (Math.Abs(f1) > double.Epsilon)
                {
                    // Together the clauses accept any pair with f2 non-zero and different from f1,
                    // which also keeps the divisor below non-zero.
                    if ((f1 > 0 && f2 > 0 && f2 > f1) || (f1 < 0 && f2 < 0 && f1 > f2)                 // same sign, continously descending or ascending
                        || (f1 > 0 && f2 > 0 && f1 > f2) || (f1 < 0 && f2 < 0 && f2 > f1)
                        || (f1 < 0 && f2 > 0) || (f1 > 0 && f2 < 0)
                        )
                    {
                        // Zero of the line through (xMin, f1) and (xMin + lostep, f2). For
                        // example, f1=-2, f2=-1 and lostep=0.1 give xMin + 0.2.
                        NewXMin = xMin - (f1 * lostep / (f2 - f1));  // equation from Interpolation with Unevenly Spaced Base Points
                    }
                }
                else NewXMin = xMin;
                // Check F(XMax)
                double? NewXMax = null;
                f1 = F(xMax - lostep);
                f2 = F(xMax);
                if (Math.Abs(f1) > double.Epsilon)
                {
                    if ((f1 > 0 && f2 > 0 && f1 > f2) || (f1 < 0 && f2 < 0 && f2 > f1)                 // same sign, continously descending or ascending
                        || (f1 > 0 && f2 > 0 && f2 > f1) || (f1 < 0 && f2 < 0 && f1 > f2)
                        || (f1 < 0 && f2 > 0) || (f1 > 0 && f2 < 0)
                        )
                    {
                        // Same line-crossing estimate at the upper end. For example, f1=3, f2=1
                        // and lostep=0.1 give xMax + 0.05.
                        NewXMax = xMax + (f2 * lostep / (f1 - f2));  // equation from Interpolation with Unevenly Spaced Base Points
                    }
                }
                else NewXMax = xMax;
                // If neither end gives an estimate, a RootSolverException is thrown even though
                // exceptions were turned off.
                if (NewXMin.HasValue && NewXMax.HasValue)
                {
                    // Choose the closest to one of the extremes
                    double deltaxmin = Math.Abs(xMin - NewXMin.Value);
                    double deltaxmax = Math.Abs(NewXMax.Value - xMax);
                    // Ties go to the lower-end estimate. Either estimate is extrapolated, so it
                    // may fall outside [xMin, xMax].
                    XValue = deltaxmin <= deltaxmax ? NewXMin.Value : NewXMax.Value;
                }
                else if (NewXMin.HasValue)
                    XValue = NewXMin.Value;
                else if (NewXMax.HasValue)
                    XValue = NewXMax.Value;
                else
                    throw new RootSolverException(
                        LogLevel.Warning,
                        ResourceStrings.GetString(404976), 0, new Interval2(), 0.0);
            }
            F = OldF;
			OldF = null;
			if (!double.IsNaN(XValue))
			{
				YValue += target;
			}
			return XValue;
		}

		/// <summary>
		/// Guess-seeded version of SolveSafely, with the same fallback from both ends of the range
		/// when the search gives NaN.
		/// </summary>
		public double SolveWithGuessSafely(double xGuess, double xMin, double xMax, double target)
		{
			OldF = F;
			F = UnivariateFunctions.Subtract(OldF, UnivariateFunctions.Constant(target));
			AllowExceptionThrown = false;
            XValue = SolveWithGuess(xGuess, xMin, xMax, false);
            if (double.IsNaN(XValue))
            {
                double lostep = Math.Abs(xMax - xMin) / 100; // X-Size of the Scan-Step, using 100 as a default initially
                double? NewXMin = null;
                // Check F(XMin)
                double f1 = F(xMin);
                double f2 = F(xMin + lostep);
                if (Math.Abs(f1) > double.Epsilon)
                {
                    if ((f1 > 0 && f2 > 0 && f2 > f1) || (f1 < 0 && f2 < 0 && f1 > f2)                 // same sign, continously descending or ascending
                        || (f1 > 0 && f2 > 0 && f1 > f2) || (f1 < 0 && f2 < 0 && f2 > f1)
                        || (f1 < 0 && f2 > 0) || (f1 > 0 && f2 < 0)
                        )
                    {
                        NewXMin = xMin - (f1 * lostep / (f2 - f1));  // equation from Interpolation with Unevenly Spaced Base Points
                    }
                }
                else NewXMin = xMin;
                // Check F(XMax)
                double? NewXMax = null;
                f1 = F(xMax - lostep);
                f2 = F(xMax);
                if (Math.Abs(f1) > double.Epsilon)
                {
                    if ((f1 > 0 && f2 > 0 && f1 > f2) || (f1 < 0 && f2 < 0 && f2 > f1)                 // same sign, continously descending or ascending
                        || (f1 > 0 && f2 > 0 && f2 > f1) || (f1 < 0 && f2 < 0 && f1 > f2)
                        || (f1 < 0 && f2 > 0) || (f1 > 0 && f2 < 0)
                        )
                    {
                        NewXMax = xMax + (f2 * lostep / (f1 - f2));  // equation from Interpolation with Unevenly Spaced Base Points
                    }
                }
                else NewXMax = xMax;
                if (NewXMin.HasValue && NewXMax.HasValue)
                {
                    // Choose the closest to one of the extremes
                    double deltaxmin = Math.Abs(xMin - NewXMin.Value);
                    double deltaxmax = Math.Abs(NewXMax.Value - xMax);
                    XValue = deltaxmin <= deltaxmax ? NewXMin.Value : NewXMax.Value;
                }
                else if (NewXMin.HasValue)
                    XValue = NewXMin.Value;
                else if (NewXMax.HasValue)
                    XValue = NewXMax.Value;
                else
                    throw new RootSolverException(LogLevel.Warning,
                        ResourceStrings.GetString(404976), 0, new Interval2(), 0.0);
            }
            F = OldF;
			OldF = null;
			if (!double.IsNaN(XValue))
			{
				YValue += target;
			}
			return XValue;
		}

		protected static void Swap(ref double first, ref double second)
		{
			double temp = first;
			first = second;
			second = temp;
		}

		/// <summary>
		/// Returns |value| with the sign of sign, treating a zero sign as positive. A zero value
		/// with a negative sign gives -0.0, which still equals 0.0 in comparisons.
		/// </summary>
		protected static double CopySign(double value, double sign)
		{
			if (sign < 0.0)
			{
				return value >= 0.0 ? -value : value;
			}
			return value < 0.0 ? -value : value;
		}

		/// <summary>
		/// Zero and NaN both map to -1, so this never returns 0.
		/// </summary>
		internal static double Sign(double value)
		{
			return value > 0.0 ? 1.0 : -1.0;
		}
	}
}
