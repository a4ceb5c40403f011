/*
 * Holds one port's identity, location and time zone together with a list of port summaries and a
 * linked RoutingPort. Id, Name, Code, CountryCode and NearestPort are set only by the constructor.
 * Country stays publicly settable, and Locode, TimeZone, LatGeodetic and Lon can be reset from
 * inside the assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Routing;

internal class PortRecord
{
	private readonly List<PortSummary2> costs;

	private int id;

	private string name;

	private string country;

	private string code;

	private string locode;

	private string countryCode;

	private TimeZoneInfo timeZone;

	private double latGeodetic;

	private double lon;

	private RoutingPort nearestPort;

	public int Id
	{
		get
		{
			return id;
		}
		private set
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
		private set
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
		private set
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

	public string CountryCode
	{
		get
		{
			return countryCode;
		}
		private set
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

	/// <summary>
	/// Each read wraps the stored list in a new read-only view that shows later changes to it; a
	/// null list makes every read throw.
	/// </summary>
	public IReadOnlyList<PortSummary2> Costs => new ReadOnlyCollection<PortSummary2>(costs);

	public IReadOnlyList<PortSummary2> Channels => Costs;

	public RoutingPort NearestPort
	{
		get
		{
			return nearestPort;
		}
		private set
		{
			nearestPort = value;
		}
	}

	internal PortRecord(int id, string name, string country, string code, string locode, string countryCode, string timeZoneId, double latGeodetic, double lon, List<PortSummary2> costs, RoutingPort nearestPort)
	{
		Id = id;
		Name = name;
		Country = country;
		Code = code;
		Locode = locode;
		CountryCode = countryCode;
		// A null, empty or whitespace id leaves TimeZone null; any other id must name a zone the
		// system knows, or FindSystemTimeZoneById throws and no record is built.
		TimeZone = ((!string.IsNullOrWhiteSpace(timeZoneId)) ? TimeZoneInfo.FindSystemTimeZoneById(timeZoneId) : null);
		LatGeodetic = latGeodetic;
		Lon = lon;
		// Stored by reference, not copied, so the caller's later changes show through Costs and
		// Channels.
		this.costs = costs;
		NearestPort = nearestPort;
	}
}
