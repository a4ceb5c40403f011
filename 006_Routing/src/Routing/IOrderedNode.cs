using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Xml.Linq;
using Ionic.Zlib;

namespace Routing
{
    internal interface IOrderedNode
    {
        /// <summary>
        /// Has only a getter, so this interface gives no way to set the order.
        /// </summary>
        bool HasOrder
        {
            get;
        }
        bool HasEntry(string name);
        void SetFlag(string name, bool value);
        /// <summary>
        /// Load and Save take the same element and the same option list. Changing the layout in one
        /// of them means changing the other to match, or saved options will not read back.
        /// </summary>
        void LoadChildren(XElement element, List<ChartLicenceOption> options);
        void SaveChildren(XElement element, List<ChartLicenceOption> options);
    }
}
