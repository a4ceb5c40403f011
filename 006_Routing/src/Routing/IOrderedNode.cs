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
        bool IsIncluded(string cellName);
        void SetIncluded(string cellName, bool included);
        /// <summary>
        /// Both take an order element and a chart list: ReplaceOrder starts the order afresh from
        /// them, MergeIntoOrder adds them to the current order.
        /// </summary>
        void ReplaceOrder(XElement element, List<ChartLicenceOption> options);
        void MergeIntoOrder(XElement element, List<ChartLicenceOption> options);
    }
}
