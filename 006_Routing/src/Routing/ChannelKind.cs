/*
 * Four channel kinds numbered 1 to 4; zero has no name.
 */
namespace Routing
{
	internal enum ChannelKind
	{
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4
	}
}
