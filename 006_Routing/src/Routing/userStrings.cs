namespace Routing
{
    /// <summary>
    /// String resources of the route import readers (XmlRouteReader, ZipRouteReader). The resource
    /// file behind them is not in the sources; these are plain values of this project: the
    /// element and attribute names follow the member names, the messages are plain text.
    /// </summary>
    internal static class userStrings
    {
        /// <summary>
        /// Both extensions carry their leading dot, which is the form Path.GetExtension returns.
        /// </summary>
        internal static string S_FILEFILTER_ROUTEIMPORT_KNT => ".knt";
        internal static string S_FILEEXT_ROUTEIMPORT_ZIP => ".zip";
        internal static string S_FILEFORMAT_ROUTEIMPORT_ZIP_NO_KNT => "The archive must hold exactly one route file.";
        /// <summary>
        /// This prefix ends in a space so the text that failed to parse can follow it, as in "Not a
        /// boolean value: yes".
        /// </summary>
        internal static string S_FILEFORMAT_BAD_BOOLEAN => "Not a boolean value: ";

        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_RouteName => "RouteName";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_ROOT_RQD => "The route file has no route root element.";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_EMPTY => "The route file holds no waypoints.";
        /// <summary>
        /// Like the version message, this ends with ": " so the namespace found can be appended.
        /// </summary>
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE => "Unsupported route file namespace: ";
        /// <summary>
        /// There is one namespace URI per format version: 1.0, 2.1, 2.2 and 2.9. XML namespaces
        /// compare as exact, case-sensitive strings, so a different case or a trailing slash makes
        /// a different namespace.
        /// </summary>
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE_10 => "urn:route:knt:1.0";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE_21 => "urn:route:knt:2.1";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE_22 => "urn:route:knt:2.2";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_NAMESPACE_29 => "urn:route:knt:2.9";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_VERSION => "Version";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_VERSION_1 => "1";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_VERSION_3 => "3";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_VERSION_PLANEDGE => "PlanEdge";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_INVALID_VERSION => "Unsupported route file version: ";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_DOT => ".";

        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_NAME => "Name";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_VALUE => "Value";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_ID => "Id";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_LAT => "Lat";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_LON => "Lon";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_SPEED => "Speed";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_ETA => "Eta";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_ATZ => "Atz";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_CURRCOURSE => "CurrCourse";

        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE => "PolRoute";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTEPOINT => "PolRoutePoint";
        /// <summary>
        /// This has the same text as S_FILEFORMAT_ROUTEIMPORT_KNT_ID, but changing one leaves the
        /// other as it is.
        /// </summary>
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_ID => "Id";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_SEQ => "Seq";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLROUTE_TURNRADIUS => "TurnRadius";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLPOS => "PolPos";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLDIR => "PolDir";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLJUNCTS => "PolJuncts";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEGS => "PolLegs";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEGS_PLANNEDGE => "PolLegsPlanEdge";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG => "PolLeg";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_GCIRCLE => "GCircle";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_PLANNEDPORTXTK => "PlannedPortXtk";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_POLLEG_PLANNEDSTBDXTK => "PlannedStbdXtk";
        /// <summary>
        /// true, false, 1 and 0 are the four lexical forms of an XML Schema boolean. Text such as
        /// "True" or "yes" is not among them.
        /// </summary>
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_GCIRCLE_TRUE => "true";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_GCIRCLE_FALSE => "false";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_GCIRCLE_1 => "1";
        internal static string S_FILEFORMAT_ROUTEIMPORT_KNT_GCIRCLE_0 => "0";
    }
}
