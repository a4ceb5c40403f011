/*
 * Resolves a named value for a route, first asking the wrapped RouteHeader and only then falling
 * back to values computed from the Route5 model. Resolve compares the requested name against a
 * fixed series of resource-string keys through IsMatch. A match sends it to a helper that reads
 * the model's name or comment, the first or last waypoint's ETA, the total duration or the
 * distance. A name matching no key is looked up in the model's property attributes. Helpers return
 * OptionValue.Disabled when they have nothing to report, so a caller sees a disabled value rather
 * than an exception. The three fields are assigned only in the constructor.
 */
using System;
using System.Linq;
using System.Text;

namespace Routing
{
    internal class RouteResolver : IPackageResolver
    {
        private RouteHeader _service;
        private readonly RouteInfo _routeFeatures;
        private readonly Route5 _routeModel;

        #region Constructor(s)

        public RouteResolver(RouteHeader service, Route5 model, RouteInfo features)
        {
            _service = service;
            _routeModel = model;
            _routeFeatures = features;
        }

        #endregion Constructor(s)

        #region Properties

        public RouteInfo RouteFeatures { get { return _routeFeatures; } }

        public Route5 RouteModel { get { return _routeModel; } }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Gets the route value for the given name.
        /// </summary>
        /// <param name="name">The value name.</param>
        /// <returns>The value with the given name.</returns>
        public OptionValue Resolve(string name)
        {
            var data = _service.Resolve(name);
            // The service's answer wins whenever it is enabled, so a name it already handles never
            // reaches the model-based keys below, even if it matches one of them.
            if (data.IsEnabled)
            {
                return data;
            }

            // Keys are tested in this order and the first match returns; a name matching none of
            // them falls through to the model's property attributes and then to Disabled.
            if (IsMatch(name, ResourceStrings.GetString(22417)))
            {
                return OptionValue.Create(RouteModel.Name);
            }
            if (IsMatch(name, ResourceStrings.GetString(27838)))
            {
                return OptionValue.Create(RouteModel.Comment);
            }
            if (IsMatch(name, ResourceStrings.GetString(36755)))
            {
                return GetStartEta();
            }
            if (IsMatch(name, ResourceStrings.GetString(36790)))
            {
                return GetStartTime();
            }
            if (IsMatch(name, ResourceStrings.GetString(36817)))
            {
                return GetStartDate();
            }
            if (IsMatch(name, ResourceStrings.GetString(36844)))
            {
                return GetEndEta();
            }
            if (IsMatch(name, ResourceStrings.GetString(36861)))
            {
                return GetEndTime();
            }
            if (IsMatch(name, ResourceStrings.GetString(36886)))
            {
                return GetEndDate();
            }
            if (IsMatch(name, ResourceStrings.GetString(36911)))
            {
                return GetDurationValue();
            }
            if (IsMatch(name, ResourceStrings.GetString(28064)))
            {
                return GetTotalDistanceValue();
            }
            // Custom attributes are checked last, so an attribute whose name equals one of the
            // fixed keys, bare or prefixed, is shadowed by the built-in value.
            if (RouteModel.Properties.HasAttribute(name))
            {
                return OptionValue.Create(RouteModel.Properties.GetString(name));
            }
            return OptionValue.Disabled;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns the route's total distance in nautical miles, formatted with a resource-provided
        /// format string, or Disabled when the distance has no value.
        /// </summary>
        private OptionValue GetTotalDistanceValue()
        {
            var distance = RouteExtensions2.GetTotalDistance(RouteModel);
            if (distance.HasValue)
            {
                return OptionValue.Create(distance.Format(Length2.LengthUnit.NauticalMiles, ResourceStrings.GetString(7625), null));
            }
            return OptionValue.Disabled;
        }

        /// <summary>
        /// FirstOrDefault and LastOrDefault yield null on an empty waypoint list, which FormatEta
        /// turns into Disabled; with a single waypoint the start and end values come from the same
        /// waypoint.
        /// </summary>
        private OptionValue GetStartEta()
        {
            return FormatEta(RouteModel.Waypoints.FirstOrDefault());
        }

        private OptionValue GetEndEta()
        {
            return FormatEta(RouteModel.Waypoints.LastOrDefault());
        }

        private OptionValue GetEndDate()
        {
            return FormatEtaDate(RouteModel.Waypoints.LastOrDefault());
        }

        private OptionValue GetEndTime()
        {
            return FormatEtaTime(RouteModel.Waypoints.LastOrDefault());
        }

        private OptionValue GetStartDate()
        {
            return FormatEtaDate(RouteModel.Waypoints.FirstOrDefault());
        }

        private OptionValue GetStartTime()
        {
            return FormatEtaTime(RouteModel.Waypoints.FirstOrDefault());
        }

        /// <summary>
        /// Formats the ETA of the given waypoint.
        /// </summary>
        /// <param name="waypoint">The waypoint.</param>
        /// <returns>The formatted ETA.</returns>
        private OptionValue FormatEta(Waypoint4 waypoint)
        {
            return FormatEta(waypoint, ResourceStrings.GetString(16431));
        }

        private OptionValue FormatEtaDate(Waypoint4 waypoint)
        {
            return FormatEta(waypoint, ResourceStrings.GetString(36946));
        }

        private OptionValue FormatEtaTime(Waypoint4 waypoint)
        {
            return FormatEta(waypoint, ResourceStrings.GetString(28834));
        }

        /// <summary>
        /// Shared by the three formatting variants, which differ only in the format string; the ETA
        /// is rendered with the current culture, so the text depends on the user's locale settings.
        /// </summary>
        private OptionValue FormatEta(Waypoint4 waypoint, string format)
        {
            // A null waypoint and a missing ETA both give Disabled rather than an empty string.
            if (waypoint == null)
            {
                return OptionValue.Disabled;
            }

            if (!waypoint.Eta.HasValue)
            {
                return OptionValue.Disabled;
            }

            var datetime = waypoint.Eta.Value;
            return OptionValue.Create(datetime.ToString(format, System.Globalization.CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Compares case-insensitively with the invariant culture, accepting either the bare key or
        /// the key with a resource-string prefix in front; with prefix P and key K, both "k" and
        /// "pk" match.
        /// </summary>
        private bool IsMatch(string name_1, string name_2)
        {
            if (name_1.Equals(name_2, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (name_1.Equals(ResourceStrings.GetString(36949) + name_2, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only a strictly positive duration is reported, formatted by ToFriendlyDuration with 2 as
        /// its second argument; a zero or negative span gives Disabled.
        /// </summary>
        private OptionValue GetDurationValue()
        {
            var span = RouteExtensions2.GetDuration(RouteModel);
            if (span > TimeSpan.Zero)
            {
                return OptionValue.Create(GeneralExtensions.ToFriendlyDuration(span, 2));
            }
            return OptionValue.Disabled;
        }

        #endregion Private Methods
    }
}
