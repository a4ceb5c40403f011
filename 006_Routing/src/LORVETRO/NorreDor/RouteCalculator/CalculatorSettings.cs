/*
 * Gathers five settings groups for the route calculator into one object that XmlSerializer writes
 * to and reads from FilePath. FilePath is XmlIgnore, so it is never saved and is not replaced on
 * load. Set it before Serialize or Deserialize if the default path is not wanted. Deserialize
 * loads into a temporary instance and then moves that instance's groups onto this object, so
 * callers that hold this instance see the new values. DeepCopy copies each group through the
 * group's own DeepCopy, whereas Clone and Assign share the group objects.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// Contains the paramaters for running the route calculator 
    /// </summary>
    [ComVisible(false)]
    public class CalculatorSettings : ICloneable
    {
        /// <summary>
        /// This is a relative path, so File.Create and File.OpenRead resolve it against the
        /// process's current directory.
        /// </summary>
        private const string DefaultFilePath = @"data\setup\SeaPlanner\optimize\RouteCalculatorConfig.xml";

        public CalculatorSettings()
        {
            FilePath = DefaultFilePath;
        }

        [XmlElement(ElementName = "OptimizerSettings", IsNullable = false)]
        public OptimizerSettings OptimizerSettings { get; set; } = new OptimizerSettings();

        [XmlElement(ElementName = "EvaluationSettings", IsNullable = false)]
        public EvaluationSettings EvaluationSettings { get; set; } = new EvaluationSettings();

        /// <summary>
        /// Without an XmlElement attribute, the serializer names this element after the property,
        /// SaSettings.
        /// </summary>
        public SimulatedAnnealingSettings SaSettings { get; set; } = new SimulatedAnnealingSettings();

        [XmlElement(ElementName = "RouteSettings", IsNullable = false)]
        public RouteSettings RouteSettings { get; set; } = new RouteSettings();

        [XmlElement(ElementName = "DebuggerSettings", IsNullable = false)]
        public DebuggerSettings DebuggerSettings { get; set; } = new DebuggerSettings();

        [DefaultValue(DefaultFilePath)]
        [XmlIgnore]
        public string FilePath { get; set; }

        public void Serialize()
        {
            // File.Create overwrites any existing file and throws if the folder does not exist.
            using (var fileStream = File.Create(FilePath))
            {
                var xmlSerializer = new XmlSerializer(typeof(CalculatorSettings));
                xmlSerializer.Serialize(fileStream, this);
                fileStream.Flush();
            }
        }

        public void Deserialize()
        {
            using (var fileStream = File.OpenRead(FilePath))
            {
                var serializer = new XmlSerializer(typeof(CalculatorSettings));
                // XmlSerializer builds the object through the parameterless constructor, so a
                // group missing from the file keeps its freshly initialised default.
                var newSettings = (CalculatorSettings)serializer.Deserialize(fileStream);

                OptimizerSettings = newSettings.OptimizerSettings;
                EvaluationSettings = newSettings.EvaluationSettings;
                SaSettings = newSettings.SaSettings;
                RouteSettings = newSettings.RouteSettings;
                DebuggerSettings = newSettings.DebuggerSettings;

                fileStream.Flush();
            }
        }

        public CalculatorSettings DeepCopy()
        {
            // A group that is null stays null in the copy because of the ?. calls.
            var retVal = new CalculatorSettings
            {
                FilePath = FilePath,
                OptimizerSettings = OptimizerSettings?.DeepCopy(),
                EvaluationSettings = EvaluationSettings?.DeepCopy(),
                SaSettings = SaSettings?.DeepCopy(),
                RouteSettings = RouteSettings?.DeepCopy(),
                DebuggerSettings = DebuggerSettings?.DeepCopy()
            };

            return retVal;
        }

        /// <summary>
        /// This is a shallow copy: afterwards both objects reference the same group instances, so a
        /// group edited through one object is also changed for the other.
        /// </summary>
        public void Assign(CalculatorSettings cs)
        {
            FilePath = cs.FilePath;
            OptimizerSettings = cs.OptimizerSettings;
            EvaluationSettings = cs.EvaluationSettings;
            SaSettings = cs.SaSettings;
            RouteSettings = cs.RouteSettings;
            DebuggerSettings = cs.DebuggerSettings;
        }

        public object Clone()
        {
            // Unlike DeepCopy, this clone shares its settings groups with this object, because
            // Assign copies only references.
            var copy = new CalculatorSettings();
            copy.Assign(this);
            return copy;
        }
    }
}
