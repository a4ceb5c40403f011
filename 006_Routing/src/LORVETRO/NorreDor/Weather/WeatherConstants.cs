namespace LORVETRO.NorreDor.Weather
{
    /// <summary>
    /// Named texts of the weather data facade.
    /// </summary>
    internal static class WeatherConstants
    {
        /// <summary>Start of the message of a hindcast lookup that fails.</summary>
        public const string HindcastReadError = "Hindcast weather data could not be read. ";
    }
}
