/*
 * Exposes a read-only bounding box as a LatLngRect, hidden from COM.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;

namespace Routing {
[ComVisibleAttribute(false)]
internal interface IGeoBounded {
LatLngRect BoundingBox {
get;
}

}
}
