/*
 * Public enum of seven values numbered 0 to 6.
 */
namespace Routing
{
	public enum Weekday2
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
		Option5 = 5,
		Option6 = 6
	}
}
