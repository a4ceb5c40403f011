/*
 * Describes a diesel engine model: ratings, stroke, engine and transmission kinds, turbocharger
 * data and cylinder counts. It also holds a list of measured operating points and the propulsion
 * trains that use it. The optional enum and numeric settings are nullable, so an unset value stays
 * distinct from the first enum member or zero. Equality and the text form both rest on Name alone.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class DieselEngineModel
    {
        public enum EngineType { Main, Auxiliary }

        public enum StrokeType { TwoStroke, FourStrokePropulsion, FourStrokeAuxiliary }

        public enum TransmissionType { DieselElectric, Mechanical }

        [XmlElement("Id")]
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public double MCR { get; set; }

        public double? CSR { get; set; }

        public double? MinContinuousRaiting { get; set; }

        public StrokeType? Stroke { get; set; }

        public EngineType? Engine { get; set; }

        public TransmissionType? Transmission { get; set; }

        public double? CylinderConstant { get; set; }

        public double? TurbochargerDiameter { get; set; }

        public double? TurbochargerSlip { get; set; }

        public string TurbochargerMaker { get; set; }

        public string TurbochargerType { get; set; }

        public int? NumberOfCylinders { get; set; }

        public int? NumberOfTurbochargers { get; set; }

        public string EngineSeries { get; set; }

        /// <summary>
        /// Starts as an empty collection, so details can be added without a null check;
        /// PropulsionTrains has no initializer.
        /// </summary>
        public virtual Collection<DieselEngineDetail> Details { get; set; } = new Collection<DieselEngineDetail>();

        public virtual Collection<PropulsionTrain> PropulsionTrains { get; set; }

        /// <summary>
        /// Two models with the same Name are equal whatever their other fields hold, and two
        /// unnamed models also compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DieselEngineModel dieselEngineModel)
                return dieselEngineModel.Name == Name;
            return false;
        }

        public override string ToString()
        {
            // Returns null when Name is unset.
            return Name;
        }
    }
}
