/*
 * Five zone codes numbered 1 to 5; zero has no name.
 */
namespace Routing
{
	internal enum ZoneCode
	{
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
		Option5 = 5
	}
}
