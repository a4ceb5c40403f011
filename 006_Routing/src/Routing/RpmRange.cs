using System;
using System.Globalization;
using System.Text;

namespace Routing
{
  internal class RpmRange : ICloneable
  {
    private double minRpm;
    private double maxRpm;

    /// <summary>
    /// The defaults describe a 0 to 9999.9 band, which AddAvoidableRange accepts as valid.
    /// </summary>
    public RpmRange()
    {
      MinRPM = 0.0;
      MaxRPM = 9999.9;
    }

    public double MinRPM
    {
      get
      {
        return this.minRpm;
      }
      set
      {
        this.minRpm = value;
      }
    }

    public double MaxRPM
    {
      get
      {
        return this.maxRpm;
      }
      set
      {
        this.maxRpm = value;
      }
    }

    public override string ToString()
    {
      double minRpm = this.MinRPM;
      string str1 = minRpm.ToString((IFormatProvider)CultureInfo.InvariantCulture);
      string str2 = ResourceStrings.GetString(5823);
      minRpm = this.MaxRPM;
      string str3 = minRpm.ToString((IFormatProvider)CultureInfo.InvariantCulture);
      return str1 + str2 + str3;
    }

    /// <summary>
    /// Copies both bounds without checking them, so an inverted range is copied as it stands.
    /// </summary>
    public void CopyFrom(RpmRange source)
    {
      this.MinRPM = source.MinRPM;
      this.MaxRPM = source.MaxRPM;
    }

    public object Clone()
    {
      RpmRange copy = new RpmRange();
      copy.CopyFrom(this);
      return (object)copy;
    }
  }
}
