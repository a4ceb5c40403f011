/*
 * Reads the first record after a reader's descriptive record and checks its two header fields. The
 * constructor takes the descriptive record the reader already holds, then consumes one record with
 * ReadNextRecord, adding both byte counts to BytesRead. ValidationErrors and Duplicates then run a
 * series of Package checks against the field names from resources 98588 and 150191 and their
 * item-name lists. Every message those checks return is collected into one sequence.
 */
using System.Collections.Generic;
using System.Text;

namespace Routing
{
    internal class RecordFieldReader : RecordBase
    {
        public RecordFieldReader(RecordReader reader)
        {
            DescriptiveRecord = reader.DataDescriptiveRecord;
            // BytesRead starts at zero, so after construction it is the descriptive record's count
            // plus the first record's, for example 120 + 300 = 420.
            BytesRead += DescriptiveRecord.BytesRead;
            // Called once per construction, after the descriptive record has been taken.
            Record = reader.ReadNextRecord();
            BytesRead += Record.BytesRead;
        }

        public IEnumerable<string> ValidationErrors
        {
            get
            {
                // A fresh list is built on every read of this property, and its messages keep the
                // order of the checks below.
                List<string> errors = new List<string>();

                // Both record-level checks get the same two field names, so adding a header field
                // means extending both arrays.
                errors.AddRange(Record.MissingNames(new string[] {
                    ResourceStrings.GetString(98588),
                    ResourceStrings.GetString(150191)
                }));

                errors.AddRange(Record.ExcludeNames(new string[] {
                    ResourceStrings.GetString(98588),
                    ResourceStrings.GetString(150191)
                }));

                // Thirteen item names of the first field go to ValidateEntries; the ListUnused
                // call below takes the same names plus resource 150011, the item Comment reads.
                errors.AddRange(Record.ValidateEntries(ResourceStrings.GetString(98588), new string[]
                    {
                        ResourceStrings.GetString(149948),
                        ResourceStrings.GetString(149957),
                        ResourceStrings.GetString(351197),
                        ResourceStrings.GetString(351206),
                        ResourceStrings.GetString(351215),
                        ResourceStrings.GetString(351224),
                        ResourceStrings.GetString(351233),
                        ResourceStrings.GetString(150110),
                        ResourceStrings.GetString(150155),
                        ResourceStrings.GetString(150164),
                        ResourceStrings.GetString(150173),
                        ResourceStrings.GetString(351242),
                        ResourceStrings.GetString(152052),
                    }));

                errors.AddRange(Record.ListUnused(ResourceStrings.GetString(98588), new string[]
                    {
                        ResourceStrings.GetString(149948),
                        ResourceStrings.GetString(149957),
                        ResourceStrings.GetString(351197),
                        ResourceStrings.GetString(351206),
                        ResourceStrings.GetString(351215),
                        ResourceStrings.GetString(351224),
                        ResourceStrings.GetString(351233),
                        ResourceStrings.GetString(150110),
                        ResourceStrings.GetString(150155),
                        ResourceStrings.GetString(150164),
                        ResourceStrings.GetString(150173),
                        ResourceStrings.GetString(351242),
                        ResourceStrings.GetString(152052),
                        ResourceStrings.GetString(150011)
                    }));

                // Only five of those items are passed to FindUnset, a subset of the lists above.
                errors.AddRange(Record.FindUnset(ResourceStrings.GetString(98588), new string[]
                    {
                        ResourceStrings.GetString(149948),
                        ResourceStrings.GetString(351197),
                        ResourceStrings.GetString(351206),
                        ResourceStrings.GetString(150164),
                        ResourceStrings.GetString(351242)

                    }));

                // The second field's eleven item names are passed identically to ValidateEntries
                // and to ListUnused below.
                errors.AddRange(Record.ValidateEntries(ResourceStrings.GetString(150191), new string[]
                    {
                        ResourceStrings.GetString(150200),
                        ResourceStrings.GetString(351251),
                        ResourceStrings.GetString(351260),
                        ResourceStrings.GetString(351269),
                        ResourceStrings.GetString(351278),
                        ResourceStrings.GetString(351287),
                        ResourceStrings.GetString(351296),
                        ResourceStrings.GetString(351305),
                        ResourceStrings.GetString(351314),
                        ResourceStrings.GetString(351323),
                        ResourceStrings.GetString(351332)
                    }));

                errors.AddRange(Record.ListUnused(ResourceStrings.GetString(150191), new string[]
                    {
                        ResourceStrings.GetString(150200),
                        ResourceStrings.GetString(351251),
                        ResourceStrings.GetString(351260),
                        ResourceStrings.GetString(351269),
                        ResourceStrings.GetString(351278),
                        ResourceStrings.GetString(351287),
                        ResourceStrings.GetString(351296),
                        ResourceStrings.GetString(351305),
                        ResourceStrings.GetString(351314),
                        ResourceStrings.GetString(351323),
                        ResourceStrings.GetString(351332)
                    }));

                // FindUnset checks three of them, including the two items read by
                // AttributeLexicalLevel and NationalAttributeLexicalLevel.
                errors.AddRange(Record.FindUnset(ResourceStrings.GetString(150191), new string[]
                    {
                        ResourceStrings.GetString(150200),
                        ResourceStrings.GetString(351251),
                        ResourceStrings.GetString(351260)
                    }));

                // Empty when every check returns nothing; the List itself is returned, typed as
                // IEnumerable.
                return errors;
            }
        }

        internal IEnumerable<string> Duplicates
        {
            get
            {
                List<string> duplicates = new List<string>();

                // Only the two field names are passed here, not item names, and the results are
                // copied into a new list on each read.
                duplicates.AddRange(Record.FindDuplicates(new string[] {
                    ResourceStrings.GetString(98588),
                    ResourceStrings.GetString(150191)
                }));

                return duplicates;
            }
        }
    }
}
