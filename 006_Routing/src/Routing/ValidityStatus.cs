/*
 * Statuses 1 to 3 plus Unknown at 255; zero is unnamed.
 */
namespace Routing
{
	internal enum ValidityStatus
	{
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Unknown = 255
	}
}
