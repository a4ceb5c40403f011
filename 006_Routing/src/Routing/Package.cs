/*
 * Models a package as a record block plus a list of named value records, and runs consistency
 * checks over that list. Each check looks entries up by name through EntryList2 and returns
 * message strings, empty when nothing is reported, so callers can combine results from several
 * checks. Entries must be assigned before the checks or the hex display run, since they
 * dereference it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
    class Package : RecordBlock
    {
        public EntryList2 Entries;

        private uint cellLoaderId;

        public uint CellLoaderID { get => cellLoaderId; internal set => cellLoaderId = value; }

        public override string ToString()
        {
            return 
                "CellLoaderID: " + cellLoaderId + Environment.NewLine +
                base.ToString() + 
                Entries;
        }

        /// <summary>
        /// With isHex false this is just ToString; with isHex true it first writes a loader kind
        /// chosen by precedence, WantsFileName over WantsBufferChunk over WantsBuffer, else
        /// standard, so a package with both WantsBuffer and WantsBufferChunk is labelled
        /// customChunk.
        /// </summary>
        public override string ToDisplayString(bool isHex)
        {
            if (isHex)
            {
                StringBuilder sb = new StringBuilder();

                var wantsFileName    = Entries.Find("WantsFileName") != null;
                var wantsBufferChunk = Entries.Find("WantsBufferChunk") != null;
                var wantsBuffer      = Entries.Find("WantsBuffer") != null;

                if(wantsFileName)
                {
                    sb.Append("custom");
                }
                else if(wantsBufferChunk)
                {
                    sb.Append("customChunk");
                }
                else if(wantsBuffer)
                {
                    sb.Append("customSpan");
                }
                else
                {
                    sb.Append("standard");
                }

                sb.AppendLine("CellLoaderID: " + cellLoaderId);
                sb.Append(base.ToDisplayString(isHex));
                sb.Append(Entries.Describe(isHex));
                return sb.ToString();
            }
            else
            {
                return ToString();
            }
        }

        /// <summary>
        /// Reports one MISSING_FIELD message per requested name that has no entry; a name passed
        /// twice is reported twice, and no names gives an empty result.
        /// </summary>
        public IEnumerable<string> MissingNames(params string[] fields)
        {
            List<string> rs = new List<string>();
            foreach (string fieldName in fields)
            {
                if (Entries.Find(fieldName) == null)
                {
                    rs.Add("MISSING_FIELD: " + fieldName);
                }                
            }
            return rs;
        }

        /// <summary>
        /// Works on a copy of the entry names so Entries is untouched; every occurrence of each
        /// expected name is removed, and what remains, other than WantsFileName, is reported. For
        /// entries A, B, B and expected A, the result is OBSOLETED_FIELD: B twice.
        /// </summary>
        public IEnumerable<string> ExcludeNames(params IEnumerable<string> expectedFields)
        {
            List<string> rs = new List<string>();
            var actualFields = Entries.Select(x => x.Name).ToList();
            foreach (var expectedField in expectedFields)
            {
                actualFields.RemoveAll(x => x == expectedField);
            }
            foreach (var actualField in actualFields)
            {
                if (actualField != "WantsFileName")
                {
                    rs.Add("OBSOLETED_FIELD: " + actualField);
                }                
            }
            return rs;
        }


        /// <summary>
        /// Only the first entry with each name is inspected, and it is flagged when it holds more
        /// than one section; names with no entry are skipped.
        /// </summary>
        public IEnumerable<string> FindDuplicates(IEnumerable<string> flds)
        {
            List<string> rs = new List<string>();
            foreach (var fld in flds)
            {
                var r = Entries.Find(fld);
                if (r != null)
                {
                    if (r.Sections.Count > 1)
                    {
                        rs.Add(fld + "_MULTIPLE");
                    }
                }
            }
            return rs;
        }

        // verify single has in set value(s)
        public IEnumerable<string> ValidateEntries(string fld, params string[] values)
        {
            // A missing field yields no messages at all. Otherwise each tag gets
            // VALS_MISSING_FROM_FIELD when no record carries it, and one VALS_WITHOUT_DATA per
            // matching record that is not valid, so a tag can be reported several times.
            List<string> rs = new List<string>();
            var r = Entries.Find(fld);

            if (r != null)
            {
                foreach (var val in values)
                {
                    var recordList = r.SelectByTag(val);
                    if (recordList.Count == 0)
                    {
                        rs.Add("VALS_MISSING_FROM_FIELD: " + val);
                    }
                    foreach (var record in recordList)
                    {
                        if (!record.IsValid)
                        {
                            rs.Add("VALS_WITHOUT_DATA: " + val);
                        }
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// Flags each record under the given tags whose unsigned value equals 0xff, one message per
        /// record; an absent field or tag produces nothing.
        /// </summary>
        public IEnumerable<string> FindUnset(string fld, params string[] values)
        {
            List<string> rs = new List<string>();
            var r = Entries.Find(fld);

            if (r != null)
            {
                foreach (var val in values)
                {
                    var recordList = r.SelectByTag(val);
                    if (recordList.Count != 0)
                    {
                        foreach (var record in recordList)
                        {
                            if (record.AsUnsigned() == 0xff)
                            {
                                rs.Add("VALS_SHOULD_BE_NONE_FROM_FIELD: " + val);
                            }
                        }
                    }
                }
            }
            return rs;
        }


        /// <summary>
        /// Collects the distinct tags used across all sections of the field in first-seen order,
        /// then drops the expected values and WantsFileName; each leftover tag whose item is valid
        /// is reported with that item's string form.
        /// </summary>
        public IEnumerable<string> ListUnused(string fld, params string[] values)
        {
            List<string> rs = new List<string>();
            var r = Entries.Find(fld);
            List<string> availablefields = new List<string>();

            if (r != null)
            {
                foreach (var item in r.Sections)
                {
                    foreach (var record in item)
                    {
                        if(!availablefields.Contains(record.Tag))
                        { 
                            availablefields.Add(record.Tag);
                        }
                    }                    
                }

                foreach (var v in values)
                {
                    // Each tag was added once, so removing a single occurrence clears it; values
                    // not present are ignored.
                    availablefields.Remove(v);

                }

                foreach (var v in availablefields)
                {
                    if (v != "WantsFileName")
                    {
                        if (r.GetItem(v).IsValid)
                            rs.Add("VALS_MISSING_IN_VALUES: " + r.GetItem(v));
                    }
                }                          
            }
            return rs;
        }
    }

    class EntryList2 : List<ValueRecord>
    {
        private uint bytesRead;

        public ValueRecord Find(string tag)
        {
            return this.FirstOrDefault(c => c.Name == tag);
        }

        public List<ValueRecord> FindAll(string tag)
        {
            return this.Where(c => c.Name == tag).ToList();
        }

        public int CountNamed(string tag)
        {
            return this.Count(c => c.Name == tag);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in this)
            {
                sb.Append(item);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The hex form concatenates each record's Dump output; otherwise it falls back to
        /// ToString, which joins the records' own string forms with no separator.
        /// </summary>
        public string Describe(bool isHex)
        {
            if (isHex)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in this)
                {
                    sb.Append(item.Dump());
                }
                return sb.ToString();
            } 
            else
            {
                return ToString();
            }
        }

        public uint BytesRead { get => bytesRead; internal set => bytesRead = value; }
    }
}
