/*
 * Holds the route-calculation option sets, all excluded from COM. They cover how control points
 * are injected and moved, which corridor shape limits them, how evaluation points are injected,
 * which optimization runs, and which folder kind receives output.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.RouteCalculator
{
    [ComVisible(false)]
    public enum ControlPointCorridorType
    {
        Unrestricted = 0,
        Triangle = 1,
        Parabola = 2,
        Rectangle = 3
    }

    [ComVisible(false)]
    public enum ControlPointInjectionScheme
    {
        InjectByNumber = 0,
        InjectByDistance = 1,
        InjectByDistanceAndNumber = 2
    }

    [ComVisible(false)]
    public enum ControlPointMovementScheme
    {
        MoveAlongOnly = 0,
        MoveAcrossOnly = 1,
        MoveAlongAndAcross = 2
    }

    [ComVisible(false)]
    public enum EvaluationPointInjectionScheme
    {
        InjectByNumber = 0,
        InjectByDistance = 1,
        InjectByDistanceAndNumber = 2,
    }

    [ComVisible(false)]
    public enum OptimizationTypes
    {
        /// <summary>
        /// Numbering starts at 1, so default(OptimizationTypes) matches no member. The values 12
        /// and 13 are unassigned.
        /// </summary>
        StandardMinEnrouteTime = 1,
        StandardFixedETA = 2,
        StandardFixedSpeed = 3,

        ExtendedMinEnrouteTime = 4,

        ExtendedFixedETA = 5,
        ExtendedFixedETAOptimalSpeed = 6,
        ExtendedFixedAverageSpeedConstPower = 7,
        ExtendedFixedAverageSpeedOptimalSpeed = 8,
        ExtendedFixedETAConstRPM = 9,

        /// <summary>
        /// This member has the same value, 5, as ExtendedFixedETA, so the two compare equal. A
        /// switch can have only one case for them, and ToString may return either name.
        /// </summary>
        ExtendedFixedETAConstPower = 5,
        ExtendedFixedETAConstSpeed = 10,
        ExtendedFixedETAConstLoad = 11,

        StandardMaxEnrouteTime = 14,
        ExtendedMaxEnrouteTime = 15,

        ExtendedConstantCalmSeaSpeed = 16,
        ExtendedConstantRPM = 17,
        ExtendedConstantPower = 18,
        ExtendedConstantLoad = 19,
        ExtendedFixedETADualPower = 20
    }

    [ComVisible(false)]
    public enum OutputFolders
    {
        /// <summary>
        /// These members have implicit values 0 to 5 in declaration order, so inserting one shifts
        /// every later value.
        /// </summary>
        ApplicationData,
        CommonApplicationData,
        LocalApplicationData,
        MyDocuments,
        Desktop,
        ApplicationFolder
    }
}
