/*
 * Holds a port's id, code and name, changeable only inside the assembly; note the constructor
 * takes code before name, unlike the property order.
 */
namespace Routing;

internal class PortSummary2
{
	private int id;

	private string name;

	private string code;

	public int Id
	{
		get
		{
			return id;
		}
		internal set
		{
			id = value;
		}
	}

	public string Name
	{
		get
		{
			return name;
		}
		internal set
		{
			name = value;
		}
	}

	public string Code
	{
		get
		{
			return code;
		}
		internal set
		{
			code = value;
		}
	}

	internal PortSummary2(int id, string code, string name)
	{
		Id = id;
		Code = code;
		Name = name;
	}
}
