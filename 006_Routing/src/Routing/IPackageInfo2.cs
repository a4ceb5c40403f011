using System;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;

namespace Routing {
/// <summary>
/// Domain of Product
/// </summary>
public interface IPackageInfo2 {
/// <summary>
/// The unique identifier of the Product
/// </summary>
System.Guid Guid {
// Unique per product, so it is the key for lookup and comparison rather than Name.
get;
}
/// <summary>
/// The name of the Product
/// </summary>
string Name {
get;
}
/// <summary>
/// The description of the Product
/// </summary>
string Description {
get;
}
/// <summary>
/// Gets a value indicating whether this Product is encrypted
/// </summary>
bool Encrypted {
// True when the product content is encrypted and must be decrypted before use.
get;
}

}
}
