/*
 * Three ordered phases, Initial through Complete; Initial is zero, the default.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
internal enum Phase3 {
Initial = 0,
Active = 1,
Complete = 2,
}
}
