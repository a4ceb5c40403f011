using System;
using System.Runtime.InteropServices;

namespace OBBEBEX
{
    /// <summary>
    /// Changing the Guid or member order breaks the COM layout the host relies on.
    /// </summary>
    [Guid("476D0D61-8F9E-4367-8F43-5C1A7B6732F0"), ComVisible(true)]
    public interface IObbebexPaneCom
    {
        IntPtr HWnd { get; }
        /// <summary>
        /// This is a separate step from creation through MakeOBBEBEXPane.
        /// </summary>
        void Initialise();
        void TearDown();
        void UpdateValueFormats();
        void SetTheme(int themeId);
    }
}
