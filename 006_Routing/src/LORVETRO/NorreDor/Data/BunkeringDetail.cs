/*
 * Records one bunkering of fuel, adding its time and voyage to the fuel fields of FuelDetailBase,
 * with equality by fuel type.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class BunkeringDetail : FuelDetailBase
    {
        public BunkeringDetail()
        {}

        public Time Time { get; set; }

        [XmlIgnore]
        public virtual Voyage Voyage { get; set; }

        /// <summary>
        /// Equality uses the fuel Type only, so two bunkerings of the same fuel at different times
        /// are equal. GetHashCode also uses the Type only, to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var detailRow = obj as BunkeringDetail;
            return detailRow != null && detailRow.Type == Type;
        }

        public override int GetHashCode()
        {
            return Type == null ? 0 : Type.GetHashCode();
        }

        /// <summary>
        /// Overwrites this detail's fields with those of the given one and returns this, so it can
        /// be chained after a constructor. A null argument throws before anything changes.
        /// </summary>
        public BunkeringDetail Assign(BunkeringDetail detail)
        {
            if (detail == null)
            {
                throw new ArgumentNullException(nameof(detail));
            }
            // Time receives the result of the source Time's Clone rather than the same instance,
            // whereas Voyage below is shared by reference.
            Time = detail.Time.Clone();
            ID = detail.ID;
            Voyage = detail.Voyage;
            Guid = detail.Guid;
            Amount = detail.Amount;
            FuelQuality = detail.FuelQuality;
            FuelType = detail.FuelType;
            LowerCalorificValue = detail.LowerCalorificValue;
            Density = detail.Density;
            Remarks = detail.Remarks;
            SulphurContent = detail.SulphurContent;
            return this;
        }
    }
}
