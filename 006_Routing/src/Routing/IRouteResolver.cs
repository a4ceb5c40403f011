namespace Routing
{
	internal interface IRouteResolver
	{
		/// <summary>
		/// Looks up a weather grid series by its parameter key.
		/// </summary>
		GridSeries GetSeries(string key);
	}
}
