using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
/// <summary>
/// HasMore tells whether items exist beyond those the enumeration yields.
/// </summary>
internal interface IPagedSequence<T> : System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable {
bool HasMore {
get;
}

}
}
