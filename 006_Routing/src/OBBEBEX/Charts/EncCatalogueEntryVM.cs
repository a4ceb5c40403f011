/*
 * Wraps one catalogue entry for display, turning its name, unit, title, scale and optional expiry
 * into bindable strings. It also builds a multi-line tooltip from those same values. Expiry can be
 * changed after construction, while IsExpiring is fixed.
 */
namespace OBBEBEX.Charts;

using System;
using Routing;

internal class EncCatalogueEntryVM
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="catEntry"></param>
    /// <param name="expiry"></param>
    /// <param name="isExpiring"></param>
    public EncCatalogueEntryVM(IDataSeries catEntry, DateTimeOffset? expiry, bool isExpiring)
    {
        _cell = catEntry;
        Expiry = expiry;
        IsExpiring = isExpiring;
    }

    IDataSeries _cell;

    public string CellName                  => _cell.Name!;
    public string UnitName                  => _cell.Unit!;
    public string Description               => _cell.Title!;
    /// <summary>
    /// Scale is nullable, so a null or non-positive value fails the comparison and gives an empty
    /// string. For example, a Scale of 50000 gives "1:50000".
    /// </summary>
    public string ScaleString               => _cell.Scale > 0 ? $@"1:{_cell.Scale}" : string.Empty;
    public long Scale                       => _cell.Scale > 0 ? _cell.Scale.Value : 0;
    /// <summary>
    /// The month abbreviation follows the current culture.
    /// </summary>
    public string ExpiryString              => Expiry.HasValue ? Expiry.Value.ToString("dd-MMM-yyyy") : string.Empty;
    public bool IsExpiring                  { get; }

    public DateTimeOffset? Expiry { get; set; }

    public string ToolTip
    {
        get
        {
            var sb = new System.Text.StringBuilder();
            // The third character of CellName is tested as a digit, so CellName needs at least
            // three characters or Substring throws. For "GB512345", val is 5 and a label line is
            // added first.
            if (int.TryParse(CellName.Substring(2, 1), out int val))
                sb.AppendLine(ChartLicenceOption.CellNumberLabel(val) + " - TAA");

            sb.AppendLine($"{CellName} - {Description}");
            sb.AppendLine($"Cell Location: {UnitName}");
            if (Expiry.HasValue)
                sb.AppendLine($"Cell Expiry: {ExpiryString}");

            return sb.ToString();
        }
    }
}
