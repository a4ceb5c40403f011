/*
 * Writes a route to a file in a chosen format, after checking that the file's extension is the one
 * mapped to that format. Write looks the format up in ExtensionsByFormat, then asks CreateWriter
 * for a fresh ILogWriter and hands it the route and path. Extension problems surface as
 * FileFormatException. Any failure during writer creation or writing, including an unsupported
 * format, comes back as InvalidDataException wrapping the original. The dictionary and the switch
 * are kept separately, so a format must appear in both for Write to succeed.
 */
namespace Routing
{
    /// <summary>
    /// All members are static, so callers use the class without creating an instance.
    /// </summary>
    internal class RouteFileWriter
    {
        /// <summary>
        /// Several formats share one resource key and so one extension; the four Rtz members share a
        /// key, as do the three radar route members, so the extension alone cannot tell these
        /// apart.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<Zalvedor.RouteFormats.FileFormat, string>
                  ExtensionsByFormat =
                      new System.Collections.Generic.Dictionary<Zalvedor.RouteFormats.FileFormat, string>
                      {
                          {
                              Zalvedor.RouteFormats.FileFormat.TokyoKeikiCsv, ResourceStrings.GetString(103824)
                          },
                          {Zalvedor.RouteFormats.FileFormat.MarisRou, ResourceStrings.GetString(103833)},
                          {Zalvedor.RouteFormats.FileFormat.MarisRtz, ResourceStrings.GetString(103842)},
                          {
                              Zalvedor.RouteFormats.FileFormat.RaytheonNscRoute, ResourceStrings.GetString(103851)
                          },
                          {
                              Zalvedor.RouteFormats.FileFormat.SperryVisionmasterRoute, ResourceStrings.GetString(103851)
                          },
                          {
                              Zalvedor.RouteFormats.FileFormat.KelvinHughesMantaRadarRoute,
                              ResourceStrings.GetString(103851)
                          },
                          {Zalvedor.RouteFormats.FileFormat.Rt3, ResourceStrings.GetString(103864)},
                          {Zalvedor.RouteFormats.FileFormat.Rt4, ResourceStrings.GetString(103873)},
                          {
                              Zalvedor.RouteFormats.FileFormat.ChartworldEglobeRte, ResourceStrings.GetString(103882)
                          },
                          {Zalvedor.RouteFormats.FileFormat.JrcRtn, ResourceStrings.GetString(103891)},
                          {Zalvedor.RouteFormats.FileFormat.JrcRta, ResourceStrings.GetString(103900)},
                          {Zalvedor.RouteFormats.FileFormat.Rtx, ResourceStrings.GetString(103909)},
                          {Zalvedor.RouteFormats.FileFormat.Rtz, ResourceStrings.GetString(103842)},
                          {Zalvedor.RouteFormats.FileFormat.RTZ11, ResourceStrings.GetString(103842)},
                          {Zalvedor.RouteFormats.FileFormat.RTZ12, ResourceStrings.GetString(103842)},
                          {Zalvedor.RouteFormats.FileFormat.Rtzp, ResourceStrings.GetString(103918)},
                          {Zalvedor.RouteFormats.FileFormat.KongsbergRut, ResourceStrings.GetString(103929)},
                          {Zalvedor.RouteFormats.FileFormat.KongsbergRux, ResourceStrings.GetString(103938)},
                          {Zalvedor.RouteFormats.FileFormat.Rx4, ResourceStrings.GetString(103947)},
                          {
                              Zalvedor.RouteFormats.FileFormat.SamChartpilotSam, ResourceStrings.GetString(103956)
                          },
                          {
                              Zalvedor.RouteFormats.FileFormat.SamChartpilotXml, ResourceStrings.GetString(45213)
                          },
                          {
                              Zalvedor.RouteFormats.FileFormat.Nmea0183Txt, ResourceStrings.GetString(39047)
                          },
                          {Zalvedor.RouteFormats.FileFormat.SperryVp, ResourceStrings.GetString(103965)},
                          {Zalvedor.RouteFormats.FileFormat.Xlsx, ResourceStrings.GetString(103972)},
                          {
                              Zalvedor.RouteFormats.FileFormat.ForceTechnologyVpr, ResourceStrings.GetString(103983)
                          }
                      };

        /// <summary>
        /// Checks run in a fixed order: first that an extension is present, then that it matches
        /// the format, then the write. No writer is created unless both checks pass.
        /// </summary>
        public static void Write(
            Route5 route,
            Zalvedor.RouteFormats.FileFormat format,
            string path)
        {
            // GetExtension returns only the last extension, with its dot. For route.backup.rtz it
            // gives .rtz; for route it gives an empty string; for a null path it gives null. The
            // last two are both rejected below.
            string extension = System.IO.Path.GetExtension(path);

            if (string.IsNullOrEmpty(extension))
            {
                throw new System.IO.FileFormatException(path + ResourceStrings.GetString(103504));
            }

            // This is an ordinal, case-sensitive comparison, unlike GetLowerExtension. A file name
            // whose extension differs from the mapped string only in letter case is therefore
            // rejected. A format missing from the map throws KeyNotFoundException at this lookup,
            // which is outside the try, so that exception is not wrapped.
            if (ExtensionsByFormat[format] != extension)
            {
                throw new System.IO.FileFormatException(
                          string.Format(ResourceStrings.GetString(103555), path, format));
            }

            try
            {
                // Both the writer's construction and its Write call are inside the try, so a
                // NotSupportedException from CreateWriter is wrapped below as well.
                CreateWriter(format).Write(route, path);
            }
            catch (System.Exception e)
            {
                // The original exception is kept as the inner exception, and the message carries
                // both the path and the format.
                throw new System.IO.InvalidDataException(
                          string.Format(ResourceStrings.GetString(103662), path, format), e);
            }
        }

        /// <summary>
        /// Returns a new writer for each call. The two Jrc formats share a writer, and RtzExporter
        /// receives the format because it serves every Rtz member.
        /// </summary>
        private static ILogWriter CreateWriter(
            Zalvedor.RouteFormats.FileFormat format)
        {
            switch (format)
            {
            case Zalvedor.RouteFormats.FileFormat.TokyoKeikiCsv:
                return new SpreadsheetExporter();
            case Zalvedor.RouteFormats.FileFormat.MarisRou:
                return new DetailedReportWriter();
            case Zalvedor.RouteFormats.FileFormat.RaytheonNscRoute:
                return new BinaryRouteExporter();
            case Zalvedor.RouteFormats.FileFormat.SperryVisionmasterRoute:
                return new RouteXmlExporter();
            case Zalvedor.RouteFormats.FileFormat.KelvinHughesMantaRadarRoute:
                return new TextReportExporter2();
            case Zalvedor.RouteFormats.FileFormat.Rt3:
                return new RouteXmlWriter();
            case Zalvedor.RouteFormats.FileFormat.Rt4:
                return new SimpleRouteWriter();
            case Zalvedor.RouteFormats.FileFormat.ChartworldEglobeRte:
                return new GpxRouteExporter();
            case Zalvedor.RouteFormats.FileFormat.JrcRtn:
            case Zalvedor.RouteFormats.FileFormat.JrcRta:
                return new CompactBinaryExporter();
            case Zalvedor.RouteFormats.FileFormat.Rtx:
                return new XmlVoyageExporter();
            // MarisRtz is grouped with the Rtz members here, matching the extension they share in
            // ExtensionsByFormat.
            case Zalvedor.RouteFormats.FileFormat.MarisRtz:
            case Zalvedor.RouteFormats.FileFormat.Rtz:
            case Zalvedor.RouteFormats.FileFormat.RTZ11:
            case Zalvedor.RouteFormats.FileFormat.RTZ12:
                return new RtzExporter(format);
            case Zalvedor.RouteFormats.FileFormat.Rtzp:
                return new RtzZipExporter();
            case Zalvedor.RouteFormats.FileFormat.KongsbergRut:
                return new TextReportWriter();
            case Zalvedor.RouteFormats.FileFormat.KongsbergRux:
                return new XmlRouteWriter();
            case Zalvedor.RouteFormats.FileFormat.Rx4:
                return new XmlRouteExporter();
            case Zalvedor.RouteFormats.FileFormat.SamChartpilotSam:
                return new TextRouteExporter2();
            case Zalvedor.RouteFormats.FileFormat.SamChartpilotXml:
                return new DetailedXmlExporter();
            case Zalvedor.RouteFormats.FileFormat.Nmea0183Txt:
                return new CoordinateListWriter();
            case Zalvedor.RouteFormats.FileFormat.SperryVp:
                return new TextReportExporter();
            case Zalvedor.RouteFormats.FileFormat.Xlsx:
                return new XlsxVoyageExporter();
            case Zalvedor.RouteFormats.FileFormat.ForceTechnologyVpr:
                return new XmlTrackExporter();
            }

            // Reached only by formats that have no case above. The message names the format, and
            // Write rethrows this as InvalidDataException.
            throw new System.NotSupportedException(
                      string.Format(ResourceStrings.GetString(103769), format));
        }
    }
}
