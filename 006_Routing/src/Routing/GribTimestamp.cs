/*
 * Downloads an XML status document over HTTP and turns it into three timestamps and a user
 * message. StatusFetcher.FetchStatusAsync makes a new HttpClient per call with the given URL as
 * base, asks for XML at a fixed path, throws on a non-success status, and hands the body text to
 * the UpdateStatus constructor. That constructor reads the GribTimeStamp child of the root
 * element; child elements that are absent leave their value at default(DateTime) or null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Linq;
using Routing;

namespace Routing
{
    class StatusFetcher
    {
        /// <summary>
        /// One header value is shared by every request and is only read.
        /// </summary>
        static readonly MediaTypeWithQualityHeaderValue s_mediaType =
            new MediaTypeWithQualityHeaderValue("application/xml");
        public static async Task<UpdateStatus> FetchStatusAsync(string url, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                // The relative path begins with '/', so it resolves against the host root and any
                // path in url is dropped: a base ending in /a/b/ still fetches
                // /grib3/gribtimes.xml at the host root.
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.Accept.Add(s_mediaType);
                var relative = string.Format("/grib3/gribtimes.xml");
                var response = await client.GetAsync(relative, cancellationToken);
                // Throws HttpRequestException for any status outside 2xx, so UpdateStatus only
                // sees successful bodies.
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                return new UpdateStatus(content);
            }
        }
    }


    class UpdateStatus
    {
        DateTime generalTimestamp;
        DateTime iceAndLowTimestamp;
        DateTime seaIceTimestamp;
        string userMessage;

        public UpdateStatus(string xmldata)
        {
            // XElement.Parse throws XmlException on malformed text; a root lacking a GribTimeStamp
            // child gives the "No XML" exception below.
            var xml = XElement.Parse(xmldata).Element("GribTimeStamp");
            if (xml == null)
            {
                throw new Exception("No XML");
            }
            var generalXml = xml.Element("General");
            var iceAndLowXml = xml.Element("IceAndLow");
            var seaIceXml = xml.Element("SeaIce");
            var userMessageXml = xml.Element("UserMessage");

            if (generalXml != null)
            {
                // The explicit XAttribute-to-DateTime cast throws ArgumentNullException if the
                // element lacks a Datetime attribute, and FormatException if the value is not a
                // valid XML date.
                General = (DateTime)generalXml.Attribute("Datetime");
            }
            if (iceAndLowXml != null)
            {
                IceAndLow = (DateTime)iceAndLowXml.Attribute("Datetime");
            }
            if (seaIceXml != null)
            {
                SeaIce = (DateTime)seaIceXml.Attribute("Datetime");
            }
            if (userMessageXml != null)
            {
                UserMessage = userMessageXml.Value;
            }
        }

        public DateTime General
        {
            get { return generalTimestamp; }
            private set { generalTimestamp = value; }
        }

        public DateTime IceAndLow
        {
            get { return iceAndLowTimestamp; }
            private set { iceAndLowTimestamp = value; }
        }

        public DateTime SeaIce
        {
            get { return seaIceTimestamp; }
            private set { seaIceTimestamp = value; }
        }

        public string UserMessage
        {
            get { return userMessage; }
            private set { userMessage = value; }
        }
    }
}
