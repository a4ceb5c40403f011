using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
/// <summary>
/// IsClosed tells whether the points form a closed ring rather than an open path.
/// </summary>
internal interface IPagedSequence<T> : System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable {
bool IsClosed {
get;
}

}
}
