using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// Reads the XML layout: a required root element, then elements whose attributes fill
    /// waypoints. Angles here are in degrees, not radians as in the binary layout.
    /// </summary>
    internal class XmlTrackReader : IDocumentReader
    {
        /// <summary>
        /// Test to see if the parser knows how to parse a file.
        /// </summary>
        /// <param name="path">name of the file.</param>
        /// <returns>true == YES, false == no.</returns>
        public Boolean CanRead(String path)
        {
            return (PathExtensions.GetLowerExtension(path) == ResourceStrings.GetString(103873));
        }



        /// <summary>
        /// Read the waypoints from the file stream.
        /// </summary>
        /// <param name="aDataStream">the data stream containing the data.</param>
        /// <returns>the parsed waypoints.</returns>
        public IEnumerable<WayPoint2> ReadPoints(Stream aDataStream)
        {
			// Points are produced lazily, so the stream must stay open until the sequence is fully
			// enumerated, and parse errors appear during enumeration, not when this is called.
			using(XmlReader reader = XmlReader.Create(aDataStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
				RouteBuilder msg = new RouteBuilder();
                RouteBuilder temp = new RouteBuilder();

                reader.MoveToContent();
				Boolean found_messages = false;

				while (true)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (!found_messages)
						{
							// The first element met must be the expected root; anything else
							// rejects the file.
							if (reader.Name != ResourceStrings.GetString(112651))
							{
								throw new InvalidDataException(ResourceStrings.GetString(466096));
							}

							found_messages = true;  // don't test for messages again with next encounter of an element
							// Continuing without Read makes the root element be examined again as
							// an ordinary element on the next pass.
							continue;
						}

						if (reader.Name == ResourceStrings.GetString(112708))
						{
							// ApplyAttributes consumes the whole element and leaves the reader on
							// the next node, so the loop continues without calling Read.
							ApplyAttributes(reader, msg);
							// The first element kind sets shared defaults; each second-kind
							// element starts from a copy of them in temp.
							temp.Assign(msg.Build(true));
							continue;
						}
						else if (reader.Name == ResourceStrings.GetString(70860))
						{
							// temp is not reset between points, so attributes set by one point
							// remain for later points until the first element kind resets it.
							ApplyAttributes(reader, temp);
							yield return temp.Build(true);
							continue;
						}
					}

					if (!reader.Read())
					{
						break;
					}
				}
            }
        }



        /// <summary>
        /// Read the current element and copy its attributes into the builder.
        /// </summary>
        /// <param name="aReader">the reader positioned on the element.</param>
        /// <param name="aBuilder">the builder to fill.</param>
        private void ApplyAttributes(XmlReader aReader, RouteBuilder aBuilder)
        {
            // Numbers are parsed with the invariant culture, so a decimal comma does not parse as
            // it would under some locales; unknown attributes are ignored.
            foreach (XAttribute attribute in ((XElement)XNode.ReadFrom(aReader)).Attributes())
            {
                String name = attribute.Name.LocalName;

                if (name == ResourceStrings.GetString(105206))
                {
                    aBuilder.PortXte = Length2.Multiply(RouteParsing.ParseInvariant<double>(attribute.Value, double.Parse), Length2.Meter);
                }
                else if (name == ResourceStrings.GetString(105215))
                {
                    aBuilder.StbXte = Length2.Multiply(RouteParsing.ParseInvariant<double>(attribute.Value, double.Parse), Length2.Meter);
                }
                else if (name == ResourceStrings.GetString(69907))
                {
                    aBuilder.Code = attribute.Value;
                }
                else if (name == ResourceStrings.GetString(150))
                {
                    aBuilder.FromPoint = Angle4.Multiply(RouteParsing.ParseInvariant<double>(attribute.Value, double.Parse), Angle4.OneDegree);
                }
                else if (name == ResourceStrings.GetString(157))
                {
                    aBuilder.ToPoint = Angle4.Multiply(RouteParsing.ParseInvariant<double>(attribute.Value, double.Parse), Angle4.OneDegree);
                }
            }
        }



		/// <summary>
		/// Parse a stream into schedules.
		/// </summary>
		/// <param name="aDataStream">the data stream to parse.</param>
		/// <returns>the parsed schedules.</returns>
		internal List<RouteSchedule> ReadTracks(Stream aDataStream)
        {
			Route4 iterator = new Route4(ReadPoints(aDataStream));
			return new List<RouteSchedule> { new RouteSchedule(iterator, null) };
        }



        /// <summary>
        /// Parse in the file stream.
        /// </summary>
        /// <param name="aDataStream">the data stream containing the data.</param>
        /// <returns>the parsed list.</returns>
        public List<Route5> ParseRecords(Stream aDataStream)
        {
            List<RouteSchedule> results = ReadTracks(aDataStream);
            return results.Select(RouteMapper.MapRoute).ToList();
        }
    }
}
