/*
 * Describes a vessel's wave response as a three-level tree: a WaveModel holds draughts, Kg, Kmt,
 * Kml, Kxx, Kyy, Kzz and Speed plus a list of WaveModelDirection entries. Each direction holds
 * WaveModelResponse rows. Each row gives, for one Omega, the Rao, wave-drift Rao and phase of
 * surge, sway, heave, roll, pitch and yaw. Child-to-parent references are XmlIgnore, so
 * XmlSerializer only walks downward and never loops through the cycle. ID serializes as an element
 * named "Id".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public class WaveModelDirection
	{
		#region ctor
		public WaveModelDirection()
		{
		}
		#endregion

		#region Public Properties
		[XmlElement("Id")]
		public int ID { get; set; }
		public double Direction { get; set; }
		[XmlIgnore]
		public WaveModel WaveModel { get; set; }
		/// <summary>
		/// Unlike WaveModelDirections, this list has no initializer, so it is null until assigned
		/// and must be created before responses are added.
		/// </summary>
		public virtual Collection<WaveModelResponse> WaveModelResponses { get; set; }

		#endregion
	}
	[ComVisible(false)]
	public class WaveModel
	{
		public WaveModel()
		{
		}

		[XmlElement("Id")]
		public int ID { get; set; }
		public string Name { get; set; }
		public double DraughtAft { get; set; }
		public double DraughtFore { get; set; }
		public double Kg { get; set; }
		public double Kmt { get; set; }
		public double Kml { get; set; }
		public double Kxx { get; set; }
		public double Kyy { get; set; }
		public double Kzz { get; set; }
		public double Speed { get; set; }
		/// <summary>
		/// Starts as an empty collection, so directions can be added right after construction,
		/// though the setter can still replace it with null.
		/// </summary>
		public virtual Collection<WaveModelDirection> WaveModelDirections { get; set; } = new Collection<WaveModelDirection>();
		[XmlIgnore]
		public virtual ICollection<Vessel> Vessels { get; set; }
	}
	[ComVisible(false)]
	public class WaveModelResponse
	{
		public WaveModelResponse()
		{
		}

		[XmlElement("Id")]
		public int ID { get; set; }
		public double Omega { get; set; }
		public double SurgeRao { get; set; }
		public double SwayRao { get; set; }
		public double HeaveRao { get; set; }
		public double RollRao { get; set; }
		public double PitchRao { get; set; }
		public double YawRao { get; set; }
		public double SurgeWaveDriftRao { get; set; }
		public double SwayWaveDriftRao { get; set; }
		public double HeaveWaveDriftRao { get; set; }
		public double RollWaveDriftRao { get; set; }
		public double PitchWaveDriftRao { get; set; }
		public double YawWaveDriftRao { get; set; }	
		public double SurgePhase { get; set; }
		public double SwayPhase { get; set; }
		public double HeavePhase { get; set; }
		public double RollPhase { get; set; }
		public double PitchPhase { get; set; }
		public double YawPhase { get; set; }

		[XmlIgnore]
		public virtual WaveModelDirection WaveModelDirection { get; set; }
		
	}
}
