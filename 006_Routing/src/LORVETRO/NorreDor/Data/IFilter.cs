using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	/// <summary>
	/// Base interface for implementing filters.
	/// </summary>
	[ComVisible(false)]
	public interface IFilter<in T>
	{
		/// <summary>
		/// Checks whether a given item fulfill requirements from the filter.
		/// </summary>
		/// <param name="item">Item to be checked.</param>
		/// <returns>true if <paramref name="item"/> fulfills requirements from the filter, false otherwise.</returns>
		bool Fulfill (T item);
	}
}
