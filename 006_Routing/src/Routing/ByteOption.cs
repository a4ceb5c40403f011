/*
 * Two values stored in a byte; zero names no member.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
internal enum ByteOption : byte {
First = 1,
Second = 2,
}
}
