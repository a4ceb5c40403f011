/*
 * Flags 1 and 2, plus Unknown at 255; zero is unnamed.
 */
namespace Routing
{
	internal enum SampleFlag
	{
		Option1 = 1,
		Option2 = 2,
		Unknown = 255
	}
}
