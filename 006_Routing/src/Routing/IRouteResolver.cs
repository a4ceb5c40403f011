namespace Routing
{
	internal interface IRouteResolver
	{
		/// <summary>
		/// Looks up a route by its name and returns it as a GridSeries.
		/// </summary>
		GridSeries FindRoute(string name);
	}
}
