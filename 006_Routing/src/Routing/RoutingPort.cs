/*
 * Holds a port as the routing side sees it: identity, location, time zone, an assisted-routing
 * flag, a main StationNode with optional sub-nodes, a list of port summaries and a list of
 * strings. The constructor sets only Id and the summary list; every other value is filled in
 * afterwards through its setter. Aliases and Channels return the same kind of view as Costs, and
 * Nodelist and ExcludedCodes return the one list that AddNote appends to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Routing;

internal class RoutingPort
{
	private readonly List<PortSummary2> costs;

	private int id;

	private string name;

	private string country;

	private string code;

	private string locode;

	private StationNode node;

	/// <summary>
	/// Stays null until a list is assigned, unlike nodelist, which starts empty.
	/// </summary>
	private List<StationNode> subNodes;

	private double latGeodetic;

	private double lon;

	private string countryCode;

	private TimeZoneInfo timeZone;

	private bool isAssistedRoutingPort;

	/// <summary>
	/// Created here and readonly, so Nodelist and ExcludedCodes never return null.
	/// </summary>
	private readonly List<string> nodelist = new List<string>();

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

	public string Country
	{
		get
		{
			return country;
		}
		set
		{
			country = value;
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

	public string Locode
	{
		get
		{
			return locode;
		}
		internal set
		{
			locode = value;
		}
	}

	internal StationNode Node
	{
		get
		{
			return node;
		}
		set
		{
			node = value;
		}
	}

	internal List<StationNode> SubNodes
	{
		get
		{
			return subNodes;
		}
		set
		{
			subNodes = value;
		}
	}

	public double LatGeodetic
	{
		get
		{
			return latGeodetic;
		}
		internal set
		{
			latGeodetic = value;
		}
	}

	public double Lon
	{
		get
		{
			return lon;
		}
		internal set
		{
			lon = value;
		}
	}

	public string CountryCode
	{
		get
		{
			return countryCode;
		}
		internal set
		{
			countryCode = value;
		}
	}

	public TimeZoneInfo TimeZone
	{
		get
		{
			return timeZone;
		}
		internal set
		{
			timeZone = value;
		}
	}

	public bool IsAssistedRoutingPort
	{
		get
		{
			return isAssistedRoutingPort;
		}
		internal set
		{
			isAssistedRoutingPort = value;
		}
	}

	/// <summary>
	/// Each read builds a new read-only view over the stored list; a null list from the constructor
	/// makes this throw.
	/// </summary>
	public IReadOnlyList<PortSummary2> Costs => new ReadOnlyCollection<PortSummary2>(costs);

	internal List<string> Nodelist => nodelist;

	// The names the planner and the port views read the same lists under.
	public IReadOnlyList<PortSummary2> Aliases => Costs;

	public IReadOnlyList<PortSummary2> Channels => Costs;

	internal List<string> ExcludedCodes => nodelist;

	internal RoutingPort(int id, List<PortSummary2> costs)
	{
		Id = id;
		this.costs = costs;
	}

	/// <summary>
	/// Appends in call order with no check for duplicates or null.
	/// </summary>
	internal void AddNote(string note)
	{
		nodelist.Add(note);
	}
}
