/*
 * Wraps a numeric slot id and derives three views of it: whether it lies in the valid range, a
 * display name looked up through ResourceStrings, and a mapped index. Nothing is stored except the
 * id and the validity flag computed once in the constructor; Name and Index are recomputed from
 * the id on every read. The three views do not share one domain: Name has an entry for every valid
 * id, while Index returns null for some valid ids.
 */
namespace Routing
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Holds a slot id that is valid from 1 to 30
    /// </summary>
    internal class SlotInfo
    {
        /// <summary>
        /// The only input state; every property derives from it.
        /// </summary>
        private readonly uint id;

        /// <summary>
        /// Initializes a new instance of the <see cref="SlotInfo"/> class.
        /// </summary>
        /// <param name="id">id value to validate</param>
        internal SlotInfo(uint id)
        {
            this.id = id;
            // The range is inclusive at both ends, so 1 and 30 are valid and 0 or 31 are not.
            if (this.id >= 1 &&
                this.id <= 30)
            {
                // Out-of-range ids never reach this line, so IsValid keeps the default false for
                // them.
                this.IsValid = true;
            }
        }

        public uint Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the id is valid
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Gets the id as a string
        /// </summary>
        public string Name
        {
            get
            {
                // Each id from 1 through 30 has its own resource key, matching the range that
                // IsValid accepts.
                switch (this.id)
                {
                    case 1:
                        return ResourceStrings.GetString(150569);
                    case 2:
                        return ResourceStrings.GetString(150614);
                    case 3:
                        return ResourceStrings.GetString(150671);
                    case 4:
                        return ResourceStrings.GetString(150700);
                    case 5:
                        return ResourceStrings.GetString(150733);
                    case 6:
                        return ResourceStrings.GetString(150762);
                    case 7:
                        return ResourceStrings.GetString(150811);
                    case 8:
                        return ResourceStrings.GetString(150880);
                    case 9:
                        return ResourceStrings.GetString(150927);
                    case 10:
                        return ResourceStrings.GetString(150962);
                    case 11:
                        return ResourceStrings.GetString(151035);
                    case 12:
                        return ResourceStrings.GetString(151082);
                    case 13:
                        return ResourceStrings.GetString(151123);
                    case 14:
                        return ResourceStrings.GetString(151142);
                    case 15:
                        return ResourceStrings.GetString(151195);
                    case 16:
                        return ResourceStrings.GetString(151260);
                    case 17:
                        return ResourceStrings.GetString(151291);
                    case 18:
                        return ResourceStrings.GetString(151338);
                    case 19:
                        return ResourceStrings.GetString(151359);
                    case 20:
                        return ResourceStrings.GetString(151412);
                    case 21:
                        return ResourceStrings.GetString(151449);
                    case 22:
                        return ResourceStrings.GetString(151494);
                    case 23:
                        return ResourceStrings.GetString(151551);
                    case 24:
                        return ResourceStrings.GetString(151600);
                    case 25:
                        return ResourceStrings.GetString(151623);
                    case 26:
                        return ResourceStrings.GetString(151696);
                    case 27:
                        return ResourceStrings.GetString(151729);
                    case 28:
                        return ResourceStrings.GetString(151782);
                    case 29:
                        return ResourceStrings.GetString(151839);
                    case 30:
                        return ResourceStrings.GetString(151890);
                    // Any other id, including 0, gets the same fallback string key that
                    // BinaryState uses for ids it does not recognize.
                    default:
                        return ResourceStrings.GetString(147408);
                }
            }
        }

        /// <summary>
        /// Gets the mapped index, or null when the id has none.
        /// </summary>
        public int? Index
        {
            get
            {
                // The mapping is a fixed lookup rather than a formula. For example, id 1 gives 13,
                // id 10 gives 4 and id 23 gives 3. The 28 ids that have a case map one-to-one onto
                // the indexes 3 through 30, so indexes 1 and 2 are never produced.
                switch (this.id)
                {
                    case 1:
                        return 13;
                    case 2:
                        return 12;
                    case 3:
                        return 22;
                    case 4:
                        return 5;
                    case 5:
                        return 18;
                    case 6:
                        return 8;
                    case 7:
                        return 14;
                    case 8:
                        return 9;
                    case 9:
                        return 11;
                    case 10:
                        return 4;
                    case 11:
                        return 6;
                    case 12:
                        return 16;
                    case 13:
                        return 15;
                    case 14:
                        return 19;
                    case 15:
                        return 17;
                    case 16:
                        return 23;
                    case 17:
                        return 26;
                    case 18:
                        return 24;
                    case 19:
                        return 21;
                    case 20:
                        return 27;
                    case 21:
                        return 25;
                    case 22:
                        return 7;
                    case 23:
                        return 3;
                    // Ids 24 and 25 are inside the valid range but have no case here, so they fall
                    // through to the default branch. A slot can therefore have IsValid true and a
                    // non-null Name while Index is null, and callers must handle the null.
                    case 26:
                        return 20;
                    case 27:
                        return 10;
                    // Ids 28, 29 and 30 are the only ids that map to their own value.
                    case 28:
                        return 28;
                    case 29:
                        return 29;
                    case 30:
                        return 30;
                    // Null covers every id outside 1 to 30 as well as the two unmapped valid ids.
                    default:
                        return null;
                }
            }
        }
    }
}
