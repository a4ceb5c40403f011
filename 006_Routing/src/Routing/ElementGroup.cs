/*
 * Holds a priority, a request file name and a sequence of features, and turns them into report
 * text. The detailed report lists every feature on its own tab-indented line under a category
 * heading, while the short report names only the first feature.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
    class ElementGroup
    {
        private readonly string requestFile;
        private readonly IEnumerable<Feature> features;
        private readonly Priority2 priority;
        public ElementGroup(Priority2 priority, string requestFile, IEnumerable<Feature> features)
        {
            this.priority = priority;
            this.requestFile = requestFile;
            this.features = features;
        }
        public Priority2 Priority
        {
            get
            {
                return priority;
            }
        }
        public IEnumerable<Feature> Features
        {
            get
            {
                return features;
            }
        }
        public string RequestFile
        {
            get
            {
                return requestFile;
            }
        }
        internal string BuildReport(bool detailed)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (detailed)
            {
                builder.AppendLine("\r\nResults of Checks by Category");
                // The priority is written twice, first as its integer value and then as its
                // ToString text.
                builder.AppendLine("" + (int)
                Priority + " - " +
                Priority.ToString() +
                "\r\n"
                );
                // A null or empty request file is shown as "No File Request" only in the detailed
                // form, and the short form prints the value as it is.
                builder.AppendLine("Request Files Aggregated for this category: " + (string.IsNullOrEmpty(
                    RequestFile) ? "No File Request" : RequestFile));
                foreach (Feature feature in
                Features)
                {
                    builder.AppendLine("\t" + Feature.FormatFeatureId(feature));
                }
            }
            else
            {
                // First() throws InvalidOperationException when Features is empty, so the short
                // report needs at least one feature.
                builder.AppendLine("\r\nResult: " + Feature.FormatFeatureId(
                Features.First()) + "\r\n" +
                "" + (int)
                Priority + " - " +
                Priority.ToString() +
                "\r\n" +
                "Request File: " + RequestFile
                );
            }
            return builder.ToString();
        }
    }
}
