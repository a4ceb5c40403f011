/*
 * Describes one data unit by name, acronym, nonzero code and LoadCase, plus the TimeSlot products
 * and ChartFlags versions it applies to. Two families of static factories funnel into one private
 * constructor: Create overloads accept the default LoadCase and Option1, Option4, Option5 or
 * Option6 and carry no value infos. CreateWithValueInfos overloads accept only Option2 or Option3
 * and require at least one ValueInfo. Each ValueInfo is narrowed to the definition's versions
 * before it is stored. SupportsProductVersion later checks a product and version against the
 * stored lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{

    /// <summary>
    /// AML defined unique units that represent various data.
    /// Each definition contains the name of AML unit, product for which every unit is intended and version of the corresponding product.
    /// </summary>
    internal class ProductDefinition
    {
        private readonly string name;
        private readonly string acronym;
        private readonly uint code;
        private readonly LoadCase type;
        /// <summary>
        /// Filled from products.ToArray() in every factory, so later changes to the caller's
        /// sequence do not reach this list.
        /// </summary>
        private readonly IReadOnlyList<TimeSlot> products;
        private readonly ChartFlags versions;
        /// <summary>
        /// Empty for definitions built through Create; otherwise holds the version-narrowed copies
        /// made by CreateWithValueInfos.
        /// </summary>
        private readonly IReadOnlyList<ValueInfo> valueInfoList;

        private ProductDefinition(string name, string acronym, uint code, LoadCase type, IReadOnlyList<TimeSlot> products,
            ChartFlags versions, IReadOnlyList<ValueInfo> valueInfoList)
        {
            // A null name is rejected but an empty name is allowed, whereas the acronym must also
            // contain a non-whitespace character.
            if (name == null) { throw new ArgumentNullException(nameof(name)); }
            if (acronym == null) { throw new ArgumentNullException(nameof(acronym)); }
            if (string.IsNullOrWhiteSpace(acronym)) { throw new ArgumentException("Must not be empty!", nameof(acronym)); }
            // Because code is a uint, only 0 fails this check.
            if (code <= 0) { throw new ArgumentOutOfRangeException(nameof(code), "Must be greater than zero!"); }
            this.name = name;
            this.acronym = acronym;
            this.code = code;
            this.type = type;
            this.products = products;
            this.versions = versions;
            this.valueInfoList = valueInfoList;
        }

        /// <summary>
        /// With no products the list is empty, so SupportsProductVersion returns false for every
        /// product this definition is asked about.
        /// </summary>
        public static ProductDefinition Create(string name, string acronym, uint code, LoadCase type)
        {
            // The shorter Create overloads fill in an empty product list or ShowAll versions and
            // delegate to the full overload below.
            return Create(name, acronym, code, type, Array.Empty<TimeSlot>(), ChartFlags.ShowAll);
        }

        public static ProductDefinition Create(string name, string acronym, uint code, LoadCase type, TimeSlot product)
        {
            return Create(name, acronym, code, type, new[] { product }, ChartFlags.ShowAll);
        }

        public static ProductDefinition Create(string name, string acronym, uint code, LoadCase type, TimeSlot product, ChartFlags versions)
        {
            return Create(name, acronym, code, type, new[] { product }, versions);
        }

        public static ProductDefinition Create(string name, string acronym, uint code, LoadCase type, IEnumerable<TimeSlot> products)
        {
            return Create(name, acronym, code, type, products, ChartFlags.ShowAll);
        }

        public static ProductDefinition Create(string name, string acronym, uint code, LoadCase type,
            IEnumerable<TimeSlot> products, ChartFlags versions)
        {
            // Option2 and Option3 are handled only by CreateWithValueInfos, so the two factory
            // families never accept the same named option.
            if (!(type == default(LoadCase) || type == LoadCase.Option4 || type == LoadCase.Option1 || type == LoadCase.Option5
                || type == LoadCase.Option6))
            {
                throw new ArgumentException($"Is not a supported {nameof(LoadCase)}, actual value is {type}, expected " +
                    $"{nameof(LoadCase.Option1) + ", " + nameof(LoadCase.Option4) + ", " + nameof(LoadCase.Option5) + " or " + nameof(LoadCase.Option6)}", nameof(type));
            }

            // ToArray is called on products here, so a null products argument fails at this point
            // rather than in the constructor.
            return new ProductDefinition(name, acronym, code, type, products.ToArray(), versions, Array.Empty<ValueInfo>());
        }

        public static ProductDefinition CreateWithValueInfos(string name, string acronym, uint code, LoadCase type, params ValueInfo[] valueInfos)
        {
            // Like the Create overloads, these shorter forms only supply defaults for products and
            // versions and end in the full overload.
            return CreateWithValueInfos(name, acronym, code, type, Array.Empty<TimeSlot>(), ChartFlags.ShowAll, valueInfos);
        }

        public static ProductDefinition CreateWithValueInfos(string name, string acronym, uint code, LoadCase type, TimeSlot product, params ValueInfo[] valueInfos)
        {
            return CreateWithValueInfos(name, acronym, code, type, new[] { product }, ChartFlags.ShowAll, valueInfos);
        }

        public static ProductDefinition CreateWithValueInfos(string name, string acronym, uint code, LoadCase type, TimeSlot product,
            ChartFlags versions, params ValueInfo[] valueInfos)
        {
            return CreateWithValueInfos(name, acronym, code, type, new[] { product }, versions, valueInfos);
        }

        public static ProductDefinition CreateWithValueInfos(string name, string acronym, uint code, LoadCase type, IEnumerable<TimeSlot> products, params ValueInfo[] valueInfos)
        {
            return CreateWithValueInfos(name, acronym, code, type, products.ToArray(), ChartFlags.ShowAll, valueInfos);
        }

        public static ProductDefinition CreateWithValueInfos(string name, string acronym, uint code, LoadCase type,
            IEnumerable<TimeSlot> products, ChartFlags versions, params ValueInfo[] valueInfos)
        {
            if (!(type == LoadCase.Option2 || type == LoadCase.Option3))
            {
                throw new ArgumentException($"Is not a supported {nameof(LoadCase)}, actual value is {type}, expected " +
                    $"{nameof(LoadCase.Option2) + " or " + nameof(LoadCase.Option3)}", nameof(type));
            }

            // For example, CreateWithValueInfos("n", "a", 1, LoadCase.Option2) with no value infos
            // throws here, because an empty params array is not allowed.
            if (!valueInfos.Any()) { throw new ArgumentException("Must not be empty!", nameof(valueInfos)); }
            if (valueInfos.Any(i => i == null)) { throw new ArgumentException("Must not contain null-references!", nameof(valueInfos)); }

            var amlProducts = products.ToArray();
            var amlVersions = versions;
            // ForVersion combines each value's own versions with the definition's versions, so a
            // value can never claim more versions than its definition through this path.
            var mappedValues = valueInfos.Select(i => i.ForVersion(amlVersions)).ToArray();

            return new ProductDefinition(name, acronym, code, type, amlProducts, amlVersions, mappedValues);
        }

        public string Name => name;

        public string Acronym => acronym;

        public uint Code => code;

        public LoadCase Type => type;

        public IReadOnlyList<TimeSlot> AmlProducts => products;

        public ChartFlags AmlVersions => versions;

        public IReadOnlyList<ValueInfo> ValueInfoList => valueInfoList;

        /// <summary>
        /// Both conditions must hold: the product has to be in AmlProducts and the version number
        /// must pass FlagExtensions.HasFlag on AmlVersions.
        /// </summary>
        public bool SupportsProductVersion(TimeSlot amlProducts, int amlVersion)
        {
            return AmlProducts.Contains(amlProducts)
                && FlagExtensions.HasFlag(AmlVersions, amlVersion);
        }

        /// <summary>
        /// Unlike the outer type, ValueInfo does not validate its code or name, so 0 and null are
        /// accepted.
        /// </summary>
        public class ValueInfo
        {
            private readonly uint code;
            private readonly string name;
            private readonly ChartFlags versions;

            public ValueInfo(uint code, string name, ChartFlags versions = ChartFlags.ShowAll)
            {
                this.code = code;
                this.name = name;
                this.versions = versions;
            }

            /// <summary>
            /// Returns a new instance and leaves this one unchanged, keeping the code and name and
            /// replacing only the versions.
            /// </summary>
            public ValueInfo ForVersion(ChartFlags versions)
            {
                ChartFlags amlVersions = FlagExtensions.And(AmlVersions, versions);
                return new ValueInfo(Code, Name, amlVersions);
            }

            public uint Code => code;

            public string Name => name;

            public ChartFlags AmlVersions => versions;

            /// <summary>
            /// Checks against this value's own versions, which after ForVersion already include the
            /// definition's limit.
            /// </summary>
            public bool SupportsVersion(int amlVersion)
            {
                return FlagExtensions.HasFlag(AmlVersions, amlVersion);
            }
        }
    }
}
