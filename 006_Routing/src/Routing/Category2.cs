using System;

namespace Routing
{
    /// <summary>
    /// Feature object long name: producing agency, feature identification number and feature
    /// identification subdivision. In a record it is 8 bytes, least significant first: agency (2),
    /// number (4), subdivision (2).
    /// </summary>
    internal class Category2 : IEquatable<Category2>
    {
        public Category2(uint agency, uint number, uint subdivision)
        {
            ProducingAgency = Agency.FromCode(agency);
            FeatureIdentificationNumber = number;
            FeatureIdentificationSubdivision = subdivision;
        }

        public Category2(byte[] data)
            : this(BitConverter.ToUInt16(data, 0), BitConverter.ToUInt32(data, 2), BitConverter.ToUInt16(data, 6))
        {
            // The chained reads need at least 8 bytes, so this check turns away longer arrays.
            if (data.Length != 8)
            {
                throw new ArgumentException("LNAM byte data must have length of 8");
            }
        }

        /// <summary>
        /// Reads the long name from the first value of a field.
        /// </summary>
        public Category2(ValueRecord field)
            : this(field.GetItem(0).AsBytes())
        {
        }

        public Agency ProducingAgency { get; private set; }

        public uint FeatureIdentificationNumber { get; private set; }

        public uint FeatureIdentificationSubdivision { get; private set; }

        public string ToShortString()
        {
            // The agency code, number and subdivision joined by hyphens; ToString and GetLongName
            // return the same text.
            return ProducingAgency.Code + "-" + FeatureIdentificationNumber + "-" + FeatureIdentificationSubdivision;
        }

        public string ToLongString()
        {
            return ProducingAgency + " " + ToShortString();
        }

        public string GetLongName()
        {
            return ToShortString();
        }

        public bool Equals(Category2 other)
        {
            // The agency is compared by Code alone, matching GetHashCode, so two agencies with one
            // code count as equal.
            return (object)other != null
                && ProducingAgency.Code == other.ProducingAgency.Code
                && FeatureIdentificationNumber == other.FeatureIdentificationNumber
                && FeatureIdentificationSubdivision == other.FeatureIdentificationSubdivision;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Category2);
        }

        public override int GetHashCode()
        {
            return ProducingAgency.Code.GetHashCode() ^ FeatureIdentificationNumber.GetHashCode() ^ FeatureIdentificationSubdivision.GetHashCode();
        }

        /// <summary>
        /// Two nulls are not unequal, and one null against a non-null is unequal.
        /// </summary>
        public static bool NotEqual(Category2 a, Category2 b)
        {
            return (object)a == null ? (object)b != null : !a.Equals(b);
        }

        public override string ToString()
        {
            return ToShortString();
        }
    }
}
