/*
 * Wraps an OtherRoute as an entry in a list of views that can be switched. Setting Active or
 * Showing writes through to the route and reports the change through the callback, together with
 * the route Id. The switch command reports Switched and then Opened, while double-click reports
 * only Switched. The parameterless constructor fills in sample data only in design mode.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Routing
{
    internal class ViewSwitchItem : NotifyPropertyChangedBase
    {

        /// <summary>
        /// The kind of change is passed as the first callback argument. The route Id and a flag
        /// follow it.
        /// </summary>
        public enum ViewChange
        {
            ActiveChanged,
            Opened,
            ShowingChanged,
            Switched
        }

        private OtherRoute myTracker;

        private Action<ViewChange, int, bool> trackerActionChanged;

        private bool isCurrentView;

        private bool canSwitch;

        public ViewSwitchItem()
        {
            // Sample values are set only in the designer. Outside it, this constructor sets
            // nothing.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                myTracker = new OtherRoute() { Name = "TestModeText", Active = true };
                IsCurrentView= true ;
                CanSwitch = false;
            }
        }
        public ViewSwitchItem(OtherRoute tracker, bool isCurrentView, Action<ViewChange, int, bool> trackerActionChanged)
        {
            this.myTracker = tracker;
            this.IsCurrentView = isCurrentView;
            // Only a view that is not current can be switched to.
            this.CanSwitch = !isCurrentView;
            this.trackerActionChanged = trackerActionChanged;
            this.SwitchToCommand = new RelayCommand2(SwitchToTrip);
            this.DoubleClickCommand = new RelayCommand2(ZoomInOnTracker); 
        }

        public string Name => myTracker.Name;

        public bool Active
        {
            get
            {
                return myTracker.Active;
            }
            set
            {
                // The callback runs only on a real change and receives the new Active value.
                if (myTracker.Active != value)
                {
                    myTracker.Active = value;
                    OnPropertyChanged(nameof(Name));
                    trackerActionChanged(ViewChange.ActiveChanged, myTracker.Id, value);
                }
            }
        }

        public bool ShowSwitchButton => !IsCurrentView;

        public bool Showing
        {
            get
            {
                return !myTracker.HiddenOnChart;
            }
            set
            {
                // Showing is the inverse of HiddenOnChart, so equal values mean a change is
                // needed. The callback receives the new HiddenOnChart value. For example, hiding a
                // visible route sends (ShowingChanged, Id, true).
                if (myTracker.HiddenOnChart == value)
                {
                    myTracker.HiddenOnChart = !value;
                    OnPropertyChanged(nameof(Active));
                    trackerActionChanged(ViewChange.ShowingChanged, myTracker.Id, myTracker.HiddenOnChart);
                }
            }
        }

        public bool IsCurrentView { get => isCurrentView; set => isCurrentView=value; }
        /// <summary>
        /// CanSwitch raises notification through SetProperty, while IsCurrentView raises none.
        /// </summary>
        public bool CanSwitch { get => canSwitch; set => SetProperty(ref canSwitch, value); }
      

        public RelayCommand2 SwitchToCommand { get; set; }
        public RelayCommand2 DoubleClickCommand { get; set; }

        private void SwitchToTrip()
        {
            // Switched is reported before Opened, in that order.
            trackerActionChanged(ViewChange.Switched, myTracker.Id, true);
            trackerActionChanged(ViewChange.Opened, myTracker.Id, true);
        }

        private void ZoomInOnTracker()
        {
            trackerActionChanged(ViewChange.Switched, myTracker.Id, true);
        }

        
    }
}
