/*
 * Maps a part number, given directly or read from a code string, to a form number string.
 */
using System;

namespace Routing
{
    class RenderOptions
    {
        private readonly uint part;
        public RenderOptions(uint part)
        {
            this.part = part;
        }
        /// <summary>
        /// Reads only the third character of code: a digit gives parts 0 to 9, and any other
        /// character falls back to 100, so "AB4" gives part 4. A code shorter than three characters
        /// makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public RenderOptions(string code)
        {
            uint parsed;
            if (uint.TryParse(code.Substring(2, 1), out parsed))
            {
                part = parsed;
                return;
            }
            part = 100;
        }
        public uint Part
        {
            get
            {
                return part;
            }
        }
        public string FormNumber
        {
            get
            {
                // Parts 0, 7, 9 to 99 and anything above 109 have no case and throw, while parts
                // 100 to 109 all share one form number.
                switch (part)
                {
                    case 1:
                        return "5035";
                    case 2:
                        return "5066";
                    case 3:
                        return "5079";
                    case 4:
                        return "5085";
                    case 5:
                        return "5093";
                    case 6:
                        return "5096";
                    case 8:
                        return "AUTO";
                    case 100:
                    case 101:
                    case 102:
                    case 103:
                    case 104:
                    case 105:
                    case 106:
                    case 107:
                    case 108:
                    case 109:
                        return "2467";
                    default:
                        throw new InvalidOperationException("Attempt to use form syntax for something other than Part 1 or V3");
                }
            }
        }
    }
}
