namespace Routing
{
    /// <summary>
    /// Follows the Try pattern: each Try method returns false on failure and writes its result to
    /// the out parameter. Project has no failure return.
    /// </summary>
    interface IRouteSearch<T> : IWeatherSource
    {
        bool TryProject(out Vector2 result, T item);
        bool TryUnproject(out T result, Vector2 point);
        Vector2 Project(T item);
        bool TryClipRecords(out Polyline result, IRecordReader2<T> reader);
        bool TryClipRoute(out RingSet result, IRouteFinder<T> finder);
    }
}
