/*
 * One named route point, with coordinates and a great circle flag.
 */
namespace GaldaNia.Web.APIData.Routes
{
    public class WayPoint
    {
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public bool IsGreatCircle { get; set; }
    }
}
