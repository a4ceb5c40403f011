/*
 * Public enum of four severity levels numbered 0 to 3.
 */
namespace Routing
{
	public enum SeaSeverity
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3
	}
}
