/*
 * Holds one route point: its position, ETA state, turn radius, flags, leg, name, comment and a map
 * of extra attributes. The plain properties store their values directly. SetProperty sends one
 * attribute name, matched case-insensitively, to Comment and every other name to the map, and the
 * extra-value getters read a single key from that map. Clone builds a new instance from the
 * current values.
 */
using System;
namespace Routing {
  public class Waypoint4 {
    private int _id = 0;
    private Double _lat = 0;
    private Double _lon = 0;
    private DateTime? _eta = null;
    private Boolean _etaFixed = false;
    private Boolean _etaErrored = false;
    private Length2 _turnRadius;
    private Boolean _isSignificant;
    private Boolean _insertedByRouteOptimization = false;
    private Leg3 _leg = null;
    private String _name = string.Empty;
    private String _comment = string.Empty;
    /// <summary>
    /// Created with each instance, so SetProperty and the getters below have a map to work on.
    /// </summary>
    private AttributeMap _properties = new AttributeMap();
    public int Id {
      get {
        return _id;
      }

      set {
        _id = value;
      }
    }

    public String Name {
      get {
        return _name;
      }

      set {
        _name = value;
      }
    }

    public String Comment {
      get {
        return _comment;
      }

      set {
        _comment = value;
      }
    }

    public Double Lat {
      get {
        return _lat;
      }

      set {
        _lat = value;
      }
    }

    public Double Lon {
      get {
        return _lon;
      }

      set {
        _lon = value;
      }
    }

    public DateTime? Eta {
      get {
        return _eta;
      }

      set {
        _eta = value;
      }
    }

    public Boolean EtaFixed {
      get {
        return _etaFixed;
      }

      set {
        _etaFixed = value;
      }
    }

    public Boolean EtaErrored {
      get {
        return _etaErrored;
      }

      set {
        _etaErrored = value;
      }
    }

    public Length2 TurnRadius {
      get {
        return _turnRadius;
      }

      set {
        _turnRadius = value;
      }
    }

    public Boolean IsSignificant {
      get {
        return _isSignificant;
      }

      set {
        _isSignificant = value;
      }
    }

    public Boolean InsertedByRouteOptimization {
      get {
        return _insertedByRouteOptimization;
      }

      set {
        _insertedByRouteOptimization = value;
      }
    }

    public Leg3 Leg {
      get {
        return _leg;
      }

      set {
        _leg = value;
      }
    }

    public AttributeMap Properties
    {
      get
      {
        return _properties;
      }

      set
      {
        _properties = value;
      }
    }

    /// <summary>
    /// That one name changes Comment and never adds a map entry. Name must not be null, because
    /// Equals is called on it.
    /// </summary>
    public void SetProperty(String name, String value) {
      if (name.Equals(ResourceStrings.GetString(36987), System.StringComparison.InvariantCultureIgnoreCase)) {
        Comment = value;
      } else {
        Properties.SetValue(name, value);
      }
    }

    public Boolean HasExtraValue {
      get {
        // True only when the key exists and its string is non-empty; a missing key gives false
        // without reading it.
        if (Properties.HasAttribute(ResourceStrings.GetString(70324))) {
          return !string.IsNullOrEmpty(Properties.GetString(ResourceStrings.GetString(70324)));
        } else {
          return false;
        }
      }
    }

    public Boolean ExtraValueEnabled {
      get {
        // Reads the same key as HasExtraValue but as a bool, so both the text and the enabled
        // state come from one entry.
        return Properties.GetBool(ResourceStrings.GetString(70324));
      }
    }

    public Waypoint4 Clone() {
      // Id is not set, so a clone keeps the default 0. Leg and Properties are copied through their
      // own Clone methods, while the other values are assigned as they are.
      return new Waypoint4 {
        Name = Name,
        Comment = Comment,
        Lat = Lat,
        Lon = Lon,
        Eta = Eta,
        EtaFixed = EtaFixed,
        EtaErrored = EtaErrored,
        TurnRadius = TurnRadius,
        IsSignificant = IsSignificant,
        InsertedByRouteOptimization = InsertedByRouteOptimization,

        Leg = Leg.Clone(),
        Properties = Properties.Clone()
      };
    }
  }
}
