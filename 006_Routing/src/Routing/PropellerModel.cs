/*
 * Models an open-water propeller by giving thrust and torque coefficients for a pitch-diameter
 * ratio and an advance ratio. The coefficients come from one of three sources: a regular grid
 * built by BuildTable, the sorted measured points in PropCurve, or thrustPolynomial with the blade
 * count and area ratio. Offsets derived from LCH, TM, RNCO and KP by UpdateCorrections are then
 * added. Solvers built on these getters find the advance ratio that meets a target torque, thrust,
 * loading or power; a Brent solver chooses the best design in FindBestDesign and a control lever
 * setting in SolveOperatingPoint. The Brent callbacks take a single argument, so their other
 * inputs travel through the private solve* and current* fields, which must be set before each
 * solve.
 */
using LORVETRO.Propulsion;
using LORVETRO.NorreDor.RootSolver;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace Routing
{
    internal class PropellerModel
    {
        internal enum ControlMode
        {
            First = 0,
            Second = 1,
            Third = 2,
            Fourth = 3
        }
        /// <summary>
        /// Orders curve points by pitch-diameter ratio, then by advance ratio. AddCurvePoint relies
        /// on this to keep PropCurve grouped by ratio in ascending order.
        /// </summary>
        private class PointComparer : IComparer<OperatingPoint3>
        {
            public int Compare(OperatingPoint3 x, OperatingPoint3 y)
            {
                if (x != null)
                {
                    if (y != null)
                    {
                        double PDR = x.PitchDiameterRatio;
                        int comparison = PDR.CompareTo(y.PitchDiameterRatio);
                        if (comparison == 0)
                        {
                            PDR = x.AdvanceRatio;
                            return PDR.CompareTo(y.AdvanceRatio);
                        }
                        return comparison;
                    }
                }
                // Reached when either argument is null. The message string passed depends on which
                // of the two is null.
                throw new ArgumentNullException((x == null) ? ResourceStrings.GetString(102175) : ResourceStrings.GetString(42991));
            }
        }
        /// <summary>
        /// One point of a drag curve: a diameter-pitch ratio and the coefficient at it.
        /// ComputeDragThrust expects these points in ascending DPR order.
        /// </summary>
        internal class DragPoint
        {
            private double dpr;
            private double ct;
            public double DPR
            {
                get
                {
                    return dpr;
                }
                set
                {
                    dpr = value;
                }
            }
            public double CT
            {
                get
                {
                    return ct;
                }
                set
                {
                    ct = value;
                }
            }
            public DragPoint(double diameterPitchRatio, double dragCoefficient)
            {
                DPR = diameterPitchRatio;
                CT = dragCoefficient;
            }
        }
        /// <summary>
        /// Pairs an ADE value with an array of drag points.
        /// </summary>
        internal class DragData
        {
            private double ade;
            private DragPoint[] propellerDragList;
            public double ADE
            {
                get
                {
                    return ade;
                }
                set
                {
                    ade = value;
                }
            }
            public DragPoint[] PropellerDragList
            {
                get
                {
                    return propellerDragList;
                }
                set
                {
                    propellerDragList = value;
                }
            }
            public DragData(double ade, DragPoint[] dragList)
            {
                ADE = ade;
                PropellerDragList = dragList;
            }
        }
        /// <summary>
        /// Snapshot of the four values ComputeFoulingPower reads. Va holds speed, DN density,
        /// DKqFouling the allowance and ComCurve the lever table, so SolveOperatingPoint can save
        /// and restore that shared state around its own solve.
        /// </summary>
        internal class OperatingPoint
        {
            private double va;
            private double dn;
            private double dKqFouling;
            private PropulsionTable comCurve;
            public double Va
            {
                get
                {
                    return va;
                }
                set
                {
                    va = value;
                }
            }
            public double DN
            {
                get
                {
                    return dn;
                }
                set
                {
                    dn = value;
                }
            }
            public double DKqFouling
            {
                get
                {
                    return dKqFouling;
                }
                set
                {
                    dKqFouling = value;
                }
            }
            public PropulsionTable ComCurve
            {
                get
                {
                    return comCurve;
                }
                set
                {
                    comCurve = value;
                }
            }
        }
        /// <summary>
        /// Equals the initial value of kp.
        /// </summary>
        private const double DefaultKp = 3e-05;
        private double lch;
        private double tm;
        /// <summary>
        /// Grid of coefficients at evenly spaced ratios. The table lookups build it on first use
        /// when it is null.
        /// </summary>
        private PropellerSweep tabPropCurve;
        /// <summary>
        /// Set true by the first AddCurvePoint and back to false by Configure. While true, the
        /// getters read PropCurve instead of the polynomial.
        /// </summary>
        private bool tableform;
        /// <summary>
        /// Offsets added to every thrust and torque coefficient. They stay zero until
        /// UpdateCorrections runs.
        /// </summary>
        private double thrustCorrection;
        private double torqueCorrection;
        private List<OperatingPoint3> propCurve;
        /// <summary>
        /// Inputs for ComputeFoulingPower, which the Brent solver calls with only a lever value;
        /// SetFoulingState fills these fields.
        /// </summary>
        private double currentAllowance;
        private double currentSpeed;
        private double currentDensity;
        private PropulsionTable currentTable;
        /// <summary>
        /// Inputs for ComputeThrustForAdvance, which FindBestDesign sets before each solve because
        /// the solver passes only the advance ratio.
        /// </summary>
        private double solveDiameter;
        private double solveDiameterFourth;
        private double solveSpeed;
        private double solveBladeAreaRatio;
        private double solvePitchRatio;
        private int solveBlades;
        /// <summary>
        /// Fixed at construction. When true, both coefficient getters use the grid in TabPropCurve
        /// ahead of any other source.
        /// </summary>
        private readonly bool useInterpolationTable;
        private int numberOfBlades;
        private double diameter;
        private double pitch;
        private double expandedBladeAreaRatio;
        private readonly double gravity = ResistanceModel.Gravity;
        private readonly double waterDensity = PropulsionCalculator.SeawaterDensity;
        private string propellerType = DefaultPropellerType;
        /// <summary>
        /// Configure also restores this value whenever RNCO has been set to zero.
        /// </summary>
        private double rnco = 2000000.0;
        private double kp = 3e-05;
        private readonly ThrustPolynomial thrustPolynomial = new ThrustPolynomial();
        /// <summary>
        /// Seven points in ascending DPR order. The coefficient rises from 0.05 at a ratio of 0 to
        /// 0.162 at 1.5.
        /// </summary>
        private static readonly DragPoint[] dragCurve = new DragPoint[]
        {
            new DragPoint(0.0, 0.05),
            new DragPoint(0.25, 0.05),
            new DragPoint(0.5, 0.051),
            new DragPoint(0.75, 0.058),
            new DragPoint(1.0, 0.075),
            new DragPoint(1.25, 0.107),
            new DragPoint(1.5, 0.162)
        };
        public static readonly string DefaultPropellerType = ResourceStrings.GetString(391381);
        public static readonly string SecondaryLabel = ResourceStrings.GetString(391436);
        public PropellerModel()
        {
        }
        /// <summary>
        /// Choosing true makes GetThrustCoefficient and GetTorqueCoefficient interpolate in the
        /// grid, which is built lazily on the first lookup.
        /// </summary>
        public PropellerModel(bool useTable)
        {
            useInterpolationTable = useTable;
        }
        public string PropellerType
        {
            get
            {
                return propellerType;
            }
            set
            {
                propellerType = value;
            }
        }
        public double LCH
        {
            get
            {
                return lch;
            }
            set
            {
                lch = value;
            }
        }
        public double TM
        {
            get
            {
                return tm;
            }
            set
            {
                tm = value;
            }
        }
        public double RNCO
        {
            get
            {
                return rnco;
            }
            set
            {
                rnco = value;
            }
        }
        public double KP
        {
            get
            {
                return kp;
            }
            set
            {
                kp = value;
            }
        }
        public PropellerSweep TabPropCurve
        {
            get
            {
                return tabPropCurve;
            }
            set
            {
                tabPropCurve = value;
            }
        }
        public bool Tableform
        {
            get
            {
                return tableform;
            }
            set
            {
                tableform = value;
            }
        }
        public List<OperatingPoint3> PropCurve
        {
            get
            {
                return propCurve;
            }
            set
            {
                propCurve = value;
            }
        }
        public int NumberOfBlades
        {
            get
            {
                return numberOfBlades;
            }
            set
            {
                numberOfBlades = value;
            }
        }
        public double Diameter
        {
            get
            {
                return diameter;
            }
            set
            {
                diameter = value;
            }
        }
        public double Pitch
        {
            get
            {
                return pitch;
            }
            set
            {
                pitch = value;
            }
        }
        public double ExpandedBladeAreaRatio
        {
            get
            {
                return expandedBladeAreaRatio;
            }
            set
            {
                expandedBladeAreaRatio = value;
            }
        }
        /// <summary>
        /// Setting null stores 0 through GetValueOrDefault. Neither this setter nor the RNCO setter
        /// recalculates the corrections.
        /// </summary>
        public double? RNCO_Nullable
        {
            get
            {
                return RNCO;
            }
            set
            {
                RNCO = value.GetValueOrDefault();
            }
        }
        /// <summary>
        /// Searches blade counts and pitch ratios for the highest efficiency at the required thrust
        /// and speed, then writes the winner to the trace output. Each pair solves for the advance
        /// ratio at which the polynomial thrust equals propellerThrust. Only the solve* fields
        /// change; Diameter, Pitch and the other properties of the model keep their values. A zero
        /// or negative blade count, area ratio or pitch means "search for it".
        /// </summary>
        public void FindBestDesign(int numberOfPropellerBlades, double propellerBladeAreaRatio, double propellerPitch, double propellerDiameter, double propellerDepth, double propellerThrust, double boatSpeed, string propellerType)
        {
            List<int> bladeCounts = new List<int>();
            List<double> pitchRatios = new List<double>();
            double bestBladeAreaRatio = 0.0;
            double bestPitch = 0.0;
            double bestEfficiency = double.MinValue;
            double bestAdvanceRatio = 0.0;
            int bestBladeCount = 0;
            // Depth, speed and thrust must be positive. Depth feeds the pressure term of the area
            // estimate, and speed and thrust are used as divisor and solver target.
            if (propellerDepth <= 0.0 || boatSpeed <= 0.0 || propellerThrust <= 0.0)
            {
                throw new PropulsionModuleException(ResourceStrings.GetString(388589));
            }
            // A zero diameter defaults to 70 % of the depth, so a depth of 5 m gives 3.5 m.
            if (propellerDiameter == 0.0)
            {
                propellerDiameter = propellerDepth * 0.7;
            }
            // A given count is tried alone; otherwise every count from 2 to 7 is tried.
            if (numberOfPropellerBlades > 0)
            {
                bladeCounts.Add(numberOfPropellerBlades);
            }
            else
            {
                bladeCounts = new List<int>
                {
                    2,
                    3,
                    4,
                    5,
                    6,
                    7
                };
            }
            // A given pitch becomes a single ratio: pitch 2.8 on a 3.5 m diameter gives 0.8.
            if (propellerPitch > 0.0)
            {
                pitchRatios.Add(propellerPitch / propellerDiameter);
            }
            else
            {
                // Steps from 0.4 to 1.40 by 0.05, giving 21 ratios. The bound sits just above 1.40
                // so that the last value is still included after rounding in the repeated
                // additions.
                double candidateRatio = 0.4;
                while (candidateRatio <= 1.4049999999999998)
                {
                    pitchRatios.Add(candidateRatio);
                    candidateRatio += 0.05;
                }
            }
            foreach (int bladeCount in bladeCounts)
            {
                double bladeAreaRatio;
                if (propellerBladeAreaRatio > 0.0)
                {
                    bladeAreaRatio = propellerBladeAreaRatio;
                }
                else
                {
                    // Margin added to the estimate by hull type: 0.2 for HullTypeOne and
                    // HullTypeTwo, 0.1 for HullTypeThree and 0 for any other string.
                    double typeMargin = 0.0;
                    if (propellerType == ResistanceModel.HullTypeOne)
                    {
                        typeMargin = 0.2;
                    }
                    if (propellerType == ResistanceModel.HullTypeTwo)
                    {
                        typeMargin = 0.2;
                    }
                    if (propellerType == ResistanceModel.HullTypeThree)
                    {
                        typeMargin = 0.1;
                    }
                    // Blade area ratio estimate used when none is given. For 4 blades, thrust
                    // 100000 N, depth 5 m and diameter 3.5 m: 2.5 * 100000 / ((100000 + 9.81 *
                    // 1025.88 * 3.25 - 1700) * 12.25) ≈ 0.156, plus the type margin.
                    bladeAreaRatio = (1.3 + 0.3 * (double)bladeCount) * propellerThrust / ((100000.0 + gravity * waterDensity * (propellerDepth - propellerDiameter / 2.0) - 1700.0) * propellerDiameter * propellerDiameter) + typeMargin;
                }
                foreach (double pitchRatio in pitchRatios)
                {
                    double tolerance = 0.01;
                    double minAdvanceRatio = 0.01;
                    double initialAdvanceRatio = 0.7;
                    double maxAdvanceRatio = 2.0;
                    // These fields must hold this combination before the solver calls
                    // ComputeThrustForAdvance.
                    solveDiameter = propellerDiameter;
                    solveDiameterFourth = propellerDiameter * propellerDiameter * propellerDiameter * propellerDiameter;
                    solveSpeed = boatSpeed;
                    solveBlades = bladeCount;
                    solveBladeAreaRatio = bladeAreaRatio;
                    solvePitchRatio = pitchRatio;
                    // Brent search for the advance ratio: up to 500 iterations, tolerance 0.01,
                    // starting at 0.7 within 0.01 to 2.0. A solver failure becomes a
                    // PropulsionModuleException.
                    BrentSolverWithValues solver = new BrentSolverWithValues(new Transform(ComputeThrustForAdvance), 500, tolerance);
                    double advanceRatio;
                    try
                    {
                        advanceRatio = solver.SolveWithGuessForTarget(initialAdvanceRatio, minAdvanceRatio, maxAdvanceRatio, propellerThrust, false);
                    }
                    catch (RootSolverException)
                    {
                        throw new PropulsionModuleException(ResourceStrings.GetString(388739));
                    }
                    // The coefficients come from the polynomial at the loop's blade count and area
                    // ratio, not from the model's NumberOfBlades and ExpandedBladeAreaRatio.
                    double thrustCoefficient = thrustPolynomial.EvaluateThrust(bladeCount, bladeAreaRatio, pitchRatio, advanceRatio);
                    double torqueCoefficient = thrustPolynomial.EvaluateSecondary(bladeCount, bladeAreaRatio, pitchRatio, advanceRatio);
                    double efficiency = ComputeEfficiency(pitchRatio, advanceRatio, torqueCoefficient, thrustCoefficient, 0.0);
                    // Because bestEfficiency starts at double.MinValue, the first candidate always
                    // wins. The strict comparison then keeps the earliest combination on a tie.
                    if (efficiency > bestEfficiency)
                    {
                        bestBladeCount = bladeCount;
                        bestBladeAreaRatio = bladeAreaRatio;
                        bestPitch = pitchRatio * propellerDiameter;
                        bestEfficiency = efficiency;
                        bestAdvanceRatio = advanceRatio;
                    }
                }
            }
            // The traced speed is boatSpeed / J / D * 60; with 6 m/s, J = 0.6 and D = 4 m that
            // gives 150.
            Trace.WriteLine(string.Format(ResourceStrings.GetString(388913), boatSpeed, propellerThrust, bestBladeCount, bestPitch / propellerDiameter) + string.Format(ResourceStrings.GetString(389053), bestBladeAreaRatio, bestAdvanceRatio, boatSpeed / bestAdvanceRatio / propellerDiameter * 60.0, bestEfficiency));
        }
        /// <summary>
        /// Thrust in force units for a trial advance ratio: rps = V / (J * D), then T = KT * rho *
        /// rps^2 * D^4. With V = 5, J = 0.5 and D = 4, rps = 2.5. The cached fourth power of the
        /// diameter avoids recomputing it on every call.
        /// </summary>
        private double ComputeThrustForAdvance(double advanceRatio)
        {
            double rps = solveSpeed / advanceRatio / solveDiameter;
            return thrustPolynomial.EvaluateThrust(solveBlades, solveBladeAreaRatio, solvePitchRatio, advanceRatio) * waterDensity * rps * rps * solveDiameterFourth;
        }
        /// <summary>
        /// Sets the geometry, returns the model to polynomial mode and recalculates the
        /// corrections. Any previously added curve points are left in PropCurve, but the next
        /// AddCurvePoint replaces them.
        /// </summary>
        public void Configure(int nPropellerBlades, double propellerBladeAreaRatio, double propellerP, double propellerDiameter)
        {
            NumberOfBlades = nPropellerBlades;
            ExpandedBladeAreaRatio = propellerBladeAreaRatio;
            Pitch = propellerP;
            Diameter = propellerDiameter;
            Tableform = false;
            // A zero LCH or TM counts as unset and is derived from the geometry. For EAR 0.6, D =
            // 4 and Z = 4, LCH = 2.073 * 0.6 * 4 / 4 ≈ 1.244 and TM = (0.0185 - 0.005) * 4 =
            // 0.054. A zero blade count divides by zero here.
            if (LCH == 0.0)
            {
                LCH = 2.073 * propellerBladeAreaRatio * propellerDiameter / (double)nPropellerBlades;
            }
            if (TM == 0.0)
            {
                TM = (0.0185 - 0.00125 * (double)nPropellerBlades) * propellerDiameter;
            }
            if (RNCO == 0.0)
            {
                RNCO = 2000000.0;
            }
            // Must run after LCH, TM and RNCO are filled, since the corrections divide by LCH and
            // take the logarithm of LCH / KP.
            UpdateCorrections();
        }
        /// <summary>
        /// Adds one measured point. If the model is not already in table form, it first starts a
        /// new empty list, so any earlier points are discarded.
        /// </summary>
        public void AddCurvePoint(double pDR, double j, double kT, double kQ)
        {
            if (!Tableform)
            {
                PropCurve = new List<OperatingPoint3>();
                Tableform = true;
            }
            PropCurve.Add(new OperatingPoint3
            {
                PitchDiameterRatio = pDR,
                AdvanceRatio = j,
                ThrustCoefficient = kT,
                TorqueCoefficient = kQ
            });
            // The whole list is sorted again on every add, keeping it ordered by pitch ratio and
            // then advance ratio.
            PropCurve.Sort(new PointComparer());
        }
        /// <summary>
        /// SetRnco, SetLch and SetTm each store the value and recalculate the corrections.
        /// Assigning the properties directly skips the recalculation, and KP has no such setter.
        /// </summary>
        public void SetRnco(double RNCO_New)
        {
            RNCO = RNCO_New;
            UpdateCorrections();
        }
        public void SetLch(double correlationAllowance_new)
        {
            LCH = correlationAllowance_new;
            UpdateCorrections();
        }
        public void SetTm(double TMNEW)
        {
            TM = TMNEW;
            UpdateCorrections();
        }
        /// <summary>
        /// Picks a source in a fixed order: the grid when the model was built with useTable,
        /// measured points when in table form, otherwise the polynomial. It then adds
        /// thrustCorrection and the pitch term of immersionDepth.
        /// </summary>
        public double GetThrustCoefficient(double propellerPDR, double advanceRatio, double immersionDepth)
        {
            double result;
            if (useInterpolationTable)
            {
                result = InterpolateTableKt(propellerPDR, advanceRatio);
            }
            else if (Tableform)
            {
                InterpolateCurve(propellerPDR, advanceRatio, out result, out double _);
            }
            else
            {
                result = thrustPolynomial.EvaluateThrust(NumberOfBlades, ExpandedBladeAreaRatio, propellerPDR, advanceRatio);
            }
            // GetPitchTerm scales immersionDepth by -1.2 * Pitch / Diameter before the sum.
            result += thrustCorrection + GetPitchTerm(immersionDepth);
            return result;
        }
        /// <summary>
        /// Uses the same source order as GetThrustCoefficient and adds torqueCorrection.
        /// immersionDepth is added as it stands, with no scaling.
        /// </summary>
        public double GetTorqueCoefficient(double propellerPDR, double advanceRatio, double immersionDepth)
        {
            double result;
            if (useInterpolationTable)
            {
                result = InterpolateTableKq(propellerPDR, advanceRatio);
            }
            else if (Tableform)
            {
                InterpolateCurve(propellerPDR, advanceRatio, out double _, out result);
            }
            else
            {
                result = thrustPolynomial.EvaluateSecondary(NumberOfBlades, ExpandedBladeAreaRatio, propellerPDR, advanceRatio);
            }
            result += torqueCorrection + immersionDepth;
            return result;
        }
        /// <summary>
        /// KT / J^2. At J = 0 this divides by zero.
        /// </summary>
        public double GetThrustLoading(double propellerPDR, double advanceRatio, double immersionDepth)
        {
            return GetThrustCoefficient(propellerPDR, advanceRatio, immersionDepth) / (advanceRatio * advanceRatio);
        }
        /// <summary>
        /// Uses the speed reduced by the wake fraction. With 6 m/s, wake 0.2, J = 0.6 and D = 4 m:
        /// 4.8 / 2.4 * 60 = 120.
        /// </summary>
        public double ComputeRpmFromSpeed(double boatSpeed, double advanceRatio, double wakeFraction)
        {
            return (boatSpeed - boatSpeed * wakeFraction) / (advanceRatio * Diameter) * 60.0;
        }
        /// <summary>
        /// Returns the advance ratio matching whichever target is non-zero, checked in the order
        /// torque, thrust, loading. Each branch starts from J = 0.4 and J = 0.5 and iterates until
        /// the relative error is at most 0.0001. It throws after 1000 passes, or when all three
        /// targets are zero.
        /// </summary>
        public double SolveAdvanceRatio(double propellerPDR, double targetTorque, double targetThrust, double targetLoading, double immersionDepth)
        {
            int maxIterations = 1000;
            double tolerance = 0.0001;
            double previousAdvanceRatio = 0.4;
            double advanceRatio = 0.5;
            double nextAdvanceRatio = 0.0;
            double torqueCoefficient = 0.0;
            double thrustCoefficient = 0.0;
            double loading = 0.0;
            int i;
            // Only the first non-zero target is used; the other targets are ignored.
            if (targetTorque != 0.0)
            {
                double previous = GetTorqueCoefficient(propellerPDR, previousAdvanceRatio, immersionDepth);
                // torqueCoefficient starts at zero, so the first check always sees a relative error
                // of 1 and the loop runs at least once.
                for (i = 0; i < maxIterations && Math.Abs((targetTorque - torqueCoefficient) / targetTorque) > tolerance; i++)
                {
                    torqueCoefficient = GetTorqueCoefficient(propellerPDR, advanceRatio, immersionDepth);
                    // Secant step: it draws a line through the last two (J, KQ) pairs and moves to
                    // where that line meets the target.
                    nextAdvanceRatio = advanceRatio - (torqueCoefficient - targetTorque) * (advanceRatio - previousAdvanceRatio) / (torqueCoefficient - previous);
                    previousAdvanceRatio = advanceRatio;
                    advanceRatio = nextAdvanceRatio;
                    previous = torqueCoefficient;
                }
                // Returns the last iterate, which is the same value the loop condition just
                // accepted.
                if (i < maxIterations)
                {
                    return nextAdvanceRatio;
                }
                throw new PropulsionModuleException(ResourceStrings.GetString(389156) + maxIterations + ResourceStrings.GetString(389440) + propellerPDR.ToString(ResourceStrings.GetString(73036)) + ResourceStrings.GetString(389475) + targetTorque.ToString(ResourceStrings.GetString(109805)));
            }
            // Works like the torque branch with KT in place of KQ. thrustCoefficient starts at
            // zero, so at least one pass is made.
            if (targetThrust != 0.0)
            {
                double previous = GetThrustCoefficient(propellerPDR, previousAdvanceRatio, immersionDepth);
                i = 0;
                while (i < maxIterations && Math.Abs((targetThrust - thrustCoefficient) / targetThrust) > tolerance)
                {
                    thrustCoefficient = GetThrustCoefficient(propellerPDR, advanceRatio, immersionDepth);
                    nextAdvanceRatio = advanceRatio - (thrustCoefficient - targetThrust) * (advanceRatio - previousAdvanceRatio) / (thrustCoefficient - previous);
                    previousAdvanceRatio = advanceRatio;
                    advanceRatio = nextAdvanceRatio;
                    previous = thrustCoefficient;
                    i++;
                }
                if (i < maxIterations)
                {
                    return nextAdvanceRatio;
                }
                throw new PropulsionModuleException(ResourceStrings.GetString(389484) + maxIterations + ResourceStrings.GetString(389440) + propellerPDR.ToString(ResourceStrings.GetString(73036)) + ResourceStrings.GetString(389768) + targetThrust.ToString(ResourceStrings.GetString(109805)));
            }
            // Instead of a straight line, this branch fits loading = a / J + b through the last
            // two points, which suits KT / J^2.
            if (targetLoading != 0.0)
            {
                double previousLoading = GetThrustLoading(propellerPDR, previousAdvanceRatio, immersionDepth);
                for (i = 0; i < maxIterations && Math.Abs((targetLoading - loading) / targetLoading) > tolerance; i++)
                {
                    loading = GetThrustLoading(propellerPDR, advanceRatio, immersionDepth);
                    // loadingSlope is a and loadingOffset is b. With (0.4, 2.0) and (0.5, 1.5): a
                    // = 0.5 * 0.4 / 0.2 = 1.0 and b = 2.0 - 2.5 = -0.5, so a target of 1.0 gives J
                    // = 1.0 / 1.5 ≈ 0.667.
                    double loadingSlope = (previousLoading - loading) * previousAdvanceRatio / (1.0 - previousAdvanceRatio / advanceRatio);
                    double loadingOffset = previousLoading - loadingSlope / previousAdvanceRatio;
                    nextAdvanceRatio = loadingSlope / (targetLoading - loadingOffset);
                    previousAdvanceRatio = advanceRatio;
                    advanceRatio = nextAdvanceRatio;
                    previousLoading = loading;
                }
                if (i < maxIterations)
                {
                    return nextAdvanceRatio;
                }
                throw new PropulsionModuleException(ResourceStrings.GetString(389777) + string.Format(ResourceStrings.GetString(390047), (object)maxIterations, (object)propellerPDR, (object)targetLoading));
            }
            throw new PropulsionModuleException(ResourceStrings.GetString(390148));
        }
        /// <summary>
        /// Bilinear interpolation over the measured points. It first finds the point ratios that
        /// bracket pitchDiameterRatio, then the advance ratios that bracket advanceRatio within
        /// each of those two ratios. Finally it interpolates in J at both ratios and then across
        /// the ratios. For points at ratios 0.8 and 1.0 with J values 0.4 and 0.5, a query of (0.9,
        /// 0.45) uses those four corners.
        /// </summary>
        internal void InterpolateCurve(double pitchDiameterRatio, double advanceRatio, out double thrustCoefficient, out double torqueCoefficient)
        {
            double lowerPitchRatio = -1E+10;
            double upperPitchRatio = 1E+10;
            double lowerAdvanceAtLowerPitch = -1E+10;
            double upperAdvanceAtLowerPitch = 1E+10;
            double lowerAdvanceAtUpperPitch = -1E+10;
            double upperAdvanceAtUpperPitch = 1E+10;
            double thrustLowerPitchLowerAdvance = -1.0;
            double thrustLowerPitchUpperAdvance = -1.0;
            double thrustUpperPitchLowerAdvance = -1.0;
            double thrustUpperPitchUpperAdvance = -1.0;
            double torqueLowerPitchLowerAdvance = -1.0;
            double torqueLowerPitchUpperAdvance = -1.0;
            double torqueUpperPitchLowerAdvance = -1.0;
            double torqueUpperPitchUpperAdvance = -1.0;
            // Finds lowerPitchRatio as the largest point ratio not above the query and
            // upperPitchRatio as the smallest not below it; an exact match sets both.
            foreach (OperatingPoint3 item in PropCurve)
            {
                if (lowerPitchRatio < item.PitchDiameterRatio && item.PitchDiameterRatio <= pitchDiameterRatio)
                {
                    lowerPitchRatio = item.PitchDiameterRatio;
                }
                if (upperPitchRatio > item.PitchDiameterRatio && item.PitchDiameterRatio >= pitchDiameterRatio)
                {
                    upperPitchRatio = item.PitchDiameterRatio;
                }
            }
            // When the query lies outside the measured ratios, the missing side is set to the one
            // found, so the nearest edge ratio is used alone.
            if (Math.Abs(lowerPitchRatio - -1E+10) < double.Epsilon)
            {
                lowerPitchRatio = upperPitchRatio;
            }
            if (Math.Abs(upperPitchRatio - 1E+10) < double.Epsilon)
            {
                upperPitchRatio = lowerPitchRatio;
            }
            // The same bracketing is done for advance ratio, separately within the lower-ratio
            // group and the upper-ratio group.
            foreach (OperatingPoint3 item2 in PropCurve)
            {
                if (Math.Abs(item2.PitchDiameterRatio - lowerPitchRatio) < double.Epsilon)
                {
                    if (lowerAdvanceAtLowerPitch < item2.AdvanceRatio && item2.AdvanceRatio <= advanceRatio)
                    {
                        lowerAdvanceAtLowerPitch = item2.AdvanceRatio;
                    }
                    if (upperAdvanceAtLowerPitch > item2.AdvanceRatio && item2.AdvanceRatio >= advanceRatio)
                    {
                        upperAdvanceAtLowerPitch = item2.AdvanceRatio;
                    }
                }
                if (Math.Abs(item2.PitchDiameterRatio - upperPitchRatio) < double.Epsilon)
                {
                    if (lowerAdvanceAtUpperPitch < item2.AdvanceRatio && item2.AdvanceRatio <= advanceRatio)
                    {
                        lowerAdvanceAtUpperPitch = item2.AdvanceRatio;
                    }
                    if (upperAdvanceAtUpperPitch > item2.AdvanceRatio && item2.AdvanceRatio >= advanceRatio)
                    {
                        upperAdvanceAtUpperPitch = item2.AdvanceRatio;
                    }
                }
            }
            // An advance ratio outside the measured range of a group is clamped to that group's
            // edge value in the same way.
            if (lowerAdvanceAtLowerPitch == -1E+10)
            {
                lowerAdvanceAtLowerPitch = upperAdvanceAtLowerPitch;
            }
            if (upperAdvanceAtLowerPitch == 1E+10)
            {
                upperAdvanceAtLowerPitch = lowerAdvanceAtLowerPitch;
            }
            if (lowerAdvanceAtUpperPitch == -1E+10)
            {
                lowerAdvanceAtUpperPitch = upperAdvanceAtUpperPitch;
            }
            if (upperAdvanceAtUpperPitch == 1E+10)
            {
                upperAdvanceAtUpperPitch = lowerAdvanceAtUpperPitch;
            }
            // Reads KT and KQ at the four chosen corners, which must exist as exact points in the
            // list.
            foreach (OperatingPoint3 item3 in PropCurve)
            {
                if (lowerPitchRatio == item3.PitchDiameterRatio)
                {
                    if (lowerAdvanceAtLowerPitch == item3.AdvanceRatio)
                    {
                        thrustLowerPitchLowerAdvance = item3.ThrustCoefficient;
                        torqueLowerPitchLowerAdvance = item3.TorqueCoefficient;
                    }
                    if (upperAdvanceAtLowerPitch == item3.AdvanceRatio)
                    {
                        thrustLowerPitchUpperAdvance = item3.ThrustCoefficient;
                        torqueLowerPitchUpperAdvance = item3.TorqueCoefficient;
                    }
                }
                if (upperPitchRatio == item3.PitchDiameterRatio)
                {
                    if (lowerAdvanceAtUpperPitch == item3.AdvanceRatio)
                    {
                        thrustUpperPitchLowerAdvance = item3.ThrustCoefficient;
                        torqueUpperPitchLowerAdvance = item3.TorqueCoefficient;
                    }
                    if (upperAdvanceAtUpperPitch == item3.AdvanceRatio)
                    {
                        thrustUpperPitchUpperAdvance = item3.ThrustCoefficient;
                        torqueUpperPitchUpperAdvance = item3.TorqueCoefficient;
                    }
                }
            }
            // A corner still at -1 means no point matched it. The exception message lists the
            // query followed by every point in PropCurve.
            if (thrustLowerPitchLowerAdvance == -1.0 || thrustLowerPitchUpperAdvance == -1.0 || thrustUpperPitchLowerAdvance == -1.0 || thrustUpperPitchUpperAdvance == -1.0 || torqueLowerPitchLowerAdvance == -1.0 || torqueLowerPitchUpperAdvance == -1.0 || torqueUpperPitchLowerAdvance == -1.0 || torqueUpperPitchUpperAdvance == -1.0)
            {
                throw new PropulsionModuleException(PropCurve.Aggregate(string.Format(ResourceStrings.GetString(390267), pitchDiameterRatio, advanceRatio), (string current, OperatingPoint3 data) => string.Format(ResourceStrings.GetString(469739), current, data.PitchDiameterRatio, data.AdvanceRatio, data.TorqueCoefficient, data.ThrustCoefficient)));
            }
            // The inner calls interpolate in J at the lower and upper ratio; the outer call blends
            // those two results across the pitch ratio.
            thrustCoefficient = Interpolation.Interpolate(lowerPitchRatio, upperPitchRatio, pitchDiameterRatio, Interpolation.Interpolate(lowerAdvanceAtLowerPitch, upperAdvanceAtLowerPitch, advanceRatio, thrustLowerPitchLowerAdvance, thrustLowerPitchUpperAdvance), Interpolation.Interpolate(lowerAdvanceAtUpperPitch, upperAdvanceAtUpperPitch, advanceRatio, thrustUpperPitchLowerAdvance, thrustUpperPitchUpperAdvance));
            torqueCoefficient = Interpolation.Interpolate(lowerPitchRatio, upperPitchRatio, pitchDiameterRatio, Interpolation.Interpolate(lowerAdvanceAtLowerPitch, upperAdvanceAtLowerPitch, advanceRatio, torqueLowerPitchLowerAdvance, torqueLowerPitchUpperAdvance), Interpolation.Interpolate(lowerAdvanceAtUpperPitch, upperAdvanceAtUpperPitch, advanceRatio, torqueUpperPitchLowerAdvance, torqueUpperPitchUpperAdvance));
        }
        /// <summary>
        /// Open-water efficiency J / (2 pi) * KT / KQ from the model's own coefficients. A negative
        /// KT gives 0, and results above 1 are capped at 1. For J = 0.6, KT = 0.2 and KQ = 0.03 the
        /// result is about 0.637.
        /// </summary>
        public double ComputeEfficiency(double propellerPDR, double advanceRatio, double immersionDepth)
        {
            double torqueCoefficient = GetTorqueCoefficient(propellerPDR, advanceRatio, immersionDepth);
            double thrustCoefficient = GetThrustCoefficient(propellerPDR, advanceRatio, immersionDepth);
            if (thrustCoefficient < 0.0)
            {
                return 0.0;
            }
            double efficiency = advanceRatio / 6.283185307179586 * thrustCoefficient / torqueCoefficient;
            if (!(efficiency > 1.0))
            {
                return efficiency;
            }
            return 1.0;
        }
        /// <summary>
        /// Zero inputs count as not given. A zero J is solved from the given KQ (or, if KQ is zero,
        /// from KT) through SolveAdvanceRatio, and zero coefficients are then read at that J. The
        /// result has a floor of 0.0001, and NaN or infinity throws.
        /// </summary>
        public double ComputeEfficiency(double propellerPDR, double propellerAdvanceRatio, double propellerTorqueCoefficient, double propellerThrustCoefficient, double propellerImmersionDepth)
        {
            if (propellerAdvanceRatio == 0.0)
            {
                propellerAdvanceRatio = SolveAdvanceRatio(propellerPDR, propellerTorqueCoefficient, propellerThrustCoefficient, 0.0, propellerImmersionDepth);
            }
            if (propellerTorqueCoefficient == 0.0)
            {
                propellerTorqueCoefficient = GetTorqueCoefficient(propellerPDR, propellerAdvanceRatio, propellerImmersionDepth);
            }
            if (propellerThrustCoefficient == 0.0)
            {
                propellerThrustCoefficient = GetThrustCoefficient(propellerPDR, propellerAdvanceRatio, propellerImmersionDepth);
            }
            double efficiency = propellerAdvanceRatio / 6.283185307179586 * propellerThrustCoefficient / propellerTorqueCoefficient;
            // Math.Max passes NaN through, so the check below still catches a NaN result.
            efficiency = Math.Max(efficiency, 0.0001);
            if (double.IsNaN(efficiency) || double.IsInfinity(efficiency))
            {
                throw new PropulsionModuleException(ResourceStrings.GetString(390403));
            }
            return efficiency;
        }
        /// <summary>
        /// Equals -1.2 * refSpeed * Pitch / Diameter; with 0.01, Pitch 3 and Diameter 4 it gives
        /// -0.009. GetThrustCoefficient and SolveAdvanceFromThrust add this to the thrust.
        /// </summary>
        public double GetPitchTerm(double refSpeed)
        {
            return -refSpeed * 0.3 * Pitch / (0.25 * Diameter);
        }
        /// <summary>
        /// Called by Configure, SetRnco, SetLch and SetTm, and nowhere else in this class. Changes
        /// made through the properties therefore take effect only at the next of these calls.
        /// </summary>
        private void UpdateCorrections()
        {
            // Builds one skin-friction term from RNCO, TM, LCH and KP, then scales it into
            // separate thrust and torque offsets. With RNCO = 2e6 the first two terms give about
            // 0.003565 - 0.000315 = 0.00325. With LCH = 0.5 and KP = 3e-5 the third term is about
            // 0.00444, so skinFriction comes out negative. LCH and KP must be positive for the
            // logarithm, and RNCO must be non-zero.
            double skinFriction = 2.0 * (1.0 + 2.0 * TM / LCH) * (0.04 / Math.Pow(RNCO, 1.0 / 6.0) - 5.0 / Math.Pow(RNCO, 2.0 / 3.0) - Math.Pow(1.89 + 1.62 * Math.Log10(LCH / KP), -2.5));
            // The thrust offset scales with Pitch * LCH * Z / D^2 and the torque offset, with
            // opposite sign, with LCH * Z / D. For skinFriction -0.002, Pitch 3, LCH 1.2, Z 4 and
            // D 4 they come out at -0.00054 and +0.0006.
            thrustCorrection = skinFriction * 0.3 * Pitch * LCH * (double)NumberOfBlades / (Diameter * Diameter);
            torqueCorrection = -skinFriction * 0.25 * LCH * (double)NumberOfBlades / Diameter;
        }
        /// <summary>
        /// Finds the J at which the delivered power 2 pi n Q, with n = V / (J * D) and Q = KQ * rho
        /// * n^2 * D^5, meets the target power. It then returns the thrust KT * rho * n^2 * D^4 at
        /// that J. The speed is used without a wake fraction.
        /// </summary>
        public double ComputeThrustAtPower(double boatSpeed, double power, double propellerPDR, double density, double propellerImmersionDepth)
        {
            double previousAdvanceRatio = 0.3;
            double advanceRatio = 0.4;
            double nextAdvanceRatio = 0.0;
            double trialPower = 0.0;
            // The power at J = 0.3 gives the second point the first update needs.
            double previousTorqueCoefficient = GetTorqueCoefficient(propellerPDR, previousAdvanceRatio, propellerImmersionDepth);
            double previousRpm = boatSpeed * 60.0 / (previousAdvanceRatio * Diameter);
            double previousPower = previousTorqueCoefficient * density * PowerFunctions.Square(previousRpm / 60.0) * PowerFunctions.Fifth(Diameter) * 2.0 * Math.PI * previousRpm / 60.0;
            int iteration = 0;
            // trialPower starts at zero, so at least one pass runs. If 1000 passes run out, the
            // last estimate is used without an error.
            while (iteration < 1000 && Math.Abs((power - trialPower) / power) > 0.0001)
            {
                double torqueCoefficient = GetTorqueCoefficient(propellerPDR, advanceRatio, propellerImmersionDepth);
                double trialRpm = boatSpeed * 60.0 / (advanceRatio * Diameter);
                trialPower = torqueCoefficient * density * PowerFunctions.Square(trialRpm / 60.0) * PowerFunctions.Fifth(Diameter) * 2.0 * Math.PI * trialRpm / 60.0;
                // Fits power = a / J + b through the last two points, with a = powerSlope and b =
                // powerOffset, then solves a / J + b = power for the next J.
                double powerSlope = (previousPower - trialPower) / (1.0 / previousAdvanceRatio - 1.0 / advanceRatio);
                double powerOffset = previousPower - powerSlope / previousAdvanceRatio;
                nextAdvanceRatio = powerSlope / (power - powerOffset);
                previousAdvanceRatio = advanceRatio;
                advanceRatio = nextAdvanceRatio;
                previousPower = trialPower;
                iteration++;
            }
            // Computed at nextAdvanceRatio, the final iterate.
            double thrustKTValue = GetThrustCoefficient(propellerPDR, nextAdvanceRatio, propellerImmersionDepth);
            double rpm = boatSpeed * 60.0 / (nextAdvanceRatio * Diameter);
            return thrustKTValue * density * PowerFunctions.Square(rpm / 60.0) * PowerFunctions.Fourth(Diameter);
        }
        /// <summary>
        /// Looks up a drag coefficient in dragCurve by diameter-pitch ratio and returns cT * rho *
        /// rpm^2 * D^2 * pi / 8. Ratios beyond either end of the curve use the end coefficient.
        /// </summary>
        internal void ComputeDragThrust(double propellerPitchToDiameterRatio, double propellerRPM, double density, out double dragThrust)
        {
            // The argument is pitch over diameter, so it is inverted to match the curve's DPR
            // axis: 1.6 becomes 0.625.
            double diameterPitchRatio = 1.0 / propellerPitchToDiameterRatio;
            if (dragCurve == null || dragCurve.Length == 0)
            {
                throw new PropulsionModuleException(ResourceStrings.GetString(390623));
            }
            double cT;
            if (dragCurve.Length == 1)
            {
                cT = dragCurve[0].CT;
            }
            else if (diameterPitchRatio < dragCurve[0].DPR)
            {
                cT = dragCurve[0].CT;
            }
            else if (diameterPitchRatio >= dragCurve.Last().DPR)
            {
                cT = dragCurve.Last().CT;
            }
            else
            {
                // The loop stops at the first point above the ratio, which must exist since the
                // ratio is below the last DPR. For 0.625 it stops at index 3 (0.75), giving 0.051
                // + 0.5 * 0.007 = 0.0545.
                int index = 0;
                while (dragCurve[index].DPR <= diameterPitchRatio)
                {
                    index++;
                }
                cT = Interpolation.Interpolate(dragCurve[index - 1].DPR, dragCurve[index].DPR, diameterPitchRatio, dragCurve[index - 1].CT, dragCurve[index].CT);
            }
            dragThrust = cT * density * propellerRPM * propellerRPM * Diameter * Diameter * Math.PI / 8.0;
        }
        /// <summary>
        /// Finds the advance ratio, rpm and pitch ratio that deliver the given thrust. With a lever
        /// table and no pitch setting, it solves for the lever position. Otherwise it uses a fixed
        /// pitch and solves for J from the thrust loading.
        /// </summary>
        internal void SolveOperatingPoint(double thrust, double speed, double density, double? pitchSetting, double allowance, PropulsionTable comCurve, out double advanceRatio, out double rpm, out double pitchRatio)
        {
            // A given pitchSetting takes this path even when comCurve is supplied.
            if (!pitchSetting.HasValue && comCurve != null)
            {
                double minLever = comCurve.Entries.First().LeverControl;
                double maxLever = comCurve.Entries.Last().LeverControl;
                // Saves the shared fields so that an enclosing user of ComputeFoulingPower sees
                // its own state again afterwards.
                OperatingPoint savedState = GetFoulingState();
                SetFoulingState(speed, density, allowance, comCurve);
                double minThrust = ComputeFoulingPower(minLever);
                double maxThrust = ComputeFoulingPower(maxLever);
                // The target must lie strictly between the thrusts at the two ends of the lever
                // table; the Brent search needs a bracketed root.
                if (thrust <= minThrust)
                {
                    throw new PropulsionModuleException(ResourceStrings.GetString(390809) + minLever + ResourceStrings.GetString(390920));
                }
                if (thrust >= maxThrust)
                {
                    throw new PropulsionModuleException(ResourceStrings.GetString(390963) + maxLever);
                }
                // The tolerance scales with the lever range end: 0.0001 of maxLever. The search
                // starts in the middle of the range.
                SolverBase solver = new BrentSolverWithValues(new Transform(ComputeFoulingPower), 5000, maxLever * 0.0001);
                double lever;
                try
                {
                    lever = solver.SolveWithGuessForTarget((minLever + maxLever) / 2.0, minLever, maxLever, thrust, false);
                }
                catch (RootSolverException)
                {
                    throw new PropulsionModuleException(ResourceStrings.GetString(391119));
                }
                // Restored only on success; both exception paths above leave the fields holding
                // this call's values.
                SetFoulingState(savedState.Va, savedState.DN, savedState.DKqFouling, savedState.ComCurve);
                comCurve.GetByLever(lever, out rpm, out double leverPitch);
                pitchRatio = leverPitch;
                // J = V / (n * D), with n = rpm / 60.
                advanceRatio = speed / (rpm * Diameter) * 60.0;
            }
            else
            {
                // A pitch setting is a percentage of the design ratio: with P/D = 0.8 and a
                // setting of 90 the ratio is 0.72.
                double designPitchRatio = Pitch / Diameter;
                pitchRatio = pitchSetting.HasValue ? (designPitchRatio * pitchSetting.Value / 100.0) : (Pitch / Diameter);
                // T / (rho V^2 D^2) equals KT / J^2, since T = KT rho n^2 D^4 and V = J n D. That
                // lets SolveAdvanceRatio work on loading alone. The allowance is passed in as the
                // immersion argument.
                double thrustLoading = thrust / (density * speed * speed * Diameter * Diameter);
                advanceRatio = SolveAdvanceRatio(pitchRatio, 0.0, 0.0, thrustLoading, allowance);
                rpm = speed / (advanceRatio * Diameter) * 60.0;
            }
        }
        /// <summary>
        /// Thrust at a lever position, for the Brent solver in SolveOperatingPoint. It reads rpm
        /// and pitch from currentTable, then returns KT * rho * (rpm / 60)^2 * D^4, with rpm^2 /
        /// 3600 as n^2. SetFoulingState must run first.
        /// </summary>
        internal double ComputeFoulingPower(double lever)
        {
            currentTable.GetByLever(lever, out double rpm, out double pitchRatio);
            double advanceRatio = currentSpeed * 60.0 / (rpm * Diameter);
            return GetThrustCoefficient(pitchRatio, advanceRatio, currentAllowance) * currentDensity * rpm * rpm * Diameter * Diameter * Diameter * Diameter / 3600.0;
        }
        /// <summary>
        /// Bilinear lookup of KT in the grid. The cell index is floor((x - min) / step), clamped to
        /// between 0 and count - 2 so that index + 1 always exists. The grid therefore needs at
        /// least two values on each axis.
        /// </summary>
        internal double InterpolateTableKt(double pitchDiameterRatio, double advanceRatio)
        {
            if (TabPropCurve == null)
            {
                BuildTable();
            }
            // With PDRMin 0.5 and step 0.1, a ratio of 0.73 gives index 2, cell start 0.7 and
            // fraction 0.3. A query outside the grid keeps the edge cell with a fraction below 0
            // or above 1, so it extrapolates linearly.
            int pitchIndex = (int)Math.Floor((pitchDiameterRatio - TabPropCurve.PDRMin) / TabPropCurve.PDRStep);
            if (pitchIndex < 0)
            {
                pitchIndex = 0;
            }
            if (pitchIndex > TabPropCurve.NoOfPDRValues - 2)
            {
                pitchIndex = TabPropCurve.NoOfPDRValues - 2;
            }
            int nextPitchIndex = pitchIndex + 1;
            int advanceIndex = (int)Math.Floor((advanceRatio - TabPropCurve.JMin) / TabPropCurve.JStep);
            if (advanceIndex < 0)
            {
                advanceIndex = 0;
            }
            if (advanceIndex > TabPropCurve.NoOfJValues - 2)
            {
                advanceIndex = TabPropCurve.NoOfJValues - 2;
            }
            int nextAdvanceIndex = advanceIndex + 1;
            double cellPitchRatio = TabPropCurve.PDRMin + TabPropCurve.PDRStep * (double)pitchIndex;
            double cellAdvanceRatio = TabPropCurve.JMin + TabPropCurve.JStep * (double)advanceIndex;
            double pitchFraction = (pitchDiameterRatio - cellPitchRatio) / TabPropCurve.PDRStep;
            double advanceFraction = (advanceRatio - cellAdvanceRatio) / TabPropCurve.JStep;
            double kT = TabPropCurve.Rec[pitchIndex, advanceIndex].ThrustCoefficient;
            double kT2 = TabPropCurve.Rec[pitchIndex, nextAdvanceIndex].ThrustCoefficient;
            double kT3 = TabPropCurve.Rec[nextPitchIndex, advanceIndex].ThrustCoefficient;
            double kT4 = TabPropCurve.Rec[nextPitchIndex, nextAdvanceIndex].ThrustCoefficient;
            double result = kT;
            double pitchSlope = kT3 - kT;
            double advanceSlope = kT2 - kT;
            // f = f00 + (f10 - f00) p + (f01 - f00) a + (f00 - f10 - f01 + f11) p a. This equals
            // each corner value at the cell corners.
            double crossTerm = kT - kT3 - kT2 + kT4;
            return result + pitchSlope * pitchFraction + advanceSlope * advanceFraction + crossTerm * pitchFraction * advanceFraction;
        }
        /// <summary>
        /// Repeats InterpolateTableKt step for step, reading TorqueCoefficient instead.
        /// </summary>
        internal double InterpolateTableKq(double pitchDiameterRatio, double advanceRatio)
        {
            if (TabPropCurve == null)
            {
                BuildTable();
            }
            int pitchIndex = (int)Math.Floor((pitchDiameterRatio - TabPropCurve.PDRMin) / TabPropCurve.PDRStep);
            if (pitchIndex < 0)
            {
                pitchIndex = 0;
            }
            if (pitchIndex > TabPropCurve.NoOfPDRValues - 2)
            {
                pitchIndex = TabPropCurve.NoOfPDRValues - 2;
            }
            int nextPitchIndex = pitchIndex + 1;
            int advanceIndex = (int)Math.Floor((advanceRatio - TabPropCurve.JMin) / TabPropCurve.JStep);
            if (advanceIndex < 0)
            {
                advanceIndex = 0;
            }
            if (advanceIndex > TabPropCurve.NoOfJValues - 2)
            {
                advanceIndex = TabPropCurve.NoOfJValues - 2;
            }
            int nextAdvanceIndex = advanceIndex + 1;
            double cellPitchRatio = TabPropCurve.PDRMin + TabPropCurve.PDRStep * (double)pitchIndex;
            double cellAdvanceRatio = TabPropCurve.JMin + TabPropCurve.JStep * (double)advanceIndex;
            double pitchFraction = (pitchDiameterRatio - cellPitchRatio) / TabPropCurve.PDRStep;
            double advanceFraction = (advanceRatio - cellAdvanceRatio) / TabPropCurve.JStep;
            double kQ = TabPropCurve.Rec[pitchIndex, advanceIndex].TorqueCoefficient;
            double kQ2 = TabPropCurve.Rec[pitchIndex, nextAdvanceIndex].TorqueCoefficient;
            double kQ3 = TabPropCurve.Rec[nextPitchIndex, advanceIndex].TorqueCoefficient;
            double kQ4 = TabPropCurve.Rec[nextPitchIndex, nextAdvanceIndex].TorqueCoefficient;
            double result = kQ;
            double pitchSlope = kQ3 - kQ;
            double advanceSlope = kQ2 - kQ;
            double crossTerm = kQ - kQ3 - kQ2 + kQ4;
            return result + pitchSlope * pitchFraction + advanceSlope * advanceFraction + crossTerm * pitchFraction * advanceFraction;
        }
        /// <summary>
        /// Inverts the grid: it finds the J at which the table loading plus the correction loading
        /// equals thrustLoading, then interpolates between the two neighbouring pitch rows.
        /// propellerM is passed to GetPitchTerm. The loop repeats until the relative error is at
        /// most 0.001, with no cap on passes.
        /// </summary>
        public double SolveAdvanceFromThrust(double pitchDiameterRatio, double thrustLoading, double propellerM)
        {
            if (TabPropCurve == null)
            {
                BuildTable();
            }
            int pitchIndex = (int)Math.Floor((pitchDiameterRatio - TabPropCurve.PDRMin) / TabPropCurve.PDRStep);
            if (pitchIndex < 0)
            {
                pitchIndex = 0;
            }
            if (pitchIndex > TabPropCurve.NoOfPDRValues - 2)
            {
                pitchIndex = TabPropCurve.NoOfPDRValues - 2;
            }
            int nextPitchIndex = pitchIndex + 1;
            // Starting guess: a loading of 2.0 gives 0.47 * 2^-0.4106 ≈ 0.354.
            double advanceRatio = 0.47 * Math.Pow(thrustLoading, -0.4106);
            // The corrections enter the loading divided by J^2, so their share changes as J
            // changes and must be updated each pass.
            double correctionLoading = (thrustCorrection + GetPitchTerm(propellerM)) / (advanceRatio * advanceRatio);
            double relativeError;
            do
            {
                // Only this part must come from the grid rows.
                double tableLoading = thrustLoading - correctionLoading;
                int column = 1;
                // Scans from column 1 for the first cell whose loading is not above the target,
                // stopping at the last column. This assumes loading falls as J rises along a row.
                while (TabPropCurve.Rec[pitchIndex, column].ThrustLoading > tableLoading && column < TabPropCurve.NoOfJValues - 1)
                {
                    column++;
                }
                int previousColumn = column - 1;
                double advanceAtLowerPitch = Interpolation.Interpolate(TabPropCurve.Rec[pitchIndex, previousColumn].ThrustLoading, TabPropCurve.Rec[pitchIndex, column].ThrustLoading, tableLoading, TabPropCurve.JStep * (double)previousColumn, TabPropCurve.JStep * (double)column);
                column = 1;
                while (TabPropCurve.Rec[nextPitchIndex, column].ThrustLoading > tableLoading && column < TabPropCurve.NoOfJValues - 1)
                {
                    column++;
                }
                previousColumn = column - 1;
                double advanceAtUpperPitch = Interpolation.Interpolate(TabPropCurve.Rec[nextPitchIndex, previousColumn].ThrustLoading, TabPropCurve.Rec[nextPitchIndex, column].ThrustLoading, tableLoading, TabPropCurve.JStep * (double)previousColumn, TabPropCurve.JStep * (double)column);
                double lowerPitchRatio = TabPropCurve.PDRMin + TabPropCurve.PDRStep * (double)pitchIndex;
                double upperPitchRatio = lowerPitchRatio + TabPropCurve.PDRStep;
                // Blends the two rows' answers by where the ratio sits between them.
                advanceRatio = Interpolation.Interpolate(lowerPitchRatio, upperPitchRatio, pitchDiameterRatio, advanceAtLowerPitch, advanceAtUpperPitch);
                correctionLoading = (thrustCorrection + GetPitchTerm(propellerM)) / (advanceRatio * advanceRatio);
                double totalLoading = tableLoading + correctionLoading;
                // Compares the target with the grid part plus the correction recomputed at the new
                // J.
                relativeError = Math.Abs((thrustLoading - totalLoading) / thrustLoading);
            }
            while (relativeError > 0.001);
            return advanceRatio;
        }
        /// <summary>
        /// Fills TabPropCurve with KT, KQ and KT / J^2 at every grid node. The nodes come from the
        /// measured points when in table form, otherwise from the polynomial. In table form the
        /// ranges are widened by Min and Max against the initial bounds of a new PropellerSweep.
        /// </summary>
        internal void BuildTable()
        {
            TabPropCurve = new PropellerSweep();
            if (Tableform)
            {
                int pointIndex = 0;
                while (pointIndex < PropCurve.Count)
                {
                    TabPropCurve.PDRMin = Math.Min(TabPropCurve.PDRMin, PropCurve[pointIndex].PitchDiameterRatio);
                    TabPropCurve.PDRMax = Math.Max(TabPropCurve.PDRMax, PropCurve[pointIndex].PitchDiameterRatio);
                    TabPropCurve.JMin = Math.Min(TabPropCurve.JMin, PropCurve[pointIndex].AdvanceRatio);
                    TabPropCurve.JMax = Math.Max(TabPropCurve.JMax, PropCurve[pointIndex].AdvanceRatio);
                    pointIndex++;
                }
            }
            // Node count is floor(range / step) + 1: a ratio range of 0.5 to 1.5 with step 0.25
            // gives 5 values.
            TabPropCurve.NoOfPDRValues = (int)((TabPropCurve.PDRMax - TabPropCurve.PDRMin) / TabPropCurve.PDRStep) + 1;
            TabPropCurve.NoOfJValues = (int)((TabPropCurve.JMax - TabPropCurve.JMin) / TabPropCurve.JStep) + 1;
            TabPropCurve.Rec = new PerformancePoint[TabPropCurve.NoOfPDRValues, TabPropCurve.NoOfJValues];
            for (int i = 0; i < TabPropCurve.NoOfPDRValues; i++)
            {
                double pitchRatio = TabPropCurve.PDRMin + TabPropCurve.PDRStep * (double)i;
                for (int j = 0; j < TabPropCurve.NoOfJValues; j++)
                {
                    double advanceRatio = TabPropCurve.JMin + TabPropCurve.JStep * (double)j;
                    double kT;
                    double kQ;
                    if (Tableform)
                    {
                        InterpolateCurve(pitchRatio, advanceRatio, out kT, out kQ);
                    }
                    else
                    {
                        kT = thrustPolynomial.EvaluateThrust(NumberOfBlades, ExpandedBladeAreaRatio, pitchRatio, advanceRatio);
                        kQ = thrustPolynomial.EvaluateSecondary(NumberOfBlades, ExpandedBladeAreaRatio, pitchRatio, advanceRatio);
                    }
                    // At J = 0 the loading divides by zero.
                    TabPropCurve.Rec[i, j] = new PerformancePoint
                    {
                        ThrustCoefficient = kT,
                        TorqueCoefficient = kQ,
                        ThrustLoading = kT / (advanceRatio * advanceRatio)
                    };
                    // An infinite loading becomes double.MaxValue so that comparisons in
                    // SolveAdvanceFromThrust still work.
                    if (double.IsInfinity(TabPropCurve.Rec[i, j].ThrustLoading))
                    {
                        TabPropCurve.Rec[i, j].ThrustLoading = double.MaxValue;
                    }
                }
            }
        }
        /// <summary>
        /// Sets the inputs ComputeFoulingPower reads; GetFoulingState returns them as an
        /// OperatingPoint snapshot.
        /// </summary>
        private void SetFoulingState(double speed, double density, double allowance, PropulsionTable table)
        {
            currentSpeed = speed;
            currentDensity = density;
            currentAllowance = allowance;
            currentTable = table;
        }
        private OperatingPoint GetFoulingState()
        {
            return new OperatingPoint
            {
                Va = currentSpeed,
                DN = currentDensity,
                DKqFouling = currentAllowance,
                ComCurve = currentTable
            };
        }
        /// <summary>
        /// Returns 0 when every setting, correction and curve point matches, and 1 on the first
        /// difference or a null argument. It never returns a negative value, so it is an equality
        /// test, not an ordering.
        /// </summary>
        internal int CompareSettings(PropellerModel openWaterToCompare)
        {
            if (openWaterToCompare == null)
            {
                return 1;
            }
            if (PropellerType != openWaterToCompare.PropellerType)
            {
                return 1;
            }
            if (NumberOfBlades != openWaterToCompare.NumberOfBlades || Diameter != openWaterToCompare.Diameter || Pitch != openWaterToCompare.Pitch || ExpandedBladeAreaRatio != openWaterToCompare.ExpandedBladeAreaRatio)
            {
                return 1;
            }
            if (LCH != openWaterToCompare.LCH || TM != openWaterToCompare.TM || RNCO != openWaterToCompare.RNCO || KP != openWaterToCompare.KP)
            {
                return 1;
            }
            if (Tableform != openWaterToCompare.Tableform)
            {
                return 1;
            }
            if (thrustCorrection != openWaterToCompare.thrustCorrection || torqueCorrection != openWaterToCompare.torqueCorrection)
            {
                return 1;
            }
            // A null list on only one side counts as a difference.
            if (PropCurve != null)
            {
                if (openWaterToCompare.PropCurve == null)
                {
                    return 1;
                }
            }
            if (PropCurve == null)
            {
                if (openWaterToCompare.PropCurve != null)
                {
                    return 1;
                }
            }
            if (PropCurve != null && openWaterToCompare.PropCurve != null)
            {
                if (PropCurve.Count != openWaterToCompare.PropCurve.Count)
                {
                    return 1;
                }
                // Points are compared by position with exact equality, so both lists must hold the
                // same points in the same order.
                for (int i = 0; i < PropCurve.Count; i++)
                {
                    if (PropCurve[i].AdvanceRatio != openWaterToCompare.PropCurve[i].AdvanceRatio)
                    {
                        return 1;
                    }
                    if (PropCurve[i].TorqueCoefficient != openWaterToCompare.PropCurve[i].TorqueCoefficient)
                    {
                        return 1;
                    }
                    if (PropCurve[i].ThrustCoefficient != openWaterToCompare.PropCurve[i].ThrustCoefficient)
                    {
                        return 1;
                    }
                    if (PropCurve[i].PitchDiameterRatio != openWaterToCompare.PropCurve[i].PitchDiameterRatio)
                    {
                        return 1;
                    }
                }
            }
            return 0;
        }
    }
}
