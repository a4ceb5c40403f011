/*
 * Clamps an operating point's power between a minimum and a maximum and moves its RPM out of
 * avoidable ranges, with the profile's ColorScheme choosing how the RPM is moved. RestrictPower
 * and RestrictRpm each build a fresh OperatingPoint2 and leave the caller's point unchanged, and
 * ApplyRestrictions merges their two results. Ranges are checked on entry by AddAvoidableRange,
 * and CopyFrom and Clone duplicate every range, so a copy holds its own list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Routing
{
  internal class PowerRestrictionProfile : ICloneable
  {
    private double minPower;
    private double maxPower;
    private ColorScheme restrictionScheme;
    private Tier restrictionType;
    private List<RpmRange> avoidableRpmRanges;

    public PowerRestrictionProfile()
    {
      AvoidableRpmRanges = new List<RpmRange>();
      RestrictionScheme = ColorScheme.Default;
      RestrictionType = Tier.None;
    }

    public double MinPower
    {
      get
      {
        return this.minPower;
      }
      set
      {
        this.minPower = value;
      }
    }

    public double MaxPower
    {
      get
      {
        return this.maxPower;
      }
      set
      {
        this.maxPower = value;
      }
    }

    public ColorScheme RestrictionScheme
    {
      get
      {
        return this.restrictionScheme;
      }
      set
      {
        this.restrictionScheme = value;
      }
    }

    public Tier RestrictionType
    {
      get
      {
        return this.restrictionType;
      }
      set
      {
        this.restrictionType = value;
      }
    }

    public List<RpmRange> AvoidableRpmRanges
    {
      get
      {
        return this.avoidableRpmRanges;
      }
      set
      {
        this.avoidableRpmRanges = value;
      }
    }

    /// <summary>
    /// RPM and power are each checked against the caller's point and merged into one result. RPM
    /// and power that are not moved keep the caller's values, and a power restriction sets the
    /// restriction type.
    /// </summary>
    public OperatingPoint2 ApplyRestrictions(
      OperatingPoint2 operatingPoint)
    {
      // Both checks run on the original point, so neither sees the other's change.
      OperatingPoint2 rpmResult = this.RestrictRpm(operatingPoint);
      OperatingPoint2 powerResult = this.RestrictPower(operatingPoint);
      // An unrestricted result leaves Rpm and Power at 0, so the caller's values are copied back
      // wherever no restriction applied.
      powerResult.Rpm = rpmResult.IsRestricted ? rpmResult.Rpm : operatingPoint.Rpm;
      // A clamped power keeps its Tier3 or Tier4 even when RPM also moved. For example, power 60
      // against MaxPower 50, with RPM 1500 inside a 1000 to 2000 range under Contrast, gives power
      // 50, RPM 2000 and Tier4.
      if (!powerResult.IsRestricted)
      {
        powerResult.Power = operatingPoint.Power;
        powerResult.RestrictionType = rpmResult.RestrictionType;
        powerResult.IsRestricted = rpmResult.IsRestricted;
      }
      return powerResult;
    }

    public OperatingPoint2 RestrictPower(
      OperatingPoint2 operatingPoint)
    {
      // Tier1 with IsRestricted false marks an unchanged result.
      OperatingPoint2 result = new OperatingPoint2()
      {
        IsRestricted = false,
        RestrictionType = Tier.Tier1
      };
      // The Dark scheme skips the power check. The bounds are exclusive, so a power equal to
      // MinPower or MaxPower passes unchanged.
      if (this.RestrictionScheme != ColorScheme.Dark)
      {
        if (operatingPoint.Power < this.MinPower)
        {
          result.Power = this.MinPower;
          result.RestrictionType = Tier.Tier3;
          result.IsRestricted = true;
        }
        else if (operatingPoint.Power > this.MaxPower)
        {
          result.Power = this.MaxPower;
          result.RestrictionType = Tier.Tier4;
          result.IsRestricted = true;
        }
      }
      return result;
    }

    public OperatingPoint2 RestrictRpm(
      OperatingPoint2 operatingPoint)
    {
      OperatingPoint2 result = new OperatingPoint2()
      {
        IsRestricted = false,
        RestrictionType = Tier.Tier1
      };
      // The Light scheme skips the RPM check.
      if (this.RestrictionScheme != ColorScheme.Light)
      {
        if (this.AvoidableRpmRanges.Count > 0)
        {
          // A range matches only when the RPM lies strictly between its bounds. When several
          // ranges match, each one overwrites the result, so the last match in list order wins.
          // Schemes other than Contrast, Custom and Monochrome match but change nothing.
          foreach (RpmRange range in this.AvoidableRpmRanges.Where<RpmRange>(r => operatingPoint.Rpm > r.MinRPM && operatingPoint.Rpm < r.MaxRPM))
          {
            ColorScheme restrictionScheme = this.RestrictionScheme;
            // Custom always moves up to MaxRPM as Tier5, and Monochrome always moves down to
            // MinRPM as Tier6.
            if (restrictionScheme != ColorScheme.Contrast)
            {
              if (restrictionScheme != ColorScheme.Custom)
              {
                if (restrictionScheme == ColorScheme.Monochrome)
                {
                  result.Rpm = range.MinRPM;
                  result.RestrictionType = Tier.Tier6;
                  result.IsRestricted = true;
                }
              }
              else
              {
                result.Rpm = range.MaxRPM;
                result.RestrictionType = Tier.Tier5;
                result.IsRestricted = true;
              }
            }
            else
            {
              // Contrast moves to the nearer bound, and a tie goes to MinRPM. For example, RPM
              // 1700 in a 1000 to 2000 range is 300 from max and 700 from min, which gives 2000
              // with Tier5.
              double distanceToMax = range.MaxRPM - operatingPoint.Rpm;
              double distanceToMin = operatingPoint.Rpm - range.MinRPM;
              if (distanceToMax < distanceToMin)
              {
                result.Rpm = range.MaxRPM;
                result.RestrictionType = Tier.Tier5;
                result.IsRestricted = true;
              }
              else
              {
                result.Rpm = range.MinRPM;
                result.RestrictionType = Tier.Tier6;
                result.IsRestricted = true;
              }
            }
          }
        }
      }
      return result;
    }

    public void ClearAvoidableRanges()
    {
      this.AvoidableRpmRanges.Clear();
    }

    public bool AddAvoidableRange(RpmRange range)
    {
      // Returns true when the range is rejected and false when it is added. Negative bounds, or a
      // MinRPM not below MaxRPM, are refused, while duplicates and overlaps are accepted.
      bool rejected = false;
      if (range.MinRPM < 0.0 || range.MaxRPM < 0.0 || range.MinRPM >= range.MaxRPM)
        rejected = true;
      else
        this.AvoidableRpmRanges.Add(range);
      return rejected;
    }

    public override string ToString()
    {
      double power = this.MinPower;
      // Numbers use the invariant culture so the text does not vary with locale, and the parts are
      // joined by resource text 17223.
      string minText = power.ToString((IFormatProvider)CultureInfo.InvariantCulture);
      string separator = ResourceStrings.GetString(17223);
      power = this.MaxPower;
      string maxText = power.ToString((IFormatProvider)CultureInfo.InvariantCulture);
      string rangeText = minText + separator + maxText;
      string schemeText = rangeText + ResourceStrings.GetString(17223) + this.RestrictionScheme.ToString();
      string description = schemeText + ResourceStrings.GetString(17223) + this.RestrictionType.ToString();
      if (this.AvoidableRpmRanges.Count > 0)
      {
        // The ranges follow resource text 415103, each preceded by resource text 23571. A null
        // range adds only that text.
        string prefix = description + ResourceStrings.GetString(415103);
        description = this.AvoidableRpmRanges.Aggregate<RpmRange, string>(prefix, (text, range) => text + ResourceStrings.GetString(23571) + range?.ToString());
      }
      return description;
    }

    public void CopyFrom(PowerRestrictionProfile source)
    {
      this.MinPower = source.MinPower;
      this.MaxPower = source.MaxPower;
      this.RestrictionScheme = source.RestrictionScheme;
      this.RestrictionType = source.RestrictionType;
      // Because the list is new and each range is cloned, later changes to the source's ranges, or
      // to a list taken earlier from this profile, do not reach this profile.
      this.AvoidableRpmRanges = new List<RpmRange>();
      foreach (RpmRange range in source.AvoidableRpmRanges)
        this.AvoidableRpmRanges.Add(range.Clone() as RpmRange);
    }

    public object Clone()
    {
      PowerRestrictionProfile copy = new PowerRestrictionProfile();
      copy.CopyFrom(this);
      return (object)copy;
    }
  }
}
