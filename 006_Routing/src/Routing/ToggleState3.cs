/*
 * Two toggle states, 0 and 1, with Option0 the default.
 */
namespace Routing
{
	internal enum ToggleState3
	{
		Option0 = 0,
		Option1 = 1
	}
}
