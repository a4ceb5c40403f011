namespace Routing
{
	internal interface ILogSink
	{
		/// <summary>
		/// Sets the named property of the waypoint or route to the given value.
		/// </summary>
		void SetProperty(string key, string value);

		int Id
		{
			get;
		}
	}
}
