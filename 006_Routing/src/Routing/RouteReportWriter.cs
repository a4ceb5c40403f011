/*
 * Builds a plain-text report of a route calculation and writes it to a file. The constructors
 * capture a cloned route, the vessel model and up to three optional result lists. WriteReport then
 * opens the file and writes a fixed sequence of sections, each produced by a public method that
 * returns a string. The Mode argument decides whether the validation state, optimizer statistics,
 * averages and three point listings follow the basic sections. Null lists are accepted and make
 * their sections print a notice or nothing, and most NaN numeric fields print as runs of spaces or
 * an N/A form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LORVETRO.NorreDor.Data;
using LORVETRO.NorreDor.RouteCalculator;

namespace Routing
{
    /// <summary>
    /// Keeps only what the constructors receive, so one instance can produce the whole report, or
    /// any single section string, as often as needed. WriteReport is the only member that touches
    /// the file system; every other method builds and returns text.
    /// </summary>
    internal class RouteReportWriter
    {
        /// <summary>
        /// Read from the input route's facade before cloning, so it is the model object behind the
        /// caller's route. VesselModelSummary prints it when it is non-null, while
        /// PropulsionPlantSummary reaches the vessel model through _route instead.
        /// </summary>
        private readonly VesselModel _vesselModel;
        /// <summary>
        /// The clone that every route-based section reads. Because the Clone result is cast with
        /// as, this field is null when Clone yields an object that is not a Route.
        /// </summary>
        private readonly Route _route;
        /// <summary>
        /// Points listed by EvaluationPointsTable and EvaluationPointsDetail; when it is null, both
        /// sections return empty text. Only the list reference is stored, so items the caller adds
        /// or removes before WriteReport show up in the report.
        /// </summary>
        private readonly List<EvaluationPoint> _evaluationPoints;
        /// <summary>
        /// Points listed by EvaluationPointsCsv. A non-null value also turns on the averages block
        /// in OptimizationResultsText, and null suppresses both.
        /// </summary>
        private readonly List<EvaluationPoint> _iterationPoints;
        /// <summary>
        /// One entry per optimizer step. When it is null, OptimizerStatisticsText prints a
        /// not-executed notice. When it is an empty list, that method prints only the section
        /// heading.
        /// </summary>
        private readonly List<OptimizerStatistics> _statistics;
        /// <summary>
        /// Assigned only inside WriteReport's using block. After WriteReport returns, it refers to
        /// a disposed writer, and no other member reads it.
        /// </summary>
        private StreamWriter _outputFile;


        /// <summary>
        /// The base constructor that both overloads chain to. It leaves all three lists null, so a
        /// report built from it has no point listings, no averages block and a not-executed
        /// optimizer notice. A null input, or a facade without a propulsion calculator, throws on
        /// the first line.
        /// </summary>
        public RouteReportWriter(Route input)
        {
            _vesselModel = input.Facade.PropulsionCalculator.VesselModel;
            _route = input.Clone() as Route;
            _evaluationPoints = null;
            _iterationPoints = null;
            _statistics = null;
        }

        /// <summary>
        /// Runs the base constructor first, which sets every list to null, and then stores the two
        /// point lists. The statistics list stays null.
        /// </summary>
        public RouteReportWriter(Route input, List<EvaluationPoint> evaluationPoints, List<EvaluationPoint> iterationPoints)
            : this(input)
        {
            _evaluationPoints = evaluationPoints;
            _iterationPoints = iterationPoints;
        }

        /// <summary>
        /// Chains through the two-list constructor, so the assignments happen in this order: base
        /// nulls, then the point lists, then the statistics.
        /// </summary>
        public RouteReportWriter(Route input, List<EvaluationPoint> evaluationPoints, List<EvaluationPoint> iterationPoints, List<OptimizerStatistics> statistics)
            : this(input, evaluationPoints, iterationPoints)
        {
            _statistics = statistics;
        }


        /// <summary>
        /// Writes the whole report to filePath. Any existing file is overwritten. Only
        /// Mode.Extended adds the result sections.
        /// </summary>
        public void WriteReport(string filePath, Mode format)
        {
            // Any exception from opening the file, from a section method or from a write is caught
            // and discarded by the empty catch. The method then returns normally, and the file
            // holds whatever was written before the failure.
            try
            {
                // Passing false as the append flag truncates an existing file. The using block
                // disposes the writer, which flushes and closes the file even when a section
                // method throws part way.
                using (_outputFile = new StreamWriter(filePath, false))
                {
                    _outputFile.WriteLine("===========================================================================");
                    _outputFile.WriteLine("                      SEA CALCULATION RESULT FILE");
                    _outputFile.WriteLine("===========================================================================");
                    _outputFile.WriteLine(string.Empty);
                    _outputFile.WriteLine(string.Empty);

                    // Each section string gets extra NewLine text and is then written with
                    // WriteLine, so sections are separated by blank lines. SpeedLimitSummary gets
                    // one extra newline and the other sections get two.
                    _outputFile.WriteLine(BuildAssemblyInfoText() + Environment.NewLine + Environment.NewLine);

                    _outputFile.WriteLine(VesselModelSummary() + Environment.NewLine + Environment.NewLine);

                    _outputFile.WriteLine(PropulsionPlantSummary() + Environment.NewLine + Environment.NewLine);
                    _outputFile.WriteLine(SpeedLimitSummary() + Environment.NewLine);
                    _outputFile.WriteLine(RouteOverview() + Environment.NewLine + Environment.NewLine);
                    _outputFile.WriteLine(SettingsText() + Environment.NewLine + Environment.NewLine);

                    // Only Mode.Extended adds these sections, in this order: validation state,
                    // optimizer statistics, averages, the iteration-point listing from
                    // _iterationPoints, then the table and the detail listing of
                    // _evaluationPoints.
                    if (format == Mode.Extended)
                    {
                        _outputFile.WriteLine(ValidationStatusText() + Environment.NewLine + Environment.NewLine);
                        _outputFile.WriteLine(OptimizerStatisticsText() + Environment.NewLine + Environment.NewLine);
                        _outputFile.WriteLine(OptimizationResultsText() + Environment.NewLine + Environment.NewLine);
                        _outputFile.WriteLine(EvaluationPointsCsv() + Environment.NewLine + Environment.NewLine);
                        _outputFile.WriteLine(EvaluationPointsTable() + Environment.NewLine + Environment.NewLine);
                        _outputFile.WriteLine(EvaluationPointsDetail() + Environment.NewLine + Environment.NewLine);
                    }

                    // The end banner is written in both modes after every other section. A file
                    // that lacks it was cut short by an exception that the catch below swallowed.
                    _outputFile.WriteLine("***************************************************************************");
                    _outputFile.WriteLine("                           END OF FILE");
                    _outputFile.WriteLine("***************************************************************************");
                    _outputFile.Flush();
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Static, so it needs no instance or route. GetEntryAssembly returns null in a process
        /// without a managed entry point; in that case a resource string replaces the application
        /// line. The calculation line names the assembly that contains this class.
        /// </summary>
        public static string BuildAssemblyInfoText()
        {
            string text = string.Empty;

            var appASM = System.Reflection.Assembly.GetEntryAssembly();

            text += appASM == null ? ResourceStrings.GetString(424161) + System.Environment.NewLine : "Application: " + appASM.FullName + " -Runtime Version: " + appASM.ImageRuntimeVersion + ResourceStrings.GetString(15645) + System.Environment.NewLine;

            // GetExecutingAssembly is the assembly holding this code, so the two lines can name
            // different assemblies when the report is produced from a host application.
            var sclASM = System.Reflection.Assembly.GetExecutingAssembly();

            text += "Calculations: " + sclASM.FullName + " -Runtime Version: " + sclASM.ImageRuntimeVersion + ResourceStrings.GetString(15645) + System.Environment.NewLine;

            return text;
        }

        /// <summary>
        /// Returns only the two heading lines when _vesselModel is null. Otherwise a blank line and
        /// the model's ToStringX text follow.
        /// </summary>
        public string VesselModelSummary()
        {
            string text = string.Empty;

            text += "---------------------------------------------------------------------------" + System.Environment.NewLine;
            text += "                             VESSEL              " + System.Environment.NewLine;

            if (_vesselModel != null) text += System.Environment.NewLine + _vesselModel.ToStringX();

            return text;
        }

        /// <summary>
        /// Writes one row per propulsion plant and then appends the change-over text and the
        /// propulsion schedule text. Each cell is concatenated with fixed trailing spaces rather
        /// than padded to a width, so columns line up only when the printed values have similar
        /// lengths.
        /// </summary>
        public string PropulsionPlantSummary()
        {
            string text = string.Empty;

            text += "---------------------------------------------------------------------------" + System.Environment.NewLine;
            text += "                       VESSEL MACHINERY MODEL                              " + System.Environment.NewLine;
            text += System.Environment.NewLine;

            text += "---------------------------------------------------------------------------" + System.Environment.NewLine;
            text += "Propulsion plant                   Max speed   Max speed   Model speed   Model speed  Model speed  Model speed   Model speed" + System.Environment.NewLine;
            text += "ID            Name                 BALLASED     BALLASED      LADEN         LADEN       BALLASED     BALLASED      NOON PT     " + System.Environment.NewLine;
            text += "---------------------------------------------------------------------------" + System.Environment.NewLine;

            foreach (var item in _route.Facade.PropulsionCalculator.VesselModel.PropulsionPlants)
            {
                text += string.Format("{0}", item.ID);

                bool isNoonSpeedPropulsionPlant = _route.Facade.PropulsionCalculator.IsNoonSpeedPropulsionPlant(item.ID);

                text += string.Format("  {0}                   ", item.Name);

                // Each route query is called with false, and a NaN result prints N/A. Power values
                // are divided by 1,000,000 before formatting with two decimals, so 12500000 prints
                // as 12.50.
                double minConstantPower = this._route.MinimumConstantPower(false);
                text += double.IsNaN(minConstantPower) ? "N/A        " : string.Format("{0:f2}         ", minConstantPower / 1000000);

                double maxConstantPower = this._route.MaximumConstantPower(false);
                text += double.IsNaN(maxConstantPower) ? "N/A        " : string.Format("{0:f2}         ", maxConstantPower / 1000000);

                double minConstantRpm = this._route.MinimumConstantRPM(false);
                // RPM and load cells use a format string taken from the resources rather than a
                // literal pattern.
                text += double.IsNaN(minConstantRpm) ? "N/A        " : string.Format(ResourceStrings.GetString(425440), minConstantRpm);

                double maxConstantRpm = this._route.MaximumConstantRPM(false);
                text += double.IsNaN(maxConstantRpm) ? "N/A        " : string.Format(ResourceStrings.GetString(425440), maxConstantRpm);

                double minConstantLoad = this._route.MinimumConstantLoad(false);
                // Load is multiplied by 100 before it is formatted, so a stored 0.85 is passed to
                // the format as 85.
                text += double.IsNaN(minConstantLoad) ? "N/A        " : string.Format(ResourceStrings.GetString(425440), 100 * minConstantLoad);

                double maxConstantLoad = this._route.MaximumConstantLoad(false);
                text += double.IsNaN(maxConstantLoad) ? "N/A        " : string.Format(ResourceStrings.GetString(425440), 100 * maxConstantLoad);

                double minCalmSeaSpeed = this._route.MinimumCalmSeaSpeed(false);
                // Dividing by 0.5144 turns the stored speed into knots: 7.716 becomes 15.00. The
                // same divisor is used for every speed shown in knots in this class.
                text += double.IsNaN(minCalmSeaSpeed) ? "N/A        " : string.Format("{0:f2}         ", minCalmSeaSpeed / 0.5144);

                double maxCalmSeaSpeed = this._route.MaximumCalmSeaSpeed(false);
                text += double.IsNaN(maxCalmSeaSpeed) ? "N/A        " : string.Format("{0:f2}         ", maxCalmSeaSpeed / 0.5144);


                text += System.Environment.NewLine;
            }

            text += "---------------------------------------------------------------------------" + System.Environment.NewLine;

            text += System.Environment.NewLine + System.Environment.NewLine;

            // The change-over text comes first and the schedule follows. A null ChangeOver becomes
            // an empty string through the null-conditional call, so only the two newlines are
            // written.
            text += this._route.PropulsionSchedule.ChangeOver?.ToString() + System.Environment.NewLine + System.Environment.NewLine;

            text += this._route.PropulsionSchedule?.ToString() + System.Environment.NewLine;

            return text;
        }


        /// <summary>
        /// Writes one block per voluntary speed-limit profile: a wave-height line, then a row of
        /// encounter angles and a row of speeds, each row opened by a label from the resources. A
        /// route with no profiles produces only the heading.
        /// </summary>
        public string SpeedLimitSummary()
        {
            var text = string.Empty;

            text += "---------------------------------------------------------------" + System.Environment.NewLine;
            text += "                    BALLASTED SPEED LIMIT TABLE                " + System.Environment.NewLine;
            text += System.Environment.NewLine;

            text += "---------------------------------------------------------------" + System.Environment.NewLine;

            foreach (var item in this._route.VoluntarySpeedLimit.Profiles)
            {
                text += "Wave height [m]  " + string.Format("{0:f2}", item.WaveHeight) + Environment.NewLine;
                text += ResourceStrings.GetString(425803);

                // Aggregate starts from the text built so far and appends each angle after a
                // space, converted from radians to degrees. For example, an angle of 0.785398
                // (π/4) prints as 45.00.
                text = item.SpeedLimitPairs.Aggregate(text, (current, s) => current + " " + string.Format("{0:f2}", s.EncounterAngle * 180 / Math.PI));

                text += Environment.NewLine;
                text += ResourceStrings.GetString(425858);
                // Speeds are appended in the same order as the angles in the row above and divided
                // by 0.5144 to give knots, so 5.144 prints as 10.00.
                text = item.SpeedLimitPairs.Aggregate(text, (current, s) => current + " " + string.Format("{0:f2}", (s.Speed / 0.5144)));

                text += Environment.NewLine;
                text += "---------------------------------------------------------------" + System.Environment.NewLine;
            }

            return text;
        }

        /// <summary>
        /// Assembles three parts: departure, arrival, optimization type and loading condition; a
        /// list of waypoints; and a leg table with fixed-navigation values. Dates use a fixed
        /// pattern with the invariant format info, so they do not depend on regional settings.
        /// </summary>
        public string RouteOverview()
        {
            var text = string.Empty;

            text += System.Environment.NewLine;
            text += "---------------------------------------------------------------------------" + System.Environment.NewLine;
            text += "                             ROUTE             " + System.Environment.NewLine;

            text += string.Format("Departure: {0}", _route.TimeDeparture.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)) + System.Environment.NewLine;
            text += string.Format("Arrival: {0}", _route.TargetTimeArrival.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)) + System.Environment.NewLine;

            text += "Optimization problem: " + _route.OptimizerSettings.OptimizationType.ToString() + System.Environment.NewLine;

            // Only the four constant-value optimization types add a starred target line, and every
            // other type adds nothing. For example, ExtendedConstantPower with a target of 8000000
            // prints "Constant power: 8.000000 [MW]".
            switch (_route.OptimizerSettings.OptimizationType)
            {
                case OptimizationTypes.ExtendedConstantCalmSeaSpeed:
                    text += "*" + string.Format("Constant calm sea speed: {0:f6}", (_route.TargetCalmSeaSpeed / 0.5144)) + " [knots]" + System.Environment.NewLine;
                    break;
                case OptimizationTypes.ExtendedConstantPower:
                    text += "*" + string.Format("Constant power: {0:f6}", (_route.TargetConstantPower / 1000000)) + " [MW]" + System.Environment.NewLine;
                    break;
                case OptimizationTypes.ExtendedConstantLoad:
                    text += "*" + string.Format("Constant load: {0:f6}", (_route.TargetConstantLoad * 100)) + " [%]" + System.Environment.NewLine;
                    break;
                case OptimizationTypes.ExtendedConstantRPM:
                    text += "*" + string.Format("Constant RPM: {0:f6}", (_route.TargetConstantRPM)) + " [RPM]" + System.Environment.NewLine;
                    break;
                default:
                    break;
            }

            // Draught and trim print with six decimals and the [m] unit, directly from the route.
            text += "Draught: " + string.Format("{0:f6}", _route.Draught) + " [m]" + System.Environment.NewLine;
            text += "Trim: " + string.Format("{0:f6}", _route.Trim) + " [m]" + System.Environment.NewLine;

            text += System.Environment.NewLine + System.Environment.NewLine;

            text += "-----------------------------------------------------" + System.Environment.NewLine;
            text += ResourceStrings.GetString(411766) + System.Environment.NewLine;
            text += System.Environment.NewLine;
            text += "Seq-No  " + System.Environment.NewLine;
            text += "Latitude [deg]   Longitude [deg]" + System.Environment.NewLine;
            text += "-----------------------------------------------------" + System.Environment.NewLine;

            // Prints the first waypoint of every leg and, on the last leg only, its second
            // waypoint as well. For example, legs A-B and B-C list A, B, C. An empty leg list
            // prints just the headings.
            for (int i = 0; i < this._route.Legs.Count; i++)
            {
                // Name, latitude and longitude are concatenated without a separator. Any spacing
                // between them must come from the string forms of Latitude and Longitude.
                text += string.Format("{0}", this._route.Legs[i].Waypoint1.Name);

                text += string.Format("{0}", new Latitude(this._route.Legs[i].Waypoint1.Position.Latitude));
                text += string.Format("{0}", new Longitude(this._route.Legs[i].Waypoint1.Position.Longitude)) + System.Environment.NewLine;

                if (i == (this._route.Legs.Count - 1))
                {
                    text += string.Format("{0}", this._route.Legs[i].Waypoint2.Name);

                    text += string.Format("{0}", new Latitude(this._route.Legs[i].Waypoint2.Position.Latitude));
                    text += string.Format("{0}", new Longitude(this._route.Legs[i].Waypoint2.Position.Longitude)) + System.Environment.NewLine;
                }
            }

            text += "-----------------------------------------------------" + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine;

            text += ResourceStrings.GetString(426987) + System.Environment.NewLine;
            text += ResourceStrings.GetString(427016) + System.Environment.NewLine;
            text += System.Environment.NewLine;
            text += "-----------------------------------------------------------------------------------------------------------------------" + System.Environment.NewLine;
            text += "                     Latitude                                                Longitude                                 " + System.Environment.NewLine;
            text += "-----------------------------------------------------------------------------------------------------------------------" + System.Environment.NewLine;

            // Second table: one row per leg with both end positions and the leg type. For the
            // three fixed leg types, values are read from a cast clone of the leg.
            foreach (Leg leg in _route.Legs)
            {
                text += string.Format("{0}", new Latitude(leg.Waypoint1.Position.Latitude));
                text += string.Format("{0}", new Longitude(leg.Waypoint1.Position.Longitude));

                text += "                         ";

                text += string.Format("{0}", new Latitude(leg.Waypoint2.Position.Latitude));
                text += string.Format("{0}", new Longitude(leg.Waypoint2.Position.Longitude));

                text += "                     ";

                text += string.Format("{0}", leg.LegType);

                // Level6 expects a LegNavigation. The clone is cast with as, so a Level6 leg of
                // another class prints nothing after its type.
                if (leg.LegType == AccessLevel.Level6)
                {
                    Leg aux = leg.Clone() as LegNavigation;
                    if (aux != null) text += string.Format("Fixed ElapsedTime: {0}   ", (aux as LegNavigation)?.FixedElapsedTime);
                }
                else if (leg.LegType == AccessLevel.Level7)
                {
                    // Level7 prints the fixed elapsed time without a label, followed by the
                    // labelled fixed fuel consumption. A clone that is not a LegFixedNavigation
                    // prints nothing.
                    Leg aux = leg.Clone() as LegFixedNavigation;
                    if (aux != null) text += string.Format("{0}    ", (aux as LegFixedNavigation).FixedElapsedTime) + "Fixed FuelConsumption: " + string.Format("{0}    ", (aux as LegFixedNavigation).FixedFuelConsumption);
                }
                else if (leg.LegType == AccessLevel.Level8)
                {
                    // Level8 prints fixed elapsed time, fixed distance and fixed fuel consumption
                    // in that order, all without labels.
                    Leg aux = leg.Clone() as LegFixedNavigationX;
                    if (aux != null) text += string.Format("{0}    ", (aux as LegFixedNavigationX).FixedElapsedTime) + string.Format("{0}    ", (aux as LegFixedNavigationX).FixedDistance) + string.Format("{0}    ", (aux as LegFixedNavigationX).FixedFuelConsumption);
                }
                else
                {
                    // Every leg type other than Level6, Level7 and Level8 gets this placeholder
                    // instead of fixed values.
                    text += "Fixed Time: NaN";
                }

                text += System.Environment.NewLine;
            }

            text += "-----------------------------------------------------------------------------------------------------------------------" + System.Environment.NewLine;

            return text;
        }

        /// <summary>
        /// Writes five settings objects in a fixed order, each after a blank line. They are joined
        /// by string concatenation, so each object's ToString supplies its text, and a null object
        /// adds nothing but the surrounding newlines.
        /// </summary>
        public string SettingsText()
        {
            string text = string.Concat(string.Empty + "---------------------------------------------------------------------------" + System.Environment.NewLine, "                             ROUTE SETTINGS              ", System.Environment.NewLine);

            text += System.Environment.NewLine + this._route.RouteSettings;

            text += System.Environment.NewLine;

            text += System.Environment.NewLine + this._route.EvaluationSettings;

            text += System.Environment.NewLine;

            text += System.Environment.NewLine + this._route.OptimizerSettings;

            text += System.Environment.NewLine;

            text += System.Environment.NewLine + this._route.SaSettings;

            text += System.Environment.NewLine;

            text += System.Environment.NewLine + this._route.DebuggerSettings;

            text += System.Environment.NewLine;

            return text;
        }

        /// <summary>
        /// Three outcomes are possible. Null statistics print only a not-executed notice. An empty
        /// list prints the heading and nothing more. Otherwise a completion message is followed by
        /// one row per entry, in list order.
        /// </summary>
        public string OptimizerStatisticsText()
        {
            var text = string.Empty;

            if (_statistics != null)
            {
                text += "---------------------------------------------------------------" + System.Environment.NewLine;
                text += "                       OPTIMIZATION               " + System.Environment.NewLine;
                text += System.Environment.NewLine;

                if (_statistics.Count > 0)
                {
                    // Only the Finalised flag of the last entry chooses between the completion
                    // message and the iteration-limit message; earlier entries do not affect it.
                    text += _statistics.Last().Finalised ? string.Format("The simulation was successfully completed and the maximum speed was found") + System.Environment.NewLine : string.Format("The simulation was terminated: Reached the maximum allowed number of iterations") + System.Environment.NewLine;
                    text += System.Environment.NewLine;

                    text += "---------------------------------------------------------------" + System.Environment.NewLine;
                    text += "Temperature     Radius      Cost before  Cost after   Total    Without   Illegal   Accepted" + System.Environment.NewLine;
                    text += ResourceStrings.GetString(428661) + System.Environment.NewLine;
                    text += "---------------------------------------------------------------" + System.Environment.NewLine;

                    // Each row gives temperature, adjustment radius and the costs before and after
                    // with six decimals, then the four trial counts with default formatting. The
                    // values are separated by fixed runs of spaces.
                    foreach (OptimizerStatistics statistic in _statistics)
                    {
                        text += string.Format("         ") + string.Format("{0:f6} ", statistic.Temperature);
                        text += "     " + string.Format("{0:f6} ", statistic.AdjustmentRadius);
                        text += "     " + string.Format("{0:f6} ", statistic.CostBefore);
                        text += "     " + string.Format("{0:f6} ", statistic.CostAfter);
                        text += "     " + string.Format("{0} ", statistic.NumberTrials);
                        text += "     " + string.Format("{0} ", statistic.NumberTrialsWithoutImprovement);
                        text += "     " + string.Format("{0} ", statistic.NumberIllegalTrials);
                        text += "     " + string.Format("{0} ", statistic.NumberAcceptedTrials);

                        text += "     " + System.Environment.NewLine;
                    }

                    text += "---------------------------------------------------------------" + System.Environment.NewLine;
                }
            }
            else
            {
                text += "The optimization in this calculation has not been executed" + System.Environment.NewLine;
            }

            return text;
        }

        /// <summary>
        /// The nested Concat calls are read from the innermost outwards: heading, IsValid,
        /// EvaluationState, then EvaluationStateMessage, each on its own line. A null message
        /// leaves its label with nothing after it.
        /// </summary>
        public string ValidationStatusText()
        {
            return
                string.Concat(
                    string.Concat(
                        string.Concat(
                            string.Concat(
                                string.Empty + "---------------------------------------------------------------------------" + System.Environment.NewLine, "                             ROUTE OBJECT STATE              ", System.Environment.NewLine), "Object Is Valid: ", this._route.IsValid.ToString(), System.Environment.NewLine), "Calculation State: ", this._route.EvaluationState.ToString(), System.Environment.NewLine), "Calculation State Message: ", this._route.EvaluationStateMessage, System.Environment.NewLine);
        }

        /// <summary>
        /// The averages block appears only when _iterationPoints is non-null, but it reads the
        /// route's Obtained values rather than the list. The optimization-type line after it is
        /// written whether or not the list exists.
        /// </summary>
        public string OptimizationResultsText()
        {
            string text = string.Empty;

            if (_iterationPoints != null)
            {
                text += "---------------------------------------------------------------" + System.Environment.NewLine;
                text += "           MACHINERY SYSTEM OPERATING POINTS                   " + System.Environment.NewLine;

                text += System.Environment.NewLine;

                var iterationFCD = _route.ObtainedAverageFCD;
                // Each average is nullable, and a null one prints NaN in place of the number.
                // Power is divided by 1,000,000, load multiplied by 100 and speed divided by
                // 0.5144, so a power of 12500000 prints 12.5 [MW] and a load of 0.75 prints 75
                // [%]. The {0} format uses the current culture.
                text += iterationFCD != null ? "AverageFCD: " + string.Format("{0}", (iterationFCD.Value)) + " [kg/NM]" + Environment.NewLine : "AverageFCD: NaN" + Environment.NewLine;

                var iterationPower = _route.ObtainedAveragePower;
                text += iterationPower != null ? "AveragePower: " + string.Format("{0}", (iterationPower.Value / 1000000)) + " [MW]" + System.Environment.NewLine : "AveragePower: NaN" + System.Environment.NewLine;

                var iterationRPM = _route.ObtainedAverageRPM;
                text += iterationRPM != null ? "AverageRPM: " + string.Format("{0}", (iterationRPM.Value)) + " [RPM]" + System.Environment.NewLine : "AverageRPM: NaN" + System.Environment.NewLine;

                var iterationLoad = _route.ObtainedAverageLoad;
                text += iterationLoad != null ? "AverageLoad: " + string.Format("{0}", (iterationLoad.Value * 100)) + " [%]" + System.Environment.NewLine : "AverageLoad: NaN" + System.Environment.NewLine;

                var iterationSpeed = _route.ObtainedAverageSpeed;
                text += iterationSpeed != null ? "AverageSpeed: " + string.Format("{0}", (iterationSpeed.Value / 0.5144)) + " [knots]" + System.Environment.NewLine : "AverageSpeed: NaN" + System.Environment.NewLine;
            }

            // Pairs of optimization types share a line. The ETA-optimal-speed and
            // average-speed-optimal-speed types print the iteration FCD, and the fixed-ETA and
            // constant-power average-speed types print the iteration power. Types without a case
            // add nothing.
            switch (_route.OptimizerSettings.OptimizationType)
            {
                case OptimizationTypes.ExtendedFixedETAOptimalSpeed:
                case OptimizationTypes.ExtendedFixedAverageSpeedOptimalSpeed:
                    text += System.Environment.NewLine + "VariableAverageFCD: " + string.Format("{0}", (_route.IterationFCD)) + " [kg/NM]" + System.Environment.NewLine;
                    break;
                case OptimizationTypes.ExtendedFixedETA:
                case OptimizationTypes.ExtendedFixedAverageSpeedConstPower:
                    text += System.Environment.NewLine + "VariableAveragePower: " + string.Format("{0}", (_route.IterationPower / 1000000)) + " [MW]" + System.Environment.NewLine;
                    break;
                case OptimizationTypes.ExtendedFixedETAConstLoad:
                    text += System.Environment.NewLine + "VariableAverageLoad: " + string.Format("{0}", (_route.IterationLoad * 100)) + " [%]" + System.Environment.NewLine;
                    break;
                case OptimizationTypes.ExtendedFixedETAConstRPM:
                    text += System.Environment.NewLine + "VariableAverageRPM: " + string.Format("{0}", (_route.IterationRPM)) + " [RPM]" + System.Environment.NewLine;
                    break;
                case OptimizationTypes.ExtendedFixedETAConstSpeed:
                    text += System.Environment.NewLine + "VariableSpeed: " + string.Format("{0}", (_route.IterationSpeed / 0.5144)) + " [knots]" + System.Environment.NewLine;
                    break;
                default:
                    break;
            }

            return text;
        }


        /// <summary>
        /// Prints one line per evaluation point: type or leg label, propulsion state, time,
        /// truncation flags, elapsed times, position, speeds, power, load, RPM, distances, fuel
        /// values, depths and weather. Nothing is written when _evaluationPoints is null. Text is
        /// joined with string concatenation.
        /// </summary>
        public string EvaluationPointsDetail()
        {
            var text = string.Empty;

            if (_evaluationPoints != null)
            {
                text += "--------------------------------------------------------------------------------------------------------------------------------------------------------------------" + System.Environment.NewLine;
                text += "                                                                                         OPTIMIZED RESULT MEASUREMENT POINTS                             " + System.Environment.NewLine;

                text += System.Environment.NewLine;

                text += "---------------------------------------------------------------------------------------------------------------" + System.Environment.NewLine;
                text += "Route Section        Machine      Time               Lat          Lon          Heading    V.Speed M.Speed  " + System.Environment.NewLine;

                text +=
                    "Power         Power SEM      Load       RPM        Segment               Segment        Total         FCD          Under      Min           Sig        DirWave    Wind       Wind       Current    Current  " +
                    System.Environment.NewLine;

                text +=
                    "[MW]          [MW]           [%]        [RPM]         Distance [NM]         Rel.Dist.     Rel.Dist.    [kg/NM]      K.Clear.     D.Depth       H.[m]       [deg]      H.[m]      [deg]      Speed     [deg]    " +
                    System.Environment.NewLine;

                text += "---------------------------------------------------------------------------------------------------------------" + System.Environment.NewLine;

                foreach (var point in _evaluationPoints)
                {
                    // Type column: an Installing point gets a leg-type label, except when it is
                    // the last point in the list. The other listed types get fixed tags, and any
                    // other value gets ten spaces.
                    switch (point.Type)
                    {
                        case PackageState.Installing:
                            text += string.Format("");

                            // A point counts as last when Equals returns true against the final
                            // list element. That point gets a resource string in place of its leg
                            // label.
                            if (point.Equals(_evaluationPoints.Last()))
                            {
                                text += ResourceStrings.GetString(432860);
                            }
                            else
                            {
                                // Level7 and Level8 share the L.F.N label. Leg types without a
                                // case get the same resource string as the last point.
                                switch (point.LegType)
                                {
                                    case AccessLevel.Level6:
                                        text += string.Format("L.N.ETA    ");
                                        break;
                                    case AccessLevel.Level7:
                                        text += "L.F.N        ";
                                        break;
                                    case AccessLevel.Level8:
                                        text += "L.F.N        ";
                                        break;
                                    case AccessLevel.Level2:
                                        text += "L.N.FLOW     ";
                                        break;
                                    case AccessLevel.Level1:
                                        text += "L.OP.SP      ";
                                        break;
                                    case AccessLevel.Level3:
                                        text += "L.SP.LIM     ";
                                        break;
                                    case AccessLevel.Level4:
                                        text += "L.ADCP.N.ETA";
                                        break;
                                    default:
                                        text += ResourceStrings.GetString(432860);
                                        break;
                                }
                            }
                            break;
                        case PackageState.Downloaded:
                            text += string.Format("STP        ");
                            break;
                        case PackageState.Failed:
                            text += string.Format("WPOC       ");
                            break;
                        case PackageState.Downloading:
                            text += string.Format("WPSC       ");
                            break;
                        case PackageState.Removed:
                            text += string.Format("WPSH       ");
                            break;
                        default:
                            text += string.Format("          ");
                            break;
                    }

                    // Propulsion state column: Option1 shows the propulsion plant ID, Option3
                    // prints IDLE, Option2 prints BP., Option0 prints a resource string, and any
                    // other value prints two dots.
                    switch (point.PropulsionState)
                    {
                        case SeaSeverity.Option0:
                            text += ResourceStrings.GetString(432860);
                            break;
                        case SeaSeverity.Option3:
                            text += string.Format("IDLE       ");
                            break;
                        case SeaSeverity.Option1:
                            text += string.Format("{0}       ", point.PropulsionPlantID) + "     ";
                            break;
                        case SeaSeverity.Option2:
                            text += string.Format("BP.        ");
                            break;
                        default:
                            text += string.Format("..         ");
                            break;
                    }

                    // The time is written to the millisecond with the invariant format info,
                    // followed by a single space.
                    text += string.Concat(point.Time.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)) + ' ';

                    // Max is tested first, so a point with both truncation flags set shows (Max).
                    // Points with neither flag get spaces in place of the flag.
                    if (point.IsMaxPowerTruncated)
                    {
                        text += string.Format("(Max) ");
                    }
                    else if (point.IsMinPowerTruncated)
                    {
                        text += string.Format("(Min) ");
                    }
                    else
                    {
                        text += string.Format("     ");
                    }


                    text += point.IsVoluntarySpeedTruncated ? string.Format("(ES)  ") : string.Format("     ");

                    // Local and total elapsed times print with six decimals and a trailing space,
                    // or as a run of spaces when the value is NaN.
                    text += double.IsNaN(point.LocalTimeElapsed) ? string.Format("                       ") : "" + string.Format("{0:f6}", point.LocalTimeElapsed) + ' ';

                    text += double.IsNaN(point.TimeElapsed) ? string.Format("                       ") : "" + string.Format("{0:f6}", point.TimeElapsed) + ' ';

                    // A missing Position prints blanks in the latitude column.
                    if (point.Position == null || double.IsNaN(point.Position.Latitude))
                    {
                        text += string.Format("        ");
                    }
                    else if (point.Position != null)
                    {
                        text += "" + string.Format("{0:f2}", point.Position.Latitude) + ' ';
                    }

                    if (point.Position != null)
                    {
                        // Longitude and heading are written only inside the Position check. A NaN
                        // longitude prints spaces instead of a number.
                        text += double.IsNaN(point.Position.Longitude) ? string.Format("        ") : "" + string.Format("{0:f2}", point.Position.Longitude) + ' ';

                        if (point.Position != null)
                        {
                            // Dividing by π/180 converts the heading from radians to degrees, so
                            // 1.5707963 prints as 90.00.
                            var headingDegrees = point.Position.Heading / 0.017453292519943295;
                            text += double.IsNaN(headingDegrees) ? string.Format("    ") : "" + string.Format("{0:f2}", headingDegrees) + ' ';
                        }
                    }

                    // Instantaneous and average speeds are divided by 0.5144 to give knots. NaN
                    // survives the division, so the IsNaN test still catches a missing speed.
                    var iSpeed = point.InstantaneousSpeed / 0.5144;
                    text += double.IsNaN(iSpeed) ? string.Format("    ") : "" + string.Format("{0:f6}", iSpeed) + ' ';

                    iSpeed = point.AverageSpeed / 0.5144;
                    text += double.IsNaN(iSpeed) ? string.Format("    ") : "" + string.Format("{0:f6}", iSpeed) + ' ';

                    // Power is divided by 1,000,000 and load multiplied by 100 before the NaN
                    // test, using the same rule as the speeds.
                    var iPower = point.Power / 1000000;
                    text += double.IsNaN(iPower) ? string.Format("    ") : "" + string.Format("{0:f6}", iPower) + ' ';

                    var iLoad = 100 * point.Load;
                    text += double.IsNaN(iLoad) ? string.Format("        ") : "" + string.Format("{0:f6}", iLoad) + ' ';

                    text += double.IsNaN(point.RPM) ? string.Format("         ") : "" + string.Format("{0:f6}", point.RPM) + ' ';

                    // The segment and total distance columns take their format strings from the
                    // resources. The other numeric columns use six decimals.
                    text += double.IsNaN(point.SegmentDistance) ? string.Format("         ") : "" + string.Format(ResourceStrings.GetString(433436), point.SegmentDistance) + ' ';

                    text += double.IsNaN(point.Distance) ? string.Format("                       ") : "" + string.Format(ResourceStrings.GetString(433451), point.Distance) + ' ';

                    text += double.IsNaN(point.RelativeSegmentDistance) ? string.Format("    ") : "" + string.Format("{0:f6}", point.RelativeSegmentDistance) + ' ';

                    text += double.IsNaN(point.RelativeDistance) ? string.Format("    ") : "" + string.Format("{0:f6}", point.RelativeDistance) + ' ';

                    text += double.IsNaN(point.FuelConsumptionPerSecond) ? string.Format("    ") : "" + string.Format("{0:f6}", point.FuelConsumptionPerSecond) + ' ';

                    text += double.IsNaN(point.SegmentFuelConsumption) ? string.Format("                       ") : "" + string.Format("{0:f6}", point.SegmentFuelConsumption) + ' ';

                    text += double.IsNaN(point.AccumulatedFuelConsumption) ? string.Format("        ") : "" + string.Format("{0:f6}", point.AccumulatedFuelConsumption) + ' ';

                    // Derivatives at or below -100 are printed in fixed notation, and every other
                    // value uses scientific notation. For example, -250.5 prints as -250.500000
                    // and 0.0123 prints as 1.230000e-002.
                    if (double.IsNaN(point.FuelConsumptionDerivative))
                    {
                        text += string.Format("         ");
                    }
                    else if (point.FuelConsumptionDerivative <= -100)
                    {
                        text += "" + string.Format("{0:f6}", point.FuelConsumptionDerivative) + ' ';
                    }
                    else
                    {
                        text += "" + string.Format("{0:e6}", point.FuelConsumptionDerivative) + ' ';
                    }

                    // A NaN depth prints spaces. When under-keel checking is on and the leg type
                    // is not Level6, Level7 or Level8, a clearance below the minimum prints **
                    // instead of the depth. With depth 12.0, draught 10.5 and minimum 2.0, the
                    // clearance is 1.5, so ** is printed.
                    if (double.IsNaN(point.WaterDepth))
                    {
                        text += string.Format("         ");
                    }
                    else
                    {
                        if (_route.RouteSettings.CheckUnderKeelClearance && point.LegType != AccessLevel.Level6 && point.LegType != AccessLevel.Level7 && point.LegType != AccessLevel.Level8)
                        {
                            if ((point.WaterDepth - _route.Draught) < _route.RouteSettings.MinimumUnderKeelClearance)
                            {
                                text += string.Format("**       ");
                            }
                            else
                            {
                                // A non-negative depth prints with two decimals. A negative depth
                                // is shown as N/A with the value in parentheses, for example
                                // N/A(-3.00).
                                text += point.WaterDepth >= 0 ? "" + string.Format("{0:f2}", point.WaterDepth) + ' ' : "N/A(" + string.Format("{0:f2}", point.WaterDepth) + ")";
                            }
                        }
                        else
                        {
                            text += point.WaterDepth >= 0 ? "" + string.Format("{0:f2}", point.WaterDepth) + ' ' : "N/A(" + string.Format("{0:f2}", point.WaterDepth) + ")";
                        }
                    }

                    if (double.IsNaN(point.MinimumWaterDepth))
                    {
                        text += string.Format("         ");
                    }
                    else
                    {
                        text += point.WaterDepth >= 0 ? "" + string.Format("{0:f2}", point.MinimumWaterDepth) + ' ' : "N/A(" + string.Format("{0:f2}", point.MinimumWaterDepth) + ")";
                    }

                    // Weather columns: a negative wave height, wind speed or current speed prints
                    // an N/A form showing the value. A negative direction has 360 added once, so
                    // -30 prints as 330.00 while -400 would print as -40.00. Without weather data,
                    // six four-space blanks stand in.
                    if (point.WeatherData != null)
                    {
                        text += point.WeatherData.DominantWaveData.Height >= 0 ? "" + string.Format("{0:f6}", point.WeatherData.DominantWaveData.Height) + ' ' : "N/A(" + string.Format("{0}", point.WeatherData.DominantWaveData.Height) + ")";
                        text += point.WeatherData.DominantWaveData.Direction >= 0
                            ? "" + string.Format("{0:f2}", point.WeatherData.DominantWaveData.Direction) + ' '
                            : "" + string.Format("{0:f2}", (point.WeatherData.DominantWaveData.Direction + 360)) + ' ';

                        text += point.WeatherData.WindData.MeanSpeed >= 0 ? "" + string.Format("{0:f6}", point.WeatherData.WindData.MeanSpeed) + ' ' : "*N/A(" + string.Format("{0}", point.WeatherData.WindData.MeanSpeed) + ")";
                        text += point.WeatherData.WindData.Direction >= 0
                            ? "" + string.Format("{0:f2}", point.WeatherData.WindData.Direction) + ' '
                            : "" + string.Format("{0:f2}", (point.WeatherData.WindData.Direction + 360)) + ' ';

                        // Current speed is converted to knots before the sign test. The divisor is
                        // positive, so the sign and the N/A decision are unchanged.
                        var oSpeed = point.WeatherData.CurrentData.Speed / 0.5144;
                        text += oSpeed >= 0 ? "" + string.Format("{0:f6}", oSpeed) + ' ' : "N/A(" + string.Format("{0}", oSpeed) + ")";
                        text += point.WeatherData.CurrentData.Direction >= 0
                            ? "" + string.Format("{0:f2}", point.WeatherData.CurrentData.Direction) + ' '
                            : "" + string.Format("{0:f2}", (point.WeatherData.CurrentData.Direction + 360)) + ' ';

                        text += "";
                    }
                    else
                    {
                        text += string.Format("    ");
                        text += string.Format("    ");
                        text += string.Format("    ");
                        text += string.Format("    ");
                        text += string.Format("    ");
                        text += string.Format("    ");
                        text += "";
                    }

                    text += System.Environment.NewLine;
                }

                text += "---------------------------------------------------------------------------------------------------------------" + System.Environment.NewLine;
                // The two legend lines close the section after the rule that follows the last
                // point.
                text += "R.S.PORT  = Route Section Port Start" + System.Environment.NewLine;
                text += "R.S.SPEED = Route Section Speed Table Start" + System.Environment.NewLine;
            }

            return text;
        }

        /// <summary>
        /// Lists _iterationPoints with a StringBuilder, and writes nothing when the list is null.
        /// Compared with the evaluation listings, it has no propulsion column, latitude, longitude,
        /// elapsed times, instantaneous speed, distances or minimum depth.
        /// </summary>
        public string EvaluationPointsCsv()
        {
            StringBuilder text = new StringBuilder();

            if (_iterationPoints != null)
            {
                text.AppendLine("----------------------------------------------------------------------------------------------------------------------------------------------------------");
                text.AppendLine("                                                                  ITERATION RESULT MEASUREMENT POINTS                             ");

                text.AppendLine();

                text.AppendLine("-----------------------------------------------------------------------------------------------------------------------------------------------------------------");
                text.AppendLine("Route Section        Time               Lat          Lon          Heading    V.Speed  M. Speed  Power      Power SEM      Load         RPM       ");

                text.AppendLine(
                    "Segment                 Segment        Total         FCD          Under        Min          Sig        DirWave    Wind       Wind       Current    Current  ");

                text.AppendLine(
                    "Distance [NM]           Rel.Dist.     Rel.Dist.    [kg/NM]      K.Clear.     D.Depth      H.[m]       [deg]      H.[m]      [deg]      Speed     [deg]    ");

                text.AppendLine("-----------------------------------------------------------------------------------------------------------------------------------------------------------------");

                foreach (var point in _iterationPoints)
                {
                    // Every point gets a type tag, which is empty for Installing, and then a leg
                    // label. The leg label is not limited to Installing points here as it is in
                    // the evaluation listings.
                    switch (point.Type)
                    {
                        case PackageState.Installing:
                            text.Append(string.Format(""));
                            break;
                        case PackageState.Downloaded:
                            text.Append(string.Format("STP        "));
                            break;
                        case PackageState.Failed:
                            text.Append(string.Format("WPOC       "));
                            break;
                        case PackageState.Downloading:
                            text.Append(string.Format("WPSC       "));
                            break;
                        case PackageState.Removed:
                            text.Append(string.Format("WPSH       "));
                            break;
                        default:
                            text.Append(string.Format("          "));
                            break;
                    }

                    // The point that Equals the final list element gets a resource string instead
                    // of its leg label. Every other point gets a label chosen by its leg type.
                    if (point.Equals(_iterationPoints.Last()))
                    {
                        text.Append(ResourceStrings.GetString(432860));
                    }
                    else
                    {
                        switch (point.LegType)
                        {
                            case AccessLevel.Level6:
                                text.Append(string.Format("L.N.ETA    "));
                                break;
                            case AccessLevel.Level7:
                                text.Append("L.F.N        ");
                                break;
                            case AccessLevel.Level8:
                                text.Append("L.F.N        ");
                                break;
                            case AccessLevel.Level2:
                                text.Append("L.N.FLOW     ");
                                break;
                            case AccessLevel.Level1:
                                text.Append("L.OP.SP      ");
                                break;
                            case AccessLevel.Level3:
                                text.Append("L.SP.LIM     ");
                                break;
                            case AccessLevel.Level4:
                                text.Append("L.ADCP.N.ETA");
                                break;
                            default:
                                text.Append(ResourceStrings.GetString(432860));
                                break;
                        }
                    }

                    text.Append(point.Time.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + ' ');

                    // Max is checked before Min, so a point with both truncation flags shows
                    // (Max).
                    if (point.IsMaxPowerTruncated)
                    {
                        text.Append(string.Format("(Max) "));
                    }
                    else if (point.IsMinPowerTruncated)
                    {
                        text.Append(string.Format("(Min) "));
                    }
                    else
                    {
                        text.Append(string.Format("     "));
                    }


                    text.Append(point.IsVoluntarySpeedTruncated ? string.Format("(ES)  ") : string.Format("     "));

                    // A null Position prints four spaces for the heading, so later columns keep
                    // their place.
                    if (point.Position != null)
                    {
                        var headingDegrees = point.Position.Heading / 0.017453292519943295;
                        text.Append(double.IsNaN(headingDegrees) ? string.Format("    ") : "" + string.Format("{0:f2}", headingDegrees) + ' ');
                    }
                    else
                    {
                        text.Append(string.Format("    "));
                    }

                    // Only the average speed is listed, divided by 0.5144 to give knots.
                    var iSpeed = point.AverageSpeed / 0.5144;
                    text.Append(double.IsNaN(iSpeed) ? string.Format("    ") : "" + string.Format("{0:f6}", iSpeed) + ' ');

                    var iPower = point.Power / 1000000;
                    text.Append(double.IsNaN(iPower) ? string.Format("    ") : "" + string.Format("{0:f6}", iPower) + ' ');

                    var iLoad = 100 * point.Load;
                    text.Append(double.IsNaN(iLoad) ? string.Format("        ") : "" + string.Format("{0:f6}", iLoad) + ' ');

                    text.Append(double.IsNaN(point.RPM) ? string.Format("         ") : "" + string.Format("{0:f6}", point.RPM) + ' ');

                    text.Append(double.IsNaN(point.FuelConsumptionPerSecond) ? string.Format("    ") : "" + string.Format("{0:f6}", point.FuelConsumptionPerSecond) + ' ');

                    text.Append(double.IsNaN(point.SegmentFuelConsumption) ? string.Format("                       ") : "" + string.Format("{0:f6}", point.SegmentFuelConsumption) + ' ');

                    text.Append(double.IsNaN(point.AccumulatedFuelConsumption) ? string.Format("           ") : "" + string.Format("{0:f6}", point.AccumulatedFuelConsumption) + ' ');

                    // Same derivative rule as the evaluation listings: fixed notation at or below
                    // -100, scientific notation otherwise.
                    if (double.IsNaN(point.FuelConsumptionDerivative))
                    {
                        text.Append(string.Format("         "));
                    }
                    else if (point.FuelConsumptionDerivative <= -100)
                    {
                        text.Append("" + string.Format("{0:f6}", point.FuelConsumptionDerivative) + ' ');
                    }
                    else
                    {
                        text.Append("" + string.Format("{0:e6}", point.FuelConsumptionDerivative) + ' ');
                    }

                    if (double.IsNaN(point.WaterDepth))
                    {
                        text.Append(string.Format("         "));
                    }
                    else
                    {
                        // The under-keel test matches the evaluation listings: depth minus draught
                        // is compared with the minimum clearance only for leg types other than
                        // Level6, Level7 and Level8.
                        if (_route.RouteSettings.CheckUnderKeelClearance && point.LegType != AccessLevel.Level6 && point.LegType != AccessLevel.Level7 && point.LegType != AccessLevel.Level8)
                        {
                            if ((point.WaterDepth - _route.Draught) < _route.RouteSettings.MinimumUnderKeelClearance)
                            {
                                text.Append(string.Format("**       "));
                            }
                            else
                            {
                                // A negative depth prints N/A(value) with default number
                                // formatting rather than two decimals, followed by a space.
                                text.Append(point.WaterDepth >= 0 ? "" + string.Format("{0:f2}", point.WaterDepth) + ' ' : "" + string.Format("N/A({0})", point.WaterDepth) + ' ');
                            }
                        }
                        else
                        {
                            text.Append(point.WaterDepth >= 0 ? "" + string.Format("{0:f2}", point.WaterDepth) + ' ' : "" + string.Format("N/A({0})", point.WaterDepth) + ' ');
                        }
                    }

                    if (point.WeatherData != null)
                    {
                        // Negative wave, wind and current magnitudes are wrapped as *N/A(value)*
                        // with a trailing space. Negative directions have 360 added once, as in
                        // the other listings.
                        text.Append(point.WeatherData.DominantWaveData.Height >= 0 ? string.Format("{0:f6}", point.WeatherData.DominantWaveData.Height) + ' ' : string.Format("*N/A({0})*", point.WeatherData.DominantWaveData.Height) + ' ');
                        text.Append(point.WeatherData.DominantWaveData.Direction >= 0 ? string.Format("{0:f2}", point.WeatherData.DominantWaveData.Direction) + ' ' : string.Format("{0:f2}", (point.WeatherData.DominantWaveData.Direction + 360)) + ' ');

                        text.Append(point.WeatherData.WindData.MeanSpeed >= 0 ? string.Format("{0:f6}", point.WeatherData.WindData.MeanSpeed) + ' ' : string.Format("*N/A({0})*", point.WeatherData.WindData.MeanSpeed) + ' ');
                        text.Append(point.WeatherData.WindData.Direction >= 0 ? string.Format("{0:f2}", point.WeatherData.WindData.Direction) + ' ' : string.Format("{0:f2}", (point.WeatherData.WindData.Direction + 360)) + ' ');

                        var oSpeed = point.WeatherData.CurrentData.Speed / 0.5144;
                        text.Append(oSpeed >= 0 ? string.Format("{0:f6}", oSpeed) + ' ' : string.Format("*N/A({0})*", oSpeed) + ' ');
                        text.Append(point.WeatherData.CurrentData.Direction >= 0 ? string.Format("{0:f2}", point.WeatherData.CurrentData.Direction) + ' ' : string.Format("{0:f2}", (point.WeatherData.CurrentData.Direction + 360)) + ' ');

                        text.Append("");
                    }
                    else
                    {
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append("");
                    }

                    text.AppendLine();
                }

                text.AppendLine("-----------------------------------------------------------------------------------------------------------------------------------------------------------------");
                text.AppendLine("R.S.PORT  = Route Section Port Start");
                text.AppendLine("R.S.SPEED = Route Section Speed Table Start");
            }

            return text.ToString();
        }

        /// <summary>
        /// Lists _evaluationPoints with a StringBuilder, in the layout of EvaluationPointsDetail
        /// but without elapsed times, latitude, longitude, distances and minimum depth. Nothing is
        /// written when the list is null.
        /// </summary>
        public string EvaluationPointsTable()
        {
            StringBuilder text = new StringBuilder();

            if (_evaluationPoints != null)
            {
                text.AppendLine("----------------------------------------------------------------------------------------------------------------------------------------------");
                text.AppendLine("        MEASUREMENT POINTS FOR THE FUEL CONSIUMPTION DERIVATIVES USED IN THE LAST OPTIMIZATION ITERATION                                 ");
                text.AppendLine();
                text.AppendLine("-----------------------------------------------------------------------------------------------------------------------------------------------");
                text.AppendLine("Route Section        Time               Lat          Lon          Heading    V.Speed  M.Speed    Power      Load         RPM        ");

                text.AppendLine(
                    "FCPerSec    Segment          Accum.        FCD          Under        Min       Sig.Wave   DirWave    Wind       Wind       Current    Current   ");

                text.AppendLine(
                    "[kg/s]     FC.          F.Cons.       [kg/NM]      K.Clear.     D.Depth    H.[m]         [deg]      H.[m]      [deg]      Speed     [deg]     ");

                text.AppendLine("-----------------------------------------------------------------------------------------------------------------------------------------------");

                foreach (var point in _evaluationPoints)
                {
                    // Type and leg labelling match EvaluationPointsDetail: only Installing points
                    // get a leg label, and the point equal to the last element gets the resource
                    // string.
                    switch (point.Type)
                    {
                        case PackageState.Installing:
                            text.Append(string.Format(""));

                            if (point.Equals(_evaluationPoints.Last()))
                            {
                                text.Append(ResourceStrings.GetString(432860));
                            }
                            else
                            {
                                switch (point.LegType)
                                {
                                    case AccessLevel.Level6:
                                        text.Append(string.Format("L.N.ETA    "));
                                        break;
                                    case AccessLevel.Level7:
                                        text.Append("L.F.N        ");
                                        break;
                                    case AccessLevel.Level8:
                                        text.Append("L.F.N        ");
                                        break;
                                    case AccessLevel.Level2:
                                        text.Append("L.N.FLOW     ");
                                        break;
                                    case AccessLevel.Level1:
                                        text.Append("L.OP.SP      ");
                                        break;
                                    case AccessLevel.Level3:
                                        text.Append("L.SP.LIM     ");
                                        break;
                                    case AccessLevel.Level4:
                                        text.Append("L.ADCP.N.ETA");
                                        break;
                                    default:
                                        text.Append(ResourceStrings.GetString(432860));
                                        break;
                                }
                            }
                            break;
                        case PackageState.Downloaded:
                            text.Append(string.Format("STP        "));
                            break;
                        case PackageState.Failed:
                            text.Append(string.Format("WPOC       "));
                            break;
                        case PackageState.Downloading:
                            text.Append(string.Format("WPSC       "));
                            break;
                        case PackageState.Removed:
                            text.Append(string.Format("WPSH       "));
                            break;
                        default:
                            text.Append(string.Format("          "));
                            break;
                    }

                    // Propulsion state column as in EvaluationPointsDetail: plant ID for Option1,
                    // IDLE for Option3, BP. for Option2, a resource string for Option0, and two
                    // dots otherwise.
                    switch (point.PropulsionState)
                    {
                        case SeaSeverity.Option0:
                            text.Append(ResourceStrings.GetString(432860));
                            break;
                        case SeaSeverity.Option3:
                            text.Append(string.Format("IDLE       "));
                            break;
                        case SeaSeverity.Option1:
                            text.Append(string.Format("{0}       ", point.PropulsionPlantID) + "     ");
                            break;
                        case SeaSeverity.Option2:
                            text.Append(string.Format("BP.        "));
                            break;
                        default:
                            text.Append(string.Format("..         "));
                            break;
                    }

                    // The time is written to the millisecond with the invariant format info, so it
                    // reads the same on any machine.
                    text.Append(point.Time.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + ' ');

                    if (point.IsMaxPowerTruncated)
                    {
                        text.Append(string.Format("(Max) "));
                    }
                    else if (point.IsMinPowerTruncated)
                    {
                        text.Append(string.Format("(Min) "));
                    }
                    else
                    {
                        text.Append(string.Format("     "));
                    }

                    text.Append(point.IsVoluntarySpeedTruncated ? string.Format("(ES)  ") : string.Format("     "));

                    // A point without a Position gets a blank heading, as in the iteration listing.
                    var headingDegrees = point.Position != null ? point.Position.Heading / 0.017453292519943295 : double.NaN;
                    text.Append(double.IsNaN(headingDegrees) ? string.Format("    ") : "" + string.Format("{0:f2}", headingDegrees) + ' ');

                    // Instantaneous speed, then average speed, are converted to knots by dividing
                    // by 0.5144. A NaN value prints four spaces.
                    var iSpeed = point.InstantaneousSpeed / 0.5144;
                    text.Append(double.IsNaN(iSpeed) ? string.Format("    ") : "" + string.Format("{0:f6}", iSpeed) + ' ');

                    iSpeed = point.AverageSpeed / 0.5144;
                    text.Append(double.IsNaN(iSpeed) ? string.Format("    ") : "" + string.Format("{0:f6}", iSpeed) + ' ');

                    // Power in millions and load in percent follow, for example 0.6 load prints
                    // 60.000000, then RPM with six decimals.
                    var iPower = point.Power / 1000000;
                    text.Append(double.IsNaN(iPower) ? string.Format("    ") : "" + string.Format("{0:f6}", iPower) + ' ');

                    var iLoad = 100 * point.Load;
                    text.Append(double.IsNaN(iLoad) ? string.Format("        ") : "" + string.Format("{0:f6}", iLoad) + ' ');

                    text.Append(double.IsNaN(point.RPM) ? string.Format("         ") : "" + string.Format("{0:f6}", point.RPM) + ' ');

                    // Fuel per second and the segment and accumulated fuel consumption print with
                    // six decimals, or as runs of spaces when NaN.
                    text.Append(double.IsNaN(point.FuelConsumptionPerSecond) ? string.Format("    ") : "" + string.Format("{0:f6}", point.FuelConsumptionPerSecond) + ' ');

                    text.Append(double.IsNaN(point.SegmentFuelConsumption) ? string.Format("                       ") : "" + string.Format("{0:f6}", point.SegmentFuelConsumption) + ' ');

                    text.Append(double.IsNaN(point.AccumulatedFuelConsumption) ? string.Format("                       ") : "" + string.Format("{0:f6}", point.AccumulatedFuelConsumption) + ' ');

                    // A derivative at or below -100 prints in fixed notation, and any other
                    // non-NaN value prints in scientific notation.
                    if (double.IsNaN(point.FuelConsumptionDerivative))
                    {
                        text.Append(string.Format("         "));
                    }
                    else if (point.FuelConsumptionDerivative <= -100)
                    {
                        text.Append("" + string.Format("{0:f6}", point.FuelConsumptionDerivative) + ' ');
                    }
                    else
                    {
                        text.Append("" + string.Format("{0:e6}", point.FuelConsumptionDerivative) + ' ');
                    }

                    // Depth follows the same under-keel rule as EvaluationPointsDetail, printing
                    // ** when depth minus draught is below the configured minimum on a checked leg
                    // type.
                    if (double.IsNaN(point.WaterDepth))
                    {
                        text.Append(string.Format("         "));
                    }
                    else
                    {
                        if (_route.RouteSettings.CheckUnderKeelClearance && point.LegType != AccessLevel.Level6 && point.LegType != AccessLevel.Level7 && point.LegType != AccessLevel.Level8)
                        {
                            if ((point.WaterDepth - _route.Draught) < _route.RouteSettings.MinimumUnderKeelClearance)
                            {
                                text.Append(string.Format("**       "));
                            }
                            else
                            {
                                text.Append(point.WaterDepth >= 0 ? "" + string.Format("{0:f2}", point.WaterDepth) + ' ' : "N/A(" + string.Format("{0:f2}", point.WaterDepth) + ")");
                            }
                        }
                        else
                        {
                            text.Append(point.WaterDepth >= 0 ? "" + string.Format("{0:f2}", point.WaterDepth) + ' ' : "N/A(" + string.Format("{0:f2}", point.WaterDepth) + ")");
                        }
                    }

                    // Weather values use the same sign rules as EvaluationPointsDetail. Six
                    // four-space blanks replace them when WeatherData is null.
                    if (point.WeatherData != null)
                    {
                        text.Append(point.WeatherData.DominantWaveData.Height >= 0 ? "" + string.Format("{0:f6}", point.WeatherData.DominantWaveData.Height) + ' ' : "N/A(" + string.Format("{0}", point.WeatherData.DominantWaveData.Height) + ")");
                        text.Append(point.WeatherData.DominantWaveData.Direction >= 0 ? "" + string.Format("{0:f2}", point.WeatherData.DominantWaveData.Direction) + ' ' : "" + string.Format("{0:f2}", (point.WeatherData.DominantWaveData.Direction + 360)) + ' ');

                        text.Append(point.WeatherData.WindData.MeanSpeed >= 0 ? "" + string.Format("{0:f6}", point.WeatherData.WindData.MeanSpeed) + ' ' : "*N/A(" + string.Format("{0}", point.WeatherData.WindData.MeanSpeed) + ")");
                        text.Append(point.WeatherData.WindData.Direction >= 0 ? "" + string.Format("{0:f2}", point.WeatherData.WindData.Direction) + ' ' : "" + string.Format("{0:f2}", (point.WeatherData.WindData.Direction + 360)) + ' ');

                        var oSpeed = point.WeatherData.CurrentData.Speed / 0.5144;
                        text.Append(oSpeed >= 0 ? "" + string.Format("{0:f6}", oSpeed) + ' ' : "N/A(" + string.Format("{0}", oSpeed) + ")");
                        text.Append(point.WeatherData.CurrentData.Direction >= 0 ? "" + string.Format("{0:f2}", point.WeatherData.CurrentData.Direction) + ' ' : "" + string.Format("{0:f2}", (point.WeatherData.CurrentData.Direction + 360)) + ' ');

                        text.Append("");
                    }
                    else
                    {
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append(string.Format("    "));
                        text.Append("");
                    }

                    text.AppendLine();
                }

                // The closing rule and the two legend lines are written only when the list exists,
                // so a null list returns an empty string.
                text.AppendLine("-----------------------------------------------------------------------------------------------------------------------------------------------");
                text.AppendLine("R.S.PORT  = Route Section Port Start");
                text.AppendLine("R.S.SPEED = Route Section Speed Table Start");
            }

            return text.ToString();
        }
    }


}
