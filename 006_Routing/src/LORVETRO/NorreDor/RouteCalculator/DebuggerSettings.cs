/*
 * Holds the route calculator's debugging options. These cover where diagnostic output goes, prefix
 * and postfix strings for log, pre-calculation dump, post-calculation dump and event file names,
 * switches for dumping and logging, and flags that change the calculation. Each of the twenty
 * properties has a private constant default, used both by the constructor and by its
 * [DefaultValue] attribute. CalculatorSettings stores one instance as its DebuggerSettings XML
 * element. GetOutputFolder turns the OutputFolder choice into a real directory path, which
 * ToString also reports, while Assign, DeepCopy and Clone produce copies that share no changeable
 * state.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// Container for debugging settings (serializable)
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class DebuggerSettings : ICloneable
    {
        /// <summary>
        /// These constants feed both the constructor and the [DefaultValue] attributes.
        /// XmlSerializer does not write a property whose value equals its DefaultValue, so the two
        /// must stay equal, or a saved value may load back as the constructor value instead.
        /// </summary>
        private const OutputFolders DefaultOutputFolder = OutputFolders.ApplicationData;

        /// <summary>
        /// Log, pre-dump, post-dump and event file names all default to the same prefix; the Pre
        /// and Post postfixes are what tell the two dumps apart.
        /// </summary>
        private const string DefaultLogFilePrefix = "RouteCalculator";
        private const string DefaultLogFilePostfix = "";

        private const string DefaultPreCalculationDumpFilePrefix = "RouteCalculator";
        private const string DefaultPreCalculationDumpFilePostfix = "Pre";
        private const string DefaultPostCalculationDumpFilePrefix = "RouteCalculator";
        private const string DefaultPostCalculationDumpFilePostfix = "Post";

        private const string DefaultEventFileNamePrefix = "RouteCalculator";
        private const string DefaultEventFileNamePostfix = "";

        /// <summary>
        /// For example, if the constructor set DumpRouteToFile to false while the attribute still
        /// said true, saving true would omit the element and loading would then give false.
        /// </summary>
        private const bool DefaultDumpRouteToFile = true;
        private const bool DefaultDumpRouteToKML = false;
        /// <summary>
        /// By default, route dumps and event logs are on, while KML dumps and extended exception
        /// info are off.
        /// </summary>
        private const bool DefaultLogEventsToFile = true;
        private const bool DefaultExtendedExceptionInfo = false;

        /// <summary>
        /// Every calculation flag starts as false, so by default each Ignore switch is off and the
        /// extra checks are not forced.
        /// </summary>
        private const bool DefaultAlwaysCalculateFCD = false;
        private const bool DefaultMoreAccurateWeatherLookupTime = false;
        private const bool DefaultIgnoreWaveResistance = false;
        private const bool DefaultIgnoreWindResistance = false;
        private const bool DefaultIgnoreShallowWaterResistance = false;
        private const bool DefaultIgnoreCurrentResistance = false;
        private const bool DefaultIgnoreVoluntarySpeedLimits = false;

        /// <summary>
        /// Each property is set here from its constant. XmlSerializer builds the object through
        /// this constructor, so these values are also what elements missing from a file load as.
        /// </summary>
        public DebuggerSettings()
        {
            OutputFolder = DefaultOutputFolder;

            LogFilePrefix = DefaultLogFilePrefix;
            LogFilePostfix = DefaultLogFilePostfix;

            PreCalculationDumpFilePrefix = DefaultPreCalculationDumpFilePrefix;
            PreCalculationDumpFilePostfix = DefaultPreCalculationDumpFilePostfix;
            PostCalculationDumpFilePrefix = DefaultPostCalculationDumpFilePrefix;
            PostCalculationDumpFilePostfix = DefaultPostCalculationDumpFilePostfix;

            EventFileNamePrefix = DefaultEventFileNamePrefix;
            EventFileNamePostfix = DefaultEventFileNamePostfix;

            DumpRouteToFile = DefaultDumpRouteToFile;
            DumpRouteToKML = DefaultDumpRouteToKML;
            LogEventsToFile = DefaultLogEventsToFile;
            ExtendedExceptionInfo = DefaultExtendedExceptionInfo;

            AlwaysCalculateFCD = DefaultAlwaysCalculateFCD;
            MoreAccurateWeatherLookupTime = DefaultMoreAccurateWeatherLookupTime;
            IgnoreWaveResistance = DefaultIgnoreWaveResistance;
            IgnoreWindResistance = DefaultIgnoreWindResistance;
            IgnoreShallowWaterResistance = DefaultIgnoreShallowWaterResistance;
            IgnoreCurrentResistance = DefaultIgnoreCurrentResistance;
            IgnoreVoluntarySpeedLimits = DefaultIgnoreVoluntarySpeedLimits;
        }

        /// <summary>
        /// The output folder to use as the base for dumping debug info
        /// </summary>
        [DefaultValue(DefaultOutputFolder)]
        public OutputFolders OutputFolder { get; set; }

        /// <summary>
        /// A null string is not written by XmlSerializer, so a prefix or postfix set to null loads
        /// back as its constant default rather than as null.
        /// </summary>
        [DefaultValue(DefaultLogFilePrefix)]
        public string LogFilePrefix { get; set; }

        [DefaultValue(DefaultLogFilePostfix)]
        public string LogFilePostfix { get; set; }

        [DefaultValue(DefaultPreCalculationDumpFilePrefix)]
        public string PreCalculationDumpFilePrefix { get; set; }

        [DefaultValue(DefaultPreCalculationDumpFilePostfix)]
        public string PreCalculationDumpFilePostfix { get; set; }

        [DefaultValue(DefaultPostCalculationDumpFilePrefix)]
        public string PostCalculationDumpFilePrefix { get; set; }

        [DefaultValue(DefaultPostCalculationDumpFilePostfix)]
        public string PostCalculationDumpFilePostfix { get; set; }

        [DefaultValue(DefaultEventFileNamePrefix)]
        public string EventFileNamePrefix { get; set; }

        [DefaultValue(DefaultEventFileNamePostfix)]
        public string EventFileNamePostfix { get; set; }

        [DefaultValue(DefaultDumpRouteToFile)]
        public bool DumpRouteToFile { get; set; }

        [DefaultValue(DefaultDumpRouteToKML)]
        public bool DumpRouteToKML { get; set; }

        [DefaultValue(DefaultLogEventsToFile)]
        public bool LogEventsToFile { get; set; }

        [DefaultValue(DefaultExtendedExceptionInfo)]
        public bool ExtendedExceptionInfo { get; set; }

        [DefaultValue(DefaultAlwaysCalculateFCD)]
        public bool AlwaysCalculateFCD { get; set; }

        [DefaultValue(DefaultMoreAccurateWeatherLookupTime)]
        public bool MoreAccurateWeatherLookupTime { get; set; }

        [DefaultValue(DefaultIgnoreWaveResistance)]
        public bool IgnoreWaveResistance { get; set; }

        [DefaultValue(DefaultIgnoreWindResistance)]
        public bool IgnoreWindResistance { get; set; }

        [DefaultValue(DefaultIgnoreShallowWaterResistance)]
        public bool IgnoreShallowWaterResistance { get; set; }

        [DefaultValue(DefaultIgnoreCurrentResistance)]
        public bool IgnoreCurrentResistance { get; set; }

        [DefaultValue(DefaultIgnoreVoluntarySpeedLimits)]
        public bool IgnoreVoluntarySpeedLimits { get; set; }

        /// <summary>
        /// Each enum value maps to a folder through Environment.GetFolderPath, except
        /// ApplicationFolder and any unlisted value, which use the directory of the entry assembly.
        /// </summary>
        public string GetOutputFolder()
        {
            switch (OutputFolder)
            {
                case OutputFolders.ApplicationData:
                    return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                case OutputFolders.ApplicationFolder:
                    // Assembly.GetEntryAssembly() returns null when there is no managed entry
                    // assembly, and reading Location then throws.
                    return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                case OutputFolders.CommonApplicationData:
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                case OutputFolders.LocalApplicationData:
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                case OutputFolders.Desktop:
                    return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                case OutputFolders.MyDocuments:
                    // SpecialFolder.Personal has the same value as SpecialFolder.MyDocuments.
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                default:
                    return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
        }

        /// <summary>
        /// Resolves special folders only. It has no ApplicationFolder case, so that value and any
        /// unlisted one give ApplicationData here, while GetOutputFolder gives the application
        /// directory for them.
        /// </summary>
        public string GetOutputFolderOld()
        {
            Environment.SpecialFolder specialFolder;

            switch (OutputFolder)
            {
                case OutputFolders.ApplicationData:
                    specialFolder = Environment.SpecialFolder.ApplicationData;
                    break;
                case OutputFolders.CommonApplicationData:
                    specialFolder = Environment.SpecialFolder.CommonApplicationData;
                    break;
                case OutputFolders.LocalApplicationData:
                    specialFolder = Environment.SpecialFolder.LocalApplicationData;
                    break;
                case OutputFolders.Desktop:
                    specialFolder = Environment.SpecialFolder.Desktop;
                    break;
                case OutputFolders.MyDocuments:
                    specialFolder = Environment.SpecialFolder.Personal;
                    break;
                default:
                    specialFolder = Environment.SpecialFolder.ApplicationData;
                    break;
            }

            return Environment.GetFolderPath(specialFolder);
        }

        /// <summary>
        /// Lists the output switches, then the folder and file name settings, then the calculation
        /// flags, with blank lines between the groups. OutputFolder appears twice, first as the
        /// enum name and then as the path from GetOutputFolder, so ToString can throw in the same
        /// cases as that method.
        /// </summary>
        public override string ToString()
        {
            return "DebuggerSettings:" + Environment.NewLine +
                    nameof(DumpRouteToFile) + ": " + DumpRouteToFile + Environment.NewLine +
                    nameof(DumpRouteToKML) + ": " + DumpRouteToKML + Environment.NewLine +
                    nameof(LogEventsToFile) + ": " + LogEventsToFile + Environment.NewLine +
                    nameof(ExtendedExceptionInfo) + ": " + ExtendedExceptionInfo + Environment.NewLine + Environment.NewLine +
                    nameof(OutputFolder) + ": " + OutputFolder + Environment.NewLine +
                    nameof(OutputFolder) + ": " + GetOutputFolder() + Environment.NewLine +
                    nameof(LogFilePrefix) + ": " + LogFilePrefix + Environment.NewLine +
                    nameof(LogFilePostfix) + ": " + LogFilePostfix + Environment.NewLine +
                    nameof(PreCalculationDumpFilePrefix) + ": " + PreCalculationDumpFilePrefix + Environment.NewLine +
                    nameof(PreCalculationDumpFilePostfix) + ": " + PreCalculationDumpFilePostfix + Environment.NewLine +
                    nameof(PostCalculationDumpFilePrefix) + ": " + PostCalculationDumpFilePrefix + Environment.NewLine +
                    nameof(PostCalculationDumpFilePostfix) + ": " + PostCalculationDumpFilePostfix + Environment.NewLine +
                    nameof(EventFileNamePrefix) + ": " + EventFileNamePrefix + Environment.NewLine +
                    nameof(EventFileNamePostfix) + ": " + EventFileNamePostfix + Environment.NewLine + Environment.NewLine +
                    nameof(AlwaysCalculateFCD) + ": " + AlwaysCalculateFCD + Environment.NewLine +
                    nameof(MoreAccurateWeatherLookupTime) + ": " + MoreAccurateWeatherLookupTime + Environment.NewLine +
                    Environment.NewLine +
                    nameof(IgnoreWaveResistance) + ": " + IgnoreWaveResistance + Environment.NewLine +
                    nameof(IgnoreWindResistance) + ": " + IgnoreWindResistance + Environment.NewLine +
                    nameof(IgnoreShallowWaterResistance) + ": " + IgnoreShallowWaterResistance + Environment.NewLine +
                    nameof(IgnoreCurrentResistance) + ": " + IgnoreCurrentResistance + Environment.NewLine +
                    nameof(IgnoreVoluntarySpeedLimits) + ": " + IgnoreVoluntarySpeedLimits;
        }

        /// <summary>
        /// Copies all twenty properties from ds. The strings end up shared, but strings are
        /// immutable, so later changes to either object do not affect the other. ds must be
        /// non-null.
        /// </summary>
        public void Assign(DebuggerSettings ds)
        {
            OutputFolder = ds.OutputFolder;

            LogFilePrefix = ds.LogFilePrefix;
            LogFilePostfix = ds.LogFilePostfix;

            PreCalculationDumpFilePrefix = ds.PreCalculationDumpFilePrefix;
            PreCalculationDumpFilePostfix = ds.PreCalculationDumpFilePostfix;
            PostCalculationDumpFilePrefix = ds.PostCalculationDumpFilePrefix;
            PostCalculationDumpFilePostfix = ds.PostCalculationDumpFilePostfix;

            EventFileNamePrefix = ds.EventFileNamePrefix;
            EventFileNamePostfix = ds.EventFileNamePostfix;

            DumpRouteToFile = ds.DumpRouteToFile;
            DumpRouteToKML = ds.DumpRouteToKML;
            LogEventsToFile = ds.LogEventsToFile;
            ExtendedExceptionInfo = ds.ExtendedExceptionInfo;

            AlwaysCalculateFCD = ds.AlwaysCalculateFCD;
            MoreAccurateWeatherLookupTime = ds.MoreAccurateWeatherLookupTime;
            IgnoreWaveResistance = ds.IgnoreWaveResistance;
            IgnoreWindResistance = ds.IgnoreWindResistance;
            IgnoreShallowWaterResistance = ds.IgnoreShallowWaterResistance;
            IgnoreCurrentResistance = ds.IgnoreCurrentResistance;
            IgnoreVoluntarySpeedLimits = ds.IgnoreVoluntarySpeedLimits;
        }

        public DebuggerSettings DeepCopy()
        {
            // The copy starts from the constructor defaults, but Assign then overwrites every
            // property, so it ends up matching this object in full.
            var retVal = new DebuggerSettings();
            retVal.Assign(this);
            return retVal;
        }

        public object Clone()
        {
            // Gives the same result as DeepCopy, typed as object to satisfy ICloneable.
            return DeepCopy();
        }
    }
}
