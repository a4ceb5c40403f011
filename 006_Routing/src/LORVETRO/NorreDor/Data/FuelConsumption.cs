/*
 * Holds fuel consumption figures per fuel kind for the main engine, the auxiliary engines and
 * other consumers, and works out CO2, NOx and SOx emission figures from them. Each per-fuel total
 * comes from a stored database total when one is set, and otherwise from adding up the three
 * consumer groups. Calculate reads those totals and writes the emission properties, so the
 * consumption values must be set before it runs. Instances can be added with +, copied with
 * Assign, Clone or the copy constructor, reset with Clear, and tested for equality through
 * CompareTo. XML serialization writes the consumption, remaining-fuel and ID values and skips the
 * database totals, the emissions and the derived totals.
 */
#region Using

using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

#endregion

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Every quantity is a nullable double. Null means no value, and most methods here treat it as
    /// zero. The exception is the DbTotal group in operator +, where a null stays null.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class FuelConsumption : IComparable
    {
        #region Constructors

        /// <summary>
        /// Only the emission properties start at 0.0. Consumption, database totals and remaining
        /// fuel stay null and ID stays 0, so every Total getter on a new object adds up
        /// nulls-as-zero and returns 0.
        /// </summary>
        public FuelConsumption()
        {
            CO2HFO = 0.0;
            CO2HFOLs = 0.0;
            CO2MDO = 0.0;
            CO2MDOLs = 0.0;
            CO2MGO = 0.0;
            CO2Bio = 0.0;
            CO2Total = 0.0;
            NOxHFO = 0.0;
            NOxHFOLs = 0.0;
            NOxMDO = 0.0;
            NOxMDOLs = 0.0;
            NOxMGO = 0.0;
            NOxBio = 0.0;
            NOxTotal = 0.0;
            SOxHFO = 0.0;
            SOxHFOLs = 0.0;
            SOxMDO = 0.0;
            SOxMDOLs = 0.0;
            SOxMGO = 0.0;
            SOxBio = 0.0;
            SOxTotal = 0.0;
        }

        /// <summary>
        /// Assign does nothing for a null argument, so new FuelConsumption(null) leaves every
        /// property null, emissions included. The default constructor instead sets the emissions to
        /// 0.0.
        /// </summary>
        public FuelConsumption(FuelConsumption consumption)
        {
            Assign(consumption);
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// This will return a new FuelConsumption that is the added two objects given in f1 and f2
        /// </summary>
        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <returns></returns>
        public static FuelConsumption operator +(FuelConsumption f1, FuelConsumption f2)
        {
            // When one operand is null, the other operand itself is returned, not a copy, so later
            // changes to the result also change that operand. When both are null the result is
            // null.
            if (f1 == null)
                return f2;

            if (f2 == null)
                return f1;

            // The default constructor zeroes the emissions, but every property is assigned again
            // below, so the sum does not depend on those starting values.
            FuelConsumption result = new FuelConsumption();

            // main engine fuel
            result.MainEngineHFOConsumption = (f1.MainEngineHFOConsumption ?? 0) + (f2.MainEngineHFOConsumption ?? 0);
            result.MainEngineHFOLsConsumption = (f1.MainEngineHFOLsConsumption ?? 0) + (f2.MainEngineHFOLsConsumption ?? 0);

            result.MainEngineMDOConsumption = (f1.MainEngineMDOConsumption ?? 0) + (f2.MainEngineMDOConsumption ?? 0);
            result.MainEngineMDOLsConsumption = (f1.MainEngineMDOLsConsumption ?? 0) + (f2.MainEngineMDOLsConsumption ?? 0);

            result.MainEngineMGOConsumption = (f1.MainEngineMGOConsumption ?? 0) + (f2.MainEngineMGOConsumption ?? 0);
            result.MainEngineBioConsumption = (f1.MainEngineBioConsumption ?? 0) + (f2.MainEngineBioConsumption ?? 0);

            // aux fuel
            result.AuxEngineHFOConsumption = (f1.AuxEngineHFOConsumption ?? 0) + (f2.AuxEngineHFOConsumption ?? 0);
            result.AuxEngineHFOLsConsumption = (f1.AuxEngineHFOLsConsumption ?? 0) + (f2.AuxEngineHFOLsConsumption ?? 0);
                                                                                    
            result.AuxEngineMDOConsumption = (f1.AuxEngineMDOConsumption ?? 0) + (f2.AuxEngineMDOConsumption ?? 0);
            result.AuxEngineMDOLsConsumption = (f1.AuxEngineMDOLsConsumption ?? 0) + (f2.AuxEngineMDOLsConsumption ?? 0);
                                                                                    
            result.AuxEngineMGOConsumption = (f1.AuxEngineMGOConsumption ?? 0) + (f2.AuxEngineMGOConsumption ?? 0);
            result.AuxEngineBioConsumption = (f1.AuxEngineBioConsumption ?? 0) + (f2.AuxEngineBioConsumption ?? 0);

            // other fuel
            result.OtherHFOConsumption = (f1.OtherHFOConsumption ?? 0) + (f2.OtherHFOConsumption ?? 0);
            result.OtherHFOLsConsumption = (f1.OtherHFOLsConsumption ?? 0) + (f2.OtherHFOLsConsumption ?? 0);
                                                                             
            result.OtherMDOConsumption = (f1.OtherMDOConsumption ?? 0) + (f2.OtherMDOConsumption ?? 0);
            result.OtherMDOLsConsumption = (f1.OtherMDOLsConsumption ?? 0) + (f2.OtherMDOLsConsumption ?? 0);
                                                                             
            result.OtherMGOConsumption = (f1.OtherMGOConsumption ?? 0) + (f2.OtherMGOConsumption ?? 0);
            result.OtherBioConsumption = (f1.OtherBioConsumption ?? 0) + (f2.OtherBioConsumption ?? 0);

            // total from DB
            result.DbTotalHFOConsumption = (f1.DbTotalHFOConsumption != null && f2.DbTotalHFOConsumption != null) ? f1.DbTotalHFOConsumption + f2.DbTotalHFOConsumption : null;
            result.DbTotalHFOLsConsumption = (f1.DbTotalHFOLsConsumption != null && f2.DbTotalHFOLsConsumption != null) ? f1.DbTotalHFOLsConsumption + f2.DbTotalHFOLsConsumption : null;
                                                                                                                                                                                            
            result.DbTotalMDOConsumption = (f1.DbTotalMDOConsumption != null && f2.DbTotalMDOConsumption != null) ? f1.DbTotalMDOConsumption + f2.DbTotalMDOConsumption : null;
            result.DbTotalMDOLsConsumption = (f1.DbTotalMDOLsConsumption != null && f2.DbTotalMDOLsConsumption != null) ? f1.DbTotalMDOLsConsumption + f2.DbTotalMDOLsConsumption : null;
                                                                                                                                                                                            
            result.DbTotalMGOConsumption = (f1.DbTotalMGOConsumption != null && f2.DbTotalMGOConsumption != null) ? (f1.DbTotalMGOConsumption + f2.DbTotalMGOConsumption) : null;
            result.DbTotalBioConsumption = (f1.DbTotalBioConsumption != null && f2.DbTotalBioConsumption != null) ? (f1.DbTotalBioConsumption + f2.DbTotalBioConsumption) : null;

            // remaining fuel
            result.RemainingHFO = 0.0;
            result.RemainingHFOLs = 0.0;
            result.RemainingMDO = 0.0;
            result.RemainingMDOLs = 0.0;
            result.RemainingMGO = 0.0;
            result.RemainingBio = 0.0;

            // co2
            result.CO2HFO = (f1.CO2HFO ?? 0) + (f2.CO2HFO ?? 0);
            result.CO2HFOLs = (f1.CO2HFOLs ?? 0) + (f2.CO2HFOLs ?? 0);
            result.CO2MDO = (f1.CO2MDO ?? 0) + (f2.CO2MDO ?? 0);
            result.CO2MDOLs = (f1.CO2MDOLs ?? 0) + (f2.CO2MDOLs ?? 0);
            result.CO2MGO = (f1.CO2MGO ?? 0) + (f2.CO2MGO ?? 0);
            result.CO2Bio = (f1.CO2Bio ?? 0) + (f2.CO2Bio ?? 0);
            result.CO2Total = (f1.CO2Total ?? 0) + (f2.CO2Total ?? 0);

            // nox
            result.NOxHFO = (f1.NOxHFO ?? 0) + (f2.NOxHFO ?? 0);
            result.NOxHFOLs = (f1.NOxHFOLs ?? 0) + (f2.NOxHFOLs ?? 0);
            result.NOxMDO = (f1.NOxMDO ?? 0) + (f2.NOxMDO ?? 0);
            result.NOxMDOLs = (f1.NOxMDOLs ?? 0) + (f2.NOxMDOLs ?? 0);
            result.NOxMGO = (f1.NOxMGO ?? 0) + (f2.NOxMGO ?? 0);
            result.NOxBio = (f1.NOxBio ?? 0) + (f2.NOxBio ?? 0);
            result.NOxTotal = (f1.NOxTotal ?? 0) + (f2.NOxTotal ?? 0);

            // sox
            result.SOxHFO = (f1.SOxHFO ?? 0) + (f2.SOxHFO ?? 0);
            result.SOxHFOLs = (f1.SOxHFOLs ?? 0) + (f2.SOxHFOLs ?? 0);
            result.SOxMDO = (f1.SOxMDO ?? 0) + (f2.SOxMDO ?? 0);
            result.SOxMDOLs = (f1.SOxMDOLs ?? 0) + (f2.SOxMDOLs ?? 0);
            result.SOxMGO = (f1.SOxMGO ?? 0) + (f2.SOxMGO ?? 0);
            result.SOxBio = (f1.SOxBio ?? 0) + (f2.SOxBio ?? 0);
            result.SOxTotal = (f1.SOxTotal ?? 0) + (f2.SOxTotal ?? 0);

            return result;
        }

        /// <summary>
        /// Acts only as an equality test. It returns 0 or 1 and never a negative value, so it gives
        /// no ordering. An argument of another type throws InvalidCastException at the cast. A null
        /// argument passes the cast and then throws NullReferenceException when its first property
        /// is read.
        /// </summary>
        public int CompareTo(object obj)
        {
            FuelConsumption other= (FuelConsumption)obj;
            
            // All thirty consumption, database total and remaining values must match, with null
            // treated as 0, so null and 0.0 count as equal. double.Epsilon is the smallest
            // positive double, so in practice any difference at all breaks the match. ID and the
            // emission properties are not compared.
            if (Math.Abs((MainEngineHFOConsumption ?? 0) - (other.MainEngineHFOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((MainEngineHFOLsConsumption ?? 0) - (other.MainEngineHFOLsConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((MainEngineMDOConsumption ?? 0) - (other.MainEngineMDOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((MainEngineMDOLsConsumption ?? 0) - (other.MainEngineMDOLsConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((MainEngineMGOConsumption ?? 0) - (other.MainEngineMGOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((MainEngineBioConsumption ?? 0) - (other.MainEngineBioConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((AuxEngineHFOConsumption ?? 0) - (other.AuxEngineHFOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((AuxEngineHFOLsConsumption ?? 0) - (other.AuxEngineHFOLsConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((AuxEngineMDOConsumption ?? 0) - (other.AuxEngineMDOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((AuxEngineMDOLsConsumption ?? 0) - (other.AuxEngineMDOLsConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((AuxEngineMGOConsumption ?? 0) - (other.AuxEngineMGOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((AuxEngineBioConsumption ?? 0) - (other.AuxEngineBioConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((OtherHFOConsumption ?? 0) - (other.OtherHFOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((OtherHFOLsConsumption ?? 0) - (other.OtherHFOLsConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((OtherMDOConsumption ?? 0) - (other.OtherMDOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((OtherMDOLsConsumption ?? 0) - (other.OtherMDOLsConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((OtherMGOConsumption ?? 0) - (other.OtherMGOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((OtherBioConsumption ?? 0) - (other.OtherBioConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((DbTotalHFOConsumption ?? 0) - (other.DbTotalHFOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((DbTotalHFOLsConsumption ?? 0) - (other.DbTotalHFOLsConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((DbTotalMDOConsumption ?? 0) - (other.DbTotalMDOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((DbTotalMDOLsConsumption ?? 0) - (other.DbTotalMDOLsConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((DbTotalMGOConsumption ?? 0) - (other.DbTotalMGOConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((DbTotalBioConsumption ?? 0) - (other.DbTotalBioConsumption ?? 0)) < double.Epsilon &&
                Math.Abs((RemainingHFO ?? 0) - (other.RemainingHFO ?? 0)) < double.Epsilon &&
                Math.Abs((RemainingHFOLs ?? 0) - (other.RemainingHFOLs ?? 0)) < double.Epsilon &&
                Math.Abs((RemainingMDO ?? 0) - (other.RemainingMDO ?? 0)) < double.Epsilon &&
                Math.Abs((RemainingMDOLs ?? 0) - (other.RemainingMDOLs ?? 0)) < double.Epsilon &&
                Math.Abs((RemainingMGO ?? 0) - (other.RemainingMGO ?? 0)) < double.Epsilon &&
                Math.Abs((RemainingBio ?? 0) - (other.RemainingBio ?? 0)) < double.Epsilon)
                return 0;
            
            // Any single differing value lands here, whichever object holds the larger figure.
            return 1;
        }

        /// <summary>
        /// This will calculate the CO2, NOx and SOx emissions
        /// Based on the inputted Fuel and Quantity
        /// </summary>
        public void Calculate(double fuelSulphurContentHFO, double fuelSulphurContentHFOLs, double fuelSulphurContentMDO, double fuelSulphurContentMDOLs, double fuelSulphurContentMGO, double fuelSulphurContentBio)
        {
            // The three steps each read the Total getters and write only their own emission group,
            // so their order does not matter. The consumption or database totals must be set
            // before this call, or the emissions reflect stale or zero input.
            CalculateCO2();
            CalculateNOx();
            CalculateSOx(fuelSulphurContentHFO, fuelSulphurContentHFOLs, fuelSulphurContentMDO, fuelSulphurContentMDOLs, fuelSulphurContentMGO, fuelSulphurContentBio);
        }

        /// <summary>
        /// Public, so CO2 can be refreshed without sulphur contents. Both HFO kinds use the HFO
        /// factor, and MDO, MDOLs, MGO and Bio all use the MDO factor. Example: a
        /// TotalHFOConsumption of 10 gives CO2HFO = 3.114 × 10 = 31.14. The Total getters never
        /// return null, so each result has a value.
        /// </summary>
        public void CalculateCO2()
        {
            // CO2
            CO2HFO = ConversionFactorHFOtoCO2 * TotalHFOConsumption;
            // The HFOLs line uses the same factor as plain HFO. Only the input total differs.
            CO2HFOLs = ConversionFactorHFOtoCO2 * TotalHFOLsConsumption;
            CO2MDO = ConversionFactorMDOtoCO2 * TotalMDOConsumption;
            CO2MDOLs = ConversionFactorMDOtoCO2 * TotalMDOLsConsumption;
            CO2MGO = ConversionFactorMDOtoCO2 * TotalMGOConsumption;
            CO2Bio = ConversionFactorMDOtoCO2 * TotalBioConsumption;
            // The total is the sum of the six fuel values just written. It is computed here and
            // not read from any stored total.
            CO2Total = CO2HFO + CO2HFOLs + CO2MDO + CO2MDOLs + CO2MGO + CO2Bio;
        }

        /// <summary>
        /// This will calculate the NOx
        /// Based on the inputted Fuel and Quantity
        /// </summary>
        void CalculateNOx()
        {
            // NOx
            NOxHFO = 0.085 * TotalHFOConsumption;
            NOxHFOLs = 0.085 * TotalHFOLsConsumption;
            NOxMDO = 0.085 * TotalMDOConsumption;
            NOxMDOLs = 0.085 * TotalMDOLsConsumption;
            NOxMGO = 0.085 * TotalMGOConsumption;
            NOxBio = 0.085 * TotalBioConsumption;
            // Like CO2Total, this sum is rebuilt from the six values set above on every call.
            NOxTotal = NOxHFO + NOxHFOLs + NOxMDO + NOxMDOLs + NOxMGO + NOxBio;
        }

        /// <summary>
        /// This will calculate the SOx
        /// Based on the inputted Fuel and Quantity
        /// </summary>
        void CalculateSOx(double fuelSulphurContentHFO, double fuelSulphurContentHFOLs, double fuelSulphurContentMDO, double fuelSulphurContentMDOLs, double fuelSulphurContentMGO, double fuelSulphurContentBio)
        {
            // SOx
            SOxHFO = 0.02 * fuelSulphurContentHFO * TotalHFOConsumption;
            SOxHFOLs = 0.02 * fuelSulphurContentHFOLs * TotalHFOLsConsumption;
            SOxMDO = 0.02 * fuelSulphurContentMDO * TotalMDOConsumption;
            SOxMDOLs = 0.02 * fuelSulphurContentMDOLs * TotalMDOLsConsumption;
            SOxMGO = 0.02 * fuelSulphurContentMGO * TotalMGOConsumption;
            SOxBio = 0.02 * fuelSulphurContentBio * TotalBioConsumption;
            // The total is the sum of the six per-fuel SOx values computed above.
            SOxTotal = SOxHFO + SOxHFOLs + SOxMDO + SOxMDOLs + SOxMGO + SOxBio;
        }

        /// <summary>
        /// This will reset all values for this object to 0.0
        /// </summary>
        public void Clear()
        {
            // Everything is set to 0.0 rather than null. ID is left as it was.
            MainEngineHFOConsumption = 0.0;
            MainEngineHFOLsConsumption = 0.0;
            MainEngineMDOConsumption = 0.0;
            MainEngineMDOLsConsumption = 0.0;
            MainEngineMGOConsumption = 0.0;
            MainEngineBioConsumption = 0.0;

            // Aux
            AuxEngineHFOConsumption = 0.0;
            AuxEngineHFOLsConsumption = 0.0;
            AuxEngineMDOConsumption = 0.0;
            AuxEngineMDOLsConsumption = 0.0;
            AuxEngineMGOConsumption = 0.0;
            AuxEngineBioConsumption = 0.0;

            // Other
            OtherHFOConsumption = 0.0;
            OtherHFOLsConsumption = 0.0;
            OtherMDOConsumption = 0.0;
            OtherMDOLsConsumption = 0.0;
            OtherMGOConsumption = 0.0;
            OtherBioConsumption = 0.0;

            // total from DB
            DbTotalHFOConsumption = 0.0;
            DbTotalHFOLsConsumption = 0.0;
            DbTotalMDOConsumption = 0.0;
            DbTotalMDOLsConsumption = 0.0;
            DbTotalMGOConsumption = 0.0;
            DbTotalBioConsumption = 0.0;

            // Remaining
            RemainingHFO = 0.0;
            RemainingHFOLs = 0.0;
            RemainingMDO = 0.0;
            RemainingMDOLs = 0.0;
            RemainingMGO = 0.0;
            RemainingBio = 0.0;

            // CO2
            CO2HFO = 0.0;
            CO2HFOLs = 0.0;
            CO2MDO = 0.0;
            CO2MDOLs = 0.0;
            CO2MGO = 0.0;
            CO2Bio = 0.0;
            CO2Total = 0.0;

            // NOx
            NOxHFO = 0.0;
            NOxHFOLs = 0.0;
            NOxMDO = 0.0;
            NOxMDOLs = 0.0;
            NOxMGO = 0.0;
            NOxBio = 0.0;
            NOxTotal = 0.0;

            // SOx
            SOxHFO = 0.0;
            SOxHFOLs = 0.0;
            SOxMDO = 0.0;
            SOxMDOLs = 0.0;
            SOxMGO = 0.0;
            SOxBio = 0.0;
            SOxTotal = 0.0;
        }

        /// <summary>
        /// This will totally assign the values from the given object into this object
        /// </summary>
        /// <param name="consumption"></param>
        public void Assign(FuelConsumption consumption)
        {
            // A null argument leaves this object unchanged. Every copied member is a nullable
            // double value, so the two objects do not share state afterwards. ID is not copied.
            if (consumption != null)
            {
                // Main
                MainEngineHFOConsumption = consumption.MainEngineHFOConsumption;
                MainEngineHFOLsConsumption = consumption.MainEngineHFOLsConsumption;
                MainEngineMDOConsumption = consumption.MainEngineMDOConsumption;
                MainEngineMDOLsConsumption = consumption.MainEngineMDOLsConsumption;
                MainEngineMGOConsumption = consumption.MainEngineMGOConsumption;
                MainEngineBioConsumption = consumption.MainEngineBioConsumption;

                // Aux
                AuxEngineHFOConsumption = consumption.AuxEngineHFOConsumption;
                AuxEngineHFOLsConsumption = consumption.AuxEngineHFOLsConsumption;
                AuxEngineMDOConsumption = consumption.AuxEngineMDOConsumption;
                AuxEngineMDOLsConsumption = consumption.AuxEngineMDOLsConsumption;
                AuxEngineMGOConsumption = consumption.AuxEngineMGOConsumption;
                AuxEngineBioConsumption = consumption.AuxEngineBioConsumption;

                // Other
                OtherHFOConsumption = consumption.OtherHFOConsumption;
                OtherHFOLsConsumption = consumption.OtherHFOLsConsumption;
                OtherMDOConsumption = consumption.OtherMDOConsumption;
                OtherMDOLsConsumption = consumption.OtherMDOLsConsumption;
                OtherMGOConsumption = consumption.OtherMGOConsumption;
                OtherBioConsumption = consumption.OtherBioConsumption;

                // Total from DB
                DbTotalHFOConsumption = consumption.DbTotalHFOConsumption;
                DbTotalHFOLsConsumption = consumption.DbTotalHFOLsConsumption;
                DbTotalMDOConsumption = consumption.DbTotalMDOConsumption;
                DbTotalMDOLsConsumption = consumption.DbTotalMDOLsConsumption;
                DbTotalMGOConsumption = consumption.DbTotalMGOConsumption;
                DbTotalBioConsumption = consumption.DbTotalBioConsumption;

                // Remaining
                RemainingHFO = consumption.RemainingHFO;
                RemainingHFOLs = consumption.RemainingHFOLs;
                RemainingMDO = consumption.RemainingMDO;
                RemainingMDOLs = consumption.RemainingMDOLs;
                RemainingMGO = consumption.RemainingMGO;
                RemainingBio = consumption.RemainingBio;

                // CO2
                CO2HFO = consumption.CO2HFO;
                CO2HFOLs = consumption.CO2HFOLs;
                CO2MDO = consumption.CO2MDO;
                CO2MDOLs = consumption.CO2MDOLs;
                CO2MGO = consumption.CO2MGO;
                CO2Bio = consumption.CO2Bio;
                CO2Total = consumption.CO2Total;

                // NOx
                NOxHFO = consumption.NOxHFO;
                NOxHFOLs = consumption.NOxHFOLs;
                NOxMDO = consumption.NOxMDO;
                NOxMDOLs = consumption.NOxMDOLs;
                NOxMGO = consumption.NOxMGO;
                NOxBio = consumption.NOxBio;
                NOxTotal = consumption.NOxTotal;

                // SOx
                SOxHFO = consumption.SOxHFO;
                SOxHFOLs = consumption.SOxHFOLs;
                SOxMDO = consumption.SOxMDO;
                SOxMDOLs = consumption.SOxMDOLs;
                SOxMGO = consumption.SOxMGO;
                SOxBio = consumption.SOxBio;
                SOxTotal = consumption.SOxTotal;
            }
        }

        public FuelConsumption Clone()
        {
            // Built through the copy constructor, so the clone has all quantity values but ID 0.
            // For a default-constructed source it matches the source exactly except for ID.
            return new FuelConsumption(this);
        }

        #endregion

        #region Public Variables

        /// <summary>
        /// Serialized as the XML element "Id". No method here reads, copies or resets it.
        /// </summary>
        [XmlElement("Id")]
        public int ID{ get; set; }

        /// <summary>
        /// Main engine figures per fuel kind. They feed the Total getters only while the matching
        /// database total is null.
        /// </summary>
        public double? MainEngineHFOConsumption { get; set; }
        public double? MainEngineHFOLsConsumption { get; set; }
        public double? MainEngineMDOConsumption { get; set; }
        public double? MainEngineMDOLsConsumption { get; set; }
        public double? MainEngineMGOConsumption { get; set; }
        public double? MainEngineBioConsumption { get; set; }

        /// <summary>
        /// Auxiliary engine figures, used by the Total getters in the same way as the main engine
        /// values.
        /// </summary>
        public double? AuxEngineHFOConsumption { get; set; }
        public double? AuxEngineHFOLsConsumption { get; set; }
        public double? AuxEngineMDOConsumption { get; set; }
        public double? AuxEngineMDOLsConsumption { get; set; }
        public double? AuxEngineMGOConsumption { get; set; }
        public double? AuxEngineBioConsumption { get; set; }

        /// <summary>
        /// Figures for other consumers, the third part of each summed total.
        /// </summary>
        public double? OtherHFOConsumption { get; set; }
        public double? OtherHFOLsConsumption { get; set; }
        public double? OtherMDOConsumption { get; set; }
        public double? OtherMDOLsConsumption { get; set; }
        public double? OtherMGOConsumption { get; set; }
        public double? OtherBioConsumption { get; set; }

        /// <summary>
        /// A non-null database total wins, even when it is 0. Otherwise the getter adds main, aux
        /// and other, with null as zero, so it never returns null. Example: database total null,
        /// main 5, aux 2 and other null give 7. The setter writes the database total, so setting
        /// null here restores the summed value.
        /// </summary>
        public double? TotalHFOConsumption
        {
            get { return DbTotalHFOConsumption ?? (MainEngineHFOConsumption ?? 0) + (AuxEngineHFOConsumption ?? 0) + (OtherHFOConsumption ?? 0); }
            set { DbTotalHFOConsumption = value; }
        }
        /// <summary>
        /// Same rule as TotalHFOConsumption, using the HFOLs database total and consumer values.
        /// </summary>
        public double? TotalHFOLsConsumption
        {
            get { return DbTotalHFOLsConsumption ?? (MainEngineHFOLsConsumption ?? 0) + (AuxEngineHFOLsConsumption ?? 0) + (OtherHFOLsConsumption ?? 0); }
            set { DbTotalHFOLsConsumption = value; }
        }
        public double? TotalMDOConsumption
        {
            get { return DbTotalMDOConsumption ?? (MainEngineMDOConsumption ?? 0) + (AuxEngineMDOConsumption ?? 0) + (OtherMDOConsumption ?? 0); }
            set { DbTotalMDOConsumption = value; }
        }
        public double? TotalMDOLsConsumption
        {
            get { return DbTotalMDOLsConsumption ?? (MainEngineMDOLsConsumption ?? 0) + (AuxEngineMDOLsConsumption ?? 0) + (OtherMDOLsConsumption ?? 0); }
            set { DbTotalMDOLsConsumption = value; }
        }
        /// <summary>
        /// Same rule for MGO. Its value also drives CO2MGO, NOxMGO and SOxMGO.
        /// </summary>
        public double? TotalMGOConsumption
        {
            get { return DbTotalMGOConsumption ?? (MainEngineMGOConsumption ?? 0) + (AuxEngineMGOConsumption ?? 0) + (OtherMGOConsumption ?? 0); }
            set { DbTotalMGOConsumption = value; }
        }
        public double? TotalBioConsumption
        {
            get { return DbTotalBioConsumption ?? (MainEngineBioConsumption ?? 0) + (AuxEngineBioConsumption ?? 0) + (OtherBioConsumption ?? 0); }
            set { DbTotalBioConsumption = value; }
        }
        /// <summary>
        /// XmlSerializer calls a public bool ShouldSerialize plus property-name method when one
        /// exists. Returning false keeps each derived Total property out of the XML. The database
        /// totals are also XmlIgnore, so after a round trip the totals are rebuilt from the main,
        /// aux and other sums.
        /// </summary>
        public bool ShouldSerializeTotalHFOConsumption()
        {
            return false;
        }

        public bool ShouldSerializeTotalHFOLsConsumption()
        {
            return false;
        }

        public bool ShouldSerializeTotalMDOConsumption()
        {
            return false;
        }

        public bool ShouldSerializeTotalMDOLsConsumption()
        {
            return false;
        }

        public bool ShouldSerializeTotalMGOConsumption()
        {
            return false;
        }

        public bool ShouldSerializeTotalBioConsumption()
        {
            return false;
        }
        /// <summary>
        /// Not serialized. A value set here overrides the summed total in TotalHFOConsumption until
        /// it is set back to null.
        /// </summary>
        [XmlIgnore]
        public double? DbTotalHFOConsumption { get; set; }
        [XmlIgnore]
        public double? DbTotalHFOLsConsumption { get; set; }
        [XmlIgnore]
        public double? DbTotalMDOConsumption { get; set; }
        [XmlIgnore]
        public double? DbTotalMDOLsConsumption { get; set; }
        [XmlIgnore]
        public double? DbTotalMGOConsumption { get; set; }
        [XmlIgnore]
        public double? DbTotalBioConsumption { get; set; }

        /// <summary>
        /// Serialized and compared by CompareTo, but not used in any emission calculation. Operator
        /// + resets these in its result and does not add them up.
        /// </summary>
        public double? RemainingHFO { get; set; }
        public double? RemainingHFOLs { get; set; }
        public double? RemainingMDO { get; set; }
        public double? RemainingMDOLs { get; set; }
        public double? RemainingMGO { get; set; }
        public double? RemainingBio { get; set; }

        /// <summary>
        /// The emission properties are not serialized. After deserialization they hold the default
        /// constructor's 0.0 until Calculate runs again.
        /// </summary>
        [XmlIgnore]
        public double? CO2HFO { get; set; }
        [XmlIgnore]
        public double? CO2HFOLs { get; set; }
        [XmlIgnore]
        public double? CO2MDO { get; set; }
        [XmlIgnore]
        public double? CO2MDOLs { get; set; }
        [XmlIgnore]
        public double? CO2MGO { get; set; }
        [XmlIgnore]
        public double? CO2Bio { get; set; }
        [XmlIgnore]
        public double? CO2Total { get; set; }
        [XmlIgnore]
        public double? NOxHFO { get; set; }
        [XmlIgnore]
        public double? NOxHFOLs { get; set; }
        [XmlIgnore]
        public double? NOxMDO { get; set; }
        [XmlIgnore]
        public double? NOxMDOLs { get; set; }
        [XmlIgnore]
        public double? NOxMGO { get; set; }
        [XmlIgnore]
        public double? NOxBio { get; set; }
        [XmlIgnore]
        public double? NOxTotal { get; set; }
        /// <summary>
        /// SOx values depend on the sulphur contents passed to Calculate, which are not stored on
        /// the object, so they cannot be rebuilt from its state alone.
        /// </summary>
        [XmlIgnore]
        public double? SOxHFO { get; set; }
        [XmlIgnore]
        public double? SOxHFOLs { get; set; }
        [XmlIgnore]
        public double? SOxMDO { get; set; }
        [XmlIgnore]
        public double? SOxMDOLs { get; set; }
        [XmlIgnore]
        public double? SOxMGO { get; set; }
        [XmlIgnore]
        public double? SOxBio { get; set; }
        [XmlIgnore]
        public double? SOxTotal { get; set; }

        #endregion

        #region Constants

        /// <summary>
        /// CalculateCO2 multiplies total consumption by these factors: this one for HFO and HFOLs,
        /// and the next one for MDO, MDOLs, MGO and Bio.
        /// </summary>
        public const double ConversionFactorHFOtoCO2 = 3.114;
        public const double ConversionFactorMDOtoCO2 = 3.206;
        public const double ConversionFactorLNGtoCO2 = 2.750;

        #endregion
    }
}
