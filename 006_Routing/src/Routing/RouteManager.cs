/*
 * Keeps a list of routing service options in step with the licence. Options are loaded from an
 * InstrumentCatalog only while the current licence allows automatic routing, and each option's
 * Open flag is then overridden from a saved text state in PricingConfig. Start discards that saved
 * state and reloads the defaults, Stop writes the state back, and licence changes clear or reload
 * the list. Subscribers learn of each reload through Changed.
 */
namespace Routing
{
    using System.Collections.Generic;
    using System.Linq;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class RouteManager : INotifier
    {
        private List<ServiceOption> options;
        private LicenseManager licenseManager;
        private System.Action recalculateRouting;

        public RouteManager(LicenseManager manager, System.Action onRecalculate)
        {
            licenseManager = manager;
            options = new System.Collections.Generic.List<ServiceOption>();
            recalculateRouting = onRecalculate;

            licenseManager.LicenceChanged += OnLicenceChanged;
        }

        public event ChangedHandler Changed;

        /// <summary>
        /// Reloads the options when automatic routing is licensed.
        /// </summary>
        public void Reset()
        {
            if (licenseManager.CurrentLicence.AutoRouting)
            {
                RefreshOptions();
            }
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        public System.Collections.Generic.List<ServiceOption> Items
        {
            get { return options; }
        }

        /// <summary>
        /// Handles a change of the licence.
        /// </summary>
        /// <param name="licence">
        /// The licence.
        /// </param>
        private async void OnLicenceChanged(Licence licence)
        {
            // Clearing runs first, so losing AutoRouting empties the list. The second check then
            // reloads only when the list is empty and the new licence allows it. If AutoRouting
            // stays on and options are already loaded, the list is left as it is.
            if (options.Any())
            {
                if (!licence.AutoRouting)
                {
                    options.Clear();
                }
            }

            if (!options.Any())
            {
                if (licence.AutoRouting)
                {
                    RefreshOptions();
                }
            }
        }

        private void RefreshOptions()
        {
            // Update our local list with the latest configured options.
            var catalog = new InstrumentCatalog();
            // A new catalog is read on each call and the list is cleared first, so repeated
            // refreshes never duplicate options; each Open starts at OpenByDefault.
            options.Clear();
            options.AddRange(catalog.RoutingPoints.Select((point) => new ServiceOption
            {
                ShortCode = point.ShortCode,
                Name = point.Name,
                Open = point.OpenByDefault,
                OpenByDefault = point.OpenByDefault
            }));
            // The saved state is applied only after the list is filled because it matches entries
            // by short code. Changed fires after those overrides are in place.
            ReadRouteState();
            OnChanged();
        }

        /// <summary>
        /// Clears the saved state and reloads the options.
        /// </summary>
        public void Start()
        {
            // Emptying the saved state first means ReadRouteState finds no entries, so every
            // option returns to OpenByDefault before routing is recalculated.
            PricingConfig.RouteState = string.Empty;
            RefreshOptions();

            RecalculateRouting();
        }

        /// <summary>
        /// Saves the state of the options.
        /// </summary>
        public void Stop()
        {
            WriteRouteState();
        }

        public bool IsReady { get { return options.Any(); } }

        /// <summary>
        /// Gets a value indicating whether any option is not at its default.
        /// </summary>
        public bool IsValid { get { return options.Any(option => !option.isDefault); } }

        /// <summary>
        /// Writes the route state.
        /// </summary>
        private void WriteRouteState()
        {
            // Only options whose isDefault is false are saved, each as its short code with 1 for
            // open or 0 for closed. ReadRouteState splits on ';' and ',', so both resource formats
            // need that layout for the state to read back.
            var list = options
                .Where(option => !option.isDefault)
                .Select(option => string.Format(ResourceStrings.GetString(81800), option.ShortCode, option.Open ? 1 : 0));

            PricingConfig.RouteState = string.Join(ResourceStrings.GetString(17223), list);
        }

        /// <summary>
        /// Reads the route state.
        /// </summary>
        private void ReadRouteState()
        {
            string[] splitPredicates = PricingConfig.RouteState
                .Split(new char[]{';'}, System.StringSplitOptions.RemoveEmptyEntries);
            if (splitPredicates.Any())
            {
                foreach (var item in splitPredicates)
                {
                    var itemParts = item.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                    // An entry without exactly two parts wipes the whole saved state and stops,
                    // while entries read before it stay applied. For "ab,1;xy", option ab opens,
                    // then "xy" clears the state.
                    if (itemParts.Length != 2)
                    {
                        PricingConfig.RouteState = string.Empty;
                        return;
                    }
                    else
                    {
                        // Codes compare case-insensitively and unknown codes are skipped. Any
                        // number other than 1 closes the option, and a non-numeric value makes
                        // Convert.ToInt32 throw a FormatException.
                        var predicate = options.FirstOrDefault(option => option.ShortCode.Equals(itemParts[0], System.StringComparison.InvariantCultureIgnoreCase));
                        if (predicate != null)
                        {
                            predicate.Open = System.Convert.ToInt32(itemParts[1]) == 1 ? true : false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether routing is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get => PricingConfig.LoadLibertyLytens;
            set => PricingConfig.LoadLibertyLytens = value;
        }

        private void RecalculateRouting()
        {
            if (recalculateRouting != null)
                recalculateRouting();
        }

        private void OnChanged()
        {
            // The delegate is copied to a local first so that a subscriber leaving between the
            // null check and the call cannot cause a null reference.
            var handler = Changed;
            if (handler != null)
                handler();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public delegate void ChangedHandler();
    }
}
