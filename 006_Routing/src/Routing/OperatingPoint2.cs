/*
 * Holds one operating point as power, RPM and speed, along with whether a restriction changed it
 * and which tier applied; PowerRestrictionProfile builds these as the results of its checks.
 */
namespace Routing
{
  internal class OperatingPoint2
  {
    private double power;
    private double rpm;
    private double speed;
    private bool isRestricted;
    private Tier restrictionType;

    /// <summary>
    /// Starts at Tier.None, while the numbers start at 0 and IsRestricted at false.
    /// </summary>
    public OperatingPoint2()
    {
      RestrictionType = Tier.None;
    }

    public double Power
    {
      get
      {
        return this.power;
      }
      set
      {
        this.power = value;
      }
    }

    public double Rpm
    {
      get
      {
        return this.rpm;
      }
      set
      {
        this.rpm = value;
      }
    }

    public double Speed
    {
      get
      {
        return this.speed;
      }
      set
      {
        this.speed = value;
      }
    }

    public bool IsRestricted
    {
      get
      {
        return this.isRestricted;
      }
      set
      {
        this.isRestricted = value;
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
  }
}
