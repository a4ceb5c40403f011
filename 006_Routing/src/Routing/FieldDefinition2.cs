/*
 * Describes how one field is stored by reading its format-control string. The first character
 * picks an Operation category. The rest supplies either a parenthesised repeat count or two
 * single-digit codes for alignment and precision. All parsing happens in the constructor; callers
 * then read DataType, RepeatCount, Alignment and Precision, and ToString prints them, leaving out
 * any that are zero.
 */
using System;

namespace Routing
{
    internal class FieldDefinition2
    {
        public readonly string FormatControls;

        public readonly string Name;

        private readonly Operation dataType;

        public int Precision;

        public ZoneCode Alignment;

        public int RepeatCount;

        public readonly bool HasPercentSign;

        public FieldDefinition2(string name, string formatControls, char[] descriptor)
        {
            Name = name;
            FormatControls = formatControls;
            // An empty control string makes this index throw IndexOutOfRangeException before any
            // type is chosen.
            char formatType = FormatControls[0];
            switch (formatType)
            {
                case 'A':
                    dataType = Operation.Idle;
                    // Only the 'A' case reads descriptor, and only its first element; a '%' there
                    // sets HasPercentSign, which otherwise stays false.
                    if (descriptor[0] == '%')
                    {
                        HasPercentSign = true;
                    }
                    ParseRepeatCount(formatControls);
                    return;
                case 'B':
                    if (formatControls.Contains("("))
                    {
                        dataType = Operation.Render;
                        ParseRepeatCount(formatControls);
                        // A parenthesised 'B' count is taken as bits and rounded up to whole
                        // bytes: B(12) gives (12+7)/8 = 1, and B(16) gives 23/8 = 2.
                        RepeatCount = (RepeatCount + 7) / 8;
                        return;
                    }
                    // A 'B' without parentheses, such as 'B14', reads its second and third
                    // characters as format codes instead of a count.
                    dataType = Operation.Export;
                    ParseFormatCodes(formatControls);
                    return;
                case 'R':
                    dataType = Operation.Parse;
                    ParseRepeatCount(formatControls);
                    return;
                case 'b':
                    dataType = Operation.Close;
                    ParseFormatCodes(formatControls);
                    return;
                case 'I':
                    dataType = Operation.Load;
                    ParseRepeatCount(formatControls);
                    return;
                // Any other leading character throws, including lowercase letters other than 'b'.
                default:
                    throw new System.NotImplementedException("Unable to determine Data Format type of bit field");
            }
        }

        /// <summary>
        /// Categorize how this type of data is stored.
        /// </summary>
        public Operation DataType
        {
            get
            {
                return dataType;
            }
        }

        private void ParseRepeatCount(string controls)
        {
            // Without '(' RepeatCount stays 0, which ToString treats as no maximum size.
            if (controls.Contains("("))
            {
                // Drops the leading type letter, then trims the brackets: 'A(15)' becomes '(15)',
                // then '15', then 15; any other leftover text makes int.Parse throw
                // FormatException.
                string count = controls.Substring(1);
                count = count.Trim(new char[]
                {
                    '(',
                    ')'
                });
                RepeatCount = int.Parse(count, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private void ParseFormatCodes(string controls)
        {
            // Reads exactly one digit from position 1 and one from position 2, so 'b12' gives
            // Alignment 1 and Precision 2. A string shorter than three characters throws
            // IndexOutOfRangeException, and the digit is cast to ZoneCode without a range check.
            Alignment = (ZoneCode)int.Parse(controls[1].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            Precision = int.Parse(controls[2].ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Prints how this data is structured. 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string[] parts = new string[]
            {
                Name,
                ": ",
                FormatControls,
                ": ",
                DataType.ToString()
            };
            string result = string.Concat(parts);
            // Zero values are left out, so an 'A' field with no count prints only its name, its
            // controls and its type.
            if (RepeatCount != 0)
            {
                result = result + " maximum size: " + RepeatCount;
            }
            if (this.Alignment != 0)
            {
                result = result + ", format1: " + this.Alignment;
            }
            if (Precision != 0)
            {
                result = result + ", format2: " + Precision;
            }
            return result;
        }
    }
}
