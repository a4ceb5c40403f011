/*
 * Declares a dispatch-only COM event interface, matched by its GUID, with seven parameterless
 * notifications that a COM source invokes by DispIds 1 through 7.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    [ComImport]
    [Guid("20AC2661-77AA-4067-82BC-BA8393A007D4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IUpdateEvents
    {
        /// <summary>
        /// The source calls each member by its DispId, not by member order or name.
        /// </summary>
        [DispId(1)]
        void OnDataChange_Lights();

        [DispId(2)]
        void OnDataChange_ADRS6();

        [DispId(3)]
        void OnLicenceChange();

        [DispId(4)]
        void OnNewsChange();

        [DispId(5)]
        void OnDataChange_ADRS2();

        [DispId(6)]
        void OnDataChange_ADRS1345();

        [DispId(7)]
        void OnDataChange_TotalTide();
    }
}
