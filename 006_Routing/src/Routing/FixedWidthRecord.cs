/*
 * Builds one fixed-width text record from a catalog and a selection state, then writes it to a
 * file. The constructor works out every field up front, so a provider name it cannot map makes
 * construction itself throw. ToString joins the fields in a fixed order and ends them with a
 * three-byte terminator; WriteToFile writes exactly that string. GetOutputPath picks between two
 * file names, based on the flag the constructor set when the provider's GUID matched.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
    class FixedWidthRecord
    {
        bool isFifthType;
        string providerCode;
        string weekText;
        DateTime updateDate;
        string selectionText;
        string typeCode;
        string suffix;
        byte[] terminator;

        public FixedWidthRecord(Catalog catalog, SelectionState selection)
        {
            // These bytes are decoded as UTF-8 in ToString and placed after every other field, as
            // the end of the record.
            terminator = new byte[] { 0x0B, 0x0D, 0x0A };
            providerCode = GetProviderCode(catalog);
            updateDate = catalog.UpdateDate;
            weekText = FormatWeek(catalog.WeekNumber);

            if (selection == SelectionState.Selected)
            {
                // PadRight makes the text at least 10 characters wide but never cuts a longer
                // string, so the column width is a minimum only.
                selectionText = ResourceStrings.GetString(376754).PadRight(10, ' ');
            } else
            {
                selectionText = ResourceStrings.GetString(376763).PadRight(10, ' ');
            }

            typeCode = ResourceStrings.GetString(376874);

            // The padding above guarantees at least one character, so First() cannot throw here
            // even if the resource string is empty.
            suffix = selectionText.First().ToString() + ResourceStrings.GetString(380072);

            // A match replaces the type code set just above and sets the flag that GetOutputPath
            // later reads.
            if (catalog.Provider.Guid == ProductGuids.FifthTypeId)
            {
                typeCode = ResourceStrings.GetString(376863);
                isFifthType = true;
            }
        }

        static string FormatWeek(YearWeek week)
        {
            return week.ToShortString().PadRight(10, ' ');
        }

        static string GetProviderCode(Catalog catalog)
        {
            // A null name becomes an empty string, so the equality checks below need no null
            // handling.
            string name = catalog.Provider.Name ?? "";
            if (name == ResourceStrings.GetString(373916))
            {
                return ResourceStrings.GetString(143228);
            }
            if (name == ResourceStrings.GetString(373938) || name == ResourceStrings.GetString(52878))
            {
                return ResourceStrings.GetString(3211);
            }
            if (name == ResourceStrings.GetString(373929))
            {
                throw new NotImplementedException(ResourceStrings.GetString(379880));
            }
            if (name == ResourceStrings.GetString(373947))
            {
                throw new NotImplementedException(ResourceStrings.GetString(379965));
            }
            // Any name that matches none of the cases above ends up here, so the constructor fails
            // instead of building a record.
            throw new ArgumentOutOfRangeException(name, ResourceStrings.GetString(373985));
        }

        public override string ToString()
        {
            // The field order here fixes the layout of the record; the invariant culture keeps the
            // date text the same whatever the machine's culture is.
            return providerCode + weekText + updateDate.ToString(ResourceStrings.GetString(372047), System.Globalization.CultureInfo.InvariantCulture) + selectionText + typeCode + suffix + Encoding.UTF8.GetString(terminator);
        }

        public void WriteToFile(String path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.Write(ToString());
                writer.Close();
            }
        }

        public String GetOutputPath(String directory)
        {
            // The file name depends only on the flag set in the constructor.
            if (!isFifthType)
            {
                return Path.Combine(directory, ResourceStrings.GetString(376415));
            } else
            {
                return Path.Combine(directory, ResourceStrings.GetString(376394));
            }
        }
    }
}
