/*
 * Three speed bands numbered 1 to 3; zero has no name.
 */
namespace Routing
{
	internal enum SpeedBand
	{
		Option1 = 1,
		Option2 = 2,
		Option3 = 3
	}
}
