/*
 * Two pass flags, 1 and 2; zero has no name.
 */
namespace Routing
{
	internal enum PassFlag
	{
		Option1 = 1,
		Option2 = 2
	}
}
