/*
 * Extends IHasEnvelope with a read-only Key of type TKey.
 */
using System.Runtime.InteropServices;

namespace Routing
{
	[ComVisible(false)]
	internal interface IKeyedItem<TKey> : IHasEnvelope
	{
		TKey Key
		{
			get;
		}
	}
}
