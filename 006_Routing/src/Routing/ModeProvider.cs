namespace Routing
{
    /// <summary>
    /// Reads the saved unit settings.
    /// </summary>
    internal class ModeProvider
    {
        #region Public Methods and Operators

        /// <summary>
        /// Gets the saved distance unit.
        /// </summary>
        /// <returns>
        /// The <see cref="Length2.LengthUnit"/>.
        /// </returns>
        public static Length2.LengthUnit GetMode()
        {
            // Stays 0 when the setting is missing or not a number, which selects nautical miles.
            int mode = 0;
            int.TryParse(
                AppConfiguration.GetSetting(AppConfiguration.ApplicationKey + ResourceStrings.GetString(47691), ResourceStrings.GetString(47708), mode.ToString()),
                out mode);

            // Saved values: 1 = miles, 2 = kilometres, anything else = nautical miles.
            switch (mode)
            {
                case 1:
                    return Length2.LengthUnit.Miles;
                case 2:
                    return Length2.LengthUnit.Kilometers;
                default:
                    return Length2.LengthUnit.NauticalMiles;
            }
        }

        /// <summary>
        /// Gets the saved version.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public static int GetSavedVersion()
        {
            // Returns 0 when the setting is absent or unparsable.
            int version = 0;
            int.TryParse(
                AppConfiguration.GetSetting(AppConfiguration.ApplicationKey + ResourceStrings.GetString(47691), ResourceStrings.GetString(47727), version.ToString()),
                out version);
            return version;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the saved default height unit.
        /// </summary>
        /// <returns>
        /// The <see cref="Length2.LengthUnit"/>.
        /// </returns>
        internal static Length2.LengthUnit GetDefaultMode()
        {
            int mode = 0;
            int.TryParse(
                AppConfiguration.GetSetting(AppConfiguration.ApplicationKey + ResourceStrings.GetString(47691), ResourceStrings.GetString(47740), mode.ToString()),
                out mode);

            // Only a saved 0 (or a missing or unparsable value) gives feet; any other number gives
            // metres.
            switch (mode)
            {
                case 0:
                    return Length2.LengthUnit.Feet;
                default:
                    return Length2.LengthUnit.Meters;
            }
        }

        /// <summary>
        /// Gets the angle style matching the saved distance unit.
        /// </summary>
        /// <returns>
        /// The <see cref="Angle3.AngleUnit"/>.
        /// </returns>
        internal static Angle3.AngleUnit GetStyle()
        {
            // Derived from the distance unit on each call, so it is never stored separately.
            switch (GetMode())
            {
                case Length2.LengthUnit.Kilometers:
                    return Angle3.AngleUnit.Seconds;
                case Length2.LengthUnit.Miles:
                    return Angle3.AngleUnit.Hours;
                default:
                    return Angle3.AngleUnit.Minutes;
            }
        }

        #endregion
    }
}
