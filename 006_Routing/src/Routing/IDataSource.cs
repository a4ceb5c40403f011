/*
 * Contract for a titled, described source of licence entries that callers can list, search by
 * text, refresh and reset, with a settable change callback.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    public interface IDataSource
    {
        string Title();
        string Description();
        /// <summary>
        /// The 200 default is compiled into each call that omits range, so changing it here does
        /// not affect already-compiled callers.
        /// </summary>
        System.Collections.Generic.IList<LicenceEntry> FindItems(string text, double range = 200d);
        void Refresh();
        System.Collections.Generic.IList<LicenceEntry> GetAll();
        System.Action DataChanged
        {
            get;
            set;
        }

        void Reset();
    }
}
