namespace Routing
{
    /// <summary>
    /// Follows the Try pattern: each Try method returns false on failure and writes its result to
    /// the out parameter. Read has no failure return.
    /// </summary>
    interface IRouteSearch<T> : IWeatherSource
    {
        bool TryReadStation(out Vector2 result, T item);
        bool TryReadReverse(out T result, Vector2 point);
        Vector2 Read(T item);
        bool TryGetSegment(out Polyline result, IRecordReader2<T> reader);
        bool TryGetOption(out RingSet result, IRouteFinder<T> finder);
    }
}
