/*
 * Eight stage codes numbered 1 to 8; zero has no name.
 */
namespace Routing
{
	internal enum StageCode
	{
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
		Option5 = 5,
		Option6 = 6,
		Option7 = 7,
		Option8 = 8
	}
}
