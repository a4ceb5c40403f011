/*
 * Estimates a ship's calm-water resistance and propulsion factors from hull dimensions and a table
 * of hydrostatic stations sorted by draft. The table is either generated from main dimensions by
 * empirical formulas in BuildHydrostaticTable or filled with supplied stations through
 * AddHydrostaticStation. The draft-keyed getters interpolate between the two stations around a
 * draft. Form factor, allowances, total resistance, wake, thrust deduction and relative rotative
 * efficiency are built on those getters and branch on HullType. Main dimensions must be set before
 * the table is generated, because generation also reads Beam, MidshipDraft and ABT_Percent through
 * the bulb section calculation.
 */
namespace Routing
{
    /// <summary>
    /// Instances hold mutable state: every computed quantity is kept in a field together with the
    /// arguments it was computed for, and a later call with the same arguments returns the stored
    /// value.
    /// </summary>
    internal class ResistanceModel
    {
        #region properties

        /// <summary>
        /// The labels are loaded from the resource table. HullType is compared to them with string
        /// equality, so any other text makes the hull-type-dependent methods throw a
        /// PropulsionModuleException.
        /// </summary>
        public readonly static string HullTypeOne = ResourceStrings.GetString(388086);
        public readonly static string HullTypeTwo = ResourceStrings.GetString(388111);
        public readonly static string HullTypeThree = ResourceStrings.GetString(388158);

        /// <summary>
        /// These properties only store values. Unlike SetMainDimensions, assigning one directly
        /// does not regenerate the hydrostatic table.
        /// </summary>
        public double LengthBetweenPerpendiculars
        {
            get
            {
                return lengthBetweenPerpendiculars;
            }

            set
            {
                lengthBetweenPerpendiculars = value;
            }
        }
        /// <summary>
        /// Beam is read live by most formulas, including the displacement in InterpolateAtDraft and
        /// the bulb area in InterpolateSection. The getter caches are keyed on draft only, so they
        /// do not follow later changes to this value.
        /// </summary>
        public double Beam
        {
            get
            {
                return beam;
            }

            set
            {
                beam = value;
            }
        }
        /// <summary>
        /// Generated stations span 0.3 to 1.5 times this draft, and InterpolateSection uses it as
        /// the bulb section height.
        /// </summary>
        public double MidshipDraft
        {
            get
            {
                return midshipDraft;
            }

            set
            {
                midshipDraft = value;
            }
        }
        /// <summary>
        /// Backs displacementVolume. BuildHydrostaticTable reads it to derive the block
        /// coefficient, while GetDisplacementVolume computes its own value from interpolated data.
        /// </summary>
        public double DISPVOLS
        {
            get
            {
                return displacementVolume;
            }

            set
            {
                displacementVolume = value;
            }
        }
        /// <summary>
        /// SetMainDimensions substitutes half the midship draft when it is given zero.
        /// </summary>
        public double BulbDraft
        {
            get
            {
                return bulbDraft;
            }

            set
            {
                bulbDraft = value;
            }
        }
        /// <summary>
        /// Integer stern code, used as a linear multiplier: 0.011 per unit in the form factor,
        /// 0.015 in the hull type one wake, 0.0015 in thrust deduction and 0.000571111 in the
        /// generated wetted surface.
        /// </summary>
        public int CSTERN
        {
            get
            {
                return sternType;
            }

            set
            {
                sternType = value;
            }
        }

        /// <summary>
        /// A percentage, divided by 100 in InterpolateSection: the bulb area at full draft is Beam
        /// × MidshipDraft × ABT_Percent / 100.
        /// </summary>
        public double ABT_Percent
        {
            get
            {
                return bulbAreaPercent;
            }
            set
            {
                bulbAreaPercent = value;
            }
        }

        public double AnemometerHeight
        {
            get
            {
                return anemometerHeight;
            }
            set
            {
                anemometerHeight = value;
            }
        }

        /// <summary>
        /// Surface roughness, which ComputeRoughnessAllowance uses through its cube root. It starts
        /// at DefaultRoughness.
        /// </summary>
        public double RoughnessKs
        {
            get
            {
                return roughnessKs;
            }
            set
            {
                roughnessKs = value;
                // Resets the roughness cache key. No real draft lies within double.Epsilon of
                // negative infinity, so the next GetRoughnessAllowance call recomputes.
                lastRoughnessDraft = double.NegativeInfinity;
            }
        }

        /// <summary>
        /// Selects the formula branch for wake, thrust deduction and relative rotative efficiency.
        /// It defaults to HullTypeOne.
        /// </summary>
        public string HullType
        {
            get
            {
                return hullType;
            }
            set
            {
                hullType = value;
            }


        }
        /// <summary>
        /// Each MarketSnapshot is used as a station record. Period holds the draft, LowerWickLevel
        /// the waterline length and Signal the wetted surface. CandleBody holds the block
        /// coefficient, CumulativeMovingSum the midship coefficient and CandleWidth the waterplane
        /// coefficient. ExtendedCandleBody holds the centre of buoyancy and AverageTrueRange the
        /// transom area. Both builders start the list with a default-constructed entry at index 0.
        /// </summary>
        public System.Collections.Generic.List<MarketSnapshot> HydrostaticTable
        {
            get
            { 
            return hydrostaticTable;
            }
            set
            {
                hydrostaticTable = value;
            }
        }
        /// <summary>
        /// Set to true by the first AddHydrostaticStation call. After that the Set methods stop
        /// regenerating the table, so supplied stations are kept.
        /// </summary>
        public bool HydrostaticDataSet
        {
            get
            {
                return hydrostaticDataSet;
            }
            set
            {
                hydrostaticDataSet = value;
            }
        }
        #endregion

        #region functions
        /// <summary>
        /// The draft getters share one cache. lastDraft records the last draft seen, and a
        /// different draft runs InterpolateAtDraft, which fills every interpolated field at once.
        /// Asking for several quantities at the same draft therefore interpolates only once.
        /// </summary>
        public double GetWaterlineLength(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }

            // A NaN result is reported as a PropulsionModuleException instead of being returned.
            if (double.IsNaN(interpolatedWaterlineLength))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386562));
            }

            return interpolatedWaterlineLength;
        }
        public double GetWettedSurface(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }

            if (double.IsNaN(interpolatedWettedSurface))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386605));
            }
            return interpolatedWettedSurface;
        }
        public double GetCentreOfBuoyancyX(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }

            if (double.IsNaN(interpolatedCentreOfBuoyancy))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386644));
            }

            return interpolatedCentreOfBuoyancy;
        }

        /// <summary>
        /// No NaN check is made here. Transom area is zero at every station that
        /// BuildHydrostaticTable generates.
        /// </summary>
        public double GetTransomArea(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }
           
            return interpolatedTransomArea;
        }
        public double GetBlockCoefficient(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }
            if (double.IsNaN(interpolatedBlockCoefficient))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386687));
            }
            return interpolatedBlockCoefficient;
        }
        public double GetMidshipCoefficient(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }
            if (double.IsNaN(interpolatedMidshipCoefficient))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386728));
            }
            return interpolatedMidshipCoefficient;
        }
        public double GetWaterplaneCoefficient(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }
            if (double.IsNaN(interpolatedWaterplaneCoefficient))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386771));
            }
            return interpolatedWaterplaneCoefficient;
        }
        /// <summary>
        /// Prismatic coefficient is not stored per station. InterpolateAtDraft derives it as the
        /// block coefficient divided by the midship coefficient.
        /// </summary>
        public double GetPrismaticCoefficient(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }
            if (double.IsNaN(interpolatedPrismaticCoefficient))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386812));
            }
            return interpolatedPrismaticCoefficient;
        }

        /// <summary>
        /// The volume comes from the interpolated length and block coefficient, not from DISPVOLS.
        /// </summary>
        public double GetDisplacementVolume(double draft)
        {
            if (System.Math.Abs(draft - lastDraft) > double.Epsilon)
            {
                InterpolateAtDraft(draft);//Interpolation data
                lastDraft = draft;
            }
            if (double.IsNaN(interpolatedDisplacementVolume))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386855));
            }
            return interpolatedDisplacementVolume;
        }
        /// <summary>
        /// Section values have their own cache key, lastSectionDraft, separate from the hydrostatic
        /// one, because InterpolateSection computes them from formulas instead of from the table.
        /// </summary>
        public double GetTransverseSectionArea(double T)
        {
            if (System.Math.Abs(T - lastSectionDraft) > double.Epsilon)
            {
                InterpolateSection(T);//Interpolation data
                lastSectionDraft = T;
            }

            if (double.IsNaN(transverseSectionArea))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386906));
            }

            return transverseSectionArea;
        }

        /// <summary>
        /// Returns half of MidshipDraft when T is above that half, and zero otherwise. No NaN check
        /// is made.
        /// </summary>
        public double GetSubmergedHalfDraft(double T)
        {
            if (System.Math.Abs(T - lastSectionDraft) > double.Epsilon)
            {
                InterpolateSection(T);//Interpolation data
                lastSectionDraft = T;
            }

            return submergedHalfDraft;
        }
        /// <summary>
        /// The cache is keyed on both draft and V1, and a change in either beyond double.Epsilon
        /// recomputes.
        /// </summary>
        public double GetFormFactor(double draft, double V1)
        {
            if (System.Math.Abs(draft - lastFormFactorDraft) > double.Epsilon ||
                System.Math.Abs(V1 - lastFormFactorTrim) > double.Epsilon)
            {
                ComputeFormFactor(draft, V1);//Interpolation data
                lastFormFactorDraft = draft;
                lastFormFactorTrim = V1;
            }
            if (double.IsNaN(cachedFormFactor))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(386949));
            }
            return cachedFormFactor;
        }
        /// <summary>
        /// Keyed on draft and V1 like the form factor. ComputeCorrelationAllowance is public, so
        /// calling it directly also replaces the stored value.
        /// </summary>
        public double GetCorrelationAllowance(double draft, double V1)
        {
            if (System.Math.Abs(draft - lastCorrelationDraft) > double.Epsilon ||
                System.Math.Abs(V1 - lastCorrelationTrim) > double.Epsilon)
            {
                ComputeCorrelationAllowance(draft, V1);//Interpolation data
                lastCorrelationDraft = draft;
                lastCorrelationTrim = V1;
            }
            if (double.IsNaN(cachedCorrelationAllowance))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387085));
            }
            return cachedCorrelationAllowance;
        }

        /// <summary>
        /// Keyed on draft only. The RoughnessKs setter invalidates the key, so a new roughness is
        /// picked up.
        /// </summary>
        public double GetRoughnessAllowance(double draft)
        {
            if (System.Math.Abs(draft - lastRoughnessDraft) > double.Epsilon)
            {
                ComputeRoughnessAllowance(draft);//Interpolation data
                lastRoughnessDraft = draft;
            }

            return cachedRoughnessAllowance;
        }
        /// <summary>
        /// The cache key pairs the draft with the propeller diameter passed as propellerDiameter.
        /// </summary>
        public double GetThrustDeduction(double draft, double propellerDiameter)
        {
            // If ComputeThrustDeduction throws for an unknown hull type, neither the value nor the
            // keys are updated, so the next call tries again.
            if (System.Math.Abs(draft - lastWakeDraft) > double.Epsilon ||
                System.Math.Abs(propellerDiameter - lastWakeDiameter) > double.Epsilon)
            {
                cachedThrustDeduction = ComputeThrustDeduction(draft, propellerDiameter);//Interpolation data
                lastWakeDraft = draft;
                lastWakeDiameter = propellerDiameter;
            }
            return cachedThrustDeduction;
        }

        /// <summary>
        /// Fn = speed / sqrt(g × L). For example, 7.7 m/s on a 200 m waterline gives 7.7 /
        /// sqrt(1962) ≈ 0.174. A speed of zero gives zero, which GetTotalResistance treats as no
        /// wave resistance.
        /// </summary>
        public double GetFroudeNumber(double draft, double speed)
        {
            double waterlineLength = GetWaterlineLength(draft);
            double froudeNumber = speed / System.Math.Sqrt(Gravity * waterlineLength);
            if (double.IsNaN(froudeNumber))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387126));
            }
            return froudeNumber;
        }

        /// <summary>
        /// Positive trim lowers the forward draft by half the trim; ComputeWakeAndThrust raises the
        /// aft draft by the same half.
        /// </summary>
        public void ComputeCorrelationAllowance(double draft, double trim)
        {
            double forwardDraft = draft - trim / 2d;
            double bulbArea = GetTransverseSectionArea(forwardDraft);
            // When no bulb area is submerged (forward draft at or below MidshipDraft / 2, or
            // ABT_Percent zero), bulbFactor is 0 and bulbCoefficient is exp(0) = 1.
            double bulbFactor = 0.56 * System.Math.Pow(bulbArea, 1.5) /
                                (Beam * draft * (0.31 * System.Math.Sqrt(bulbArea) + forwardDraft - GetSubmergedHalfDraft(forwardDraft)));
            double bulbCoefficient = System.Math.Exp(-1.89 * System.Math.Sqrt(bulbFactor));
            double waterlineLength = GetWaterlineLength(draft);
            // The ratio is capped at 0.04, so once forwardDraft / L reaches 0.04 the second term
            // is zero. For L = 200 the allowance then reduces to 0.00546 × 300^-0.16 − 0.002 ≈
            // 0.00019.
            double draftRatio = System.Math.Min(0.04, forwardDraft / waterlineLength);
            cachedCorrelationAllowance = 0.00546 * System.Math.Pow(waterlineLength + 100d, -0.16) - 0.002 +
                                         0.003 * System.Math.Sqrt(waterlineLength / 7.5) * PowerFunctions.Fourth(GetBlockCoefficient(draft)) * bulbCoefficient * (0.04 - draftRatio);
            if (double.IsNaN(cachedCorrelationAllowance))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387167));
            }
        }

        /// <summary>
        /// Stores the form factor minus one: the product is added to 0.93 and then 1 is subtracted.
        /// That is why callers multiply the frictional part by 1 + formFactor.
        /// </summary>
        public void ComputeFormFactor(double draft, double trim)
        {
            // Each unit of CSTERN raises the form-factor product by 1.1%.
            double sternCoefficient = 1d + 0.011 * CSTERN;
            double prismaticCoefficient = GetPrismaticCoefficient(draft);
            // Above Cp 0.9 a term of 0.4 × (Cp − 0.9) is added, which keeps fullness from reaching
            // zero in the negative power. For example, Cp 0.95 gives 0.05 + 0.02 = 0.07.
            double fullnessCorrection = prismaticCoefficient > 0.9 ? 0.4 * (prismaticCoefficient - 0.9) : 0d;
            double waterlineLength = GetWaterlineLength(draft);
            double effectiveLength = GetEffectiveLength(draft);
            double beamRatio = Beam / waterlineLength;
            double draftRatio = draft / waterlineLength;
            double lengthRatio = waterlineLength / effectiveLength;
            double slenderness = PowerFunctions.Cube(waterlineLength) / GetDisplacementVolume(draft);
            double fullness = 1d - prismaticCoefficient + fullnessCorrection;
            cachedFormFactor = 0.93 + 0.487118 * sternCoefficient * System.Math.Pow(beamRatio, 1.06806) * System.Math.Pow(draftRatio, 0.46106) *
                               System.Math.Pow(lengthRatio, 0.121563) * System.Math.Pow(slenderness, 0.36486) * System.Math.Pow(fullness, -0.604247) - 1d;
            if (double.IsNaN(cachedFormFactor))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387278));
            }
        }

        /// <summary>
        /// CF = 0.075 / (log10 Re − 2)². For example, Re = 1e9 gives 0.075 / 49 ≈ 0.00153. Re = 100
        /// divides by zero, Re = 0 gives 0 because Log10 returns negative infinity, and a negative
        /// Re gives NaN.
        /// </summary>
        public static double GetFrictionalCoefficient(double reynoldsNumber)
        {
            double logTerm = System.Math.Log10(reynoldsNumber) - 2d;
            return 0.075 / (logTerm * logTerm);
        }

        /// <summary>
        /// Kinematic viscosity is a quadratic fit in water temperature, scaled by 1e-6. At 15 it is
        /// (0.1575 − 0.783 + 1.8175) × 1e-6 ≈ 1.19e-6, so 7.7 m/s over 200 m gives Re ≈ 1.29e9.
        /// </summary>
        public double GetReynoldsNumber(double draft, double speed, double waterTemperature)
        {
            double kinematicViscosity = 1e-06 * (0.0007 * waterTemperature * waterTemperature - 0.0522 * waterTemperature + 1.8175);
            return speed * GetWaterlineLength(draft) / kinematicViscosity;
        }

        /// <summary>
        /// With the default roughness of 0.00015 the cube root is about 0.05313, and 0.105 ×
        /// 0.05313 ≈ 0.005579, so the allowance is close to zero. Rougher surfaces give a positive
        /// allowance that falls with the cube root of waterline length.
        /// </summary>
        public void ComputeRoughnessAllowance(double draft)
        {
            cachedRoughnessAllowance = (0.105 * System.Math.Pow(RoughnessKs, 1d / 3d) - 0.005579) /
                                       System.Math.Pow(GetWaterlineLength(draft), 1d / 3d);
        }

        /// <summary>
        /// Scales waterline length by the same fullness term used in the form factor, plus a
        /// centre-of-buoyancy term.
        /// </summary>
        public double GetEffectiveLength(double draft)
        {
            double prismaticCoefficient = GetPrismaticCoefficient(draft);
            double fullnessCorrection = prismaticCoefficient > 0.9 ? 0.4 * (prismaticCoefficient - 0.9) : 0d;
            // The term divides by 4 × Cp − 1, so Cp = 0.25 makes the denominator zero.
            double effectiveLength = GetWaterlineLength(draft) *
                                     (1d - prismaticCoefficient + fullnessCorrection +
                                      0.06 * prismaticCoefficient * GetCentreOfBuoyancyX(draft) / (4d * prismaticCoefficient - 1d));
            if (double.IsNaN(effectiveLength))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387448));
            }
            return effectiveLength;
        }

        /// <summary>
        /// A bulbDraft within double.Epsilon of zero becomes half the midship draft. The table is
        /// regenerated unless stations were supplied through AddHydrostaticStation.
        /// </summary>
        public void SetMainDimensions(double lengthBetweenPerpendiculars, double beam, double midshipDraft, double displacementVolume, double bulbDraft)
        {
            if (System.Math.Abs(bulbDraft) < double.Epsilon)
            {
                bulbDraft = midshipDraft / 2d;
            }
            LengthBetweenPerpendiculars = lengthBetweenPerpendiculars;
            Beam = beam;
            MidshipDraft = midshipDraft;
            DISPVOLS = displacementVolume;
            BulbDraft = bulbDraft;
            if (!HydrostaticDataSet)
            {
                // BuildHydrostaticTable reads the properties just assigned, so they must be set
                // before this call.
                BuildHydrostaticTable();
            }
        }

        /// <summary>
        /// The table is rebuilt because CSTERN enters the generated wetted surface.
        /// </summary>
        public void SetSternType(int sternType)
        {
            CSTERN = sternType;
            if (!HydrostaticDataSet)
            {
                BuildHydrostaticTable();
            }
        }

        /// <summary>
        /// ABT_Percent changes the bulb section area included in the generated wetted surface,
        /// hence the rebuild.
        /// </summary>
        public void SetBulbAreaPercent(double bulbAreaPercent)
        {
            ABT_Percent = bulbAreaPercent;
            if (!HydrostaticDataSet)
            {
                BuildHydrostaticTable();
            }
        }

        public void SetAnemometerHeight(double anemometerHeight)
        {
            AnemometerHeight = anemometerHeight;
        }

        /// <summary>
        /// The first call discards any generated table and starts a fresh list with a default
        /// entry, so generated and supplied stations are never mixed. The block coefficient is
        /// derived from displacement: 42000 at draft 12, length 200 and Beam 32 gives 42000 / 76800
        /// ≈ 0.547, so Beam must be set first. A null centre of buoyancy or transom area is stored
        /// as 0.
        /// </summary>
        public void AddHydrostaticStation(double draft, double waterlineLength, double wettedSurface, double displacement, double midshipCoefficient,
                                          double waterplaneCoefficient, double? centreOfBuoyancy, double? transomArea)
        {
            if (!HydrostaticDataSet)
            {
                HydrostaticDataSet = true;
                HydrostaticTable = new System.Collections.Generic.List<MarketSnapshot> { new MarketSnapshot() };
            }
            HydrostaticTable.Add(new MarketSnapshot
            {
                Period = draft,
                LowerWickLevel = waterlineLength,
                Signal = wettedSurface,
                CandleBody = displacement / (draft * waterlineLength * Beam),
                CumulativeMovingSum = midshipCoefficient,
                CandleWidth = waterplaneCoefficient,
                ExtendedCandleBody = centreOfBuoyancy.GetValueOrDefault(),
                AverageTrueRange = transomArea.GetValueOrDefault()
            });
            // Re-sorting after every insert keeps the binary search in FindStationIndex valid
            // whatever order stations arrive in. StationComparer throws if an entry is null.
            HydrostaticTable.Sort(new StationComparer());
        }

        /// <summary>
        /// Generates 25 stations from 0.3 to 1.5 times MidshipDraft in steps of 0.05 ×
        /// MidshipDraft. Station 1 gives (1 + 5) × 0.05 = 0.3 and station 25 gives 1.5.
        /// </summary>
        internal void BuildHydrostaticTable()
        {
            double blockCoefficient = DISPVOLS / (LengthBetweenPerpendiculars * Beam * MidshipDraft);
            // blockFactor is chosen so the station at MidshipDraft reproduces the design block
            // coefficient: there 1 − 1 / (blockFactor × sqrt(T)) = 1 − (1 − Cb) = Cb.
            double blockFactor = 1d / ((1d - blockCoefficient) * System.Math.Sqrt(MidshipDraft));
            // The midship coefficient works the same way: at MidshipDraft, 1 − bilgeArea / (Beam ×
            // T) equals midshipFactor. For Cb = 0.7 that is 1 / (1 + 0.3^3.5) ≈ 1 / 1.0148 ≈
            // 0.985.
            double midshipFactor = 1d / (1d + System.Math.Pow(1d - blockCoefficient, 3.5));
            double bilgeArea = Beam * MidshipDraft * (1d - midshipFactor);
            HydrostaticTable = new System.Collections.Generic.List<MarketSnapshot> { new MarketSnapshot() };
            for (int station = 1; station < 26; station++)
            {
                MarketSnapshot snapshot = new MarketSnapshot { Period = MidshipDraft * (station + 5) * 0.05 };
                // Waterline length grows linearly with the draft ratio and equals 1.0209 ×
                // LengthBetweenPerpendiculars at MidshipDraft.
                snapshot.LowerWickLevel = LengthBetweenPerpendiculars * (0.084 * (snapshot.Period / MidshipDraft) + 0.9369);
                snapshot.CandleBody = 1d - 1d / (blockFactor * System.Math.Sqrt(snapshot.Period));
                snapshot.CumulativeMovingSum = 1d - bilgeArea / (Beam * snapshot.Period);
                // At MidshipDraft the correction factor is 1 + (23.3 − 14.4) / 100 = 1.089.
                snapshot.CandleWidth = System.Math.Pow(snapshot.CandleBody / snapshot.CumulativeMovingSum, 2d / 3d) *
                                       (1d + (23.3 * snapshot.Period / MidshipDraft - 14.4) / 100d);
                // Generated stations carry no transom area, and the centre of buoyancy below is
                // also set to zero.
                snapshot.AverageTrueRange = 0d;
                double shapeFactor = 0.453 + 0.4425 * snapshot.CandleBody - 0.2862 * snapshot.CumulativeMovingSum -
                                     0.003467 * Beam / snapshot.Period + 0.3696 * snapshot.CandleWidth;
                // Each station calls GetTransverseSectionArea at its own draft, so Beam,
                // MidshipDraft and ABT_Percent must already be set. The call also leaves the
                // section cache at the last station's draft.
                snapshot.Signal = snapshot.LowerWickLevel * (2d * snapshot.Period + Beam) * System.Math.Sqrt(snapshot.CumulativeMovingSum) *
                                  (0.615989 * shapeFactor + 0.111439 * PowerFunctions.Cube(snapshot.CumulativeMovingSum) + 0.000571111 * CSTERN +
                                   0.245357 * shapeFactor / snapshot.CumulativeMovingSum) +
                                  3.45538 * snapshot.AverageTrueRange +
                                  (1.4660538 + 0.5839497 / snapshot.CumulativeMovingSum) * GetTransverseSectionArea(snapshot.Period) / snapshot.CandleBody;
                snapshot.ExtendedCandleBody = 0d;
                HydrostaticTable.Add(snapshot);
            }
        }

        /// <summary>
        /// Adds four parts: frictional resistance scaled by 1 + form factor, wave resistance,
        /// transom resistance and correlation resistance. Hull data come from the draft getters,
        /// while the bulb values use the forward draft, which is draft minus half the trim. A
        /// non-null formFactor replaces the computed one.
        /// </summary>
        public double GetTotalResistance(double draft, double trim, double speed, double waterTemperature, double density, double? formFactor)
        {
            double forwardDraft = draft - trim / 2d;
            double froudeNumber = GetFroudeNumber(draft, speed);
            double waterlineLength = GetWaterlineLength(draft);
            double wettedSurface = GetWettedSurface(draft);
            double centreOfBuoyancy = GetCentreOfBuoyancyX(draft);
            double transomArea = GetTransomArea(draft);
            double midshipCoefficient = GetMidshipCoefficient(draft);
            double waterplaneCoefficient = GetWaterplaneCoefficient(draft);
            double prismaticCoefficient = GetPrismaticCoefficient(draft);
            double displacementVolume = GetDisplacementVolume(draft);
            double bulbArea = GetTransverseSectionArea(forwardDraft);
            double bulbCentreHeight = GetSubmergedHalfDraft(forwardDraft);
            double lengthCubed = waterlineLength * waterlineLength * waterlineLength;
            double prismaticSquared = prismaticCoefficient * prismaticCoefficient;
            double prismaticCubed = prismaticSquared * prismaticCoefficient;
            double speedSquared = speed * speed;

            // For finite non-negative factors, exp of the negated product lies in (0, 1], so the
            // angle stays between 1 and 90 and 90 − entranceAngle below is not negative.
            double entranceAngle = 1d + 89d * System.Math.Exp(-System.Math.Pow(waterlineLength / Beam, 0.80856) *
                                                               System.Math.Pow(1d - waterplaneCoefficient, 0.30484) *
                                                               System.Math.Pow(1d - prismaticCoefficient - 0.0225 * centreOfBuoyancy, 0.6367) *
                                                               System.Math.Pow(GetEffectiveLength(draft) / Beam, 0.34574) *
                                                               System.Math.Pow(100d * displacementVolume / PowerFunctions.Cube(waterlineLength), 0.16302));
            double frictionalResistance = 0.5 * density * speedSquared * wettedSurface *
                                          GetFrictionalCoefficient(GetReynoldsNumber(draft, speed, waterTemperature));

            // Three ranges of B/L, and all three pieces meet at the boundaries. At 0.11, 0.229577
            // × 0.11^(1/3) ≈ 0.110. At 0.25, 0.5 − 0.0625 × 4 = 0.25.
            double beamCoefficient;
            if (Beam / waterlineLength < 0.11)
            {
                beamCoefficient = 0.229577 * System.Math.Pow(Beam / waterlineLength, 1d / 3d);
            }
            else if (Beam / waterlineLength < 0.25)
            {
                beamCoefficient = Beam / waterlineLength;
            }
            else
            {
                beamCoefficient = 0.5 - 0.0625 * waterlineLength / Beam;
            }

            double lowSpeedCoefficient = 2.223105e+06 * System.Math.Pow(beamCoefficient, 3.78613) * System.Math.Pow(draft / Beam, 1.07961) *
                                         System.Math.Pow(90d - entranceAngle, -1.37565);
            double bulbFactor = 0.56 * System.Math.Pow(bulbArea, 1.5) /
                                (Beam * draft * (0.31 * System.Math.Sqrt(bulbArea) + forwardDraft - bulbCentreHeight));
            double bulbCoefficient = System.Math.Exp(-1.89 * System.Math.Sqrt(bulbFactor));
            // With zero transom area this coefficient is 1 and leaves wave resistance unchanged.
            double transomCoefficient = 1d - 0.8 * transomArea / (Beam * draft * midshipCoefficient);

            // Between L³/V of 512 and 1726.91 the value moves linearly with L / V^(1/3), from 8
            // (−1.69385) to about 12 (−1.69385 + 4 / 2.36 ≈ 0), so it joins both constant ends.
            double slendernessCoefficient;
            if (lengthCubed / displacementVolume < 512d)
            {
                slendernessCoefficient = -1.69385;
            }
            else if (lengthCubed / displacementVolume > 1726.91)
            {
                slendernessCoefficient = 0d;
            }
            else
            {
                slendernessCoefficient = -1.69385 + (waterlineLength / System.Math.Pow(displacementVolume, 1d / 3d) - 8d) / 2.36;
            }

            // Cubic in Cp below 0.8 and linear from 0.8 up.
            double prismaticFactor = prismaticCoefficient < 0.8
                ? 8.07981 * prismaticCoefficient - 13.8673 * prismaticSquared + 6.984388 * prismaticCubed
                : 1.73014 - 0.7067 * prismaticCoefficient;
            double highSpeedCoefficient = 6919.3 * System.Math.Pow(midshipCoefficient, -1.3346) *
                                          System.Math.Pow(displacementVolume / lengthCubed, 2.00977) *
                                          System.Math.Pow(waterlineLength / Beam - 2d, 1.40692);
            double lowSpeedExponent = 0.0140407 * waterlineLength / draft - 1.75254 * System.Math.Pow(displacementVolume, 1d / 3d) / waterlineLength -
                                      4.79323 * Beam / waterlineLength - prismaticFactor;
            double highSpeedExponent = -7.2035 * System.Math.Pow(Beam / waterlineLength, 0.326869) * System.Math.Pow(draft / Beam, 0.605375);
            double waveExponent = slendernessCoefficient * 0.4 * System.Math.Exp(-0.034 * System.Math.Pow(froudeNumber, -3.29));
            // Both forms give 1.446 × Cp − 0.36 at L/B = 12, so lambda is continuous there.
            double lambda = waterlineLength / Beam < 12d
                ? 1.446 * prismaticCoefficient - 0.03 * waterlineLength / Beam
                : 1.446 * prismaticCoefficient - 0.36;

            double waveResistance;
            // Abs(Fn) <= 0 holds only for a Froude number of exactly zero, which covers zero
            // speed.
            if (System.Math.Abs(froudeNumber) <= 0d)
            {
                waveResistance = 0d;
            }
            else if (froudeNumber < 0.4)
            {
                waveResistance = lowSpeedCoefficient * bulbCoefficient * transomCoefficient * displacementVolume * density * Gravity *
                                 System.Math.Exp(lowSpeedExponent * System.Math.Pow(froudeNumber, -0.9) +
                                                 waveExponent * System.Math.Cos(lambda / PowerFunctions.Square(froudeNumber)));
            }
            else if (froudeNumber > 0.55)
            {
                waveResistance = highSpeedCoefficient * bulbCoefficient * transomCoefficient * displacementVolume * density * Gravity *
                                 System.Math.Exp(highSpeedExponent * System.Math.Pow(froudeNumber, -0.9) +
                                                 waveExponent * System.Math.Cos(lambda / PowerFunctions.Square(froudeNumber)));
            }
            else
            {
                // In the 0.4 to 0.55 band both formulas are evaluated at the band edges and
                // blended linearly.
                double lowerExponent = slendernessCoefficient * 0.4 * System.Math.Exp(-0.034 * System.Math.Pow(0.4, -3.29));
                double lowerResistance = lowSpeedCoefficient * bulbCoefficient * transomCoefficient * displacementVolume * density * Gravity *
                                         System.Math.Exp(lowSpeedExponent * System.Math.Pow(0.4, -0.9) +
                                                         lowerExponent * System.Math.Cos(lambda / PowerFunctions.Square(0.4)));
                double upperExponent = slendernessCoefficient * 0.4 * System.Math.Exp(-0.034 * System.Math.Pow(0.55, -3.29));
                double upperResistance = highSpeedCoefficient * bulbCoefficient * transomCoefficient * displacementVolume * density * Gravity *
                                         System.Math.Exp(highSpeedExponent * System.Math.Pow(0.55, -0.9) +
                                                         upperExponent * System.Math.Cos(lambda / PowerFunctions.Square(0.55)));
                // (10 × Fn − 4) / 1.5 runs from 0 at Fn 0.4 to 1 at 0.55. For example, Fn 0.475
                // gives 0.75 / 1.5 = 0.5, halfway between the two edge values.
                waveResistance = lowerResistance + (10d * froudeNumber - 4d) * (upperResistance - lowerResistance) / 1.5;
            }

            // 19.62 is 2 × Gravity. With zero transom area and non-negative speed the transom
            // Froude number is infinite or NaN, both fail the < 5 test, and the factor becomes 0.
            double transomFroudeNumber = speed / System.Math.Sqrt(19.62 * transomArea / (Beam + Beam * waterplaneCoefficient));
            double transomFactor = transomFroudeNumber < 5d ? 0.2 * (1d - 0.2 * transomFroudeNumber) : 0d;
            double transomResistance = 0.5 * density * speedSquared * transomArea * transomFactor;
            double correlationResistance = 0.5 * density * speedSquared * wettedSurface * GetCorrelationAllowance(draft, trim);
            // A caller-supplied form factor, such as one from model tests, is used as given.
            // Otherwise the cached empirical value is used.
            if (!formFactor.HasValue)
            {
                formFactor = GetFormFactor(draft, trim);
            }
            return frictionalResistance * (1d + formFactor.Value) + waveResistance + transomResistance + correlationResistance;
        }

        /// <summary>
        /// Returns the wake fraction and the extra wake from roughness through out parameters,
        /// using formulas chosen by HullType. Both share the viscous coefficient, and the roughness
        /// wake uses the roughness allowance in its place.
        /// </summary>
        public void ComputeWakeAndThrust(double draft, double trim, double speed, double propellerDiameter, double waterTemperature,
                                         double? formFactor, double additionalRoughness, out double wakeFraction, out double roughnessWake)
        {
            // Speed is raised to at least 0.1, so the frictional coefficient comes from a positive
            // Reynolds number even at rest.
            if (speed < 0.1)
            {
                speed = 0.1;
            }
            if (!formFactor.HasValue)
            {
                formFactor = GetFormFactor(draft, trim);
            }
            double frictionalCoefficient = GetFrictionalCoefficient(GetReynoldsNumber(draft, speed, waterTemperature));
            // The viscous coefficient is CF × (1 + k) + CA, using the same form factor and
            // correlation allowance as GetTotalResistance.
            double viscousCoefficient = frictionalCoefficient * (1d + formFactor.Value) + GetCorrelationAllowance(draft, trim);
            // additionalRoughness is added on top of the allowance derived from RoughnessKs.
            double roughnessCoefficient = GetRoughnessAllowance(draft) + additionalRoughness;
            if (HullType == HullTypeOne)
            {
                // Aft draft is draft plus half the trim, mirroring the forward draft used for the
                // bulb.
                double aftDraft = draft - trim / 2d + trim;
                double aftPrismatic = 1.45 * GetPrismaticCoefficient(draft) - 0.315 - 0.0225 * GetCentreOfBuoyancyX(draft);
                double sternFactor = 1d + 0.015 * CSTERN;
                double fullnessTerm = GetPrismaticCoefficient(draft) < 0.7
                    ? 0.12997 / (0.95 - GetBlockCoefficient(draft)) - 0.11056 / (0.95 - GetPrismaticCoefficient(draft))
                    : 0.18567 / (1.3571 - GetMidshipCoefficient(draft)) - 0.71276 + 0.38648 * GetPrismaticCoefficient(draft);
                // Below 2 the aft draft over diameter is used as it is. Above 2 a cubic takes over
                // that meets it at 2: 0.0833333 × 8 + 1.33333 = 2.
                double diameterRatio = aftDraft / propellerDiameter < 2d
                    ? aftDraft / propellerDiameter
                    : 0.0833333 * PowerFunctions.Cube(aftDraft / propellerDiameter) + 1.33333;
                // Both forms meet at B/Ta = 5: the first gives 5 × S / (L × D) and the second S ×
                // 10 / (L × D × 2).
                double surfaceTerm = Beam / aftDraft < 5d
                    ? Beam * GetWettedSurface(draft) / (GetWaterlineLength(draft) * propellerDiameter * aftDraft)
                    : GetWettedSurface(draft) * (7d * Beam / aftDraft - 25d) / (GetWaterlineLength(draft) * propellerDiameter * (Beam / aftDraft - 3d));
                // Continuous at 28, since 32 − 16 / (28 − 24) = 28.
                double surfaceFactor = surfaceTerm < 28d ? surfaceTerm : 32d - 16d / (surfaceTerm - 24d);
                wakeFraction = surfaceFactor * sternFactor * viscousCoefficient * GetWaterlineLength(draft) / aftDraft *
                               (0.050776 + 0.93405 * diameterRatio * viscousCoefficient / (1d - aftPrismatic)) +
                               0.27915 * sternFactor * System.Math.Sqrt(Beam / (GetWaterlineLength(draft) * (1d - aftPrismatic))) +
                               fullnessTerm * sternFactor;
                roughnessWake = surfaceFactor * sternFactor * roughnessCoefficient * GetWaterlineLength(draft) / aftDraft *
                                (0.050776 + 0.93405 * diameterRatio * roughnessCoefficient / (1d - aftPrismatic));
            }
            else if (HullType == HullTypeTwo)
            {
                // Hull types two and three use only the block coefficient, with a diameter term
                // added for type three. Both compute the roughness wake as 10 × roughness
                // coefficient × Cb.
                wakeFraction = 0.3 * GetBlockCoefficient(draft) + 10d * viscousCoefficient * GetBlockCoefficient(draft) - 0.1;
                roughnessWake = 10d * roughnessCoefficient * GetBlockCoefficient(draft);
            }
            else if (HullType == HullTypeThree)
            {
                wakeFraction = 0.3095 * GetBlockCoefficient(draft) + 10d * viscousCoefficient * GetBlockCoefficient(draft) -
                               0.23 * propellerDiameter / System.Math.Sqrt(Beam * draft);
                roughnessWake = 10d * roughnessCoefficient * GetBlockCoefficient(draft);
            }
            else
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387489) + HullType);
            }
            if (double.IsNaN(wakeFraction))
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387582));
            }
            // Wake fractions above 1 are rejected with the value in the message. Negative values
            // pass.
            if (wakeFraction > 1d)
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException(string.Format(ResourceStrings.GetString(387718), wakeFraction));
            }
        }

        /// <summary>
        /// bladeAreaRatio affects only hull type one and pitchRatio only hull type three. Type two
        /// is the constant 0.98, and unknown types throw.
        /// </summary>
        public double GetRelativeRotativeEfficiency(double draft, double pitchRatio, double bladeAreaRatio)
        {
            if (HullType == HullTypeOne)
            {
                return 0.9922 - 0.05908 * bladeAreaRatio + 0.07424 * (GetPrismaticCoefficient(draft) - 0.0225 * GetCentreOfBuoyancyX(draft));
            }
            if (HullType == HullTypeTwo)
            {
                return 0.98;
            }
            if (HullType == HullTypeThree)
            {
                return 0.9737 + 0.111 * (GetPrismaticCoefficient(draft) - 0.0225 * GetCentreOfBuoyancyX(draft)) - 0.06325 * pitchRatio;
            }
            throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387948) + HullType);
        }
        #endregion

        #region internal workings

        /// <summary>
        /// Gravity is used in the Froude number, in wave resistance and, doubled as 19.62, in the
        /// transom Froude number.
        /// </summary>
        public const double Gravity = 9.81;
        /// <summary>
        /// The default roughness height, for which ComputeRoughnessAllowance gives nearly zero.
        /// </summary>
        public const double DefaultRoughness = 0.00015;

        /// <summary>
        /// Thrust deduction by hull type. The type one value grows by 0.0015 per CSTERN unit, and
        /// type two is the constant 0.1.
        /// </summary>
        private double ComputeThrustDeduction(double draft, double propellerDiameter)
        {
            if (HullType == HullTypeOne)
            {
                return 0.25014 * System.Math.Pow(Beam / GetWaterlineLength(draft), 0.28956) *
                       System.Math.Pow(System.Math.Sqrt(Beam * draft) / propellerDiameter, 0.2624) /
                       System.Math.Pow(1d - GetPrismaticCoefficient(draft) + 0.0225 * GetCentreOfBuoyancyX(draft), 0.01762) +
                       0.0015 * CSTERN;
            }
            if (HullType == HullTypeTwo)
            {
                return 0.1;
            }
            if (HullType == HullTypeThree)
            {
                return 0.325 * GetBlockCoefficient(draft) - 0.1885 * propellerDiameter / System.Math.Sqrt(Beam * draft);
            }
            throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(387833) + HullType);
        }

        /// <summary>
        /// This is a second cache layer: a draft within DraftTolerance (0.001) of the last
        /// interpolated draft returns without change, so drafts closer than that share values.
        /// Otherwise FindStationIndex picks the stations on either side, and each tabulated column
        /// is interpolated between them.
        /// </summary>
        private void InterpolateAtDraft(double draft)
        {
            if (System.Math.Abs(draft - lastInterpolatedDraft) < DraftTolerance)
            {
                return;
            }
            int index = FindStationIndex(draft);
            MarketSnapshot lower = HydrostaticTable[index];
            MarketSnapshot upper = HydrostaticTable[index + 1];
            interpolatedWaterlineLength = Interpolation.Interpolate(lower.Period, upper.Period, draft, lower.LowerWickLevel, upper.LowerWickLevel);
            interpolatedWettedSurface = Interpolation.Interpolate(lower.Period, upper.Period, draft, lower.Signal, upper.Signal);
            interpolatedCentreOfBuoyancy = Interpolation.Interpolate(lower.Period, upper.Period, draft, lower.ExtendedCandleBody, upper.ExtendedCandleBody);
            interpolatedTransomArea = Interpolation.Interpolate(lower.Period, upper.Period, draft, lower.AverageTrueRange, upper.AverageTrueRange);
            interpolatedBlockCoefficient = Interpolation.Interpolate(lower.Period, upper.Period, draft, lower.CandleBody, upper.CandleBody);
            interpolatedMidshipCoefficient = Interpolation.Interpolate(lower.Period, upper.Period, draft, lower.CumulativeMovingSum, upper.CumulativeMovingSum);
            interpolatedWaterplaneCoefficient = Interpolation.Interpolate(lower.Period, upper.Period, draft, lower.CandleWidth, upper.CandleWidth);
            // For example, Cb 0.7 and Cm 0.985 give Cp ≈ 0.711, and 200 × 32 × 12 × 0.7 gives a
            // volume of 53760.
            interpolatedPrismaticCoefficient = interpolatedBlockCoefficient / interpolatedMidshipCoefficient;
            interpolatedDisplacementVolume = interpolatedWaterlineLength * Beam * draft * interpolatedBlockCoefficient;
            lastInterpolatedDraft = draft;
        }

        /// <summary>
        /// The bulb section is treated as an ellipse of height MidshipDraft whose area at full
        /// draft is maximumArea. Below MidshipDraft / 2 nothing is submerged, and above
        /// MidshipDraft all of it is. In between, the submerged height 2 × draft − MidshipDraft and
        /// the width scale together.
        /// </summary>
        private void InterpolateSection(double draft)
        {
            if (System.Math.Abs(draft - lastSectionInterpolatedDraft) < DraftTolerance)
            {
                return;
            }
            // For example, Beam 32, MidshipDraft 12 and 10% give maximumArea 38.4 and maximumWidth
            // 38.4 / (π × 6) × 2 ≈ 4.07.
            double maximumArea = Beam * MidshipDraft * ABT_Percent / 100d;
            double sectionHeight = MidshipDraft;
            double maximumWidth = maximumArea / (System.Math.PI * sectionHeight / 2d) * 2d;
            if (draft > MidshipDraft / 2d)
            {
                if (draft > MidshipDraft)
                {
                    transverseSectionArea = maximumArea;
                }
                else
                {
                    // Continuing the example at draft 9, height 6 and width ≈ 2.04 give π × 3 ×
                    // 1.02 ≈ 9.6. Halving both dimensions leaves a quarter of 38.4.
                    double submergedHeight = sectionHeight - (sectionHeight - draft) * 2d;
                    double submergedWidth = maximumWidth * (submergedHeight / sectionHeight);
                    transverseSectionArea = System.Math.PI * submergedHeight / 2d * submergedWidth / 2d;
                }
            }
            else
            {
                transverseSectionArea = 0d;
            }
            // Half the midship draft is reported only once the bulb starts to submerge, and zero
            // below that.
            submergedHalfDraft = draft > MidshipDraft / 2d ? MidshipDraft / 2d : 0d;
            lastSectionInterpolatedDraft = draft;
        }

        /// <summary>
        /// Returns the index i for which Period[i] &lt; draft ≤ Period[i + 1]. Drafts at or above
        /// the last station use the last pair (Count − 2), and drafts at or below the first use
        /// pair 0. Both builders leave at least two entries, so the pair exists. Only the
        /// binary-search result is cached.
        /// </summary>
        private int FindStationIndex(double draft)
        {
            if (System.Math.Abs(draft - lastIndexDraft) < DraftTolerance)
            {
                return cachedStationIndex;
            }
            if (draft >= HydrostaticTable[HydrostaticTable.Count - 1].Period)
            {
                return HydrostaticTable.Count - 2;
            }
            if (draft <= HydrostaticTable[0].Period)
            {
                return 0;
            }
            int upper = HydrostaticTable.Count - 1;
            int lower = 0;
            // Each step halves the range while keeping Period[lower] < draft ≤ Period[upper],
            // until the two indices are adjacent.
            while (upper - lower > 1)
            {
                int middle = lower + (upper - lower) / 2;
                if (draft > HydrostaticTable[middle].Period)
                {
                    lower = middle;
                }
                else
                {
                    upper = middle;
                }
            }
            lastIndexDraft = draft;
            cachedStationIndex = lower;
            return lower;
        }

        /// <summary>
        /// Orders stations by Period, the draft, which is the order FindStationIndex requires.
        /// </summary>
        private class StationComparer : System.Collections.Generic.IComparer<MarketSnapshot>
        {
            public int Compare(MarketSnapshot x, MarketSnapshot y)
            {
                if (x != null && y != null)
                {
                    return x.Period.CompareTo(y.Period);
                }
                throw new System.ArgumentNullException(x == null ? ResourceStrings.GetString(102175) : ResourceStrings.GetString(42991));
            }
        }
        #endregion

        #region fields
        private double lengthBetweenPerpendiculars;
        private double beam;
        private double midshipDraft;
        private double displacementVolume;
        private double bulbDraft;
        private int sternType;
        private double bulbAreaPercent;

        private double anemometerHeight;

        private double roughnessKs = DefaultRoughness;

        private string hullType = HullTypeOne;

        /// <summary>
        /// Starting at negative infinity makes the first lookup in each of these caches miss.
        /// </summary>
        private double lastInterpolatedDraft = double.NegativeInfinity;
        private double lastSectionInterpolatedDraft = double.NegativeInfinity;
        private double lastIndexDraft = double.NegativeInfinity;
        private System.Collections.Generic.List<MarketSnapshot> hydrostaticTable;
        private bool hydrostaticDataSet;

        private double transverseSectionArea;
        private double submergedHalfDraft;

        private double lastDraft;
        private double interpolatedWaterlineLength;
        private double interpolatedWettedSurface;
        private double interpolatedCentreOfBuoyancy;
        private double interpolatedTransomArea;
        private double interpolatedBlockCoefficient;
        private double interpolatedMidshipCoefficient;
        private double interpolatedWaterplaneCoefficient;
        private double interpolatedPrismaticCoefficient;
        private double interpolatedDisplacementVolume;
        /// <summary>
        /// Tolerance for the interpolation, section and index caches. The getters themselves
        /// compare against double.Epsilon.
        /// </summary>
        private const double DraftTolerance = 0.001;
        private int cachedStationIndex;

        private double lastSectionDraft;

        private double lastFormFactorDraft;
        private double lastFormFactorTrim;
        private double cachedFormFactor;
        
        
        private double lastCorrelationDraft;
        private double lastCorrelationTrim;
        private double cachedCorrelationAllowance;
        
        private double lastRoughnessDraft;
        private double cachedRoughnessAllowance;
        
        /// <summary>
        /// Keys and value for GetThrustDeduction, which compare draft and propeller diameter.
        /// </summary>
        private double lastWakeDraft;
        private double lastWakeDiameter;
        private double cachedThrustDeduction;
        #endregion
    }
}
