/*
 * Bundles a sequence of fixes with a tail and a head point and serializes them as one DistanceInfo
 * XML element. Enumerating the bracket enumerates the stored fixes directly.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using GaldaNia.Web.APIData;

namespace Routing {
    internal class FixBracket : IEnumerable<Fix> {
        public IEnumerable<Fix> Fixes {
            get; private set;
        }

        public InterpolatedPoint Tail {
            get; private set;
        }

        public InterpolatedPoint Head {
            get; private set;
        }

        /// <summary>
        /// Stores the given sequence by reference, so a lazy query is re-run each time ToXml or the
        /// enumerator walks it.
        /// </summary>
        public FixBracket(IEnumerable<Fix> fixes, InterpolatedPoint tail, InterpolatedPoint head) {
            Fixes = fixes;
            Tail = tail;
            Head = head;
        }
        public XElement ToXml() {
            XElement fixesElement = new XElement("Fixes");

            foreach (Fix fix in Fixes) {
                // Each fix becomes one Fix child, with its value elements in the order listed
                // here.
                XElement fixElement = new XElement("Fix", new[] {new XElement("DateReceived", ""),
                new XElement("HDOP", fix.HDOP),
                new XElement("Jamming", fix.Jamming),
                new XElement("JumpDetected", fix.JumpDetected),
                new XElement("Lat", fix.Lat),
                new XElement("Lon", fix.Lon),
                new XElement("MaxGap", fix.MaxGap),
                new XElement("ReportReason", fix.ReportReason),
                new XElement("Source", fix.Source),
                new XElement("Serial", fix.Serial),
                new XElement("Time", fix.Time)});
                fixesElement.Add(fixElement);
            }

            XElement result = new XElement("DistanceInfo", fixesElement);
            // An empty tail or head point returns null from ToXml, and XElement.Add ignores null,
            // so that element is simply left out.
            result.Add(Tail.ToXml("IpTail"));
            result.Add(Head.ToXml("IpHead"));
            return result;
        }

        public IEnumerator<Fix> GetEnumerator() {
            return Fixes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
