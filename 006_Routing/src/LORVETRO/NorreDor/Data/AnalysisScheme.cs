/*
 * Holds one named set of performance analysis settings: load and draught percentages, data filter
 * limits, median window sizes, laden and ballast reference draughts and trims, a sea margin
 * factor, an early warning p-level, and the vessels that use the scheme. It has no logic of its
 * own. Each value is an auto-property with a public setter, so nothing here checks ranges or
 * consistency between fields.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class AnalysisScheme
    {

        #region Public Constructors

        #region AnalysisScheme()

        public AnalysisScheme()
        {
        }

        #endregion

        #endregion

        #region Public Properties

        #region ID

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }

        #endregion

        #region Name

        public string Name { get; set; }

        #endregion

        #region MCRPercent

        public double MCRPercent { get; set; }

        #endregion

        #region SummerDraughtPercent

        public double SummerDraughtPercent { get; set; }

        #endregion

        #region FilterMaxSeaState

        public double FilterMaxSeaState { get; set; }

        #endregion

        #region FilterMinWaterDepth

        public double FilterMinWaterDepth { get; set; }

        #endregion

        #region FilterMedianWindow

        /// <summary>
        /// A count of samples. The setter accepts zero or negative values, so any limit has to be
        /// kept by the code that applies the filter.
        /// </summary>
        public int FilterMedianWindow { get; set; }

        #endregion

        #region Description

        public string Description { get; set; }

        #endregion

        #region SeaMarginFactor

        public double SeaMarginFactor { get; set; }

        #endregion

        #region LadenReferenceDraught

        public double LadenReferenceDraught { get; set; }

        #endregion

        #region LadenReferenceTrim

        public double LadenReferenceTrim { get; set; }

        #endregion

        #region BallastReferenceDraught

        public double BallastReferenceDraught { get; set; }

        #endregion

        #region BallastReferenceTrim

        public double BallastReferenceTrim { get; set; }

        #endregion

        #region LadenBallastSeparatingDraught

        public double LadenBallastSeparatingDraught { get; set; }

        #endregion

        #region UseSpeedOverGround

        public bool UseSpeedOverGround { get; set; }

        #endregion

        #region EarlyWarningMedianWindow

        /// <summary>
        /// Also a sample count, separate from FilterMedianWindow. It is not checked here either.
        /// </summary>
        public int EarlyWarningMedianWindow { get; set; }

        #endregion

        #region EarlyWarningPLevel

        public double EarlyWarningPLevel { get; set; }

        #endregion

        #endregion

        #region Virtual Properties

        #region Vessels

        /// <summary>
        /// Left out of XML, so a serialized scheme carries only its own settings. The empty
        /// constructor does not create the collection, so it is null until assigned.
        /// </summary>
        [XmlIgnore]
        public virtual ICollection<Vessel> Vessels { get; set; }

        #endregion

        #endregion
    }
}
