/*
 * Holds a channel mode, result status, sample flag, shape record and an optional direction in
 * read-only fields, and renders them as a text report. The second constructor chains to the first,
 * then marks the direction as present, so reading Direction on an object built with four arguments
 * throws. BuildReport reads the record's key type and id plus the three enum values. The full form
 * writes one line per item, while the short form joins everything into one line through private
 * lookup helpers that throw for values outside their listed cases.
 */
using System;
using System.Text;

namespace Routing
{

    internal class RecordReport
    {
        private readonly ShapeRecord content;
        private readonly SampleFlag flag;
        private readonly ChannelMode mode;
        private readonly Direction2 direction;
        /// <summary>
        /// Only the five-argument constructor sets this, so Direction never returns the default
        /// value of direction as if it had been supplied.
        /// </summary>
        private readonly bool hasDirection;
        private readonly ResultStatus2 status;

        #region constructors

        public RecordReport(ChannelMode channelMode, ResultStatus2 resultStatus, SampleFlag sampleFlag, ShapeRecord shapeRecord)
        {
            mode = channelMode;
            status = resultStatus;
            flag = sampleFlag;
            content = shapeRecord;
        }

        /// <summary>
        /// The chained call runs first, so the four shared fields are set before direction and
        /// hasDirection.
        /// </summary>
        public RecordReport(ChannelMode channelMode, ResultStatus2 resultStatus, Direction2 recordDirection, SampleFlag sampleFlag, ShapeRecord shapeRecord) : this(channelMode, resultStatus, sampleFlag, shapeRecord)
        {
            direction = recordDirection;
            hasDirection = true;
        }
        #endregion

        #region properties

        public ChannelMode Mode
        {
            get { return mode; }
        }

        public ResultStatus2 Status
        {
            get { return status; }
        }

        public Direction2 Direction
        {
            get
            {
                // Objects built with four arguments leave hasDirection false, so this getter
                // throws instead of returning the default Direction2.
                if (!hasDirection)
                {
                    throw new InvalidOperationException(ResourceStrings.GetString(156588));
                }
                return direction;
            }
        }

        public SampleFlag Flag
        {
            get { return flag; }
        }

        public ShapeRecord Content
        {
            get { return content; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// With full true, appends a header, a type-and-id line, then one line each for mode,
        /// status and flag. With full false, appends a single line built from ten pieces. Both
        /// paths read Content.Key, so Content must be non-null. The builder is returned so callers
        /// can keep appending.
        /// </summary>
        public StringBuilder BuildReport(bool full)
        {
            StringBuilder info = new StringBuilder();
            uint number;
            if (full)
            {
                info.AppendLine(ResourceStrings.GetString(156667));
                string label = StatusCodes2.GetLabel(Content.Key.RecordType);
                number = Content.Key.Id;
                info.AppendLine(ResourceStrings.GetString(156764) + label + ResourceStrings.GetString(21530) + number.ToString(ResourceStrings.GetString(152790)));
                // Each enum value is written as both its integer cast and its ToString name, so
                // undefined values still print here, unlike in the short form.
                info.AppendLine(string.Concat(new object[] { ResourceStrings.GetString(156787), (int)Mode, ResourceStrings.GetString(21617), Mode.ToString(), ResourceStrings.GetString(15645) }));
                info.AppendLine(string.Concat(new object[] { ResourceStrings.GetString(156824), (int)Status, ResourceStrings.GetString(21617), Status.ToString(), ResourceStrings.GetString(15645) }));
                info.AppendLine(string.Concat(new object[] { ResourceStrings.GetString(156849), (int)Flag, ResourceStrings.GetString(21617), Flag.ToString(), ResourceStrings.GetString(15645) }));
            }
            else
            {
                // The slots are: prefix, type label, separator, id, separator, mode, separator,
                // status, separator and flag. string.Concat joins them with nothing added between.
                string[] parts = new string[10];
                parts[0] = ResourceStrings.GetString(156872);
                parts[1] = StatusCodes2.GetLabel(Content.Key.RecordType);
                parts[2] = ResourceStrings.GetString(21530);
                number = Content.Key.Id;
                parts[3] = number.ToString(ResourceStrings.GetString(152790));
                parts[4] = ResourceStrings.GetString(52866);
                // These helpers throw for any value missing from their switch, so the short report
                // can fail where the full report succeeds.
                parts[5] = parsingMode(Mode);
                parts[6] = ResourceStrings.GetString(21530);
                parts[7] = parsingStatus(Status);
                parts[8] = ResourceStrings.GetString(21530);
                parts[9] = parsingFlag(Flag);
                info.AppendLine(string.Concat(parts));
            }
            return info;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Maps each listed flag to a resource string; the Unknown case shares its resource with
        /// Unspecified status and Mode255.
        /// </summary>
        private static string parsingFlag(SampleFlag m)
        {
            switch (m)
            {
                case SampleFlag.Option1:
                    return ResourceStrings.GetString(156885);
                case SampleFlag.Option2:
                    return ResourceStrings.GetString(156894);
                case SampleFlag.Unknown:
                    return ResourceStrings.GetString(152540);
                default:
                    throw new Exception(ResourceStrings.GetString(156903));
            }
        }

        private static string parsingStatus(ResultStatus2 m)
        {
            switch (m)
            {
                case ResultStatus2.Success:
                    return ResourceStrings.GetString(156934);
                case ResultStatus2.Warning:
                    return ResourceStrings.GetString(156943);
                case ResultStatus2.Failure:
                    return ResourceStrings.GetString(156952);
                case ResultStatus2.Unspecified:
                    return ResourceStrings.GetString(152540);
                default:
                    throw new Exception(ResourceStrings.GetString(156961));
            }
        }

        private static string parsingMode(ChannelMode m)
        {
            switch (m)
            {
                case ChannelMode.Mode1:
                    return ResourceStrings.GetString(156994);
                case ChannelMode.Mode2:
                    return ResourceStrings.GetString(157003);
                case ChannelMode.Mode255:
                    return ResourceStrings.GetString(152540);
                default:
                    throw new Exception(ResourceStrings.GetString(157012));
            }
        }
        #endregion
    }
}
