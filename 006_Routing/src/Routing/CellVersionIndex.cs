/*
 * Indexes version entries per cell and turns each cell's entries into a VersionSet made of the
 * latest base plus the updates above it. AddVersion files entries under the upper-cased cell name
 * in a sorted set. GetPackage walks that set from newest down to the first base entry. Enumeration
 * builds one CellHolding per cell through GetPackage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
  internal class CellVersionIndex : IPackageSource, IEnumerable<CellHolding> {
    /// <summary>
    /// Keys are upper-cased cell names; the sorted set drops a new entry equal to one already held,
    /// meaning the same version and the same base flag.
    /// </summary>
    private readonly Dictionary<string, SortedSet<VersionEntry>> cells = new Dictionary<string, SortedSet<VersionEntry>>();

    public CellVersionIndex() { }

    public void AddVersion(IRateRecord record) {
      AddVersion(record.Cell.Name, record.VersionNumber, record.IsBase);
    }

    public void AddVersion(string cellName, MajorMinorVersion version, bool isBase) {
      // Upper-casing here and again in GetPackage makes names match regardless of case.
      cellName = cellName.ToUpperInvariant();
      SortedSet<VersionEntry> entries;
      if (!cells.TryGetValue(cellName, out entries)) {
        entries = new SortedSet<VersionEntry>();
        cells[cellName] = entries;
      }

      entries.Add(new VersionEntry(version, isBase));
    }

    public void AddVersion(string cellName, int major, int minor, bool isBase) {
      AddVersion(cellName, new MajorMinorVersion(major, minor), isBase);
    }

    public VersionSet GetPackage(string cellName) {
      SortedSet<VersionEntry> entries;
      if (!cells.TryGetValue(cellName.ToUpperInvariant(), out entries))
        return VersionSet.Empty;

      MajorMinorVersion baseVersion = default(MajorMinorVersion);
      List<MajorMinorVersion> updates = new List<MajorMinorVersion>();

      // Walks newest first: entries 1.0 base, 2.0 base, 2.1 and 2.2 give base 2.0 with updates 2.2
      // then 2.1; with no base entry every version becomes an update and the base stays default.
      using (var enumerator = entries.Reverse().GetEnumerator()) {
        while (enumerator.MoveNext()) {
          var entry = enumerator.Current;
          if (entry.IsBase) {
            baseVersion = entry.VersionNumber;
            break;
          }

          updates.Add (entry.VersionNumber);
        }
      }

      return new VersionSet(baseVersion, updates);
    }

    public IEnumerator<CellHolding> GetEnumerator() {
      foreach (var cellName in cells.Keys) {
        yield return new CellHolding() {
          CellName = cellName,
          HoldingInfo = GetPackage(cellName)
        };
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    internal class VersionEntry : System.IComparable<VersionEntry> {
      private MajorMinorVersion versionNumber;
      private bool isBase;

      internal VersionEntry(MajorMinorVersion version, bool baseEdition) {
        VersionNumber = version;
        IsBase = baseEdition;
      }

      public MajorMinorVersion VersionNumber {
        get { return versionNumber; }
        private set { versionNumber = value; }
      }

      public bool IsBase {
        get { return isBase; }
        private set { isBase = value; }
      }

      public int CompareTo(VersionEntry other) {
        MajorMinorVersion version = VersionNumber;
        var result = version.CompareTo(other.VersionNumber);
        // Ties on version sort the non-base entry before the base one, so GetPackage meets the
        // base first going downward and leaves out a same-numbered update.
        if (result == 0) {
          bool baseEdition = IsBase;
          result = baseEdition.CompareTo(other.IsBase);
        }

        return result;
      }
    }
  }
}
