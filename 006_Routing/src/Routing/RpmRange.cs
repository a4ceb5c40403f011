/*
 * Holds one RPM interval used as an avoidable range, with a text form and copying through Clone.
 */
using System;
using System.Globalization;
using System.Text;

namespace Routing
{
  internal class RpmRange : ICloneable
  {
    private double minRpm;
    private double maxRpm;

    public RpmRange()
    {
      // The defaults span 0 to 9999.9. The setters accept any values; only AddAvoidableRange
      // checks them.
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
      double rpm = this.MinRPM;
      string minText = rpm.ToString((IFormatProvider)CultureInfo.InvariantCulture);
      string separator = ResourceStrings.GetString(5823);
      rpm = this.MaxRPM;
      string maxText = rpm.ToString((IFormatProvider)CultureInfo.InvariantCulture);
      // Both bounds are written in the invariant culture and joined by resource text 5823.
      return minText + separator + maxText;
    }

    public void CopyFrom(RpmRange source)
    {
      this.MinRPM = source.MinRPM;
      this.MaxRPM = source.MaxRPM;
    }

    public object Clone()
    {
      // Clone goes through CopyFrom, so both bounds carry over to the new instance.
      RpmRange copy = new RpmRange();
      copy.CopyFrom(this);
      return (object)copy;
    }
  }
}
