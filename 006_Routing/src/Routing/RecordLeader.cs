/*
 * Decodes the fixed 24-byte leader at the start of a record, which is made of ASCII digits and
 * characters, into public fields and formats them as text. The constructor reads fixed offsets:
 * 0–4 record length, 5 interchange level, 6 leader identifier, 7 extension indicator, 8 and 9
 * single flags, 10–11 field-control width, 12–16 base address, 17–19 charset and 20–23 entry map.
 * The checks on interchange level and extension indicator, and the parsing of the width, apply
 * only when byte 6 is 'L'. Describe returns a summary, DescribeVerbose a labelled listing with
 * blanks spelled out, and ToString the summary followed by the entry map.
 */
using System;

namespace Routing
{
    internal class RecordLeader
    {
        public char ApplicationIndicator;

        public int BaseAddress;

        public Version2 EntryMap;

        public char[] ExtendedCharset;

        public int FieldControlWidth;

        public char InlineCodeExtension;

        public char InterchangeLevel;

        public char FormatVersion;

        public int RecordLength;

        public char MultiRecordFlag;

        /// <summary>
        ///Parse 24 byte record leader. See Table A-4 on pg A-21 of S-57 Edition 3.1 for details.
        /// </summary>
        /// <param name="buffer"></param>
        public RecordLeader(byte[] buffer)
        {
            // Bytes 0–4 are ASCII digits, so '00241' parses to 241. A non-digit makes int.Parse
            // throw FormatException, and a buffer shorter than 24 bytes makes the indexing or the
            // later Array.Copy throw.
            System.Text.StringBuilder lengthText = new System.Text.StringBuilder();
            int index;
            for (index = 0; index < 5; index++)
            {
                lengthText.Append((char)buffer[index]);
            }
            RecordLength = int.Parse(lengthText.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            InterchangeLevel = (char)buffer[5];// Interchange Level
            FormatVersion = (char)buffer[6];// Leader identifier
            // Only a leader marked 'L' must have level '3'; any other level on such a leader
            // throws NotImplementedException.
            if (FormatVersion == 'L') // Only check IL on a leader record
            {
                if (InterchangeLevel != '3')
                {
                    throw new System.NotImplementedException("Structured interchange level = " + InterchangeLevel.ToString());
                }
            } 
            InlineCodeExtension = (char)buffer[7];
            // The same rule applies to byte 7: an 'L' leader must carry 'E', and other leaders are
            // not checked.
            if ((FormatVersion == 'L') && (InlineCodeExtension != 'E'))
            {
                throw new System.NotImplementedException("In-line code extension indicator = " + InlineCodeExtension.ToString());
            }
            MultiRecordFlag = (char)buffer[8];
            ApplicationIndicator = (char)buffer[9];
            char[] tagSize = new char[] { (char)buffer[10], (char)buffer[11] };
            // For leaders not marked 'L', bytes 10–11 are never parsed and FieldControlWidth stays
            // 0, so they may hold anything.
            if (FormatVersion == 'L')
            {
                FieldControlWidth = int.Parse(new string(tagSize), System.Globalization.CultureInfo.InvariantCulture);
            }
            System.Text.StringBuilder addressText = new System.Text.StringBuilder();
            int i;
            // Bytes 12–16 form a five-digit number, so '00058' gives 58; unlike the width, this is
            // parsed for every leader.
            for (i = 12; i < 17; i++)
            {
                addressText.Append((char)buffer[i]);
            }
            BaseAddress = int.Parse(addressText.ToString(), System.Globalization.CultureInfo.InvariantCulture);

            ExtendedCharset = new char[] { (char)buffer[17], (char)buffer[18], (char)buffer[19] };
            byte[] entryMapBytes = new byte[4];
            // The last four bytes are copied into their own array and passed to Version2 as the
            // entry map.
            System.Array.Copy(buffer, 20, entryMapBytes, 0, 4);
            Version2 entryMap = new Version2(entryMapBytes);
            EntryMap = entryMap;
        }

        /// <summary>
        /// Unlike Describe, this appends the entry map's own text after the summary, with no
        /// separator beyond the summary's final newline.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            WriteSummary(sb);
            sb.Append(EntryMap);
            return sb.ToString();
        }

        /// <summary>
        /// Write basic DDR information (RecordLength, InterchangeLevel, LeaderIdentifier, ExtensionIndicator, VersionNumber, etc.)
        /// </summary>
        /// <param name="sb"></param>
        private void WriteSummary(System.Text.StringBuilder sb)
        {
            // Every line ends with Environment.NewLine except the indicator line, which gets its
            // description from the switch below and its newline afterwards.
            sb.Append("Record length = " + RecordLength + ResourceStrings.GetString(101740) + System.Environment.NewLine);
            sb.Append("Record Interchange Level = " + InterchangeLevel.ToString() + System.Environment.NewLine);
            sb.Append("Leader identifier = " + InlineCodeExtension.ToString() + System.Environment.NewLine);
            sb.Append("Inline code ext ind = " + MultiRecordFlag.ToString());

            // A space means control and data share the record, '1' means retrieval by pointers,
            // and any other value prints (Unknown).
            switch (MultiRecordFlag)
            {
                case ' ':
                    {
                        sb.Append(" (Field Control and data is in same record)");
                        break;
                    }
                case '1':
                    {
                        sb.Append(" (Field Control in DDR, while data descriptive fields retrieved by pointers)");
                        break;
                    }
                default:
                    {
                        sb.Append(" (Unknown)");
                        break;
                    }
            }
            sb.Append(System.Environment.NewLine);
            sb.Append("Version number = " + ApplicationIndicator.ToString() + System.Environment.NewLine);
            sb.Append("Total size of field tag = " + FieldControlWidth + System.Environment.NewLine);
            // X2 gives upper-case hex padded to at least two digits, so a base address of 58
            // prints as "58 (or 3A)" and 5 prints as "5 (or 05)".
            sb.Append("Size of field length = " + BaseAddress + " (or " + BaseAddress.ToString("X2") + ")" + System.Environment.NewLine);
            string encoding = new string(ExtendedCharset);
            sb.Append("Basic encoding form = " + encoding + System.Environment.NewLine);
        }

        /// <summary>
        /// Get friendly printable version of character. (Prints "Blank" instead of space)
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        private string Printable(char ch)
        {
            // Only a plain space is replaced; tabs and every other character pass through
            // unchanged.
            if (ch == ' ')
            {
                return "Blank";
            }
            return ch.ToString();
        }

        /// <summary>
        /// Builds the text one character at a time so that each space becomes the word Blank: " AB"
        /// gives "BlankAB", an empty input gives "", and a null input throws on Length.
        /// </summary>
        private string PrintableString(string text)
        {
            string result = "";
            string source = text;
            int index = 0;
            while (index < source.Length)
            {
                char ch = source[index];
                result = result + Printable(ch);
                index++;
            }
            return result;
        }

        /// <summary>
        /// Covers the same fields as WriteSummary, one per line with blanks spelled out through
        /// Printable, and also prints the byte-6 identifier.
        /// </summary>
        private void WriteDetails(System.Text.StringBuilder sb)
        {
            sb.AppendLine("Leader:");
            sb.AppendLine("Record length: " + RecordLength + ResourceStrings.GetString(101740));
            sb.AppendLine("Interchange level: " + Printable(InterchangeLevel));
            sb.AppendLine("Leader identifier: " + Printable(FormatVersion));
            sb.AppendLine("Inline code extension indicator: " + Printable(InlineCodeExtension));
            sb.Append("Field Control and Data retrieved via: " + Printable(MultiRecordFlag));

            switch (MultiRecordFlag)
            {
                case ' ':
                    {
                        sb.Append(" (Field Control and data is in same record)");
                        break;
                    }
                case '1':
                    {
                        sb.Append(" (Field Control in DDR, while data descriptive fields retrieved by pointers)");
                        break;
                    }
                default:
                    {
                        sb.Append(" (Unknown)");
                        break;
                    }
            }
            sb.Append(System.Environment.NewLine);
            sb.AppendLine("Version number = " + Printable(ApplicationIndicator));
            sb.AppendLine("Total size of field tag: " + FieldControlWidth);
            sb.AppendLine("Size of field length: " + BaseAddress + " (or " + BaseAddress.ToString("X2") + ")");
            // Each blank among the three charset characters expands to Blank, so three spaces
            // print as "BlankBlankBlank".
            sb.AppendLine("Basic encoding form: " + PrintableString(new string(ExtendedCharset)));
        }

        /// <summary>
        /// Prints leader of this record in a human readable format.
        /// </summary>
        /// <returns></returns>
        public string Describe()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            WriteSummary(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Returns only the detailed listing; the entry map is not included, as it is in ToString.
        /// </summary>
        public string DescribeVerbose()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            WriteDetails(sb);
            return sb.ToString();
        }
    }
}
