using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// The chart holdings as XML, for the backup the support zip carries: one element per cell
    /// with its base edition and the updates held.
    /// </summary>
    internal static class HoldingXml
    {
        public static XElement HoldingToXml(IPackageSource holding)
        {
            return new XElement("Holdings",
                holding.Select(cell => new XElement("Cell",
                    new XAttribute("name", cell.CellName ?? string.Empty),
                    new XAttribute("base", Format(cell.HoldingInfo.BaseVersion)),
                    cell.HoldingInfo.Updates.Select(update => new XElement("Update", Format(update))))));
        }

        private static string Format(MajorMinorVersion version)
        {
            return version.Major + "." + version.Minor;
        }
    }
}
