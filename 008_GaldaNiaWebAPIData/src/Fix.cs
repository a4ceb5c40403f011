/*
 * Holds one position report in a vessel track: its time, coordinates, quality flags, a serial and
 * the source of the position. GetAdditionalInfoItems turns an XML key and value list into
 * AdditionalInfoItem objects, which can fill AdditionalInfo. Adjustment.Apply inserts and removes
 * Fix objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GaldaNia.Web.APIData
{
    public class Fix
    {
        public DateTime Time { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public ushort? ReportReason { get; set; }
        public ushort? MaxGap { get; set; }
        public bool Jamming { get; set; }
        public decimal? HDOP { get; set; }
        public bool JumpDetected { get; set; }
        public int Serial { get; set; }
        public PositionSource Source { get; set; }
        /* AdditionalInfo is assumed to be "General XML", i.e. <?xml...><KeyValueList><Item Key="...">Value</Item></KeyValueList> */
        public IEnumerable<AdditionalInfoItem> AdditionalInfo { get; set; }



        public static IEnumerable<AdditionalInfoItem> GetAdditionalInfoItems(string additionalInfo)
        {
            if (string.IsNullOrEmpty(additionalInfo))
                return Enumerable.Empty<AdditionalInfoItem>();
            // The XML is parsed at once and malformed input throws here. Items are built lazily,
            // and every Item at any depth is taken. An Item without a Key attribute throws only
            // when the result is enumerated.
            return XElement.Parse(additionalInfo)
                .Descendants("Item")
                .Select(d => new AdditionalInfoItem
                {
                    Key = d.Attribute("Key").Value,
                    Value = d.Value
                });
        }
    }
}
