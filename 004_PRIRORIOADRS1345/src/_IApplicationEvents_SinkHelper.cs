/*
 * Receives the server's event calls as an _IApplicationEvents implementation and passes each call
 * to the single delegate it holds for that event.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PRIRORIO.ADRS1345
{
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IApplicationEvents_SinkHelper : _IApplicationEvents
    {
        /// <summary>
        /// The Advise cookie the event provider stores so it can later Unadvise this sink.
        /// </summary>
        public int m_dwCookie;
        public _IApplicationEvents_ScrollToExtentsEventHandler m_ScrollToExtentsDelegate;
        public _IApplicationEvents_OnDataChangedEventHandler m_OnDataChangedDelegate;
        public _IApplicationEvents_ScrollToPositionEventHandler m_ScrollToPositionDelegate;

        /// <summary>
        /// A helper holds one handler for one event, so the other two methods find null and ignore
        /// the call.
        /// </summary>
        public void ScrollToPosition(double a, double b)
        {
            if (m_ScrollToPositionDelegate != null)
            {
                m_ScrollToPositionDelegate(a, b);
                return;
            }
        }

        public void ScrollToExtents(double a, double b, double c, double d)
        {
            if (m_ScrollToExtentsDelegate != null)
            {
                m_ScrollToExtentsDelegate(a, b, c, d);
                return;
            }
        }

        public void OnDataChanged()
        {
            if (m_OnDataChangedDelegate != null)
            {
                m_OnDataChangedDelegate();
                return;
            }
        }

        /// <summary>
        /// Internal, so only this assembly creates sinks; each starts with no cookie and no
        /// handlers.
        /// </summary>
        internal _IApplicationEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_ScrollToPositionDelegate = null;
            m_ScrollToExtentsDelegate = null;
            m_OnDataChangedDelegate = null;
        }
    }
}
