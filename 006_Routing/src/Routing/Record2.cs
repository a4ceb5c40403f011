/*
 * Data holder for a label with an integer size and offset, which ToString writes out as three
 * labelled lines.
 */
using System;
using System.Linq;
using System.Text;

namespace Routing
{
    class Record2
    {
        public int Size;

        public int Offset;

        public string Label;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("field: " + Label + Environment.NewLine);
            sb.Append("success: " + Size + Environment.NewLine);
            sb.Append("failed: " + Offset + Environment.NewLine);
            return sb.ToString();
        }
    }
}
