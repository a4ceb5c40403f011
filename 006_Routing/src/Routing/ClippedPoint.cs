namespace Routing
{
    /// <summary>
    /// A map point together with its projected position.
    /// </summary>
    internal class ClippedPoint
    {
        private readonly Vector2 position;

        internal ClippedPoint(Coordinate3 coordinate, IWeatherSource source)
        {
            Envelope = coordinate;
            Cell = new GeoPoint(coordinate);
            // bInExtent holds the result of TryProject; Position is only filled as that call
            // leaves it when the result is false.
            bInExtent = source.TryProject(out position, Cell);
        }

        public GeoPoint Cell { get; private set; }

        public Coordinate3 Envelope { get; private set; }

        public bool bInExtent { get; private set; }

        public Vector2 Position
        {
            get { return position; }
        }
    }
}
