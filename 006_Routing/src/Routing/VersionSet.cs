/*
 * Holds a base version and its update versions, copying the updates into its own list on
 * construction; Empty is one shared instance with a default base and no updates.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing {
  public sealed class VersionSet {
    private MajorMinorVersion baseVersion;
    private List<MajorMinorVersion> updates;

    public VersionSet(MajorMinorVersion baseVer, IEnumerable<MajorMinorVersion> updateVersions) {
      baseVersion = baseVer;
      updates = new List<MajorMinorVersion>(updateVersions);
    }

    public VersionSet(MajorMinorVersion baseVer, params MajorMinorVersion[] updateVersions)
      : this(baseVer, updateVersions.OfType<MajorMinorVersion>()) {
    }

    private VersionSet() {
      updates = new List<MajorMinorVersion>();
    }

    private static VersionSet empty = new VersionSet();

    public static VersionSet Empty {
      get { return empty; }
    }

    public bool HasBaseVersion
    {
      // A zero base means none was recorded, as in Empty or in a cell that has only updates.
      get { return baseVersion.IsNonZero; }
    }

    public MajorMinorVersion BaseVersion {
      get { return baseVersion; }
    }

    public MajorMinorVersion LatestVersion {
      get {
        // Takes the highest update whenever any exist, without comparing it to the base; the base
        // is returned only when there are no updates.
        if (updates.Any())
          return updates.OrderByDescending(version => version).First();
        return baseVersion;
      }
    }

    public IEnumerable<MajorMinorVersion> Updates {
      get { return updates; }
    }

    public IEnumerable<MajorMinorVersion> AllVersions {
      get {
        // Skips a zero base so AllVersions lists only recorded versions, followed by the updates
        // in their stored order.
        if (baseVersion.IsNonZero)
          yield return baseVersion;

        foreach (var update in updates)
          yield return update;
      }
    }

    public bool Contains(MajorMinorVersion version) {
      return baseVersion == version || updates.Contains(version);
    }
  }
}
