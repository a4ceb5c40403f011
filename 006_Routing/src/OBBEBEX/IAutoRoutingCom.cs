/*
 * A COM-visible interface with one call that returns the ports as a single string.
 */
using System.Runtime.InteropServices;

namespace OBBEBEX
{
    [ComVisible(true), Guid("A17CA391-B03C-4F79-B944-FB7C3DE8B3B8")]
    public interface IAutoRoutingCom
    {
        string GetPorts();
    }
}
