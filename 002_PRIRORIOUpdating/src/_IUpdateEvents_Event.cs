/*
 * Lists, as .NET events, the seven change notifications that UpdateState objects raise through
 * COM: one for licence changes, one for news and five for data changes. Subscribing goes through
 * the event provider.
 */
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    /// <summary>
    /// .NET events of the _IUpdateEvents source interface; the runtime routes each add and remove to
    /// _IUpdateEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_IUpdateEvents), typeof(_IUpdateEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IUpdateEvents_Event
    {
        event _IUpdateEvents_OnDataChange_LightsEventHandler OnDataChange_Lights;

        event _IUpdateEvents_OnDataChange_ADRS6EventHandler OnDataChange_ADRS6;

        /// <summary>
        /// The licensing KeyManager declares an OnLicenceChange event too, but with its own handler
        /// type, so a handler for one cannot be attached to the other.
        /// </summary>
        event _IUpdateEvents_OnLicenceChangeEventHandler OnLicenceChange;

        event _IUpdateEvents_OnNewsChangeEventHandler OnNewsChange;

        event _IUpdateEvents_OnDataChange_ADRS2EventHandler OnDataChange_ADRS2;

        event _IUpdateEvents_OnDataChange_ADRS1345EventHandler OnDataChange_ADRS1345;

        event _IUpdateEvents_OnDataChange_TotalTideEventHandler OnDataChange_TotalTide;
    }
}
