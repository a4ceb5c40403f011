namespace Routing
{
    /// <summary>
    /// The messages ResistanceCorrectionModel gives when a value lies outside its model-test
    /// table; each takes the value as {0}.
    /// </summary>
    internal static class StaticResource
    {
        internal static string reference_temperature_not_found_in_table_range_ext
        {
            get { return "Draught {0} is outside the range of the model test table."; }
        }

        internal static string reference_reduced_temperature_not_found_in_range
        {
            get { return "Trim {0} is outside the range of the model test table."; }
        }

        internal static string reference_reduced_trim_not_found_in_table_range
        {
            get { return "Trim {0} is outside the range of the model test table."; }
        }

        internal static string V_not_found_in_MTO_table_range
        {
            get { return "Speed {0} is outside the range of the model test table."; }
        }
    }
}
