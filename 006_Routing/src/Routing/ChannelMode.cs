/*
 * Three modes valued 1, 2 and 255; zero has no name.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
internal enum ChannelMode {
Mode1 = 1,
Mode2 = 2,
Mode255 = 255,
}
}
