namespace Routing
{
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// A mutable holder; every list may be null. PrimaryName and SecondaryName are plain public
  /// fields.
  /// </summary>
  internal class ReportEntry
  {
    private string message;
    private ColumnKey recordName;
    private List<string> innerMessages;
    public ColumnKey PrimaryName;
    public ColumnKey SecondaryName;
    private List<GeoPoint3> coordinates;
    private List<ShapeRecord> vectors;
    private List<Feature> features;
    private ChartPeriod updateRecordType;

    public string Message
    {
      get
      {
        return this.message;
      }

      set
      {
        this.message = value;
      }
    }

    public ColumnKey RecordName
    {
      get
      {
        return this.recordName;
      }

      set
      {
        this.recordName = value;
      }
    }

    public List<string> InnerMessages
    {
      get
      {
        return this.innerMessages;
      }

      set
      {
        this.innerMessages = value;
      }
    }

    public List<GeoPoint3> Coordinates
    {
      get
      {
        return this.coordinates;
      }

      set
      {
        this.coordinates = value;
      }
    }

    public bool HasCoordinates
    {
      get
      {
        // False for both a null list and an empty one, so callers can test this instead of
        // checking for null.
        return this.Coordinates != null ? this.Coordinates.Any() : false;
      }
    }

    public List<ShapeRecord> Vectors
    {
      get
      {
        return this.vectors;
      }

      set
      {
        this.vectors = value;
      }
    }

    public bool HasVectors
    {
      get
      {
        // Same rule as HasCoordinates: null and empty both give false.
        return this.Vectors != null ? this.Vectors.Any() : false;
      }
    }

    public List<Feature> Features
    {
      get
      {
        return this.features;
      }

      set
      {
        this.features = value;
      }
    }

    public bool HasFeatures
    {
      get
      {
        // Same rule as HasCoordinates: null and empty both give false.
        return this.Features != null ? this.Features.Any() : false;
      }
    }

    public ChartPeriod UpdateRecordType
    {
      get
      {
        return this.updateRecordType;
      }

      set
      {
        this.updateRecordType = value;
      }
    }
  }
}
