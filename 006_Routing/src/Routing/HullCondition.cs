/*
 * Five hull conditions numbered 0 to 4, Option0 the default.
 */
namespace Routing
{
	internal enum HullCondition
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4
	}
}
