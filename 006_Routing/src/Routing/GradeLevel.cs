/*
 * Three grade levels numbered 0 to 2, Option0 the default.
 */
namespace Routing
{
	internal enum GradeLevel
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2
	}
}
