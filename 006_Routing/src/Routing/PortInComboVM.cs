namespace Routing
{
    /// <summary>
    /// One entry of the planning page's port combo: wraps an auto-routing port; Name is what
    /// AddPort looks the port up by, and the combo shows ToString. (Callers named it
    /// OBBEBEX.Routing.PortInComboVM; a namespace OBBEBEX.Routing would hide the Routing namespace
    /// from every class in OBBEBEX, so it stands here.)
    /// </summary>
    public class PortInComboVM
    {
        private readonly Port2 _port;

        public PortInComboVM(Port2 port)
        {
            _port = port;
        }

        public string Name => _port.Name;

        public override string ToString()
        {
            return Name;
        }
    }
}
