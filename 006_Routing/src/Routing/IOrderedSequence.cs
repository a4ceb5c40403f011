/*
 * An enumerable sequence that also reports whether it IsComplete.
 */
using System.Collections.Generic;

namespace Routing
{
	internal interface IOrderedSequence<T> : IEnumerable<T>
	{
		bool IsComplete
		{
			get;
		}
	}
}
