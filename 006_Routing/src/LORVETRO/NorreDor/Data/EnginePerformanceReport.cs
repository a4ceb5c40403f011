/*
 * Base for engine performance reports of three concrete kinds. It holds shared identity, position,
 * timing and measured values, plus links to the engine model, the vessel and the readings of each
 * subsystem. XmlInclude lists the subclasses so the XML serializer can write and read them through
 * this base type. The test duration is stored as ticks, exposed as a TimeSpan for code and
 * serialized as duration text under PerformanceTestDuration.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    [XmlInclude(typeof(TwoStrokeEnginePerformanceReport))]
    [XmlInclude(typeof(FourStrokePropulsionEnginePerformanceReport))]
    [XmlInclude(typeof(FourStrokeGeneratorEnginePerformanceReport))]
    public abstract class EnginePerformanceReport
    {
        [XmlElement("Id")]
        public int ID { get; set; }

        public int IMONumber { get; set; }

        public int? ReportNumber { get; set; }

        public Guid? Guid { get; set; }

        public string Transmission { get; set; }

        public DateTime? Date { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// This is the only stored form of the test duration; the two properties below read and
        /// write it.
        /// </summary>
        public long PerformanceTestDurationTicks { get; set; }

        [XmlIgnore]
        public TimeSpan PerformanceTestDuration { get => TimeSpan.FromTicks(PerformanceTestDurationTicks);
            set => PerformanceTestDurationTicks = value.Ticks;
        }

        /// <summary>
        /// Uses the constant "c" format, so 90 minutes is written as "01:30:00" and one day and two
        /// hours as "1.02:00:00". Setting text that does not match that format throws
        /// FormatException.
        /// </summary>
        [XmlElement(DataType = "duration", ElementName = "PerformanceTestDuration")]
        [Browsable(false)]
        public string TimeSinceLastEventString
        {
            get
            {
                return PerformanceTestDuration.ToString("c");
            }
            set
            {
                PerformanceTestDuration = TimeSpan.ParseExact(value, "c", null);
            }
        }

        public double? TorsionMeter { get; set; }

        public double? EngineRevolutions { get; set; }

        public double? FuelOilConsumption { get; set; }

        public string TurbochargerMaker { get; set; }

        public string TurbochargerType { get; set; }

        public double? ScavengeAirPressure { get; set; }

        public double? BarometricPressure { get; set; }

        public virtual System.Collections.ObjectModel.Collection<Cylinder> Cylinders { get; set; }

        public virtual CylinderLubricationOilSystem CylinderLubricationOilSystem { get; set; }

        public virtual LubricationOilMakeupConsumption LubricationOilMakeupConsumption { get; set; }

        public virtual DieselEngineModel DieselEngineModel { get; set; }

        public virtual Vessel Vessel { get; set; }

        public virtual FreshwaterCoolingSystem FreshwaterCoolingSystem { get; set; }

        public virtual FuelOilSystem FuelOilSystem { get; set; }

        public virtual LubricationOilSystem LubricationOilSystem { get; set; }

        public virtual PistonCooling PistonCooling { get; set; }

        public virtual SeawaterCoolingSystem SeawaterCoolingSystem { get; set; }

        public virtual System.Collections.ObjectModel.Collection<Turbocharger> Turbochargers { get; set; }
    }
}
