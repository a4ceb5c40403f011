/*
 * Four levels valued 1, 100, 101 and 255; none is zero.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
internal enum PriorityLevel {
Level1 = 1,
Level100 = 100,
Level101 = 101,
Level255 = 255,
}
}
