/*
 * Declares a finder that takes three GeoBox areas and returns a paged sequence.
 */
namespace Routing
{
    interface IRouteFinder<T>
    {
        IPagedSequence<T> FindRoute(GeoBox visibleArea, GeoBox outerSearchArea, GeoBox innerSearchArea);
    }
}
