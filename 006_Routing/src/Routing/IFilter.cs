/*
 * A single predicate that decides whether a given data series is accepted.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
internal interface IFilter {
bool Matches(IDataSeries series);
}
}
