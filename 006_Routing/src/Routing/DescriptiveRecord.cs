/*
 * Reads a descriptive record from a RecordReader by taking the reader's data descriptive record
 * and then testing the next two packages it reads, keeping each only if one of its entries has the
 * expected name. Each kept package adds its byte count to the running BytesRead total, and a
 * package that does not match is handed back with PushRecord instead. ValidationMessages and
 * DuplicateMessages later run name-based checks over whichever packages were kept. Each gathers
 * the resulting strings into one list, and ValidationMessages adds fixed messages for any part
 * that is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Both message properties build a new list on every get, so each read reruns all checks and
    /// returns its own list.
    /// </summary>
    class DescriptiveRecord : RecordBase
    {
        /// <summary>
        /// Null means the constructor found no matching secondary package; HasSecondaryPackage and
        /// both message properties test this field directly so they never reach the throwing
        /// getter.
        /// </summary>
        Package secondaryPackage;
        /// <summary>
        /// The primary package is tried first and the secondary second, each from its own
        /// ReadNextRecord call, so the order of the two tests decides which package can fill which
        /// role.
        /// </summary>
        public DescriptiveRecord(RecordReader reader )
        {
            // BytesRead starts from the descriptive record's own count, so the total covers that
            // record plus every package kept below.
            DescriptiveRecord = reader.DataDescriptiveRecord;
            BytesRead = BytesRead + DescriptiveRecord.BytesRead;

            Package package = reader.ReadNextRecord();


            // Keeps the package as Record only if at least one entry's Name equals the string for
            // key 98588; string == compares ordinally and is case-sensitive, so a name differing
            // only in case does not match.
            if (package.Entries.Any(record => record.Name == ResourceStrings.GetString(98588))) 
            {
                Record = package;
                // Bytes are added only for a kept package, so a pushed-back package adds nothing
                // to BytesRead.
                BytesRead = BytesRead + Record.BytesRead;
            }
            else
            {
                // Not kept: the package goes back to the reader with PushRecord, Record is left
                // unset and BytesRead is unchanged.
                reader.PushRecord( package );
            }

            package = reader.ReadNextRecord();

            // The same test with the name for key 150056; a matching package becomes the secondary
            // package.
            if (package.Entries.Any(record => record.Name == ResourceStrings.GetString(150056)))
            {
                // Stores through the private setter into secondaryPackage, which makes
                // HasSecondaryPackage return true.
                SecondaryPackage = package;
                BytesRead = BytesRead + SecondaryPackage.BytesRead;
            }
            else
            {
                reader.PushRecord(package);
            }


        }


        /// <summary>
        /// Lets callers test for the secondary package without triggering the exception in the
        /// SecondaryPackage getter.
        /// </summary>
        public bool HasSecondaryPackage
        {
            get { return secondaryPackage != null; }
        }

        public Package SecondaryPackage
        {
            get
            {
                // Throws rather than returning null, so callers should check HasSecondaryPackage
                // first.
                if( secondaryPackage == null )
                {
                    throw new Exception( ResourceStrings.GetString(351067 ) );
                }
                return secondaryPackage;
            }
            // Private, so only the constructor sets the secondary package.
            private set
            {
                secondaryPackage = value;
            }
        }

        /// <summary>
        /// Messages come in a fixed order: the Record checks, or two fixed messages when source is
        /// null, then the secondary checks, or one fixed message when that package is absent. The
        /// list can be empty only when both parts are present and no check reports anything.
        /// </summary>
        public IEnumerable<string> ValidationMessages
        {
            get
            {
                List<string> items = new List<string>();

                if( source != null )
                {
                    // MissingNames and ExcludeNames both receive the same pair of names, for keys
                    // 98588 and 150191.
                    items.AddRange(Record.MissingNames( ResourceStrings.GetString(98588)
                                                            ,ResourceStrings.GetString(150191) ));
                    items.AddRange( Record.ExcludeNames(ResourceStrings.GetString(98588)
                                                            ,ResourceStrings.GetString(150191) ) );

                    // ValidateEntries gets the key 98588 name followed by fourteen further names.
                    items.AddRange( Record.ValidateEntries(  ResourceStrings.GetString(98588)
                                                               , ResourceStrings.GetString(149948)
                                                               , ResourceStrings.GetString(149957)
                                                               , ResourceStrings.GetString(351197)
                                                               , ResourceStrings.GetString(351206)
                                                               , ResourceStrings.GetString(351215)
                                                               , ResourceStrings.GetString(351224)
                                                               , ResourceStrings.GetString(351233)
                                                               , ResourceStrings.GetString(150137)
                                                               , ResourceStrings.GetString(150110)
                                                               , ResourceStrings.GetString(150155)
                                                               , ResourceStrings.GetString(150164)
                                                               , ResourceStrings.GetString(150173)
                                                               , ResourceStrings.GetString(351242)
                                                               , ResourceStrings.GetString(152052) ));



                    // ListUnused repeats the fifteen names from the call above and adds key 150011
                    // last; all three ListUnused calls end with that same extra name.
                    items.AddRange( Record.ListUnused(  ResourceStrings.GetString(98588)
                                                               , ResourceStrings.GetString(149948)
                                                               , ResourceStrings.GetString(149957)
                                                               , ResourceStrings.GetString(351197)
                                                               , ResourceStrings.GetString(351206)
                                                               , ResourceStrings.GetString(351215)
                                                               , ResourceStrings.GetString(351224)
                                                               , ResourceStrings.GetString(351233)
                                                               , ResourceStrings.GetString(150137)
                                                               , ResourceStrings.GetString(150110)
                                                               , ResourceStrings.GetString(150155)
                                                               , ResourceStrings.GetString(150164)
                                                               , ResourceStrings.GetString(150173)
                                                               , ResourceStrings.GetString(351242)
                                                               , ResourceStrings.GetString(152052)
                                                               , ResourceStrings.GetString(150011) ) );


                    // FindUnset takes a subset: the key 98588 name and five of the names listed
                    // above.
                    items.AddRange( Record.FindUnset(  ResourceStrings.GetString(98588)
                                                               , ResourceStrings.GetString(149948)
                                                               , ResourceStrings.GetString(351197)
                                                               , ResourceStrings.GetString(351206)
                                                               , ResourceStrings.GetString(150164)
                                                               , ResourceStrings.GetString(351242) ) );

                    // The same set of checks repeats for the key 150191 name, which has eleven
                    // further names.
                    items.AddRange( Record.ValidateEntries(  ResourceStrings.GetString(150191)
                                                               , ResourceStrings.GetString(150200)
                                                               , ResourceStrings.GetString(351251)
                                                               , ResourceStrings.GetString(351260)
                                                               , ResourceStrings.GetString(351269)
                                                               , ResourceStrings.GetString(351278)
                                                               , ResourceStrings.GetString(351287)
                                                               , ResourceStrings.GetString(351296)
                                                               , ResourceStrings.GetString(351305)
                                                               , ResourceStrings.GetString(351314)
                                                               , ResourceStrings.GetString(351323)
                                                               , ResourceStrings.GetString(351332) ));

                    // Again the ValidateEntries list, with key 150011 appended at the end.
                    items.AddRange( Record.ListUnused(  ResourceStrings.GetString(150191)
                                                               , ResourceStrings.GetString(150200)
                                                               , ResourceStrings.GetString(351251)
                                                               , ResourceStrings.GetString(351260)
                                                               , ResourceStrings.GetString(351269)
                                                               , ResourceStrings.GetString(351278)
                                                               , ResourceStrings.GetString(351287)
                                                               , ResourceStrings.GetString(351296)
                                                               , ResourceStrings.GetString(351305)
                                                               , ResourceStrings.GetString(351314)
                                                               , ResourceStrings.GetString(351323)
                                                               , ResourceStrings.GetString(351332)
                                                               , ResourceStrings.GetString(150011) ) );


                    // FindUnset gets the key 150191 name and the first three names from its list.
                    items.AddRange( Record.FindUnset(  ResourceStrings.GetString(150191)
                                                               , ResourceStrings.GetString(150200)
                                                               , ResourceStrings.GetString(351251)
                                                               , ResourceStrings.GetString(351260) ) );

                }
                else
                {
                    // Without source, none of the Record checks run, and these two fixed messages
                    // stand in their place.
                    items.Add( ResourceStrings.GetString(351341));
                    items.Add( ResourceStrings.GetString(351398));
                }

                // Tests the field rather than the property so that no exception is thrown when
                // there is no secondary package.
                if (secondaryPackage != null)
                {
                    // The secondary checks are keyed on the key 150056 name, the same name the
                    // constructor matched on.
                    items.AddRange(SecondaryPackage.MissingNames( ResourceStrings.GetString(150056)));
                    items.AddRange(SecondaryPackage.ExcludeNames(ResourceStrings.GetString(150056)));

                    // The secondary ValidateEntries list has twelve names after the key 150056
                    // name, and its first two are shared with the primary list.
                    items.AddRange(SecondaryPackage.ValidateEntries(  ResourceStrings.GetString(150056)
                                                               , ResourceStrings.GetString(149948)
                                                               , ResourceStrings.GetString(149957)
                                                               , ResourceStrings.GetString(150101)
                                                               , ResourceStrings.GetString(150146)
                                                               , ResourceStrings.GetString(150128)
                                                               , ResourceStrings.GetString(150065)
                                                               , ResourceStrings.GetString(150083)
                                                               , ResourceStrings.GetString(150092)
                                                               , ResourceStrings.GetString(150119)
                                                               , ResourceStrings.GetString(150074)
                                                               , ResourceStrings.GetString(351455)
                                                               , ResourceStrings.GetString(351464) ) );



                    // The secondary ListUnused call also ends with key 150011.
                    items.AddRange(SecondaryPackage.ListUnused(  ResourceStrings.GetString(150056)
                                                               , ResourceStrings.GetString(149948)
                                                               , ResourceStrings.GetString(149957)
                                                               , ResourceStrings.GetString(150101)
                                                               , ResourceStrings.GetString(150146)
                                                               , ResourceStrings.GetString(150128)
                                                               , ResourceStrings.GetString(150065)
                                                               , ResourceStrings.GetString(150083)
                                                               , ResourceStrings.GetString(150092)
                                                               , ResourceStrings.GetString(150119)
                                                               , ResourceStrings.GetString(150074)
                                                               , ResourceStrings.GetString(351455)
                                                               , ResourceStrings.GetString(351464)
                                                               , ResourceStrings.GetString(150011) ) );
                }
                else
                {
                    // A missing secondary package adds exactly one fixed message.
                    items.Add(ResourceStrings.GetString(351473));
                }


                return items;
            }
        }

        /// <summary>
        /// Runs only FindDuplicates, on each part that is present, and adds nothing for an absent
        /// part, so the list is empty when neither part exists.
        /// </summary>
        internal IEnumerable<string> DuplicateMessages
        {
            get
            {
                List<string> items = new List<string>();

                if (source != null)
                {
                    // Record is checked for duplicates across both the key 98588 and key 150191
                    // names at once.
                    items.AddRange(
                      Record.FindDuplicates(
                      new string[] {  ResourceStrings.GetString(98588)
                                    , ResourceStrings.GetString(150191) }
                      ) );
                }

                if (secondaryPackage != null)
                {
                    // The secondary package is checked under its single key 150056 name.
                    items.AddRange(
                        SecondaryPackage.FindDuplicates(
                        new string[] {  ResourceStrings.GetString(150056) }
                        )  );
                }

                return items;
            }
        }
    }
}
