/*
 * Keeps rows pairing a lever setting with an RPM and a PDR in ascending lever order and converts
 * between them by piecewise linear interpolation. AddEntry builds the list, while the two lookups,
 * GetMaxLever and GetRpmRange throw PropulsionModuleException when it is null or empty;
 * CompareEntries tests two tables for an exact row-by-row match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVETRO.Propulsion;

namespace Routing {
  internal class PropulsionTable {
    private List<PropulsionTable.Entry> entries;
    public PropulsionTable() {
    }
    public List<PropulsionTable.Entry> Entries {
      get {
        return entries;
      }
      set {
        entries = value;
      }
    }

    public void AddEntry(double lever, double rpm, double pdr) {
      if (Entries == null) {
        Entries = new List<PropulsionTable.Entry>();
      }
      Entries.Add(new PropulsionTable.Entry(){LeverControl = lever, RPM = rpm, PDR = pdr});
      // Sorting after each insert keeps the lever order that the scan in GetByLever and the
      // last-row read in GetMaxLever rely on.
      Entries.Sort(new PropulsionTable.LeverComparer());
      if (Entries.Count > 1) {
        // After sorting this compares the two highest-lever rows, not necessarily the new one; if
        // their RPM are equal the last is raised by 0.01 percent, e.g. 600 becomes 600.06.
        if (Math.Abs(Entries[Entries.Count - 2].RPM - Entries.Last().RPM) < double.Epsilon) {
          Entries.Last().RPM = Entries[Entries.Count - 2].RPM * 1.0001;
        }
      }
    }

    /// <summary>
    /// Levers at or below the first row clamp to it; otherwise the scan stops at the first row
    /// whose lever reaches the input, or at the last row, and interpolates from the row before, so
    /// levers past the last row extrapolate. Example: rows (0, 0 rpm), (50, 400), (100, 800) and
    /// lever 75 stop at index 2, giving 400 + 25/50 × 400 = 600 rpm.
    /// </summary>
    internal void GetByLever(double lever, out double rpm, out double pdr) {
      if (Entries == null || Entries.Count == 0) {
        throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(385373));
      }
      if (Entries.Count == 1) {
        rpm = Entries[0].RPM;
        pdr = Entries[0].PDR;
        return;
      }
      if (lever <= Entries[0].LeverControl) {
        rpm = Entries[0].RPM;
        pdr = Entries[0].PDR;
        return;
      }
      int index = 0;
      while (Entries[index].LeverControl < lever && index < Entries.Count - 1) {
        index++;
      }
      rpm = Interpolation.Interpolate(Entries[index - 1].LeverControl, Entries[index].LeverControl, lever, Entries[index - 1].RPM, Entries[index].RPM);
      pdr = Interpolation.Interpolate(Entries[index - 1].LeverControl, Entries[index].LeverControl, lever, Entries[index - 1].PDR, Entries[index].PDR);
    }

    /// <summary>
    /// Mirrors GetByLever keyed on RPM, but the rows are walked in lever order, so it expects RPM
    /// to rise with lever; RPM at or below the first row returns that row's lever and PDR.
    /// </summary>
    internal void GetByRpm(double rpm, out double lever, out double pdr) {
      if (Entries == null || Entries.Count == 0) {
        throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(385571));
      }
      if (Entries.Count == 1) {
        lever = Entries[0].LeverControl;
        pdr = Entries[0].PDR;
        return;
      }
      if (rpm <= Entries[0].RPM) {
        lever = Entries[0].LeverControl;
        pdr = Entries[0].PDR;
        return;
      }
      int index = 0;
      while (Entries[index].RPM < rpm && index < Entries.Count - 1) {
        index++;
      }
      lever = Interpolation.Interpolate(Entries[index - 1].RPM, Entries[index].RPM, rpm, Entries[index - 1].LeverControl, Entries[index].LeverControl);
      pdr = Interpolation.Interpolate(Entries[index - 1].RPM, Entries[index].RPM, rpm, Entries[index - 1].PDR, Entries[index].PDR);
    }

    /// <summary>
    /// This is the largest lever only while rows keep the order AddEntry gives them; a list
    /// assigned through Entries is not sorted.
    /// </summary>
    internal double GetMaxLever() {
      if (Entries == null || Entries.Count == 0) {
        throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(385771));
      }
      return Entries.Last().LeverControl;
    }

    /// <summary>
    /// Scans every row because rows are sorted by lever, not by RPM; whatever minRpm held on entry
    /// is overwritten.
    /// </summary>
    internal void GetRpmRange(ref double minRpm, out double maxRpm) {
      if (Entries == null || Entries.Count == 0) {
        throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(385977));
      }
      minRpm = Entries[0].RPM;
      maxRpm = Entries[0].RPM;
      int index = 1;
      while (index < Entries.Count) {
        if (Entries[index].RPM < minRpm) {
          minRpm = Entries[index].RPM;
        }
        if (Entries[index].RPM > maxRpm) {
          maxRpm = Entries[index].RPM;
        }
        index++;
      }
    }

    /// <summary>
    /// Returns 0 for the same row count and exactly equal lever, PDR and RPM at each position, else
    /// 1, never a negative value. A null other yields 1; a null Entries list on either side throws
    /// NullReferenceException.
    /// </summary>
    internal int CompareEntries(PropulsionTable other) {
      int count = Entries.Count;
      int? otherCount = other?.Entries.Count;
      if (!(count == otherCount.GetValueOrDefault() & otherCount.HasValue)) {
        return 1;
      }
      int index = 0;
      while (index < Entries.Count) {
        if (Entries[index].LeverControl != other.Entries[index].LeverControl) {
          return 1;
        }
        if (Entries[index].PDR != other.Entries[index].PDR) {
          return 1;
        }
        if (Entries[index].RPM != other.Entries[index].RPM) {
          return 1;
        }
        index++;
      }
      return 0;
    }
    /// <summary>
    /// Orders ascending by lever; List.Sort is not stable, so rows with equal levers have no
    /// defined order.
    /// </summary>
    private class LeverComparer : IComparer<PropulsionTable.Entry> {
      public LeverComparer() {
      }

      public int Compare(PropulsionTable.Entry x, PropulsionTable.Entry y) {
        double lever = x.LeverControl;
        return lever.CompareTo(y.LeverControl);
      }
    }
    public class Entry {
      private double leverControl;
      private double rpm;
      private double pdr;
      public Entry() {
      }
      public double LeverControl {
        get {
          return leverControl;
        }
        set {
          leverControl = value;
        }
      }

      public double RPM {
        get {
          return rpm;
        }
        set {
          rpm = value;
        }
      }

      public double PDR {
        get {
          return pdr;
        }
        set {
          pdr = value;
        }
      }
    }
  }
}
