/*
 * Presents the header values of one parsed record as typed, read-only properties. A subclass fills
 * the protected Record and DescriptiveRecord setters and adds to BytesRead. Every value getter
 * then looks up a field in Record.Entries by a resource-string name, takes a named item from it
 * and converts it with AsUnsigned, AsString or AsDouble. Identification values come from the field
 * named by resource 98588, while counts and lexical levels come from the field named by resource
 * 150191. Nothing is cached, so each read repeats the lookup, and every getter throws until Record
 * is set.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Routing
{
    internal abstract class RecordBase
    {
        /// <summary>
        /// Running total kept by subclasses, which add the byte count of each part they consume
        /// through the internal setter.
        /// </summary>
        private uint bytesRead;

        protected Package source;

        private DataFile descriptiveRecord;

        protected RecordBase()
        {
        }

        /// <summary>
        /// Gets the bytes read.
        /// </summary>
        public uint BytesRead
        {
            get
            {
                return this.bytesRead;
            }
            internal set
            {
                this.bytesRead = value;
            }
        }

        /// <summary>
        /// Gets the record.
        /// </summary>
        public Package Record
        {
            get
            {
                // Guard for every property below: reading any header value before a subclass
                // assigns Record throws here instead of failing on a null reference.
                if (this.source == null)
                {
                    throw new System.Exception(ResourceStrings.GetString(363029));
                }
                return this.source;
            }
            protected set
            {
                this.source = value;
            }
        }

        public DataFile DescriptiveRecord
        {
            get
            {
                // Same guard for the descriptive record, which this base class never reads itself;
                // only subclasses rely on it.
                if (this.descriptiveRecord == null)
                {
                    throw new System.Exception(ResourceStrings.GetString(363187));
                }
                return this.descriptiveRecord;
            }
            protected set
            {
                this.descriptiveRecord = value;
            }
        }

        public Orientation ExchangePurpose
        {
            get
            {
                // The unsigned item is cast straight to Orientation with no range check, so a
                // value with no matching enum member still comes back as an unnamed Orientation.
                return (Orientation)Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(351197)).AsUnsigned();
            }
        }

        public int EditionNumber
        {
            get
            {
                string text = Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(351224)).AsString();
                int intValue;
                // Whole-number text such as "5" returns here; this first parse uses the current
                // culture, not the invariant one.
                if (int.TryParse(text, out intValue))
                {
                    return intValue;
                }
                double doubleValue;
                // Fallback for decimal text, parsed with the invariant culture and then truncated
                // by the cast: "3.7" gives 3 and "2.0" gives 2.
                if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
                {
                    intValue = (int)doubleValue;
                    return intValue;
                }
                // Text that neither parse accepts, including an empty item, ends in an exception
                // whose message ends with the raw text.
                throw new System.Exception(ResourceStrings.GetString(363325) + text);
            }
        }

        public int UpdateNumber
        {
            get
            {
                // Unlike EditionNumber this accepts only integer text and lets int.Parse throw on
                // anything else.
                return int.Parse(Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(351233)).AsString(), CultureInfo.InvariantCulture);
            }
        }

        public RenderOptions IntendedUsage
        {
            get
            {
                return new RenderOptions(Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(351206)).AsUnsigned());
            }
        }

        public string DataSetName
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(351215)).AsString();
            }
        }

        public DateTime? IssueDate
        {
            get
            {
                DateTime? result;
                // The try covers the field lookup as well as the parse, so any failure while
                // reading the item yields null instead of an exception.
                try
                {
                    string text = Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150137)).AsString();
                    // Whitespace-only text is treated as no date; ParseDate would also return null
                    // for it, so this only skips the attempt.
                    if (text.Trim() == string.Empty)
                    {
                        result = default(DateTime?);
                        return result;
                    }
                    result = ParseDate(text);
                }
                catch
                {
                    result = default(DateTime?);
                }
                return result;
            }
        }

        public DateTime? UpdateApplicationDate
        {
            get
            {
                // No try here: only parse failures inside ParseDate become null, while an
                // exception from the lookup itself reaches the caller.
                return ParseDate(Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150110)).AsString());
            }
        }

        public Agency ProducingAgency
        {
            get
            {
                return new Agency(Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(152052)).AsUnsigned());
            }
        }

        public double StandardEdition
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150155)).AsDouble();
            }
        }

        public string Comment
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150011)).AsString();
            }
        }

        /// <summary>
        /// Strings to date.
        /// </summary>
        private DateTime? ParseDate(string text)
        {
            try
            {
                // Reads the first eight characters as four year digits, two month digits and two
                // day digits using the invariant culture, ignoring anything after them. Text
                // shorter than eight characters makes Substring throw, and an impossible month or
                // day such as 13 or 32 makes the DateTime constructor throw; both land in the
                // catch and give null.
                return new DateTime?(new DateTime(int.Parse(text.Substring(0, 4), CultureInfo.InvariantCulture), int.Parse(text.Substring(4, 2), CultureInfo.InvariantCulture), int.Parse(text.Substring(6, 2), CultureInfo.InvariantCulture)));
            }
            catch (Exception)
            {
                return default(DateTime?);
            }
        }

        public uint MetaRecordCount
        {
            get
            {
                // The counts and lexical levels below all read from the second field, named by
                // resource 150191, each by its own item name.
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351269)).AsUnsigned();
            }
        }

        public uint CartographicRecordCount
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351278)).AsUnsigned();
            }
        }

        public uint GeoRecordCount
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351287)).AsUnsigned();
            }
        }

        public uint CollectionRecordCount
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351296)).AsUnsigned();
            }
        }

        public uint IsolatedNodeCount
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351305)).AsUnsigned();
            }
        }

        public uint ConnectedNodeCount
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351314)).AsUnsigned();
            }
        }

        public uint EdgeCount
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351323)).AsUnsigned();
            }
        }

        public uint FaceCount
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351332)).AsUnsigned();
            }
        }

        public string ProductSpecificationDescription
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(150173)).AsString();
            }
        }

        public uint AttributeLexicalLevel
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351251)).AsUnsigned();
            }
        }

        public uint NationalAttributeLexicalLevel
        {
            get
            {
                return Record.Entries.Find(ResourceStrings.GetString(150191)).GetItem(ResourceStrings.GetString(351260)).AsUnsigned();
            }
        }

        public uint ApplicationProfile
        {
            get
            {
                // Although listed among the levels, this item is taken from the first field, the
                // one named by resource 98588.
                return Record.Entries.Find(ResourceStrings.GetString(98588)).GetItem(ResourceStrings.GetString(351242)).AsUnsigned();
            }
        }
    }
}
