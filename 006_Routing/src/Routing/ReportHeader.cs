/*
 * Holds a package's header metadata and renders it three ways: as readable text, as attribute
 * values, and as a file-name fragment that TrimAtMarker can strip again. Only the DEBUG and
 * RELEASE channels produce a name fragment, and ChannelName maps RELEASE to "OFFICIAL" for
 * display.
 */
using System;
using System.Globalization;
using System.Text;

namespace Routing
{
    class ReportHeader
    {
        internal Direction3 Channel;
        internal DateTimeOffset Start;
        internal DateTimeOffset End;
        internal string Title;
        internal int Priority;

        public ReportHeader()
        {
        }

        public string Describe()
        {
            StringBuilder content = new StringBuilder();
            content.AppendLine("       Type: " + ChannelName(Channel));
            // K appends the UTC offset, e.g. "+02:00", and the invariant culture keeps the format
            // identical across machine locales.
            content.AppendLine("Original created at: " + Start.ToString("yyyy-MM-dd HH:mm:ssK", CultureInfo.InvariantCulture));
            content.AppendLine(" Last modified at: " + End.ToString("yyyy-MM-dd HH:mm:ssK", CultureInfo.InvariantCulture));
            content.AppendLine(" Last modified by: " + Title);
            return content.ToString();
        }

        internal void WriteTo(AttributeMap target)
        {
            target.SetValue("Package", "Package");
            // Unlike Describe, this writes the enum's own name rather than the ChannelName label.
            // Priority is stored under Signer as a decimal string.
            target.SetValue("Type", Channel.ToString());
            target.SetValue("OriginalCreatedAt", Start.ToString("yyyy-MM-dd HH:mm:ssK", CultureInfo.InvariantCulture));
            target.SetValue("CreatedAt", End.ToString("yyyy-MM-dd HH:mm:ssK", CultureInfo.InvariantCulture));
            target.SetValue("CreatedBy", Title);
            target.SetValue("Signer", Priority.ToString());
        }

        internal static string ChannelName(Direction3 type)
        {
            switch(type)
            {
                case Direction3.DEBUG:
                    return "DEBUG";
                case Direction3.RELEASE:
                    return "OFFICIAL";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// DEBUG yields "DEBUG." + timestamp + ".Store by ", RELEASE yields ".Store by " +
        /// timestamp + ".Store by ", and any other channel yields an empty string.
        /// </summary>
        internal string BuildFileName()
        {
            string createdAt = End.ToString("yyyy-MM-dd HH:mm:ssK", CultureInfo.InvariantCulture);
            Direction3 type = Channel;
            switch (type)
            {
                case Direction3.DEBUG:
                    {
                        return NewNameDebugTimeAtPart() + createdAt + ".Store by ";
                    }
                case Direction3.RELEASE:
                    {
                        return NewNameStoreByPart() + createdAt + ".Store by ";
                    }
            }
            return string.Empty;
        }

        internal string TrimAtMarker(string oldPath)
        {
            int timeAtIndex = oldPath.IndexOf(NewNameDebugTimeAtPart());
            // The DEBUG marker is checked first, and requiring an index above zero leaves a marker
            // at the very start untouched. So "Report.Store by x" becomes "Report", while
            // "DEBUG.x" comes back unchanged.
            if (timeAtIndex > 0)
            {
                return oldPath.Substring(0, timeAtIndex);
            }
            int storeByIndex = oldPath.IndexOf(NewNameStoreByPart());
            if (storeByIndex > 0)
            {
                return oldPath.Substring(0, storeByIndex);
            }
            return oldPath;
        }

        private string NewNameStoreByPart()
        {
            return ".Store by ";
        }

        private string NewNameDebugTimeAtPart()
        {
            return "DEBUG.";
        }
    }
}
