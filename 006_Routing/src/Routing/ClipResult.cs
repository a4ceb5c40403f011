/*
 * Pairs a geographic coordinate with a window built from it, then asks the voyage leg, read as an
 * ILegacyReader, to project the coordinate; the object keeps the projected point and the success
 * flag TryProject returns.
 */
namespace Routing
{
  internal class ClipResult
  {
    private GeoCoordinate context;
    private HexCoordinate window;
    private bool inExtent;
    private readonly FloatPoint extentCenter;
    public HexCoordinate Window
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
    public FloatPoint Point => ExtentCenter;

    public FloatPoint ExtentCenter
    {
      get
      {
        return this.extentCenter;
      }
    }
    internal ClipResult(GeoCoordinate context, IVoyageLeg leg)
    {
      this.Context = context;
      this.Window = new HexCoordinate(context);
      HexCoordinate window = this.Window;
      // The leg must implement ILegacyReader or this cast throws; window is a local passed by ref,
      // so a reassignment made by TryProject does not reach the Window property.
      this.bInExtent = ((ILegacyReader)leg).TryProject(out this.extentCenter, ref window);
    }
  }
}
