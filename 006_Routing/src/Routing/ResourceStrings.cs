namespace Routing
{
    // Placeholder: the real values are hidden in the shipped program and are not restored here.
    // A string is "s" followed by its id.
    internal static class ResourceStrings
    {
        /// <summary>
        /// Every id maps to a value, including unknown and negative ids, so a lookup never fails or
        /// yields null. For example, 42 gives "s42".
        /// </summary>
        public static string GetString(int id) => "s" + id;
        // Named members (ItemCatalog3): "s" followed by the member name.
        public static string IAI => "s" + nameof(IAI);
        public static string ISU_Gemini_NVS => "s" + nameof(ISU_Gemini_NVS);
        public static string ISU_Gemini_VR => "s" + nameof(ISU_Gemini_VR);
        public static string ISU_Titan_Sylix => "s" + nameof(ISU_Titan_Sylix);
        public static string ISU_Micro_Sylix => "s" + nameof(ISU_Micro_Sylix);
        public static string Pro_Titan_Sylix => "s" + nameof(Pro_Titan_Sylix);
        public static string GL_Titan_Sylix => "s" + nameof(GL_Titan_Sylix);
        public static string Other_GPS_Watchmate => "s" + nameof(Other_GPS_Watchmate);
        public static string FleetCover => "s" + nameof(FleetCover);
        public static string Automatic_Meter_Reader_w__Aptus_CELL => "s" + nameof(Automatic_Meter_Reader_w__Aptus_CELL);
        public static string Automatic_Meter_Reader_w__Aptus_WIRED => "s" + nameof(Automatic_Meter_Reader_w__Aptus_WIRED);
        public static string Fuel_Master__Aptus_CELL => "s" + nameof(Fuel_Master__Aptus_CELL);
        public static string Fuel_Master__Aptus_WIRED => "s" + nameof(Fuel_Master__Aptus_WIRED);
        public static string Pro_Secure__NeverLock_ => "s" + nameof(Pro_Secure__NeverLock_);
        public static string Fuel_Marshal__Wired_ => "s" + nameof(Fuel_Marshal__Wired_);
        public static string ISU_Gemini_VR_w__Aptus_Cell => "s" + nameof(ISU_Gemini_VR_w__Aptus_Cell);
        public static string GeoLink_Argus_xl => "s" + nameof(GeoLink_Argus_xl);
        public static string Pro_Microlock_I => "s" + nameof(Pro_Microlock_I);
        public static string GL_ML_Sylix => "s" + nameof(GL_ML_Sylix);
        public static string Mate_Rhino => "s" + nameof(Mate_Rhino);
        public static string ISU_Titan_Sylix_tTALK_Variant => "s" + nameof(ISU_Titan_Sylix_tTALK_Variant);
    }
}
