/*
 * Lets the user edit a route's planned bow and aft drafts as plain numbers in the default distance
 * unit. It converts the route's Length2 values to numbers on load and turns each change back into
 * a Length2 on the route. Each change is also sent as an UpdateRouteDBRequest message.
 * DistanceUnits must be set before the draft setters run, because they tag the stored value with
 * it.
 */
using System.ComponentModel;

namespace Routing {
    internal class DraftPlanViewModel : NotifyPropertyChangedBase {
        public DraftPlanViewModel() {
            // Designer-only sample values. No route is attached, so the setters only store the
            // numbers.
            if (DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject())) {
                PlannedBowDraft = 5.3;
                PlannedAftDraft = 5.4;
                DistanceUnits = Length2.LengthUnit.Meters;
            }
        }
        public DraftPlanViewModel(Route5 route, WindowMessenger messenger) {
            Route = route;
            // The messenger is assigned before the drafts because, with a non-null route, the
            // draft setters below already call SendRouteUpdate. With a null route, the units keep
            // their default value and both drafts stay 0.
            this.messenger = messenger;
            if (Route != null) {
                DistanceUnits = ModeProvider.GetDefaultMode();
                Length2 planned = route.PlannedBowDraft;
                PlannedBowDraft = planned.ValueIn(DistanceUnits);
                planned = route.PlannedAftDraft;
                PlannedAftDraft = planned.ValueIn(DistanceUnits);
            }
        }

        private double plannedBowDraft;

        public double PlannedBowDraft
        {
            get { return plannedBowDraft; }
            set
            {
                // The route is written and the message sent only when SetProperty returns true and
                // a route is attached.
                if (this.SetProperty(ref plannedBowDraft, value, "PlannedBowDraft") && Route != null)
                {
                    Route.PlannedBowDraft = new Length2(plannedBowDraft, DistanceUnits);
                    SendRouteUpdate("PlannedBowDraft");
                }
            }
        }

        private double plannedAftDraft;

        public double PlannedAftDraft
        {
            get { return plannedAftDraft; }
            set
            {
                if (this.SetProperty(ref plannedAftDraft, value, "PlannedAftDraft") && Route != null)
                {
                    Route.PlannedAftDraft = new Length2(plannedAftDraft, DistanceUnits);
                    SendRouteUpdate("PlannedAftDraft");
                }
            }
        }

        private void SendRouteUpdate(string propertyName) {
            // The Property field is read from the route after the setter has stored the new
            // Length2, so it carries the route's own text for that draft.
            Mercury.QueueAndNotify(new XmlMessage("UpdateRouteDBRequest")
                .AddField("ID", Route.Id)
                .AddField("ObjectName", propertyName)
                .AddField("Property", Route.Properties.GetString(propertyName)));
        }

        private Length2.LengthUnit distanceUnits;

        public string DistanceUnitSuffix
        {
            get { return Length2.UnitSymbol(DistanceUnits); }
        }

        private Length2.LengthUnit DistanceUnits
        {
            get { return distanceUnits; }
            set { distanceUnits = value; }
        }

        private Route5 route;

        public Route5 Route
        {
            get { return route; }
            private set { route = value; }
        }

        private readonly WindowMessenger messenger;

        public WindowMessenger Mercury
        {
            get { return messenger; }
        }

        /// <summary>
        /// Requires a non-null Route. After a unit change the converted numbers differ, so the
        /// setters write them back and send updates. DistanceUnitSuffix is raised by hand because
        /// DistanceUnits raises no change itself.
        /// </summary>
        internal void Refresh() {
            DistanceUnits = ModeProvider.GetDefaultMode();
            Length2 planned = Route.PlannedBowDraft;
            PlannedBowDraft = planned.ValueIn(DistanceUnits);
            planned = Route.PlannedAftDraft;
            PlannedAftDraft = planned.ValueIn(DistanceUnits);
            OnPropertyChanged("DistanceUnitSuffix");
        }
    }
}
