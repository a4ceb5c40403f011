/*
 * Represents a tide port row in a route list. It holds the port's name, ETA, predicted depth and
 * tide state as set by the caller, and derives display text, a tooltip and a small polyline shape
 * from them. Its select command, built in the constructor, sends a message carrying Product and
 * Address through the WindowMessenger it was given. Only a change of the depth unit raises
 * PropertyChanged, once for each of three names; the other setters raise nothing.
 */
using System;
using System.Windows.Media;
using OBBEBEX.Enums;
using System.Windows.Input;
using OBBEBEX.Model;
using System.ComponentModel;

namespace Routing
{
    class TidePort : IWriterOptions, INotifyPropertyChanged
    {
        readonly WindowMessenger messenger;
        Length2.LengthUnit selectedDepthUnits;
        public TidePort(WindowMessenger messenger, Length2.LengthUnit depthUnits)
        {
            this.messenger = messenger;
            this.selectedDepthUnits = depthUnits;
            // The command is created once and exposed through OnSelect. Running it calls
            // ExecuteSelect, which calls SelectStop.
            this.selectCommand = new RelayCommand2(this.ExecuteSelect);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void SelectStop()
        {
            // The message is queued and the messenger notified in one call. Product and Address
            // are read when the command runs, so they carry their latest values even if they were
            // set after construction.
            messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(32701)).AddField(ResourceStrings.GetString(32724), Product).AddField(ResourceStrings.GetString(32739), Address));
        }

        /// <summary>
        /// An empty string stands for a missing prediction. Otherwise the depth is formatted in the
        /// currently selected depth unit with the current culture.
        /// </summary>
        public string PredictionText => !this.Prediction.HasValue ? "" : this.Prediction.Format(this.SelectedDepthUnits, ResourceStrings.GetString(7630), System.Globalization.CultureInfo.CurrentCulture);

        private System.DateTime? eta;
        public System.DateTime? Eta
        {
            get => this.eta;
            set => this.eta = value;
        }

        public string ToolTip
        {
            get
            {
                // The tooltip is built by appending parts in order: name, a separator, the
                // prediction text, a suffix for the tide state (none for Unknown), then the ETA.
                // The ETA is added only when Eta has a value, placed between two resource strings
                // and formatted the same way as in EtaString.
                string ret = this.Name + ResourceStrings.GetString(21530) + this.PredictionText;
                switch (this.PortState)
                {
                    case PortState.CurrentlyHW:
                        ret += ResourceStrings.GetString(32754);
                        break;
                    case PortState.CurrentlyLW:
                        ret += ResourceStrings.GetString(32781);
                        break;
                    case PortState.Rising:
                        ret += ResourceStrings.GetString(32806);
                        break;
                    case PortState.Falling:
                        ret += ResourceStrings.GetString(32825);
                        break;
                    case PortState.Unknown:
                        break;
                }
                if (this.Eta.HasValue)
                {
                    ret += ResourceStrings.GetString(32846) + this.Eta.Value.ToString(ResourceStrings.GetString(16431), System.Globalization.CultureInfo.CurrentCulture) + ResourceStrings.GetString(32851);
                }
                return ret;
            }
        }

        private Length2 prediction;
        public Length2 Prediction
        {
            get => this.prediction;
            set => this.prediction = value;
        }

        private PortState portState;
        public PortState PortState
        {
            get => this.portState;
            set => this.portState = value;
        }

        string product;
        public string Product
        {
            get => this.product;
            set => this.product = value;
        }

        string address;
        public string Address
        {
            get => this.address;
            set => this.address = value;
        }

        readonly ICommand selectCommand;
        public ICommand OnSelect => this.selectCommand;
        private bool isLast = false;
        public bool IsLast
        {
            get => this.isLast;
            set => this.isLast = value;
        }

        public Length2.LengthUnit SelectedDepthUnits
        {
            get => selectedDepthUnits;
            set
            {
                // Only a real change notifies, and then each of the three names is raised in turn.
                if (selectedDepthUnits != value)
                {
                    selectedDepthUnits = value;
                    OnPropertyChanged(ResourceStrings.GetString(32854));
                    OnPropertyChanged(ResourceStrings.GetString(32891));
                    OnPropertyChanged(ResourceStrings.GetString(22436));
                }

            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Shape coordinates lie between 1 and 9 on both axes, and y grows downward as in WPF. High
        /// water is a flat line at y 3 and low water a flat line at y 7. Rising climbs from (1,9)
        /// to (9,1), and falling descends from (1,1) to (9,9). These collections are static, so
        /// every TidePort in the same state returns the same instance.
        /// </summary>
        private static readonly System.Windows.Media.PointCollection highWaterPoints = new System.Windows.Media.PointCollection { new System.Windows.Point(1, 3), new System.Windows.Point(9, 3) };
        private static readonly System.Windows.Media.PointCollection lowWaterPoints = new System.Windows.Media.PointCollection { new System.Windows.Point(1, 7), new System.Windows.Point(9, 7) };
        private static readonly System.Windows.Media.PointCollection risingPoints = new System.Windows.Media.PointCollection { new System.Windows.Point(1, 9), new System.Windows.Point(2.5, 5), new System.Windows.Point(5, 2.5), new System.Windows.Point(7.5, 1.75), new System.Windows.Point(9, 1) };
        private static readonly System.Windows.Media.PointCollection fallingPoints = new System.Windows.Media.PointCollection { new System.Windows.Point(1, 1), new System.Windows.Point(2.5, 5), new System.Windows.Point(5, 7.5), new System.Windows.Point(7.5, 8.25), new System.Windows.Point(9, 9) };
        public System.Windows.Media.PointCollection TidePredictionPoints
        {
            get
            {
                switch (this.PortState)
                {
                    case PortState.CurrentlyHW:
                        return highWaterPoints;
                    case PortState.CurrentlyLW:
                        return lowWaterPoints;
                    case PortState.Rising:
                        return risingPoints;
                    case PortState.Falling:
                        return fallingPoints;
                    case PortState.Unknown:
                    default:
                        // Unknown and any unlisted state get a new empty collection on each read,
                        // so no shape is drawn.
                        return new System.Windows.Media.PointCollection();
                }
            }
        }

        private bool isIndented = false;
        public bool IsIndented
        {
            get => this.isIndented;
            set => this.isIndented = value;
        }

        private string name;
        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        public string EtaString => this.Eta.HasValue ? this.Eta.Value.ToString(ResourceStrings.GetString(16431), System.Globalization.CultureInfo.CurrentCulture) : string.Empty;

        public bool EtaFixed { get; set; }

        public string Comment { get; set; }

        void ExecuteSelect()
        {
            this.SelectStop();
        }
    }
}
