using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data {
    /// <summary>
    /// A GaldaNia Key Attribute defining a Vessel's Voluntary Speed Limit.
    /// </summary>
    [ComVisible(false)]
    public class VoluntarySpeedLimit {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public VoluntarySpeedLimit()
        {
            
        }

        /// <summary>
        /// Gets and sets the database id of the VoluntarySpeedLimit, as an integer.
        /// </summary>
        [XmlElement(ElementName = "Id")]
        public int ID { get; set; }
        /// <summary>
        /// The name of the VoluntarySpeedLimit.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The description of the VoluntarySpeedLimit.
        /// </summary>
        public string Description { get; set; }

        // Navigation Property
        [XmlIgnore]
        public virtual ICollection<Vessel> Vessels { get; set; }

        /// <summary>
        /// Unlike Vessels, this collection is not marked XmlIgnore, so the details are written into
        /// the XML of the profile. The setter is public, as XmlSerializer needs for a Collection
        /// property.
        /// </summary>
        public virtual Collection<VoluntarySpeedLimitDetails> Details { get; set; }
    }

    /// <summary>
    /// Details of a GaldaNia Key Attribute defining a Vessel's Voluntary Speed Limit.
    /// </summary>
    [ComVisible(false)]
    public class VoluntarySpeedLimitDetails {

        /// <summary>
        /// Creates the details for one significant wave height with the speed for each sea direction.
        /// </summary>
        public VoluntarySpeedLimitDetails(double significantWaveHeight, double headSeas, double bowQuartering, double beamSeas, double sternQuartering, double followingSeas)
        {
            // Arguments map in declaration order, so callers must pass head, bow-quartering, beam,
            // stern-quartering, then following seas.
            this.SignificantWaveHeight = significantWaveHeight;
            this.HeadSeas = headSeas;
            this.BowQuartering = bowQuartering;
            this.BeamSeas = beamSeas;
            this.SternQuartering = sternQuartering;
            this.FollowingSeas = followingSeas;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create each detail row when
        /// reading XML.
        /// </summary>
        public VoluntarySpeedLimitDetails() { }


        /// <summary>
        /// Gets and sets the database id of the VoluntarySpeedLimitDetails, as an integer.
        /// </summary>
        [XmlElement(ElementName = "Id")]
        public int ID { get; set; }

        /// <summary>
        /// Wave height this row applies to; the five speeds below are the limits for that height.
        /// </summary>
        public double SignificantWaveHeight { get; set; }

        public double HeadSeas { get; set; }

        public double BowQuartering { get; set; }

        public double BeamSeas { get; set; }

        public double SternQuartering { get; set; }

        public double FollowingSeas { get; set; }

        /// <summary>
        /// Kept out of the XML because the parent already holds this row in Details, and
        /// serializing both directions would loop.
        /// </summary>
        [XmlIgnore]
        public virtual VoluntarySpeedLimit VoluntarySpeedLimit { get; set; }
        

    }
}
