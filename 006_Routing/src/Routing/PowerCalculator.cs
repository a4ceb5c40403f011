/*
 * Evaluates a vessel operating point (power, RPM and fuel flow) for a given time, position, load
 * and course, and offers capped and single-value views of it. CalculatePower takes the schedule
 * event for that time, or a default event on the default plant when there is no schedule. For the
 * Option1 state it selects the plant, reads depth and weather through the Facade, resolves
 * current, wind, wave and swell relative to the course, and asks the plant's performance model for
 * the result. Other states yield points filled with NaN. Facade must be set before CalculatePower
 * runs, and UpdateSchedule and CopyFrom also dereference Schedule and Settings without null
 * checks.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using LORVETRO.NorreDor.Bathymetry;
using LORVETRO.NorreDor.Data;
using LORVETRO.NorreDor.RouteCalculator;

namespace Routing
{
    internal class PowerCalculator
    {
        /// <summary>
        /// Degrees-to-radians factor, π/180, used to project the current onto the course.
        /// </summary>
        private const double DegToRad = 0.017453292519943295;

        private double draft;

        public PowerCalculator()
        {
            draft = 0.0;
            Trim = 0.0;
            Facade = new Facade();
            Schedule = new EventSchedule();
            Settings = new DebuggerSettings();
        }

        /// <summary>
        /// Passing true leaves Facade null, so it must be assigned before any power calculation,
        /// which dereferences it.
        /// </summary>
        public PowerCalculator(bool withoutFacade)
        {
            draft = 0.0;
            Trim = 0.0;
            if (!withoutFacade)
            {
                Facade = new Facade();
            }
            Schedule = new EventSchedule();
            Settings = new DebuggerSettings();
        }

        /// <summary>
        /// The chained constructors first run the parameterless one, which builds a default Facade,
        /// schedule and settings, and then overwrite them one by one. The draft given to the longer
        /// overloads goes straight into the field and skips the positive-only check in Draft.
        /// </summary>
        public PowerCalculator(Facade facade) : this()
        {
            Facade = facade;
        }

        public PowerCalculator(Facade facade, EventSchedule schedule) : this(facade)
        {
            Schedule = schedule;
        }

        public PowerCalculator(Facade facade, EventSchedule schedule, DebuggerSettings settings) : this(facade, schedule)
        {
            Settings = settings;
        }

        public PowerCalculator(Facade facade, EventSchedule schedule, DebuggerSettings settings, double draftValue) : this(facade, schedule, settings)
        {
            draft = draftValue;
        }

        public PowerCalculator(Facade facade, EventSchedule schedule, DebuggerSettings settings, double draftValue, double trim) : this(facade, schedule, settings, draftValue)
        {
            Trim = trim;
        }

        public double Draft
        {
            get { return draft; }
            set
            {
                // Zero or negative drafts are ignored and the previous value is kept.
                if (value > 0)
                {
                    draft = value;
                }
            }
        }

        public Facade Facade { get; set; }

        public EventSchedule Schedule { get; set; }

        public DebuggerSettings Settings { get; set; }

        public double Trim { get; set; }

        public double GetPowerOrLimit(DateTime dtDateTime, Coordinate dblDecimalVector, double dblLoad, double dblCourse)
        {
            OperatingPoint res = CalculatePower(dtDateTime, dblDecimalVector, dblLoad, dblCourse);

            double? flow = res.FuelFlow;
            double? maxFlow = res.MaxFuelFlow;

            // Caps fuel flow at the plant's maximum: a flow of 12 against a maximum of 10 returns
            // 10. When the maximum is null, as in the non-Option1 states, the flow is returned
            // uncapped, and a null flow becomes 0.
            if (flow.HasValue && maxFlow.HasValue && flow.Value > maxFlow.Value)
            {
                return maxFlow.Value;
            }

            return flow.GetValueOrDefault();
        }

        public double GetCappedPower(DateTime dtDateTime, Coordinate dblDecimalVector, double dblLoad, double dblCourse)
        {
            OperatingPoint res = CalculatePower(dtDateTime, dblDecimalVector, dblLoad, dblCourse);
            double power = res.Power;
            double maxpower = res.MaxPower;

            // Power above MaxPower, which is the plant's TotalMcr, is replaced by it. In the
            // non-Option1 states the power is NaN and is returned as NaN.
            if (!double.IsNaN(power) && !double.IsNaN(maxpower) && power > maxpower)
            {
                return maxpower;
            }

            return power;
        }

        public double GetRpm(DateTime dtDateTime, Coordinate dblDecimalVector, double dblLoad, double dblCourse)
        {
            return CalculatePower(dtDateTime, dblDecimalVector, dblLoad, dblCourse).RPM;
        }

        public OperatingPoint CalculatePower(DateTime dtDateTime, Coordinate dblDecimalVector, double dblLoad, double dblCourse)
        {
            ProcessStep pofPrefix;
            // With no schedule or no events, a synthetic Option1 step on the vessel's default
            // propulsion plant is used, so the calculation still runs.
            if (Schedule == null || Schedule.Events.Count == 0)
            {
                pofPrefix = new ProcessStep(SeaSeverity.Option1, Facade.PropulsionCalculator.VesselModel.DefaultPropulsionPlant.ID, OptimizerStringConstants.DebugFilesEventName, 0.0, 0.0);
            }
            else
            {
                pofPrefix = Schedule.FindEventAfter(dtDateTime);
            }

            SeaSeverity ss = pofPrefix.State;
            switch (ss)
            {
                case SeaSeverity.Option1:
                    bool bOPP = Facade.PropulsionCalculator.SelectPlant(pofPrefix.ID);
                    PropulsionCalculator pm = Facade.PropulsionCalculator.ActivePerformanceModel;
                    double dblWaterDepth = Facade.BathymetryData.GetDepth(dblDecimalVector);
                    // An unknown (NaN) depth falls back to 10000, while
                    // IgnoreShallowWaterResistance replaces any depth with 999.9. A null Settings
                    // counts as false.
                    double dblWD = 10000.0;
                    if (!double.IsNaN(dblWaterDepth))
                    {
                        dblWD = dblWaterDepth;
                    }

                    if (Settings?.IgnoreShallowWaterResistance ?? false)
                    {
                        dblWD = 999.9;
                    }

                    WeatherSnapshot wif = Facade.WeatherData.GetWeatherData(dtDateTime, dblDecimalVector);
                    OperatingPointCollection dblVarione;

                    if (wif != null)
                    {
                        // The current speed is projected onto the course and added to the load: a
                        // current of 2 at a 60° delta adds 2 × cos 60° = 1, and at 180° it
                        // subtracts 2.
                        double currentDirection = GeoMath.NormalizeBearingDelta(dblCourse, wif.CurrentData.Direction);

                        double dblFWVm = wif.CurrentData.Speed * Math.Cos(currentDirection * DegToRad);
                        var dblWI = GeoMath.ResolveWindVector(dblLoad, dblCourse, wif.WindData);
                        double dblWaveDirToVessel = GeoMath.NormalizeBearingDelta(dblCourse, wif.WaveData.Direction);
                        double dblSwellDirToVessel = GeoMath.NormalizeBearingDelta(dblCourse, wif.SwellData.Direction);
                        double dblThetaw = dblWI.MeanSpeed; // Incremental Windspeed
                        // Negative wave and swell heights are clamped to 0.
                        double dblHw = Math.Max(0.0, wif.WaveData.Height); // Wave Height
                        double dblHs = Math.Max(0.0, wif.SwellData.Height); // Swell Height

                        // Each ignore flag zeros only its own term: the current projection, the
                        // incremental wind speed, or both wave and swell heights. Directions and
                        // periods are still passed.
                        if (Settings != null)
                        {
                            if (Settings.IgnoreCurrentResistance) { dblFWVm = 0; }

                            if (Settings.IgnoreWindResistance) { dblThetaw = 0; }

                            if (Settings.IgnoreWaveResistance) { dblHw = 0.0; dblHs = 0.0; }
                        }

                        // The int casts truncate the wave and swell directions toward zero, so
                        // 45.9 becomes 45.
                        pm.CalculateOperatingPoint(draft, Trim, 1.0, dblLoad + dblFWVm, null, wif.WaterTemperature, wif.AirTemperature, wif.BarometricPressure, dblHw, (int)dblWaveDirToVessel, wif.WaveData.Period, dblHs, (int)dblSwellDirToVessel, wif.SwellData.Period, dblThetaw, dblWI.Direction, dblWD, 0.0, 0.0, out _, out _, out dblVarione);

                    }
                    else
                    {
                        // Without weather data, fixed inputs are used: 15 for both temperatures,
                        // 1.0 for pressure, and no waves, swell, wind or current added to the
                        // load.
                        pm.CalculateOperatingPoint(draft, Trim, 1.0, dblLoad, null, 15.0, 15.0, 1.0, 0.0, 0, null, 0.0, 0.0, null, 0.0, 0, dblWD, 0.0, 0.0, out _, out _, out dblVarione);
                    }

                    // MaxPower and MaxFuelFlow carry the plant's TotalMcr and TotalFuelRate, which
                    // GetCappedPower and GetPowerOrLimit use as caps.
                    return new OperatingPoint(null, dblVarione.TotalPower, dblVarione.AverageRPM, dblVarione.TotalFuelFlow){ MaxPower = pm.TotalMcr, MaxFuelFlow = pm.TotalFuelRate};
                case SeaSeverity.Option2:
                    // Reports no power or RPM. The fuel-flow slot holds the change-over distance
                    // divided by its duration (30 over 3 gives 10), or NaN when Schedule is null
                    // or the duration is not positive.
                    return new OperatingPoint(null, double.NaN, double.NaN, Schedule?.ChangeOver.Duration > 0 ? Schedule.ChangeOver.Distance / Schedule.ChangeOver.Duration : double.NaN){ MaxPower = double.NaN, MaxFuelFlow = null };
                default:
                    return new OperatingPoint(null, double.NaN, double.NaN, double.NaN) {MaxPower = double.NaN, MaxFuelFlow = null};
            }
        }

        /// <summary>
        /// Passes the vessel's plant list and the ExtendedExceptionInfo flag to the schedule.
        /// </summary>
        public void UpdateSchedule(int index, double start, double end)
        {
            Collection<PropulsionPlant> plants = Facade.PropulsionCalculator.VesselModel.PropulsionPlants;
            Schedule.ScheduleOperation(index, start, end, plants, Settings.ExtendedExceptionInfo);
        }

        public override string ToString()
        {
            // The trim value is printed under the label "LCV".
            return $"Draft: {Draft.ToString(CultureInfo.InvariantCulture)}{Environment.NewLine}{Facade}{Environment.NewLine}{Schedule}{Environment.NewLine}{Settings}{Environment.NewLine}LCV: {Trim.ToString(CultureInfo.InvariantCulture)}";
        }

        public void CopyFrom(PowerCalculator data)
        {
            // Facade is shared by reference with the source, while Schedule and Settings are
            // replaced by their own Clone results. The as casts yield null if Clone returns
            // another type.
            Facade = data.Facade;
            Schedule = data.Schedule.Clone() as EventSchedule;
            Settings = data.Settings.Clone() as DebuggerSettings;
            draft = data.draft;
            Trim = data.Trim;
        }

        public object Clone()
        {
            // The Facade built by the parameterless constructor is replaced at once by the
            // source's shared Facade in CopyFrom.
            PowerCalculator copy = new PowerCalculator();
            copy.CopyFrom(this);
            return copy;
        }
    }
}
