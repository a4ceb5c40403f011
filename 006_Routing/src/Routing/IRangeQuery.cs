/*
 * Returns an ordered sequence of T for one visible and two search rectangles.
 */
namespace Routing
{
    internal interface IRangeQuery<T>

    {
        IOrderedSequence<T> Query(LatLngRect visibleArea, LatLngRect outerSearchArea, LatLngRect innerSearchArea);
    }
}
