/*
 * Mutable pair of a cell name and its VersionSet; CellVersionIndex yields one for each cell it has
 * indexed.
 */
namespace Routing {
  public class CellHolding {
    private string cellName;
    private VersionSet holdingInfo;

    public CellHolding() { }

    public string CellName {
      get { return cellName; }
      set { cellName = value; }
    }

    public VersionSet HoldingInfo {
      get { return holdingInfo; }
      set { holdingInfo = value; }
    }
  }
}
