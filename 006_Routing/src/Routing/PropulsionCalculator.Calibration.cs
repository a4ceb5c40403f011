/*
 * Calibrates a propulsion model to one measured operating point: SolvePropulsion iterates a
 * resistance correction and a torque correction, with relaxation, until the model gives back the
 * measured power and rpm. Helpers measure how those corrections, or the sea state and wind, move
 * resistance, power and speed by solving the same case twice and subtracting the results.
 * FormatArguments builds the diagnostic text attached to each PropulsionModuleException thrown
 * when calibration fails. Total resistance and summed propeller thrust are built here from hull,
 * wave, wind, squat and per-propeller curve parts.
 */
using LORVETRO.Propulsion;
using System;
using System.Linq;
namespace Routing
{
    internal partial class PropulsionCalculator : IVesselModel
    {
        public void SolvePropulsion(double draught,double trim,double metacentricHeight,double speed,double power,double rpm,double?pitchPercent,double waterTemperature,double airTemperature,double airPressure,double waveHeight,int waveDirection,double windSpeed,double windDirection,double waterDepth,out double torqueCorrection,out double resistanceCorrection)
        {
            // Both corrections start at zero, so the first blend with the previous values mixes
            // against zero.
            torqueCorrection=0;
            resistanceCorrection=0;
            // A missing pitch falls back to DefaultPercent, so the pitch ratio below is the design
            // pitch times DefaultPercent/100.
            if(!pitchPercent.HasValue)
            {
                pitchPercent=(double)DefaultPercent;
            }
            // The count comes from the torque selector, while the loop below walks the efficiency
            // selector. The count is the divisor for per-propeller power and for the averaged
            // torque correction, so at least one propeller must be selected.
            int propellerCount=PP.PropulsionTrains.SelectMany(DelegateCache.Instance.SelectPropellersForTorque).Count();
            double previousTorqueCorrection=torqueCorrection;
            double previousResistanceCorrection=resistanceCorrection;
            bool converged=false;
            // The target is the uncorrected total resistance: resistance correction 0, no wave or
            // swell periods, swell zeroed. CalculateTotalResistance turns a NaN total into 0, so
            // only a finite negative value reaches the throw below.
            double requiredResistance=CalculateTotalResistance(draught,trim,metacentricHeight,speed,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,null,0,0,null,windSpeed,windDirection,waterDepth,0);
            if(requiredResistance<0)
            {
                throw new PropulsionModuleException(ResourceStrings.GetString(393875)+FormatArguments(draught,trim,speed,power,rpm,pitchPercent,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,windSpeed,windDirection,waterDepth,null,null));
            }
            // The relaxation weight on the new estimate starts at GoldenRatioConjugate and is
            // raised after each pass.
            double relaxation=GoldenRatioConjugate;
            int iteration=0;
            // The loop stops on convergence or after DefaultPercent passes; running out of passes
            // leads to the throw after the loop.
            for(;iteration<DefaultPercent&&!converged;iteration++)
            {
                // Thrust is evaluated with both current corrections and with cavitation and skew
                // enabled.
                double thrust=EvaluateThrust(draught,trim,speed,rpm,pitchPercent.Value,waterTemperature,torqueCorrection,resistanceCorrection,true,true);
                double difference=thrust-requiredResistance;
                if(iteration==0)
                    {
                        // On the first pass only, a gap larger than half the summed magnitudes is
                        // rejected. With both values positive this means thrust above three times
                        // resistance or below a third of it. Example: thrust 300 and resistance
                        // 100 give 200, which is not above 200, so it passes; thrust 301 throws.
                        if(Math.Abs(difference)>.5*(Math.Abs(thrust)+Math.Abs(requiredResistance)))
                        {
                            throw new PropulsionModuleException(string.Format(ResourceStrings.GetString(394043),FormatArguments(draught,trim,speed,power,rpm,pitchPercent,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,windSpeed,windDirection,waterDepth,null,null),100.0));
                        }
                    }
                // The thrust surplus is scaled by 512.94 times wetted surface times speed squared
                // to give a correction coefficient. Example: a difference of 1000 with surface
                // 2000 and speed 1 gives about 0.000975. A speed of zero makes the divisor zero.
                resistanceCorrection=difference/(512.94*Hull.GetWettedSurface(draught)*PowerFunctions.Square(speed));
                // Relaxation blends the new estimate with the previous pass's value, which damps
                // oscillation between passes.
                resistanceCorrection=relaxation*resistanceCorrection+(1-relaxation)*previousResistanceCorrection;
                double torqueSum=0;
                foreach(var propeller in PP.PropulsionTrains.SelectMany(DelegateCache.Instance.SelectPropellersForEfficiency))
                {
                    // A wake fraction of 1 or more is rejected before the speed-based call that
                    // takes the wake.
                    double wake=ComputeWakeFraction(draught,trim,speed,waterTemperature,propeller.Diameter,resistanceCorrection,true,true,false);
                    if(wake>=1)
                    throw new PropulsionModuleException(string.Format(ResourceStrings.GetString(394271),iteration,resistanceCorrection));
                    double advanceRatio=propeller.ComputeRpmFromSpeed(speed,rpm,wake);
                    // Example: pitch 5 and diameter 6 at 100 percent give about 0.833; at 80
                    // percent they give about 0.667.
                    double pitchRatio=propeller.Pitch/propeller.Diameter*pitchPercent.Value/100;
                    double torqueCoefficient=propeller.GetTorqueCoefficient(pitchRatio,advanceRatio,0);
                    double efficiency=ComputeEfficiency(draught,trim,speed,pitchRatio,propeller.ExpandedBladeAreaRatio,true);
                    // This is the torque coefficient the measured power calls for: the
                    // per-propeller power, scaled by the two efficiencies, divided by shaft
                    // angular speed 2π·rpm/60 to give torque, then by density·n²·D⁵ with n =
                    // rpm/60. Example: 10 MW on one propeller, unit efficiencies, 120 rpm and D =
                    // 6, taking a density of 1025, give torque ≈ 795,775 and a coefficient ≈
                    // 0.0250.
                    double requiredTorqueCoefficient=power/propellerCount*efficiency*ShaftingEfficiency/(2*Math.PI*rpm/60)/(SeawaterDensity*PowerFunctions.Square(rpm/60)*PowerFunctions.Fifth(propeller.Diameter));
                    // Positive terms mean the model's torque coefficient is below what the
                    // measured power needs.
                    torqueSum+=requiredTorqueCoefficient-torqueCoefficient;
                }
                // The per-propeller gaps are averaged, then blended like the resistance
                // correction.
                torqueCorrection=torqueSum/propellerCount;
                torqueCorrection=relaxation*torqueCorrection+(1-relaxation)*previousTorqueCorrection;
                double powerDeviation;
                {
                    // The model is re-solved with both corrections to see what power and rpm they
                    // now give.
                    CalculateOperatingPoint(draught,trim,metacentricHeight,speed,pitchPercent,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,null,0,0,null,windSpeed,windDirection,waterDepth,torqueCorrection,resistanceCorrection,out double computedPower,out double computedRpm);
                    if(double.IsNaN(computedPower))
                    {
                        throw new PropulsionModuleException(ResourceStrings.GetString(394509)+FormatArguments(draught,trim,speed,power,rpm,pitchPercent,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,windSpeed,windDirection,waterDepth,torqueCorrection,resistanceCorrection));
                    }
                    {
                        double resistanceChange=Math.Abs(resistanceCorrection-previousResistanceCorrection);
                        {
                            double torqueChange=Math.Abs(torqueCorrection-previousTorqueCorrection);
                            // This is a relative deviation, so the measured power must be nonzero.
                            powerDeviation=Math.Abs((power-computedPower)/power);
                            {
                                double rpmDeviation=Math.Abs(rpm-computedRpm);
                                // All four tests must hold together: power within
                                // FoulingTolerance, both corrections almost unchanged since the
                                // previous pass, and rpm within 0.01 of the measurement.
                                if(powerDeviation<FoulingTolerance&&torqueChange<1e-16&&resistanceChange<1e-15&&rpmDeviation<.01)
                                {
                                    converged=true;
                                }
                                // The previous values are updated only after the change tests, so
                                // each test compares consecutive passes.
                                previousTorqueCorrection=torqueCorrection;
                                previousResistanceCorrection=resistanceCorrection;
                                // This scales the gap between relaxation and 1 by
                                // DefaultSummerDraughtFactor on each pass; a factor below 1 moves
                                // the weight toward taking the new estimate whole.
                                relaxation=1-DefaultSummerDraughtFactor*(1-relaxation);
                            }
                        }
                    }
                }
            }
            // Reached when the loop used its whole iteration budget.
            if(iteration>=DefaultPercent)
            {
                throw new PropulsionModuleException(ResourceStrings.GetString(394783)+iteration.ToString()+ResourceStrings.GetString(394906)+FormatArguments(draught,trim,speed,power,rpm,pitchPercent,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,windSpeed,windDirection,waterDepth,torqueCorrection,resistanceCorrection));
            }
        }
        /// <summary>
        /// Forwards to the full overload with the swell height and swell direction left null, so
        /// waves are always reported in the no-swell form.
        /// </summary>
        public static string FormatArguments(double?draught,double?trim,double?speed,double?power,double?rpm,double?pitchPercent,double?waterTemperature,double?windSpeed,double?windDirection,double?waveHeight,int?waveDirection,double?heading,double?airTemperature,double?channelWidth,double?torqueCorrection,double?resistanceCorrection)
        {
            return FormatArguments(draught,trim,speed,power,rpm,pitchPercent,waterTemperature,windSpeed,windDirection,waveHeight,waveDirection,null,null,heading,airTemperature,channelWidth,torqueCorrection,resistanceCorrection);
        }
        public static string FormatArguments(double?draught,double?trim,double?speed,double?power,double?rpm,double?pitchPercent,double?waterTemperature,double?windSpeed,double?windDirection,double?waveHeight,int?waveDirection,double?swellHeight,int?swellDirection,double?heading,double?airTemperature,double?channelWidth,double?torqueCorrection,double?resistanceCorrection)
        {
            // Each resource string gets the text built so far as its first argument and the value
            // as its second, so it appends one field. A null argument adds nothing, and all nulls
            // return an empty string.
            string text=string.Empty;
            if(draught.HasValue)
            {
                text=string.Format(ResourceStrings.GetString(395013),text,draught.Value);
            }
            if(trim!=null)
            {
                text=string.Format(ResourceStrings.GetString(395066),text,trim.Value);
            }
            if(speed!=null)
            {
                text=string.Format(ResourceStrings.GetString(395103),text,speed.Value);
            }
            if(power!=null)
            {
                // Power is divided by 1000 before it is formatted.
                text=string.Format(ResourceStrings.GetString(395146),text,power.Value/1000);
            }
            if(rpm!=null)
            {
                text=string.Format(ResourceStrings.GetString(395181),text,rpm.Value);
            }
            if(pitchPercent!=null)
            {
                text=string.Format(ResourceStrings.GetString(395248),text,pitchPercent.Value);
            }
            if(waterTemperature!=null)
            {
                text=string.Format(ResourceStrings.GetString(395309),text,waterTemperature.Value);
            }
            if(windSpeed!=null)
            {
                text=string.Format(ResourceStrings.GetString(395366),text,windSpeed.Value);
            }
            if(windDirection!=null)
            {
                text=string.Format(ResourceStrings.GetString(395419),text,windDirection.Value);
            }
            // Wave height and wave direction each use the single form when their swell counterpart
            // is null. The paired wave-and-swell forms further down are used only when the
            // matching swell value is present.
            if(waveHeight!=null)
            {
                if(swellHeight==null)
                {
                    text=string.Format(ResourceStrings.GetString(395490),text,waveHeight.Value);
                }
            }
            if(waveDirection!=null)
            {
                if(swellDirection==null)
                {
                    text=string.Format(ResourceStrings.GetString(395563),text,(double)waveDirection.Value);
                }
            }
            if(waveHeight!=null)
            {
                if(swellHeight!=null)
                {
                    text=string.Format(ResourceStrings.GetString(395618),text,waveHeight.Value);
                    text=string.Format(ResourceStrings.GetString(395689),text,swellHeight.Value);
                }
            }
            if(waveDirection!=null)
            {
                if(swellDirection!=null)
                {
                    text=string.Format(ResourceStrings.GetString(395764),text,(double)waveDirection.Value);
                    text=string.Format(ResourceStrings.GetString(395817),text,(double)swellDirection.Value);
                }
            }
            if(heading!=null)
            {
                text=string.Format(ResourceStrings.GetString(395874),text,heading.Value);
            }
            if(airTemperature!=null)
            {
                text=string.Format(ResourceStrings.GetString(395943),text,airTemperature.Value);
            }
            if(channelWidth!=null)
            {
                text=string.Format(ResourceStrings.GetString(396016),text,channelWidth.Value);
            }
            if(torqueCorrection!=null)
            {
                text=string.Format(ResourceStrings.GetString(396061),text,torqueCorrection.Value);
            }
            if(resistanceCorrection!=null)
            {
                text=string.Format(ResourceStrings.GetString(396152),text,resistanceCorrection.Value);
            }
            return text;
        }
        /// <summary>
        /// Returns only the part of the calm-water resistance that the correction adds, by
        /// subtracting an uncorrected run from a corrected run of the same call.
        /// </summary>
        public double ResistanceIncrement(double draught,double trim,double speed,double waterTemperature,double resistanceCorrection)
        {
            double baseResistance=ComputeResistance(draught,trim,speed,waterTemperature,0,true,true);
            return ComputeResistance(draught,trim,speed,waterTemperature,resistanceCorrection,true,true)-baseResistance;
        }
        /// <summary>
        /// Both runs use default pitch and the same conditions, so the result is the power change
        /// caused by the corrections alone. The rpm outputs are discarded.
        /// </summary>
        public double PowerDifference(double draught,double trim,double metacentricHeight,double speed,double waterTemperature,double airTemperature,double airPressure,double waveHeight,int waveDirection,double windSpeed,double windDirection,double waterDepth,double torqueCorrection,double resistanceCorrection)
        {
            CalculateOperatingPoint(draught,trim,metacentricHeight,speed,null,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,null,0,0,null,windSpeed,windDirection,waterDepth,0,0,out double basePower,out double computedRpm);
            CalculateOperatingPoint(draught,trim,metacentricHeight,speed,null,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,null,0,0,null,windSpeed,windDirection,waterDepth,torqueCorrection,resistanceCorrection,out double correctedPower,out computedRpm);
            return correctedPower-basePower;
        }
        /// <summary>
        /// Solves speed for the given power without and then with the corrections and returns the
        /// difference. The uncorrected speed is passed as the final argument of the second solve.
        /// </summary>
        public double EvaluateDifference(double draught,double trim,double metacentricHeight,double power,double waterTemperature,double airTemperature,double airPressure,double waveHeight,int waveDirection,double windSpeed,double windDirection,double waterDepth,double torqueCorrection,double resistanceCorrection)
        {
            double baseValue=SolveSpeedFromPower(draught,trim,metacentricHeight,power,null,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,null,0,0,null,windSpeed,windDirection,null,null,waterDepth,0,0,null);
            return SolveSpeedFromPower(draught,trim,metacentricHeight,power,null,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,null,0,0,null,windSpeed,windDirection,null,null,waterDepth,torqueCorrection,resistanceCorrection,baseValue)-baseValue;
        }
        public double EvaluateCrossDifference(double draught,double trim,double metacentricHeight,double power,double waterTemperature,double airTemperature,double airPressure,double waveHeight,int waveDirection,double swellHeight,int swellDirection,double windSpeed,double windDirection,double waterDepth,double torqueCorrection,double resistanceCorrection)
        {
            // This reference speed is solved with waves, swell and the relative wind all zeroed but
            // the corrections kept. The result is therefore the speed effect of the sea state and
            // the wind, not of the corrections.
            double calmValue=SolveSpeedFromPower(draught,trim,metacentricHeight,power,null,waterTemperature,airTemperature,airPressure,0,0,null,0,0,null,0,0,null,null,waterDepth,torqueCorrection,resistanceCorrection,null);
            return SolveSpeedFromPower(draught,trim,metacentricHeight,power,null,waterTemperature,airTemperature,airPressure,waveHeight,waveDirection,null,swellHeight,swellDirection,null,windSpeed,windDirection,null,null,waterDepth,torqueCorrection,resistanceCorrection,calmValue)-calmValue;
        }
        /// <summary>
        /// All three coefficient getters return 0 when no Performance data is attached. Otherwise
        /// they read the matching model's factor at the given date.
        /// </summary>
        public double GetHullCoefficient(DateTime date)
        {
            var performance=this.Performance;
            return performance==null?0:performance.HullModel.GetFactorAt(date);
        }
        public double GetPropellerCoefficient(DateTime date)
        {
            return this.Performance?.PropellerModel.GetFactorAt(date) ?? 0;
        }
        public double GetEngineCoefficient(DateTime date)
        {
            var performance=this.Performance;
            return performance==null?0:performance.EngineModel.GetFactorAt(date);
        }
        /// <summary>
        /// Both conversions pass straight through to CumulativeTables; the reverse direction uses
        /// its clamped variant.
        /// </summary>
        public static double GetWaveHeightFromBeaufort(int beaufortNumber)
        {
            return CumulativeTables.ScaleIndexToPower(beaufortNumber);
        }
        public static int GetBeaufortFromWaveHeight(double waveHeight)
        {
            return CumulativeTables.ScalePowerToIndexClamped(waveHeight);
        }
        public double CalculateTotalResistance(double draught,double trim,double metacentricHeight,double speed,double waterTemperature,double airTemperature,double airPressure,double waveHeight,double waveDirection,double?wavePeriod,double swellHeight,double swellDirection,double?swellPeriod,double windSpeed,double windDirection,double waterDepth,double resistanceCorrection)
        {
            // Calm-water resistance is the only component that carries the correction; wave, wind
            // and squat parts are added uncorrected.
            double calmResistance=ComputeResistance(draught,trim,speed,waterTemperature,resistanceCorrection,true,true);
            double waveResistance=Wave.ComputeAddedResistance(Hull.LengthBetweenPerpendiculars,Hull.GetWaterlineLength(draught),Hull.Beam,draught,trim,metacentricHeight,Hull.GetBlockCoefficient(draught),speed,waveHeight,waveDirection,wavePeriod,swellHeight,swellDirection,swellPeriod);
            double windResistance=Wind.ComputeResistance(draught,speed,airTemperature,airPressure,windSpeed,windDirection);
            double squatResistance=ComputeSquatEffect(draught,trim,metacentricHeight,speed,waterTemperature,waterDepth);
            double total=calmResistance+waveResistance+windResistance+squatResistance;
            // A NaN from any component makes the whole total 0, while an infinite value is
            // returned as it is.
            return double.IsNaN(total)?0:total;
        }
        public double EvaluateThrust(double draught,double trim,double speed,double rpm,double pitchPercent,double waterTemperature,double torqueCorrection,double resistanceCorrection,bool useCavitation,bool useSkew)
        {
            // The context holds the whole operating point, so each step in the chain below reads
            // the same inputs.
            var context=new PowerCurveContext{
                Owner=this,Draught=draught,Trim=trim,Speed=speed,WaterTemperature=waterTemperature,ResistanceCorrection=resistanceCorrection,
                useCavitation=useCavitation,useSkew=useSkew,Rpm=rpm,PitchPercent=pitchPercent,TorqueCorrection=torqueCorrection};
            // Each propeller chosen by the pitch selector goes through thrust case, wake,
            // efficiency, propeller curve, thrust curve and power curve in that order. The query
            // is lazy and runs only when Sum enumerates it.
            var curves=PP.PropulsionTrains.SelectMany(DelegateCache.Instance.SelectPropellersForPitch)
            .Select(context.CreateThrustCase).Select(context.CreateWakeStep).Select(context.CreateEfficiencyStep).Select(context.BuildPropellerCurve).Select(context.BuildThrustCurve).Select(context.BuildPowerCurve);
            // The result is the sum of each propeller's effective thrust, so an empty selection
            // gives 0.
            return curves.Select(DelegateCache.Instance.ComputeEffectiveThrust).Sum();}
    }
}
