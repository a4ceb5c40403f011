/*
 * Turns a named record's channel-name list and size list into a list of FieldDefinition2 entries,
 * then formats those entries as text. The constructor parses both strings once and stores the
 * result in entries. ExpandRepeats turns the size list into one item per channel, and the name
 * scan pairs each name with the next item. ToString, BuildDetails and the private Build/Describe
 * helpers only read entries, so they depend on the constructor having filled the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Routing
{
    internal class FieldDefinition : Record
    {
        private const char ChannelSeparator = '!';
        private const char IgnoredChar = '*';
        private const string EnptKeyword = "ENPT";
        /// <summary>
        /// Filled only by the constructor, with one entry per expanded size. It is public and
        /// mutable, so later changes show up in every text output.
        /// </summary>
        public readonly List<FieldDefinition2> entries = new List<FieldDefinition2>();
        private readonly string variableName;
        public readonly bool hasHeader;

        /// <summary>
        /// sizes must still have at least one character once '(' is trimmed; an empty result makes
        /// the ')' check throw IndexOutOfRangeException. channelNames must be non-null for the
        /// foreach below.
        /// </summary>
        public FieldDefinition(string name, byte[] rawData, string variableNameText, string channelNames, string sizes, bool withHeader)
            : base(name, rawData)
        {
            this.variableName = variableNameText;
            this.hasHeader = withHeader;
            // Fourth-kind records are rejected before any parsing, so no entries are built for
            // them.
            if (this.Kind == Quadrant.Fourth)
            {
                throw new NotImplementedException(ResourceStrings.GetString(97140));
            }
            // Trim strips every '(' from both ends, and the next step drops one trailing ')';
            // "(3I4,A8)" becomes "3I4,A8".
            sizes = sizes.Trim(new char[]
            {
                '('
            });
            if (sizes[sizes.Length - 1] == ')')
            {
                sizes = sizes.Substring(0, sizes.Length - 1);
            }
            // A First-kind record must have no channel names and gets a single unnamed entry
            // holding the whole, unsplit sizes string.
            if (this.Kind == Quadrant.First)
            {
                if (channelNames != "")
                {
                    throw new Exception(ResourceStrings.GetString(97205));
                }
                this.entries.Add(new FieldDefinition2("", sizes, this.SpaceFill));
            }
            else
            {
                // Names and sizes pair up in order: channelNames "T!P" with sizes "2F4" expand to
                // ["F4","F4"], giving entries T→F4 and P→F4.
                List<string> expandedSizes = FieldDefinition.ExpandRepeats(sizes);
                string channelName = "";
                int sizeIndex = 0;
                bool stopped = false;
                foreach (char ch in channelNames)
                {
                    switch (ch)
                    {
                        case ChannelSeparator:
                            // Each '!' closes the current name, even an empty one, and takes the
                            // next expanded size. More names than sizes makes the index throw
                            // ArgumentOutOfRangeException before the count check is reached.
                            this.entries.Add(new FieldDefinition2(channelName, expandedSizes[sizeIndex++], this.SpaceFill));
                            channelName = "";
                            break;
                        // '*' is dropped, so "A*B" yields the name "AB".
                        case IgnoredChar:
                            break;
                        default:
                            channelName += ch.ToString();
                            break;
                    }
                    // Checked after every character. A name equal to this resource string ends the
                    // scan without being added, so any sizes left unpaired make the count check
                    // below throw.
                    if (channelName == ResourceStrings.GetString(97343))
                    {
                        stopped = true;
                        break;
                    }
                }
                // A last name with no closing '!' still gets a size; without this, "T!P" would
                // give only one entry.
                if (!string.IsNullOrEmpty(channelName) && !stopped)
                {
                    this.entries.Add(new FieldDefinition2(channelName, expandedSizes[sizeIndex++], this.SpaceFill));
                }
                // Every expanded size must have exactly one name; fewer names than sizes throws
                // here.
                if (this.entries.Count != expandedSizes.Count)
                {
                    throw new Exception(ResourceStrings.GetString(97352));
                }
            }
        }

        public string get_VariableName() { return this.variableName; }

        /// <summary>
        /// Splits on ',' and repeats an item whose first character is a digit that many times,
        /// without that digit: "3I4,A8" gives ["I4","I4","I4","A8"].
        /// </summary>
        private static List<string> ExpandRepeats(string text)    //help method
        {
            List<string> list = new List<string>();
            foreach (string current in text.Split(new char[]
            {
                ','
            }))
            {
                // Only one leading digit counts: "12X" gives a single "2X", and "0X" adds nothing.
                // An empty item, for example from a trailing comma, throws on current[0].
                if (char.IsDigit(current[0]))
                {
                    for (int i = 0; i < int.Parse(new string(new char[]
                    {
                        current[0]
                    }), CultureInfo.InvariantCulture); i++)
                    {
                        list.Add(current.Substring(1, current.Length - 1));
                    }
                }
                else
                {
                    list.Add(current);
                }
            }
            return list;
        }


        //output method
        public override string ToString()
        {
            // The base text and variable name come first, then one prefixed line per entry in list
            // order.
            StringBuilder stringBuilder = new StringBuilder();            
            stringBuilder.Append(base.ToString() + this.get_VariableName() + Environment.NewLine);            
            foreach (FieldDefinition2 entry in this.entries)
            {
                stringBuilder.Append(ResourceStrings.GetString(96599) + entry + Environment.NewLine);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// tree supplies the depth looked up by this record's Name. The labelled header lines are
        /// followed by the size summary and then the per-channel lines, so an exception in either
        /// helper aborts the whole result.
        /// </summary>
        public string BuildDetails(TreeRecord tree)
        {
            return ResourceStrings.GetString(96604) + this.Name + Environment.NewLine + ResourceStrings.GetString(96615) + tree.FindDepth(this.Name) + Environment.NewLine + ResourceStrings.GetString(96648) + this.Kind + Environment.NewLine + ResourceStrings.GetString(96681) + this.Flavor + Environment.NewLine + ResourceStrings.GetString(96704) + this.get_VariableName() + Environment.NewLine + this.BuildSizeSummary() + this.BuildChannelDetails();
        }

        private string BuildChannelDetails()
        {
            StringBuilder stringBuilder = new StringBuilder();
            int channelIndex = 0;
            foreach (FieldDefinition2 entry in this.entries)
            {
                stringBuilder.Append(ResourceStrings.GetString(96739));
                stringBuilder.Append(entry.Name);
                stringBuilder.Append(ResourceStrings.GetString(96770));
                stringBuilder.Append(entry.FormatControls);
                // channelIndex is zero-based and follows the order of entries.
                stringBuilder.Append(ResourceStrings.GetString(96789) + channelIndex);
                // A non-zero RepeatCount is shown in place of Precision; the same rule is used in
                // BuildSizeSummary.
                stringBuilder.Append(ResourceStrings.GetString(96804) + ((entry.RepeatCount != 0) ? entry.RepeatCount : entry.Precision));
                stringBuilder.Append(ResourceStrings.GetString(96817));
                stringBuilder.Append(this.DescribeDataType(entry));
                stringBuilder.Append(ResourceStrings.GetString(96840));
                stringBuilder.Append(this.DescribeByteOrder(entry));
                stringBuilder.Append(Environment.NewLine);
                channelIndex++;
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Parse, Load and Idle without a percent sign all give the same text. Any other DataType
        /// throws, which fails BuildDetails for the whole record.
        /// </summary>
        private string DescribeByteOrder(FieldDefinition2 entry)
        {
            switch (entry.DataType)
            {
                case Operation.Render:
                    return ResourceStrings.GetString(96869);
                case Operation.Idle:
                    if (entry.HasPercentSign)
                    {
                        return ResourceStrings.GetString(96888);
                    }
                    return ResourceStrings.GetString(96903);
                case Operation.Parse:
                    return ResourceStrings.GetString(96903);
                case Operation.Load:
                    return ResourceStrings.GetString(96903);
                case Operation.Close:
                    return ResourceStrings.GetString(96916);
                default:
                    throw new Exception(ResourceStrings.GetString(96929));
            }
        }

        /// <summary>
        /// Render and Idle return the same strings as DescribeByteOrder. Close depends on
        /// Precision, and a Close entry with Precision 4 also depends on Alignment.
        /// </summary>
        private string DescribeDataType(FieldDefinition2 entry)
        {
            switch (entry.DataType)
            {
                case Operation.Render:
                    return ResourceStrings.GetString(96869);
                case Operation.Idle:
                    if (entry.HasPercentSign)
                    {
                        return ResourceStrings.GetString(96888);
                    }
                    return ResourceStrings.GetString(96903);
                case Operation.Parse:
                    return ResourceStrings.GetString(96984);
                case Operation.Load:
                    return ResourceStrings.GetString(96997);
                case Operation.Close:
                    switch (entry.Precision)
                    {
                        case 1:
                            return ResourceStrings.GetString(97006);
                        case 2:
                            return ResourceStrings.GetString(97017);
                        // Only Option1 and Option2 are handled; Option2 shares the Load text. Any
                        // other alignment breaks out to the throw.
                        case 4:
                            if (entry.Alignment == ZoneCode.Option1)
                            {
                                return ResourceStrings.GetString(97030);
                            }
                            if (entry.Alignment == ZoneCode.Option2)
                            {
                                return ResourceStrings.GetString(96997);
                            }
                            break;
                    }
                    break;
            }
            // Reached by Close with a Precision other than 1, 2 or 4, by unmatched alignments, and
            // by any DataType not listed above.
            throw new Exception(ResourceStrings.GetString(97041));
        }

        /// <summary>
        /// Writes each entry's size followed by the same separator string; two entries of 4 and 8
        /// give "4&lt;sep&gt;8&lt;sep&gt;" after the label.
        /// </summary>
        private string BuildSizeSummary()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(ResourceStrings.GetString(97090));
            foreach (FieldDefinition2 entry in this.entries)
            {
                if (entry.RepeatCount != 0)
                {
                    stringBuilder.Append(entry.RepeatCount + ResourceStrings.GetString(2283));
                }
                else
                {
                    stringBuilder.Append(entry.Precision + ResourceStrings.GetString(2283));
                }
            }
            // Only Third-kind records get this extra text, placed after the sizes and before the
            // line break.
            if (this.Kind == Quadrant.Third)
            {
                stringBuilder.Append(ResourceStrings.GetString(97121));
            }
            stringBuilder.Append(Environment.NewLine);
            return stringBuilder.ToString();
        }
    }
}
