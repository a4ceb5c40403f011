namespace Routing
{
	internal interface ILogSink
	{
		/// <summary>
		/// Each entry is written with a category and a message.
		/// </summary>
		void WriteEntry(string category, string message);

		int EntryCount
		{
			get;
		}
	}
}
