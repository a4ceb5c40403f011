/*
 * Holds a vessel's hull figures and voluntary speed limits, either typed in as dimensions or taken
 * from a vessel model XML file named by VmXmlPath, with UseVsXml choosing which. Validate runs
 * field checks and then calls BuildVesselModel, so a specification that passes has already
 * produced a model once. BuildVesselModel either deserializes the file through LoadVesselModel or
 * builds a model from the type code and dimensions, then attaches the speed limits. ToXml and
 * FromXml round-trip the settings through a versioned XML element, while ToString and BuildReport
 * render text for display.
 */
using Adept.WeatherRouteOptimization;
using VesselType = Adept.WeatherRouteOptimization.VesselType;
using LORVETRO.NorreDor.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Routing
{
    class VesselSpecification
    {
        /// <summary>
        /// ToXml writes this as an attribute, and FromXml rejects any saved version above it, so a
        /// file with a higher number fails to load instead of being partly read.
        /// </summary>
        const int CurrentSaveVersion=1;

        VesselType _vesselType;
        double _lengthBetweenPerpendicularsMetres;
        double _breadthMetres;
        double _summerDraughtMetres;
        double _displacementTonnes;
        bool _useVsXml;
        string _vmXmlPath;
        /// <summary>
        /// Starts empty so Validate, BuildVesselModel, ToString and ToXml can enumerate it
        /// directly; assigning null through SpeedLimits would make those calls throw.
        /// </summary>
        List<Dimensions> _speedLimits=new List<Dimensions>();
        /// <summary>
        /// FromXml also falls back to 1000 when the saved element is absent.
        /// </summary>
        double _fullOptimizationLegLengthThresholdNM=1000;

        public VesselType VesselType { get { return _vesselType; } set { _vesselType=value; } }
        public double LengthBetweenPerpendicularsMetres { get { return _lengthBetweenPerpendicularsMetres; } set { _lengthBetweenPerpendicularsMetres=value; } }
        public double BreadthMetres { get { return _breadthMetres; } set { _breadthMetres=value; } }
        public double SummerDraughtMetres { get { return _summerDraughtMetres; } set { _summerDraughtMetres=value; } }
        public double DisplacementTonnes { get { return _displacementTonnes; } set { _displacementTonnes=value; } }
        public List<Dimensions> SpeedLimits { get { return _speedLimits; } set { _speedLimits=value; } }
        public bool UseVsXml { get { return _useVsXml; } set { _useVsXml=value; } }
        public string VmXmlPath { get { return _vmXmlPath; } set { _vmXmlPath=value; } }
        public double FullOptimizationLegLengthThresholdNM { get { return _fullOptimizationLegLengthThresholdNM; } set { _fullOptimizationLegLengthThresholdNM=value; } }


        /// <summary>
        /// Returns (true, empty) or (false, message) for the first check that fails. The order is:
        /// hull figures (only when UseVsXml is false), duplicate speed-limit lengths, each limit's
        /// own Validate, then an actual model build. For example, length 50 and breadth 60 pass
        /// every below-1 test but fail the length-versus-breadth test, and nothing after it runs.
        /// </summary>
        public Tuple<bool, string> Validate()
        {
            if (!UseVsXml)
            {
                if (LengthBetweenPerpendicularsMetres<1)
                {
                    return Fail(ResourceStrings.GetString(72376));
                }
                if (BreadthMetres<1)
                {
                    return Fail(ResourceStrings.GetString(72510));
                }
                if (SummerDraughtMetres<1)
                {
                    return Fail(ResourceStrings.GetString(72581));
                }
                if (DisplacementTonnes<1)
                {
                    return Fail(ResourceStrings.GetString(72670));
                }
                if (LengthBetweenPerpendicularsMetres<BreadthMetres)
                {
                    return Fail(ResourceStrings.GetString(72771));
                }
                // The enum is compared by its numeric value, so any type above 8 is rejected.
                if ((int)VesselType>8)
                {
                    return Fail(ResourceStrings.GetString(72834));
                }
                
            }
            // Limits are grouped by Length, and any group with more than one entry fails, with
            // that length appended in the UI culture. For lengths 100, 100 and 200, the group for
            // 100 has two entries and causes the failure.
            foreach (var i in SpeedLimits.GroupBy(a=>a.Length))
            {
                if (i.Count()>1)
                {
                    return Fail(ResourceStrings.GetString(72877)+i.Key.ToString("", CultureInfo.CurrentUICulture));
                }
            }
            foreach (var i in SpeedLimits)
            {
                string message=i.Validate();
                if (!String.IsNullOrWhiteSpace(message))
                {
                    return Fail(message);
                }
            }
            // The model build is the last check. In file mode, this is where a missing or
            // unreadable file surfaces. Any exception becomes a failure carrying its message, and
            // the built model is discarded.
            try
            {
                var model = BuildVesselModel();
            }
            catch (Exception ex)
            {
                return Fail(ex.Message);
            }
            return new Tuple<bool, string>(true, String.Empty);
        }

        Tuple<bool, string> Fail(string message)
        {
            return new Tuple<bool, string>(false, message);
        }

        /// <summary>
        /// The speed limits are assigned unconditionally, so they replace any voluntary speed limit
        /// the loaded or built model already held.
        /// </summary>
        internal VesselModel BuildVesselModel()
        {
            VesselModel model;
            if (UseVsXml)
            {
                model=LoadVesselModel(VmXmlPath);
                
            }
            else
            {
                // The cast to StageCode maps VesselType by numeric value, not by name.
                model=VesselModelBuilder.BuildVesselModelFromCode((StageCode)VesselType, ResourceStrings.GetString(72950),ResourceStrings.GetString(164), LengthBetweenPerpendicularsMetres,BreadthMetres,SummerDraughtMetres,DisplacementTonnes,null,null);
            }
            // Each Dimensions entry maps field for field into a details object. This lazy query is
            // materialized by ToList before the collection is built.
            var details = SpeedLimits.Select(limit =>
            {
                return new VoluntarySpeedLimitDetails(limit.Length, limit.Width,
                    limit.Height, limit.Depth,
                    limit.Mass, limit.Duration);
            });
            model.VoluntarySpeedLimit=new VoluntarySpeedLimit() { Details=new System.Collections.ObjectModel.Collection<VoluntarySpeedLimitDetails>(details.ToList()) };
            return model;
        }

        /// <summary>
        /// Reads the file whenever it exists, regardless of UseVsXml; otherwise it emits a single
        /// fallback line. Deserialization errors from an existing file are not caught here. Trim
        /// drops the newline left by the last AppendLine.
        /// </summary>
        public string BuildReport(Length2.LengthUnit unit)
        {
            StringBuilder sb = new StringBuilder();
            if(File.Exists(VmXmlPath))
            {
                var model=LoadVesselModel(VmXmlPath);

                sb.AppendLine(ResourceStrings.GetString(72957)+model.Name);
                sb.AppendLine(ResourceStrings.GetString(72982)+model.IMONumber);

                sb.AppendLine(ResourceStrings.GetString(73005)+FormatLength(model.Hull.SummerDraught, unit, ResourceStrings.GetString(73036)));
                sb.AppendLine(ResourceStrings.GetString(73043)+FormatLength(model.Hull.LengthBetweenPerpendiculars, unit,ResourceStrings.GetString(70079)));
                sb.AppendLine(ResourceStrings.GetString(73104)+FormatLength(model.Hull.Breadth, unit,ResourceStrings.GetString(73036)));
                // Displacement volume is formatted directly, with no unit conversion.
                sb.AppendLine(ResourceStrings.GetString(73121)+model.Hull.DisplacementVolumeAtSummerDraught.ToString(ResourceStrings.GetString(70079), CultureInfo.CurrentUICulture)+ResourceStrings.GetString(36946));
            }
            else
            {
                sb.AppendLine(ResourceStrings.GetString(73148));
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Wraps the value in a Length2, converts it to the requested unit, formats it in the UI
        /// culture, and appends that unit's symbol.
        /// </summary>
        string FormatLength(double value, Length2.LengthUnit unit, string format)
        {
            Length2 length=Length2.FromNullable(value);
            return length.ValueIn(unit).ToString(format, CultureInfo.CurrentUICulture)+Length2.UnitSymbol(unit);
        }

        /// <summary>
        /// Numbers use the invariant culture, so the text does not vary with locale. In file mode
        /// only the path is written, and the dimensions and threshold are omitted. Speed limits
        /// follow in both modes.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb=new StringBuilder();
            sb.AppendLine(ResourceStrings.GetString(73201));
            if (UseVsXml)
            {
                sb.AppendLine(VmXmlPath);
                
            }
            else
            {
                sb.AppendLine(String.Format(ResourceStrings.GetString(73228), VesselType));
                sb.AppendLine(ResourceStrings.GetString(73257)+LengthBetweenPerpendicularsMetres.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(ResourceStrings.GetString(73326)+BreadthMetres.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(ResourceStrings.GetString(73355)+SummerDraughtMetres.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(ResourceStrings.GetString(73396)+DisplacementTonnes.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(ResourceStrings.GetString(73437)+FullOptimizationLegLengthThresholdNM.ToString(CultureInfo.InvariantCulture));
            }
            foreach (var i in SpeedLimits)
            {
                sb.AppendLine(i.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// XElement writes doubles and bools in XML schema form, independent of the current
        /// culture, which matches the invariant-culture parsing in FromXml. A null VmXmlPath
        /// becomes an empty element and reads back as an empty string.
        /// </summary>
        public string ToXml()
        {
            XElement config=new XElement(ResourceStrings.GetString(73512));
            config.Add(new XAttribute(ResourceStrings.GetString(73547),CurrentSaveVersion));
            config.Add(new XElement(ResourceStrings.GetString(15333), VesselType));
            config.Add(new XElement(ResourceStrings.GetString(73562), LengthBetweenPerpendicularsMetres));
            config.Add(new XElement(ResourceStrings.GetString(73629), BreadthMetres));
            config.Add(new XElement(ResourceStrings.GetString(73656), SummerDraughtMetres));
            config.Add(new XElement(ResourceStrings.GetString(73695), DisplacementTonnes));
            config.Add(new XElement(ResourceStrings.GetString(73732), UseVsXml));
            config.Add(new XElement(ResourceStrings.GetString(73749), VmXmlPath));
            config.Add(new XElement(ResourceStrings.GetString(73768), FullOptimizationLegLengthThresholdNM));
            // Each speed limit becomes one child element holding its six values as attributes.
            XElement speedLimits = new XElement(ResourceStrings.GetString(15816));
            foreach (var i in SpeedLimits)
            {
                XElement sl = new XElement(ResourceStrings.GetString(73841));
                sl.Add(new XAttribute(ResourceStrings.GetString(73862), i.Length));
                sl.Add(new XAttribute(ResourceStrings.GetString(14160), i.Width));
                sl.Add(new XAttribute(ResourceStrings.GetString(14133), i.Height));
                sl.Add(new XAttribute(ResourceStrings.GetString(14116), i.Depth));
                sl.Add(new XAttribute(ResourceStrings.GetString(14085), i.Mass));
                sl.Add(new XAttribute(ResourceStrings.GetString(14058), i.Duration));
                speedLimits.Add(sl);
            }
            config.Add(speedLimits);
            return config.ToString();
        }

        /// <summary>
        /// The version attribute and every element except the threshold are required. Element and
        /// Attribute return null when absent, and reading Value from that null throws. Malformed
        /// numbers or flags also throw out of this method.
        /// </summary>
        public static VesselSpecification FromXml(string xml)
        {
            var root=XElement.Parse(xml);
            var result=new VesselSpecification();
            var saveVersion=Convert.ToInt32(root.Attribute(ResourceStrings.GetString(73547)).Value);
            if (saveVersion>CurrentSaveVersion)
            {
                throw new NotSupportedException(String.Format(ResourceStrings.GetString(73901),CurrentSaveVersion,saveVersion));
            }
            // Enum.Parse accepts the name that ToXml writes and also a numeric string.
            result.VesselType=(VesselType)Enum.Parse(typeof(VesselType), root.Element(ResourceStrings.GetString(15333)).Value);
            result.LengthBetweenPerpendicularsMetres=Convert.ToDouble(root.Element(ResourceStrings.GetString(73562)).Value, CultureInfo.InvariantCulture);
            result.BreadthMetres=Convert.ToDouble(root.Element(ResourceStrings.GetString(73629)).Value, CultureInfo.InvariantCulture);
            result.SummerDraughtMetres=Convert.ToDouble(root.Element(ResourceStrings.GetString(73656)).Value, CultureInfo.InvariantCulture);
            result.DisplacementTonnes=Convert.ToDouble(root.Element(ResourceStrings.GetString(73695)).Value, CultureInfo.InvariantCulture);
            result.UseVsXml=Convert.ToBoolean(root.Element(ResourceStrings.GetString(73732)).Value);
            result.VmXmlPath=root.Element(ResourceStrings.GetString(73749)).Value;
            // The threshold element is optional, so saves without it load with the same 1000
            // default as a new instance. The explicit double cast parses XML schema number form.
            var threshold = root.Element(ResourceStrings.GetString(73768));
            if(threshold!=null)
            {
                result.FullOptimizationLegLengthThresholdNM=(double)threshold;
            }
            else
            {
                result.FullOptimizationLegLengthThresholdNM=1000;
            }
            // A speed-limits element with no children yields an empty list. Every attribute on
            // each child is required.
            var sl = root.Element(ResourceStrings.GetString(15816)).Elements(ResourceStrings.GetString(73841));
            result.SpeedLimits=sl.Select(element =>
            {
                return new Dimensions()
                {
                    Length=Convert.ToDouble(element.Attribute(ResourceStrings.GetString(73862)).Value, CultureInfo.InvariantCulture),
                    Width=Convert.ToDouble(element.Attribute(ResourceStrings.GetString(14160)).Value, CultureInfo.InvariantCulture),
                    Height=Convert.ToDouble(element.Attribute(ResourceStrings.GetString(14133)).Value, CultureInfo.InvariantCulture),
                    Depth=Convert.ToDouble(element.Attribute(ResourceStrings.GetString(14116)).Value, CultureInfo.InvariantCulture),
                    Mass=Convert.ToDouble(element.Attribute(ResourceStrings.GetString(14085)).Value, CultureInfo.InvariantCulture),
                    Duration=Convert.ToDouble(element.Attribute(ResourceStrings.GetString(14058)).Value, CultureInfo.InvariantCulture)
                };
            }).ToList();
            return result;
        }

        /// <summary>
        /// Any exception from opening or deserializing the file, including a missing path, yields
        /// false.
        /// </summary>
        public static bool IsValidVmXml(String path)
        {
            try
            {
                var model = LoadVesselModel(path);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the file read-only and disposes the stream whether deserialization succeeds or
        /// throws.
        /// </summary>
        static VesselModel LoadVesselModel(String path)
        {
            XmlSerializer xmlSerializer=new XmlSerializer(typeof(VesselModel));
            using (FileStream fileStream=File.Open(path, FileMode.Open, FileAccess.Read))
            {
                return (VesselModel)xmlSerializer.Deserialize(fileStream);
            }
        }
    }
}
