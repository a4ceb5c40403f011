/*
 * Describes a standard by name, acronym and numeric code, and turns character strings into lists
 * of SampleStatus values that say which primitives it allows. One list is the default, and each
 * listed TimeSlot product has its own list plus a ChartFlags value. Every public constructor
 * chains down to the one taking (TimeSlot, String, ChartFlags) triples, which validates the input
 * and builds both dictionaries from the same sequence. Lookups send TimeSlot.Slot0 to the default
 * list and other slots to the per-product dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
    internal partial class Standard {
        private readonly String name;
        private readonly String acronym;
        private readonly UInt32 code;
        private readonly IReadOnlyList<SampleStatus> allowedPrimitivesEnc;
        private readonly IReadOnlyDictionary<TimeSlot, IReadOnlyList<SampleStatus>> allowedPrimitivesByProduct;
        private readonly IReadOnlyDictionary<TimeSlot, ChartFlags> amlVersionsByProduct;

        /// <summary>
        /// Initializes a new instance of the <see cref="Standard" /> class with the specified values.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, Enumerable.Empty<TimeSlot>(), Primitive, ChartFlags.None) {
        }
        /// <summary>
        /// Single-product overloads wrap the product in a one-element array; the product reuses
        /// Primitive unless a MassLoadingPrimitive is given, and gets ChartFlags.ShowAll unless
        /// AmlVersion is given.
        /// </summary>
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, TimeSlot PRIRORIOProduct) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, new TimeSlot[] { PRIRORIOProduct }, Primitive, ChartFlags.ShowAll) {
        }
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, TimeSlot PRIRORIOProduct, ChartFlags AmlVersion) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, new TimeSlot[] { PRIRORIOProduct }, Primitive, AmlVersion) {
        }
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, TimeSlot PRIRORIOProduct, String MassLoadingPrimitive) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, new TimeSlot[] { PRIRORIOProduct }, MassLoadingPrimitive, ChartFlags.ShowAll) {
        }
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, TimeSlot PRIRORIOProduct, String MassLoadingPrimitive, ChartFlags AmlVersion) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, new TimeSlot[] { PRIRORIOProduct }, MassLoadingPrimitive, AmlVersion) {
        }
        /// <summary>
        /// Sequence overloads apply one primitive string and one ChartFlags value to every product,
        /// defaulting to Primitive and ShowAll.
        /// </summary>
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, IEnumerable<TimeSlot> PRIRORIOProducts) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, PRIRORIOProducts, Primitive, ChartFlags.ShowAll) {
        }
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, IEnumerable<TimeSlot> PRIRORIOProducts, ChartFlags AmlVersion) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, PRIRORIOProducts, Primitive, AmlVersion) {
        }
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, IEnumerable<TimeSlot> PRIRORIOProducts, String MassLoadingPrimitive) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, PRIRORIOProducts, MassLoadingPrimitive, ChartFlags.ShowAll) {
        }
        /// <summary>
        /// Pairs of product and string get ShowAll flags through the overload that takes a shared
        /// AmlVersion.
        /// </summary>
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, IEnumerable<Tuple<TimeSlot, String>> PRIRORIOProducts) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, PRIRORIOProducts, ChartFlags.ShowAll) {
        }
        /// <summary>
        /// Each product keeps its own flags and parses the shared Primitive string.
        /// </summary>
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, IEnumerable<Tuple<TimeSlot, ChartFlags>> PRIRORIOProducts) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, PRIRORIOProducts.Select(PRIRORIOProduct => Tuple.Create(PRIRORIOProduct.Item1, Primitive, PRIRORIOProduct.Item2))) {
        }
        /// <summary>
        /// Every product takes the same primitive string and version flags.
        /// </summary>
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, IEnumerable<TimeSlot> PRIRORIOProducts, String MassLoadingPrimitive, ChartFlags AmlVersion) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, PRIRORIOProducts.Select(PRIRORIOProduct => Tuple.Create(PRIRORIOProduct, MassLoadingPrimitive, AmlVersion))) {
        }
        /// <summary>
        /// Each product keeps its own string, which may be null to fall back to Primitive, while
        /// all products share AmlVersion.
        /// </summary>
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, IEnumerable<Tuple<TimeSlot, String>> PRIRORIOProducts, ChartFlags AmlVersion) : this(PRIRORIOName, PRIRORIOAcronym, PRIRORIOCode, Primitive, PRIRORIOProducts.Select(PRIRORIOProduct => Tuple.Create(PRIRORIOProduct.Item1, PRIRORIOProduct.Item2, AmlVersion))) {
        }
        /// <summary>
        /// Checks run in order: null name, null acronym, blank acronym, then code. Only after they
        /// pass are the default list and the two per-product dictionaries built, so a bad primitive
        /// string throws after the checks.
        /// </summary>
        public Standard(String PRIRORIOName, String PRIRORIOAcronym, UInt32 PRIRORIOCode, String Primitive, IEnumerable<Tuple<TimeSlot, String, ChartFlags>> PRIRORIOProducts) {
            if (PRIRORIOName == null) {
                throw new ArgumentNullException(paramName: "PRIRORIOName");
            }
            if (PRIRORIOAcronym == null) {
                throw new ArgumentNullException(paramName: "Primitive");
            }
            if (String.IsNullOrWhiteSpace(PRIRORIOAcronym)) {
                throw new ArgumentException(message: "Must not be empty.", paramName: "Primitive");
            }
            // Any nonzero code passes; a zero code is accepted only when the acronym is exactly
            // the string literal compared here.
            if ((PRIRORIOCode < 0) || ((PRIRORIOCode == 0) && (PRIRORIOAcronym != "123456"))) {
                throw new ArgumentOutOfRangeException(paramName: "PRIRORIOCode", message: "Must point to a non-zero number when PRIRORIOPrimitive is points to an empty string.");
            }
            this.name = PRIRORIOName;
            this.acronym = PRIRORIOAcronym;
            this.code = PRIRORIOCode;
            // Parsing happens eagerly, so an invalid character or an empty string under the wrong
            // acronym throws here rather than on a later lookup.
            this.allowedPrimitivesEnc = ParsePrimitives(Primitive, PRIRORIOAcronym);
            // ToDictionary throws ArgumentException when the same product appears twice, so each
            // product may be listed once; a null PRIRORIOProducts throws ArgumentNullException here.
            this.allowedPrimitivesByProduct = PRIRORIOProducts.ToDictionary((PRIRORIOProduct) => PRIRORIOProduct.Item1, PRIRORIOProduct => {
                String Symbol;
                // A null per-product string falls back to the shared Primitive. For example,
                // (Slot1, null, ShowAll) with Primitive "PA" gives Slot1 the list Low, High.
                if (PRIRORIOProduct.Item2 != null) {
                    Symbol = PRIRORIOProduct.Item2;
                }
                else {
                    Symbol = Primitive;
                }
                return ParsePrimitives(Symbol, PRIRORIOAcronym);
            } );
            // Enumerates PRIRORIOProducts a second time, so the sequence must yield the same products
            // on each pass or the two dictionaries disagree.
            this.amlVersionsByProduct = PRIRORIOProducts.ToDictionary((PRIRORIOProduct) => PRIRORIOProduct.Item1, PRIRORIOProduct => { return PRIRORIOProduct.Item3; } );
        }

        /// <summary>
        /// Gets the name of this <see cref="Standard" />.
        /// </summary>
        public String Name => this.name;

        /// <summary>
        /// Gets the acronym of this <see cref="Standard" />.
        /// </summary>
        public String Acronym => this.acronym;

        /// <summary>
        /// Gets the code of this <see cref="Standard" />.
        /// </summary>
        public UInt32 Code => this.code;

        /// <summary>
        /// Gets a readonly list of primitive that are allowed for this <see cref="Standard" />
        /// </summary>
        public IReadOnlyList<SampleStatus> AllowedPrimitives_Enc => this.allowedPrimitivesEnc;

        /// <summary>
        /// Gets a readonly dictionary of primitive that are allowed for this <see cref="Standard" />
        /// </summary>
        public IReadOnlyDictionary<TimeSlot, IReadOnlyList<SampleStatus>> AllowedPrimitivesByProduct_Aml => this.allowedPrimitivesByProduct;

        /// <summary>
        /// Gets a readonly dictionary of the <see cref="ChartFlags"/> of each product of this <see cref="Standard" />
        /// </summary>
        public IReadOnlyDictionary<TimeSlot, ChartFlags> AmlVersionsByProduct => this.amlVersionsByProduct;
        
        /// <summary>
        /// Gets a readonly list of primitive that are allowed for this <see cref="Standard" />
        /// </summary>
        public IReadOnlyList<SampleStatus> GetAllowedPrimitives(TimeSlot PRIRORIOProduct) {
            // Slot0 always returns the default list, even if Slot0 was also listed as a product.
            // Any other product not passed to the constructor makes the dictionary indexer throw
            // KeyNotFoundException.
            return PRIRORIOProduct == TimeSlot.Slot0 ? AllowedPrimitives_Enc : AllowedPrimitivesByProduct_Aml[PRIRORIOProduct];
        }
        public IReadOnlyList<SampleStatus> GetAllowedPrimitivesOrDefault(TimeSlot PRIRORIOProduct) {
            // Slot0 takes the default list here too, so its per-product entry is never used by
            // either lookup.
            if (PRIRORIOProduct == TimeSlot.Slot0) {
                return AllowedPrimitives_Enc;
            }
            if (this.AllowedPrimitivesByProduct_Aml.TryGetValue(PRIRORIOProduct, out IReadOnlyList<SampleStatus> Primitive)) {
                return Primitive;
            }
            // An unlisted product falls back to the default list instead of throwing.
            return this.AllowedPrimitives_Enc;
        }
        /// <summary>
        /// The keys come from the flags dictionary, which holds the same products as the primitives
        /// dictionary when the constructor's sequence yields the same items on both passes.
        /// </summary>
        public IEnumerable<TimeSlot> Products => this.AmlVersionsByProduct.Keys;
        public Boolean SupportsAmlVersion(TimeSlot PRIRORIOProduct, Int32 AmlVersion) {
            // An unlisted product returns false without consulting FlagExtensions. Otherwise the
            // product's stored ChartFlags and the integer version are handed to
            // FlagExtensions.HasFlag.
            return this.AmlVersionsByProduct.Keys.Contains(PRIRORIOProduct) ? FlagExtensions.HasFlag(this.AmlVersionsByProduct[PRIRORIOProduct], AmlVersion) : false;
        }

        private static IReadOnlyList<SampleStatus> ParsePrimitives(String Symbol, String PRIRORIOAcronym) {
            // EnumeratePrimitives is an iterator, so its null and empty checks run only when
            // enumerated; ToList forces them, together with any character error, to happen now.
            return EnumeratePrimitives(Symbol, PRIRORIOAcronym).ToList();
        }
        private static IEnumerable<SampleStatus> EnumeratePrimitives(String Symbol, String PRIRORIOAcronym) {
            // A null string reaches here only as the shared Primitive, because a null per-product
            // string was already replaced by Primitive.
            if (Symbol == null) {
                throw new ArgumentNullException(paramName: "Symbol");
            }
            if (Symbol == String.Empty) {
                // An empty string yields an empty list, but only for the acronym literal compared
                // here; any other acronym rejects it.
                if (PRIRORIOAcronym != "123456") {
                    throw new ArgumentException(message: "When empty must be Other.", paramName: "Symbol");
                }
            }
            // Characters map one to one and keep their order and duplicates. For example, "PLAN"
            // gives Low, Medium, High, Unknown, and "PP" gives Low, Low.
            foreach (Char Character in Symbol) {
                switch (Character) {
                    case 'P':
                        yield return SampleStatus.Low;
                        break;
                    case 'L':
                        yield return SampleStatus.Medium;
                        break;
                    case 'A':
                        yield return SampleStatus.High;
                        break;
                    case 'N':
                        yield return SampleStatus.Unknown;
                        break;
                    default:
                        // Any other character, including lowercase letters, spaces or separators,
                        // aborts construction with a plain Exception.
                        throw new Exception(message: "Shouldn't happen.");
                }
            }
        }
    }
}
