using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;

namespace Routing {
/// <summary>
/// Represents grid producer its nominal point acquisition sequence.
/// </summary>
[ComVisibleAttribute(false)]
public enum AxisOrder {
/// <summary>
/// Represents LongitudeAxis is producer's the primary axis.
/// </summary>
[System.Xml.Serialization.XmlEnumAttribute("incrementLongitudeFirst")]
IncrementLongitudeFirst = 0,
/// <summary>
/// Represents LatitudeAxis is producer's the primary axis.
/// </summary>
[System.Xml.Serialization.XmlEnumAttribute("incrementLatitudeFirst")]
IncrementLatitudeFirst = 1,
}
}
