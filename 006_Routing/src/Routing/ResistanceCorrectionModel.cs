/*
 * Builds lookup indexes over a table of PropulsionCoefficients points and interpolates values from
 * them. Callers add points with AddPoint, which also keeps the per-axis ranges used by
 * ComputeInverseDistances. They then call BuildIndex with a ResistanceModel before calling
 * Interpolate or InterpolateField. Interpolate nests linear interpolations over T, then TRIM, then
 * V in a T-keyed index, scales RSW by wetted surface and by speed power laws, and adds a
 * frictional term driven by the requested TEWA against the stored one. InterpolateField runs the
 * same nesting on a second index keyed by T plus half TRIM, returns a caller-selected field, and
 * holds end values outside the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Routing
{
    /// <summary>
    /// Holds its state between calls: Points and the ranges from AddPoint, plus the indexes and
    /// bounds from BuildIndex. The interpolation methods read that state, so BuildIndex must run
    /// again after the point list changes.
    /// </summary>
    class ResistanceCorrectionModel
    {
        #region private members

        /// <summary>
        /// Interpolate uses this as the reference TEWA for its frictional term; SetAmbient or the
        /// TEWA setter replace it.
        /// </summary>
        private double _TEWA = 15.0;

        private double _RSWCorr = 1.0;
        private double _WFTCorr = 1.0;
        private double _THDFCorr = 1.0;
        private double _ETARCorr = 1.0;

        /// <summary>
        /// These start as sentinels, MinValue for each max and MaxValue for each min, so the first
        /// point seen in BuildIndex replaces both; BuildIndex resets them on every call.
        /// </summary>
        private double _Vmax = double.MinValue;
        private double _Vmin= double.MaxValue;
        private double _Tmax = double.MinValue;
        private double _Tmin = double.MaxValue;
        private double _TEXTmax = double.MinValue;
        private double _TEXTmin = double.MaxValue;
        private double _TRIMmax = double.MinValue;
        private double _TRIMmin = double.MaxValue;

        /// <summary>
        /// Set by BuildIndex and then used for wetted surface, Reynolds number and form factor;
        /// calling Interpolate before BuildIndex has assigned it fails on null.
        /// </summary>
        private ResistanceModel _calculationsHelper;
        /// <summary>
        /// Nested index from T to TRIM to V to point, used by Interpolate.
        /// </summary>
        private Dictionary<double, Dictionary<double, Dictionary<double, PropulsionCoefficients>>> _MTODictionary;
        /// <summary>
        /// Same nesting, but the outer key is T + 0.5 * TRIM; points with T 10, TRIM 2 and T 11,
        /// TRIM 0 share outer key 11 and differ only in the TRIM level.
        /// </summary>
        private Dictionary<double, Dictionary<double, Dictionary<double, PropulsionCoefficients>>> _MTODictionaryExtended;

        #endregion

        /// <summary>
        /// Creates the four correction points up front so their properties are never null on a new
        /// instance.
        /// </summary>
        public ResistanceCorrectionModel()
        {
            RSWCorrection = new CorrectionPoint();
            WFTCorrection = new CorrectionPoint();
            THDFCorrection = new CorrectionPoint();
            ETARCorrection = new CorrectionPoint();
        }

        #region public properties

        public double TEWA
        {
            get { return _TEWA; }
            set { _TEWA = value; }
        }

        public double? Pressure { get; set; }

        public double Temperature { get; set; }

        public double TRIM { get; set; }

        public double Voltage { get; set; }

        public double TRange { get; set; }
        
        public double TRIMRange { get; set; }

        public double VRange { get; set; }

        public double RSWCorr
        {
            get { return _RSWCorr; }
            set { _RSWCorr = value; }
        }

        public double WFTCorr
        {
            get { return _WFTCorr;}
            set { _WFTCorr = value; }
        }

        public double THDFCorr
        {
            get { return _THDFCorr; }
            set { _THDFCorr = value; }
        }

        public double ETARCorr
        {
            get { return _ETARCorr; }
            set { _ETARCorr = value; }
        }
        
        #endregion
              
        #region public methods

        public CorrectionPoint RSWCorrection { get; set; }

        public CorrectionPoint WFTCorrection { get; set; }

        public CorrectionPoint THDFCorrection { get; set; }

        public CorrectionPoint ETARCorrection { get; set; }

        /// <summary>
        /// Filled through AddPoint, which creates the list on first use; BuildIndex and
        /// ComputeInverseDistances enumerate it and throw if it is still null.
        /// </summary>
        public List<PropulsionCoefficients> Points { get; set; }

        public ResistanceGridInterpolator ResistanceGridInterpolator { get; set; }

        /// <summary>
        /// Rebuilds both indexes and all bounds from scratch, so calling it again after adding
        /// points is required and safe. With an empty Points list the indexes stay empty, and a
        /// later Interpolate or InterpolateField throws KeyNotFoundException when it looks up the
        /// extreme key.
        /// </summary>
        public void BuildIndex(ResistanceModel resistanceModel)
        {
            _calculationsHelper = resistanceModel;
            _MTODictionary = new Dictionary<double, Dictionary<double, Dictionary<double, PropulsionCoefficients>>>();
            _MTODictionaryExtended = new Dictionary<double, Dictionary<double, Dictionary<double, PropulsionCoefficients>>>();
            _Vmax = double.MinValue;
            _Vmin = double.MaxValue;
            _Tmax = double.MinValue;
            _Tmin = double.MaxValue;
            _TEXTmax = double.MinValue;
            _TEXTmin = double.MaxValue;
            _TRIMmax = double.MinValue;
            _TRIMmin = double.MaxValue;

            foreach (PropulsionCoefficients md in Points)
            {
                var t = md.T;
                // Example: T 10 and TRIM 2 give an extended key of 11.
                var textended = md.T + 0.5 * md.TRIM;

                if (!(_MTODictionary.ContainsKey(t)))
                {
                    _MTODictionary.Add(t, new Dictionary<double, Dictionary<double, PropulsionCoefficients>>());
                }
                if (!(_MTODictionary[t].ContainsKey(md.TRIM)))
                {
                    _MTODictionary[t].Add(md.TRIM, new Dictionary<double, PropulsionCoefficients>());
                }
                // If several points share the same T, TRIM and V, only the first one encountered
                // enters the index; later duplicates are skipped rather than throwing.
                if (!(_MTODictionary[t][md.TRIM].ContainsKey(md.V)))
                {
                    _MTODictionary[t][md.TRIM].Add(md.V, md);
                }

                //EXTENDED
                if (!(_MTODictionaryExtended.ContainsKey(textended)))
                {
                    _MTODictionaryExtended.Add(textended, new Dictionary<double, Dictionary<double, PropulsionCoefficients>>());
                }
                if (!(_MTODictionaryExtended[textended].ContainsKey(md.TRIM)))
                {
                    _MTODictionaryExtended[textended].Add(md.TRIM, new Dictionary<double, PropulsionCoefficients>());
                }
                if (!(_MTODictionaryExtended[textended][md.TRIM].ContainsKey(md.V)))
                {
                    _MTODictionaryExtended[textended][md.TRIM].Add(md.V, md);
                }

                // Bounds are updated for every point, including duplicates skipped by the index,
                // which leaves them unchanged because the values are equal.
                if (md.V > _Vmax) _Vmax = md.V;
                if (md.V < _Vmin) _Vmin = md.V;
                if (md.T > _Tmax) _Tmax = md.T;
                if (md.T < _Tmin) _Tmin = md.T;
                if (textended > _TEXTmax) _TEXTmax = textended;
                if (textended < _TEXTmin) _TEXTmin = textended;
                if (md.TRIM > _TRIMmax) _TRIMmax = md.TRIM;
                if (md.TRIM < _TRIMmin) _TRIMmin = md.TRIM;
            }
        }

        
        /// <summary>
        /// Requires BuildIndex first. F0T picks the T slices, F0TRIM and F0V are resolved inside
        /// each slice by GetCForSpecificT, and K, F0TEWA and the stored TEWA drive the added
        /// frictional term.
        /// </summary>
        public double Interpolate(double F0T, double F0TRIM, double F0V, double F0TEWA, double K)
        {
            //FIRST WE COMPUTE THE RESISTANCE COEFFICIENT C AS IT IS IN THE MASTERDATA
            var computationContext = GetRangePosition(F0T, _Tmin, _Tmax);

            double C = double.NaN;
            switch (computationContext)
            {
                case RangePosition.Below:
                    // Below the smallest T the smallest slice is used without T interpolation,
                    // though GetCForSpecificT still rescales it by wetted surface at F0T; the same
                    // holds above the largest T.
                    C = GetCForSpecificT(_Tmin, _MTODictionary[_Tmin], F0T, F0TRIM, F0V);
                    break;

                case RangePosition.Above:
                    C = GetCForSpecificT(_Tmax, _MTODictionary[_Tmax], F0T, F0TRIM, F0V);
                    break;

                case RangePosition.Between:
                    // Keys are sorted ascending so the loop can find the adjacent pair with key[i]
                    // <= F0T < key[i+1]; since Between means F0T lies strictly inside the T
                    // bounds, such a pair normally exists.
                    var listOfTemperatureKeys = _MTODictionary.Keys.ToList();
                    listOfTemperatureKeys.Sort();
                    var r1 = double.NaN;
                    var r2 = double.NaN;
                    bool isRangeFound = false;
                    for (int i = 0; i < listOfTemperatureKeys.Count - 1; i++)
                    {
                        if (listOfTemperatureKeys[i] <= F0T)
                        {
                            if (listOfTemperatureKeys[i + 1] > F0T)
                            {
                                //WE FOUND THE RIGHT RANGE
                                isRangeFound = true;
                                r1 = listOfTemperatureKeys[i];
                                r2 = listOfTemperatureKeys[i + 1];
                                break;
                            }
                        }
                    }

                    // Thrown when no bracketing pair of T keys is found.
                    if (!isRangeFound)
                    {
                        throw new ArgumentException(string.Format(StaticResource.reference_temperature_not_found_in_table_range_ext, F0T));
                    }

                    //INTERPOLATIOM DIRECTLY OF Cvalues
                    var Cr1 = GetCForSpecificT(r1, _MTODictionary[r1], F0T, F0TRIM, F0V);
                    var Cr2 = GetCForSpecificT(r2, _MTODictionary[r2], F0T, F0TRIM, F0V);
                    // Example: keys 10 and 12 with F0T 11 give dt 0.5, so C is the mean of the two
                    // slice values, each already scaled to F0T.
                    var dt = (F0T - r1) / (r2 - r1);
                    C = (1 - dt) * Cr1 + dt * Cr2;
                    break;
                default:
                    break;
            }

            // Computes 0.5 * K * V squared * wetted surface at F0T, times the difference between
            // the frictional coefficients at the Reynolds numbers for F0TEWA and for the stored
            // TEWA, times one plus the form factor. When F0TEWA equals TEWA, both Reynolds calls
            // receive identical arguments.
            var totalCorrection = 0.5 * K * F0V * F0V * _calculationsHelper.GetWettedSurface(F0T)
                    * (ResistanceModel.GetFrictionalCoefficient(_calculationsHelper.GetReynoldsNumber(F0T, F0V, F0TEWA)) - ResistanceModel.GetFrictionalCoefficient(_calculationsHelper.GetReynoldsNumber(F0T, F0V, TEWA)))
                    * (1.0 + _calculationsHelper.GetFormFactor(F0T, F0TRIM));
          
            C += totalCorrection;

            return C;
        }

        /// <summary>
        /// Requires BuildIndex first. F selects which field of each point is interpolated; unlike
        /// Interpolate there is no power-law speed scaling and no wetted-surface scaling.
        /// </summary>
        internal double InterpolateField(Func<PropulsionCoefficients, double> F, double F0T, double F0TRIM, double F0V)
        {
            var F0TextTrim = F0T + 0.5 * F0TRIM;
            // Position is judged on the extended coordinate T + 0.5 * TRIM against the extended
            // bounds, not on T alone.
            var context = GetRangePosition(F0TextTrim, _TEXTmin, _TEXTmax);
            double theINTERPF = double.NaN;
            switch (context)
            {
                case RangePosition.Below:
                    // Outside the extended range the extreme slice is used, and its TRIM and V
                    // levels are then resolved as usual.
                    theINTERPF = GetFieldForSpecificT(F, _MTODictionaryExtended[_TEXTmin], F0TRIM, F0V);
                    break;
                case RangePosition.Above:
                    theINTERPF = GetFieldForSpecificT(F, _MTODictionaryExtended[_TEXTmax], F0TRIM, F0V);
                    break;
                case RangePosition.Between: //now we have to interpolate
                {
                    // Sorted ascending so the loop finds key[i] <= F0TextTrim < key[i+1]; failing
                    // that, an ArgumentException is thrown.
                    var listOfTemperatureKeys = _MTODictionaryExtended.Keys.ToList();
                    listOfTemperatureKeys.Sort();

                    //we find an interval
                    var r1 = double.NaN;
                    var r2 = double.NaN;
                    bool isRangeFound = false;
                    for (int i = 0; i < listOfTemperatureKeys.Count - 1; i++)
                    {
                        if (listOfTemperatureKeys[i] <= F0TextTrim)
                        {
                            if (listOfTemperatureKeys[i + 1] > F0TextTrim)
                            {
                                //WE FOUND THE RIGHT RANGE
                                isRangeFound = true;
                                r1 = listOfTemperatureKeys[i];
                                r2 = listOfTemperatureKeys[i + 1];
                                break;
                            }
                        }
                    }

                    if (!isRangeFound)
                    {
                        throw new ArgumentException(string.Format(StaticResource.reference_reduced_temperature_not_found_in_range, F0TextTrim));                       
                    }


                    var theF1 = GetFieldForSpecificT(F, _MTODictionaryExtended[r1], F0TRIM, F0V);
                    var theF2 = GetFieldForSpecificT(F, _MTODictionaryExtended[r2], F0TRIM, F0V);
                    // Example: r1 10, r2 12 and F0TextTrim 10.5 give a weight of 0.25, so the
                    // result is 0.75 of the lower slice and 0.25 of the upper slice.
                    double dTextTrim = (F0TextTrim - r1) / (r2 - r1);
                    theINTERPF = (1 - dTextTrim) * theF1 + dTextTrim * theF2;
                }
                    break;
            }

            return theINTERPF;
        }

        /// <summary>
        /// Replaces the reference TEWA read by Interpolate and stores the pressure as given,
        /// including null.
        /// </summary>
        public void SetAmbient(double tewa, double? pressure)
        {
            TEWA = tewa;
            Pressure = pressure;
        }

        /// <summary>
        /// Each call appends one point and recomputes TRange, TRIMRange and VRange as max minus min
        /// over all points. Ranges are updated only here, not when Points is assigned directly.
        /// </summary>
        public void AddPoint(double T, double TRIM, double V, double RSW, double? WFT, double? THDF, double? ETAR)
        {
            if (Points == null)
            {
                Points = new List<PropulsionCoefficients>();
            }

            Points.Add(new PropulsionCoefficients { T = T, TRIM = TRIM, V = V, RSW = RSW, WFT = WFT, THDF = THDF, ETAR = ETAR });

            // Each sort brings the smallest and largest value of one axis to the ends; with points
            // at T 8, 10 and 12, TRange is 4. A single point gives 0 on every axis.
            Points.Sort(new DraughtComparer());
            TRange = Points.Last().T - Points[0].T;

            Points.Sort(new TrimComparer());
            TRIMRange = Points.Last().TRIM - Points[0].TRIM;

            // Because the speed sort runs last, Points is left ordered by V after every call.
            Points.Sort(new SpeedComparer());
            VRange = Points.Last().V - Points[0].V;
        }

        /// <summary>
        /// Gives each point a weight from its normalized distance to the query. Each axis delta is
        /// divided by that axis's range, axes with zero range are skipped, and the TRIM axis is
        /// skipped when F0TRIM is null. Points must be non-null.
        /// </summary>
        public void ComputeInverseDistances(double F0T, double? F0TRIM, double F0V, double smoothing)
        {
            foreach (PropulsionCoefficients point in Points)
            {
                int dimensions = 0;
                // Distance is rebuilt from zero on each call, so stale values from an earlier
                // query never accumulate.
                point.Distance = 0;
                double delta;

                // Example: TRange 4, F0T 10 and point T 8 give a delta of 0.5, adding 0.25 to the
                // squared distance.
                if (TRange > 0)
                {
                    dimensions++;
                    delta = (F0T - point.T) / TRange;
                    point.Distance += delta * delta;
                }

                if (F0TRIM.HasValue)
                {
                    if (TRIMRange > 0)
                    {
                        dimensions++;
                        delta = (F0TRIM.Value - point.TRIM) / TRIMRange;
                        point.Distance += delta * delta;
                    }
                }

                if (VRange > 0)
                {
                    dimensions++;
                    delta = (F0V - point.V) / VRange;
                    point.Distance += delta * delta;
                }

                // An exact hit with no smoothing zeroes every weight, gives this point weight 1
                // and returns at once, so points after it keep their previous Distance.
                if (point.Distance == 0 && smoothing == 0)
                {
                    //EXACT MATCH, ONLY THIS POINT COUNTS
                    Points.ForEach(p => p.InverseDistanceSquared = 0);
                    point.InverseDistanceSquared = 1;
                    return;
                }

                // Smoothing is added to the squared distance, which keeps it above zero when
                // smoothing is positive, so the divisions below stay finite.
                point.Distance += smoothing;

                // With d the square root of Distance, the weight is 1/d for one axis, 1/d² for two
                // and 1/d³ for three, so the exponent follows the axis count. With no active axis,
                // Distance is just the smoothing value and the weight is its reciprocal.
                switch (dimensions)
                {
                    case 1:
                        point.InverseDistanceSquared = 1 / Math.Sqrt(point.Distance);
                        break;
                    case 2:
                        point.InverseDistanceSquared = 1 / point.Distance;
                        break;
                    case 3:
                        point.InverseDistanceSquared = 1 / (point.Distance * Math.Sqrt(point.Distance));
                        break;
                    default:
                        point.InverseDistanceSquared = 1 / point.Distance;
                        break;
                }
            }
        }
               
        #endregion

        #region private methods
        
        /// <summary>
        /// Resolves TRIM and V inside one T slice, then rescales from the slice's T to F0T. T is
        /// the slice key, and F0T is the requested value used only for that scaling.
        /// </summary>
        private double GetCForSpecificT(double T, Dictionary<double, Dictionary<double, PropulsionCoefficients>> MTOForCurrentT, double F0T, double F0TRIM, double F0V)
        {
            var listOfTrimKeys = MTOForCurrentT.Keys.ToList();
            listOfTrimKeys.Sort();

            // Below the smallest TRIM or from the largest TRIM upward, that end level is used
            // directly; strictly between two levels, they are linearly blended.
            var context = GetRangePosition(F0TRIM, listOfTrimKeys.First(), listOfTrimKeys.Last());

            double result = double.NaN;
            switch (context)
            {
                case RangePosition.Below:
                    result = GetCForSpecificTRIM(MTOForCurrentT[listOfTrimKeys.First()], F0V);
                    break;

                case RangePosition.Above:
                    result = GetCForSpecificTRIM(MTOForCurrentT[listOfTrimKeys.Last()], F0V);
                    break;
                                
                case RangePosition.Between:
                    
                    //we found a range r1 < F0TRIM < r2
                    bool isRangeFound = false;
                    var r1 = double.NaN;
                    var r2 = double.NaN;
                    
                    for (int i = 0; i < listOfTrimKeys.Count - 1; i++)
                    {
                        if (listOfTrimKeys[i] <= F0TRIM)
                        {
                            // This upper test is inclusive, unlike the strict one in the T search,
                            // but the first pair satisfying it is still the lower bracket.
                            if (listOfTrimKeys[i + 1] >= F0TRIM)
                            {
                                //WE FOUND THE RIGHT RANGE
                                isRangeFound = true;
                                r1 = listOfTrimKeys[i];
                                r2 = listOfTrimKeys[i + 1];
                                break;
                            }
                        }
                    }

                    if (!isRangeFound)
                    {
                        throw new ArgumentException(string.Format(StaticResource.reference_reduced_trim_not_found_in_table_range, F0TRIM));
                    }

                    //interpolation directly R
                    var R1 = GetCForSpecificTRIM(MTOForCurrentT[r1], F0V);
                    var R2 = GetCForSpecificTRIM(MTOForCurrentT[r2], F0V);
                    var dTrim = (F0TRIM - r1) / (r2 - r1);
                    result = (1 - dTrim) * R1 + dTrim * R2;
                    break;
            }

            //SCALE FROM THE TABLE DRAFT TO THE ACTUAL DRAFT
            var currentWettedSurface = _calculationsHelper.GetWettedSurface(F0T);
            var referenceWettedSurface = _calculationsHelper.GetWettedSurface(T);
            result = result * currentWettedSurface / referenceWettedSurface;
            return result;
        }

        /// <summary>
        /// Turns the RSW values at one T and TRIM level into a value at F0V. Stored speeds are
        /// scaled by a square law inside the table and below it, and by an exponent of 2.5 above
        /// it. At least one speed key must exist, or indexing [0] throws.
        /// </summary>
        private static double GetCForSpecificTRIM(Dictionary<double, PropulsionCoefficients> MTOForT, double F0V)
        {
            var listOfKeys = MTOForT.Keys.ToList();
            listOfKeys.Sort();
            var lastIndex = listOfKeys.Count - 1;
            // F0V equal to the lowest speed counts as Below and gives the stored RSW unchanged,
            // since the ratio is 1.
            var context = GetRangePosition(F0V, listOfKeys[0], listOfKeys[lastIndex]);

            double result = 0;
            switch (context)
            {
                case RangePosition.Below:
                    //POWER LAW
                    result = MTOForT[listOfKeys[0]].RSW * Math.Pow(F0V / (listOfKeys[0]), 2.0);
                    break;
                case RangePosition.Above:
                    //POWER LAW
                    result = MTOForT[listOfKeys[lastIndex]].RSW * Math.Pow(F0V / (listOfKeys[lastIndex]), 2.5);
                    break;
                case RangePosition.Between:
                {
                    //WE FOUND THE CORRECT INTERVAL
                    //INTERPOLATE

                    var r1 = double.NaN;
                    var r2 = double.NaN;
                    bool isRangeFound = false;

                    for (int i = 0; i < listOfKeys.Count - 1; i++)
                    {
                        if (listOfKeys[i] <= F0V)
                        {
                            if (listOfKeys[i + 1] >= F0V)
                            {
                                isRangeFound = true;
                                r1 = listOfKeys[i];
                                r2 = listOfKeys[i + 1];
                                break;
                            }
                        }
                    }

                    if (!isRangeFound)
                    {
                        throw new ArgumentException(string.Format(StaticResource.V_not_found_in_MTO_table_range, F0V));                        
                    }

                    //WE INTERPOLATE
                    var F0C1 = MTOForT[r1].RSW * Math.Pow(F0V / r1, 2.0);
                    var F0C2 = MTOForT[r2].RSW * Math.Pow(F0V / r2, 2.0);
                    var dv = (F0V - r1) / (r2 - r1);
                    result = dv * F0C2 + (1 - dv) * F0C1;                    
                }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Field counterpart of GetCForSpecificT over the extended index. It clamps to the end TRIM
        /// level outside the keys, blends linearly inside, and applies no wetted-surface scaling.
        /// </summary>
        private double GetFieldForSpecificT(Func<PropulsionCoefficients, double> F, Dictionary<double, Dictionary<double, PropulsionCoefficients>> MTOT, double TRIM, double F0V)
        {
            var listOfTrimRangeKeys = MTOT.Keys.ToList();
            listOfTrimRangeKeys.Sort();

            // TRIM is compared against this slice's own TRIM keys, which can differ from slice to
            // slice because extended keys mix T and TRIM.
            var context = GetRangePosition(TRIM, listOfTrimRangeKeys.First(), listOfTrimRangeKeys.Last());

            double theResult = double.NaN;

            switch (context)
            {
                case RangePosition.Below: theResult = GetFieldForSpecificTRIM(F, MTOT[listOfTrimRangeKeys.First()], F0V); break;
                case RangePosition.Above: theResult = GetFieldForSpecificTRIM(F, MTOT[listOfTrimRangeKeys.Last()], F0V); break;
                case RangePosition.Between:
                    {
                        var r1 = double.NaN;
                        var r2 = double.NaN;
                        bool isRangeFound = false;
                        for (int i = 0; i < listOfTrimRangeKeys.Count - 1; i++)
                        {
                            if (listOfTrimRangeKeys[i] <= TRIM)
                            {
                                if (listOfTrimRangeKeys[i + 1] >= TRIM)
                                {
                                    //WE FOUND THE RIGHT RANGE
                                    isRangeFound = true;
                                    r1 = listOfTrimRangeKeys[i];
                                    r2 = listOfTrimRangeKeys[i + 1];
                                    break;
                                }
                            }
                        }

                        if (!isRangeFound)
                        {
                            throw new ArgumentException(string.Format(StaticResource.reference_reduced_trim_not_found_in_table_range, TRIM));                            
                        }

                        var result1 = GetFieldForSpecificTRIM(F, MTOT[r1], F0V);
                        var result2 = GetFieldForSpecificTRIM(F, MTOT[r2], F0V);

                        var dTrim = (TRIM - r1) / (r2 - r1);
                        theResult = (1 - dTrim) * result1 + dTrim * result2;
                    }
                    break;
            }

            return theResult;
        }

        /// <summary>
        /// Reads the selected field at the bracketing speeds and blends linearly, holding the end
        /// values outside the speed keys. Example: speeds 10 and 12 with field values 0.2 and 0.3
        /// give 0.25 at F0V 11.
        /// </summary>
        private static double GetFieldForSpecificTRIM(Func<PropulsionCoefficients, double> F, Dictionary<double, PropulsionCoefficients> MTOAtTRIM, double F0V)
        {
            var listOfVKeys = MTOAtTRIM.Keys.ToList();
            listOfVKeys.Sort();
            var lastIndex = listOfVKeys.Count - 1;

            var context = GetRangePosition(F0V, listOfVKeys[0], listOfVKeys[lastIndex]);

            double theResult = 0;
            switch (context)
            {
                case RangePosition.Below: theResult = F(MTOAtTRIM[listOfVKeys[0]]); break;
                case RangePosition.Above: theResult = F(MTOAtTRIM[listOfVKeys[lastIndex]]); break;
                case RangePosition.Between:
                    {
                        var b1 = double.NaN;
                        var b2 = double.NaN;
                        bool isBoundariesFound = false;

                        for (int i = 0; i < listOfVKeys.Count - 1; i++)
                        {
                            // Both bracket tests are inclusive; because the keys are sorted, the
                            // first match still gives the lowest bracket containing F0V.
                            if (listOfVKeys[i] <= F0V && listOfVKeys[i + 1] >= F0V)
                            {
                                isBoundariesFound = true;
                                b1 = listOfVKeys[i];
                                b2 = listOfVKeys[i + 1];
                                break;
                            }
                        }

                        if (!isBoundariesFound) throw new ArgumentException(string.Format(StaticResource.V_not_found_in_MTO_table_range, F0V));

                        //INTERPOLATION OVER F0V

                        var r1 = F(MTOAtTRIM[b1]);
                        var r2 = F(MTOAtTRIM[b2]);
                        var dVelocity = (F0V - b1) / (b2 - b1);
                        theResult = dVelocity * r2 + (1 - dVelocity) * r1;
                    }

                    break;
                
            }

            return theResult;

        }
        
        /// <summary>
        /// Classifies a value against a closed range. A value equal to max counts as Above and one
        /// equal to min counts as Below, so Between means strictly inside. With min 10 and max 20,
        /// the values 10, 15 and 20 give Below, Between and Above.
        /// </summary>
        private static RangePosition GetRangePosition(double value, double min, double max)
        {
            return (value >= max) ? RangePosition.Above :
                    (value > min) ? RangePosition.Between : RangePosition.Below;
        }

        #endregion

        /// <summary>
        /// Used by AddPoint to bring the smallest and largest T to the ends of Points.
        /// </summary>
        private class DraughtComparer : IComparer<PropulsionCoefficients>
        {
            public int Compare(PropulsionCoefficients x, PropulsionCoefficients y)
            {
                return x.T.CompareTo(y.T);
            }
        }

        private class TrimComparer : IComparer<PropulsionCoefficients>
        {
            public int Compare(PropulsionCoefficients x, PropulsionCoefficients y)
            {
                return x.TRIM.CompareTo(y.TRIM);
            }
        }

        private class SpeedComparer : IComparer<PropulsionCoefficients>
        {
            public int Compare(PropulsionCoefficients x, PropulsionCoefficients y)
            {
                return x.V.CompareTo(y.V);
            }
        }

        /// <summary>
        /// Orders points by the Distance that ComputeInverseDistances stores on them.
        /// </summary>
        private class DistanceComparer : IComparer<PropulsionCoefficients>
        {
            public int Compare(PropulsionCoefficients x, PropulsionCoefficients y)
            {
                return x.Distance.CompareTo(y.Distance);
            }
        }

        /// <summary>
        /// Groups three values with a correction factor; the factor starts at 1.0 until it is set.
        /// </summary>
        public class CorrectionPoint
        {
            private double _Correction = 1.0;

            public double Temperature { get; set; }
            public double TRIM { get; set; }
            public double Voltage { get; set; }

            public double Correction
            {
                get { return _Correction; }
                set { _Correction = value; }
            }
        }

        /// <summary>
        /// Result of GetRangePosition, which every interpolation step switches on.
        /// </summary>
        private enum RangePosition
        {
            Below,
            Between,
            Above
        }
    }
}
