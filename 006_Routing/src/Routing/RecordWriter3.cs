/*
 * Builds a plain-text report of a record reader's contents in one StringBuilder that GetText
 * returns. The four-argument constructor first writes a banner naming the feature and focus ID,
 * then lists the records tersely. The one-argument constructor lists them verbosely, with
 * separator rules. Both call RecurseDatasetFile, which prints the descriptive record and then each
 * record from ReadNextRecord until it returns null.
 */
using System;
using System.Text;

namespace Routing
{
    class RecordWriter3
    {
        StringBuilder output = new StringBuilder();

        public RecordWriter3(RecordReader scDatasetFile, string featureName, long focusID)
        {
            output.Append("" + System.Environment.NewLine);
            output.Append("************************************************************" + System.Environment.NewLine);
            output.Append("Feature of interest:" + System.Environment.NewLine);
            output.Append("" + System.Environment.NewLine);
            output.Append("Object or facet within feature: " + featureName);
            // The x10 format pads the ID to ten lowercase hex digits, so 255 becomes 00000000ff.
            output.Append("_" + focusID.ToString("x10") + " (in hex)" + System.Environment.NewLine);
            output.Append("" + System.Environment.NewLine);

            RecurseDatasetFile(scDatasetFile, false);

        }

        public RecordWriter3(RecordReader scDatasetFile)
        {
            RecurseDatasetFile(scDatasetFile, true);
        }

        void RecurseDatasetFile(RecordReader scDatasetFile, bool verbose)
        {
            output.Append(scDatasetFile.DataDescriptiveRecord.ToDisplayString(verbose));
            if (verbose)
            {
                output.AppendLine();
                output.AppendLine("=================================================================");
            }

            // A null record ends the loop. In verbose mode a rule still follows each printed
            // record, because it is appended after that record's text even though the next read
            // comes first.
            Package csdrr = scDatasetFile.ReadNextRecord();
            while (csdrr != null)
            {
                output.AppendLine();
                output.Append(csdrr.ToDisplayString(verbose));
                csdrr = scDatasetFile.ReadNextRecord();
                if (verbose)
                {
                    output.AppendLine();
                    output.AppendLine("=================================================================");
                }
            }
        }

        public string GetText()
        {
            return output.ToString();
        }
    }
}
