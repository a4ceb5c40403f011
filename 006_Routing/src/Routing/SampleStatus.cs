/*
 * Low, Medium and High are 1 to 3; Unknown is 255.
 */
namespace Routing
{
	internal enum SampleStatus
	{
		Low = 1,
		Medium = 2,
		High = 3,
		Unknown = 255
	}
}
