/*
 * Builds lists of route descriptors from JSON held in embedded resources. Each public method pairs
 * a resource name from StringTable with a kind read from BinaryData and calls LoadEntries.
 * LoadEntries collects each item's properties into a string dictionary and skips items that
 * IsExcluded rejects. It then turns every innermost array of coordinate pairs into one descriptor,
 * named through GetSourceName. A kind equal to the number at BinaryData offset 36 yields
 * ExtendedRouteDescriptor.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
namespace Routing
{
    [ComVisible(false)]
    internal partial class ResourceLoader2
    {
        public IEnumerable<RouteDescriptor> LoadPlainEntries()
        {
            return LoadEntries(StringTable.ReadString(1), (SourceKind)BinaryData.ReadInt32(0));
        }
        public IEnumerable<RouteDescriptor> LoadAlternateEntries()
        {
            return LoadEntries(StringTable.ReadString(112), (SourceKind)BinaryData.ReadInt32(4));
        }
        public IEnumerable<RouteDescriptor> LoadFlaggedEntries()
        {
            return LoadEntries(StringTable.ReadString(223), (SourceKind)BinaryData.ReadInt32(8));
        }
        public IEnumerable<RouteDescriptor> LoadDetailedEntries()
        {
            // Same resource name as LoadPlainEntries; only the kind read from offset 12 differs.
            return LoadEntries(StringTable.ReadString(1), (SourceKind)BinaryData.ReadInt32(12));
        }
        private IEnumerable<RouteDescriptor> LoadEntries(string resourceName, SourceKind kind)
        {
            // A missing resource gives a null stream, and the StreamReader constructor then throws
            // ArgumentNullException.
            using (var stream = typeof(ResourceLoader2).GetTypeInfo().Assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                var json = reader.ReadToEnd();
                var result = new List<RouteDescriptor>();

                foreach (var item in JObject.Parse(json)[StringTable.ReadString(328)])
                {
                    var aliases = new Dictionary<string, string>();
                    foreach (JProperty property in item[StringTable.ReadString(345)])
                    {
                        aliases.Add(property.Name, property.Value.ToString());
                    }
                    if (IsExcluded(aliases, kind))
                    {
                        continue;
                    }

                    // The JSON holds three levels under this path: lines, then point arrays, then
                    // [x, y] value arrays. Each point array produces one descriptor.
                    var points = item[StringTable.ReadString(366)][StringTable.ReadString(383)];

                    foreach (var line in points)
                    {
                        foreach (var point in line)
                        {
                            var coordinates = new GeoCoordinate[point.Count()];
                            // The loop's start and step come from BinaryData; any index the loop
                            // skips keeps its default value in coordinates.
                            for (int index = BinaryData.ReadInt32(16); index < point.Count(); index += BinaryData.ReadInt32(32))
                            {
                                var values = (JArray)point[index];
                                // The two element positions inside each value array and the Phase2
                                // value are read from BinaryData offsets 20, 24 and 28.
                                coordinates[index] =
                                    GeoCoordinate.Create2((double)values[BinaryData.ReadInt32(20)], (double)values[BinaryData.ReadInt32(24)], (Phase2)BinaryData.ReadInt32(28));
                            }
                            var sourceName = GetSourceName(aliases, kind);

                            if ((int)kind == BinaryData.ReadInt32(36))
                            {
                                // The indexer throws KeyNotFoundException when an item lacks
                                // either required property.
                                result.Add(new ExtendedRouteDescriptor(coordinates, aliases[StringTable.ReadString(406)],
                                    sourceName, aliases[StringTable.ReadString(415)]));
                            }
                            else
                            {
                                result.Add(new RouteDescriptor(coordinates, aliases[StringTable.ReadString(406)], sourceName));
                            }
                        }
                    }
                }
                return result;
            }
        }
        private string GetSourceName(Dictionary<string, string> aliases, SourceKind kind)
        {
            // The kind is shifted by the number at offset 72, so cases 0, 1 and 2 are relative to
            // that base. Any other result falls to default.
            switch ((int) kind - BinaryData.ReadInt32(72))
            {
                case 2:
                    var fileName = StringTable.ReadString(617);

                    // bool.Parse accepts only "true" or "false" in any letter case and throws
                    // otherwise. Each true flag appends its suffix, in this fixed order.
                    if (bool.Parse(aliases[StringTable.ReadString(650)])) { fileName += StringTable.ReadString(677); }
                    if (bool.Parse(aliases[StringTable.ReadString(688)])) { fileName += StringTable.ReadString(739); }
                    if (bool.Parse(aliases[StringTable.ReadString(762)])) { fileName += StringTable.ReadString(797); }
                    if (bool.Parse(aliases[StringTable.ReadString(814)])) { fileName += StringTable.ReadString(849); }

                    // The array length and the two indices come from BinaryData. Any slot left
                    // unfilled holds '\0', which TrimEnd also strips.
                    var trimChars = new char[BinaryData.ReadInt32(76)];
                    trimChars[BinaryData.ReadInt32(80)] = (char)BinaryData.ReadInt32(84);
                    trimChars[BinaryData.ReadInt32(88)] = (char)BinaryData.ReadInt32(92);
                    return fileName.TrimEnd(trimChars);

                case 1:
                    return aliases[StringTable.ReadString(868)];
                case 0:
                    return aliases[StringTable.ReadString(883)];
                default:
                    return string.Empty;
            }
        }
        private enum SourceKind : int
        {
            Plain = 0,
            Alternate = 1,
            Flagged = 2,
            Unspecified = 3
        }
    }
}
