/*
 * Same shape as ClipResult, but the caller supplies the window, and TryProject on the leg receives
 * the coordinate rather than the window; bInExtent keeps its success flag and ExtentCenter the
 * projected point.
 */
namespace Routing
{
  internal class ClipResultFromSource
  {
    private GeoCoordinate context;
    private ScaledPoint window;
    private bool inExtent;
    private readonly FloatPoint extentCenter;
    public ScaledPoint Window
    {
      private set
      {
        this.window = value;
      }
      get
      {
        return this.window;
      }
    }
    public GeoCoordinate Context
    {
      private set
      {
        this.context = value;
      }
      get
      {
        return this.context;
      }
    }
    public bool bInExtent
    {
      private set
      {
        this.inExtent = value;
      }
      get
      {
        return this.inExtent;
      }
    }
    /// <summary>
    /// Point is only another name for ExtentCenter; both return the value TryProject wrote through
    /// out in the constructor.
    /// </summary>
    public FloatPoint Point => ExtentCenter;

    public FloatPoint ExtentCenter
    {
      get
      {
        return this.extentCenter;
      }
    }
    internal ClipResultFromSource(GeoCoordinate context, ScaledPoint window, IVoyageLeg leg)
    {
      this.Context = context;
      // The window is stored as given and plays no part in the projection.
      this.Window = window;
      // Context is passed by ref as the parameter copy, so the Context property keeps the caller's
      // original value whatever TryProject writes back.
      this.bInExtent = ((ILegacyReader)leg).TryProject(out this.extentCenter, ref context);
    }
  }
}
