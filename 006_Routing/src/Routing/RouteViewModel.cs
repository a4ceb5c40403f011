/*
 * View model for one route entry in a WPF view: it holds the route's name, open state, short code,
 * click command and waypoint, and raises PropertyChanged so bindings refresh. It is built either
 * from raw values or from a Harbour, and in the Harbour case the waypoint is left invalid.
 * SendWaypointMessage turns WaypointId into an XML message and queues it on the WindowMessenger
 * supplied at construction. Ids below 1 produce no message.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;


namespace Routing
{
    internal class RouteViewModel : INotifyPropertyChanged
    {
        #region Constructor
        public RouteViewModel()
        {
            // The parameterless constructor exists only for the designer, where it fills sample
            // values. At run time it throws, so real code must use a constructor that supplies a
            // messenger.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                // code that runs in the designer
                this.__RouteName = "Route Name";
                this._RouteOpen = false;
            }
            else
            {// code that runs at other times
                throw new NotSupportedException(ResourceStrings.GetString(22220));
            }
        }

        public RouteViewModel(string name, bool open, string shortCode, ICommand clickCmd, Coordinate3 c1, WindowMessenger c2)
        {
            this.__RouteName = name;
            this._RouteOpen = open;
            this._ShortCode = shortCode;
            this._ClickCommand = clickCmd;
            this._WaypointLocation = c1;
            this._Messenger = c2;

        }

        public RouteViewModel(Harbour harbour, ICommand clickCmd, WindowMessenger messenger)
        {
            this.__RouteName = harbour.Name;
            this._RouteOpen = harbour.Open;
            this._ShortCode = harbour.ShortCode;
            this._ClickCommand = clickCmd;
            this._Messenger = messenger;
            // A Harbour carries no coordinates, so the waypoint is marked invalid rather than left
            // at a default value.
            this._WaypointLocation = Coordinate3.Invalid();
        }
        #endregion

        #region Properties
        private string __RouteName;

        private string _ShortCode;
        private bool _RouteOpen;
        private ICommand _ClickCommand;
        private Coordinate3 _WaypointLocation;
        private WindowMessenger _Messenger;

        public ICommand ClickCommand
        {
            get
            {
                return _ClickCommand;
            }
            set
            {
                _ClickCommand = value;
                OnPropertyChanged("ClickCommand");
            }
        }

        public string RouteName
        {
            get { return __RouteName; }
            set
            {
                __RouteName = value;
                OnPropertyChanged("RouteName");
                // ToolTip is computed from RouteName, so bound tooltips must also be told to
                // re-read it.
                OnPropertyChanged("ToolTip");
            }
        }


        public bool RouteOpen
        {
            get
            {
                return _RouteOpen;
            }
            set
            {
                // This setter raises no PropertyChanged. Bound views, including ToolTip, pick up
                // the new state only when another notification fires.
                _RouteOpen = value;
            }
        }

        public Coordinate3 WaypointLocation
        {
            get
            {
                return _WaypointLocation;
            }
            set
            {
                _WaypointLocation = value;
            }
        }
        /// <summary>
        /// No constructor sets this field, so it stays 0 until assigned. With 0,
        /// SendWaypointMessage sends nothing.
        /// </summary>
        private int __WaypointId;
        public int WaypointId
        {
            get
            {
                return __WaypointId;
            }
            set
            {
                __WaypointId = value;
            }
        }

        public string Code
        {
            get
            {
                return this._ShortCode;
            }
        }


        public string ToolTip
        {
            get
            {
                // For example, an open route named North gives "OPEN" and "North" on two lines.
                return (RouteOpen ? "OPEN" : "CLOSED") + "\n" + RouteName;
            }
        }

        #endregion


        #region Methods

        internal void SendWaypointMessage()
        {
            ApplyTag(WaypointId);
        }

        private void ApplyTag(int id)
        {
            // Ids below 1, including the default 0, are treated as having no waypoint.
            if (id < 1) return;

            XmlMessage message = new XmlMessage(ResourceStrings.GetString(22462));
            message.AddField(ResourceStrings.GetString(22473), id);
            _Messenger.QueueAndNotify(message);
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            // With no subscribers the event is null, so it is checked before it is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
