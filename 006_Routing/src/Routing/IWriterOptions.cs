using System;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;

namespace Routing {
[ComVisibleAttribute(false)]
public interface IWriterOptions {
/// <summary>
/// EtaString has only a getter, so callers set Eta and read this back.
/// </summary>
string EtaString {
get;
}
/// <summary>
/// Null means no ETA has been given.
/// </summary>
System.Nullable<System.DateTime> Eta {
get;
set;
}
bool EtaFixed {
get;
set;
}
string Name {
get;
set;
}
string Comment {
get;
set;
}
/// <summary>
/// Whether the row is shown indented, as the rows of waypoints that are not significant are.
/// </summary>
bool IsIndented {
get;
set;
}

}
}
