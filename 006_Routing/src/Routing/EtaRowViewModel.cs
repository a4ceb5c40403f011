/*
 * Presents one route stop as a row in a WPF list. The constructor copies the stop's id, ETA state,
 * name, comment and coordinates from a Waypoint4 and builds a view model for the stop's custom
 * fields. The display properties turn the ETA flags into text, font weight, underline and colour.
 * The select and fly-to commands send XmlMessage requests carrying the stop Id through the
 * WindowMessenger given at construction. When a custom field value changes, a callback raises
 * change notification for the combined comment text and for the flag that shows it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Shared.Properties;

namespace Routing
{
    internal class EtaRowViewModel  : IWriterOptions, INotifyPropertyChanged
        {
            private int _Id;
            private bool isFirst;
            private bool isIndented;
            private ChartCollectionViewModel _CustomFieldsVM;
            private DateTime? eta;
            private bool etaErrored;
            private bool etaFixed;
            private string name;
            private string comment;
            private double _Lat;
            private double _Lon;
            private bool _IsLast;
            private readonly ICommand _OnSelecet;
            private readonly ICommand _OnFlyTo;
            private bool _Selected;
            private WindowMessenger currentTracker;

            /// <summary>
            /// The commands are created before any state is set, and the tracker is kept so later
            /// select and zoom messages can be queued on it. IsIndented is true for stops that are
            /// not marked significant.
            /// </summary>
            public EtaRowViewModel(Waypoint4 troupMe, WindowMessenger tracker, List<MissionField> customFieldDefinitions , RouteResolver iMapTrip)
            {
                _OnSelecet = new RelayCommand2(SelectStop);
                _OnFlyTo = new RelayCommand2(FlyToStop);
                this.Id = troupMe.Id;
                this.Eta = troupMe.Eta;
                this.EtaFixed = troupMe.EtaFixed;
                this.EtaErrored = troupMe.EtaErrored;
                this.Name = troupMe.Name;
                this.Comment = troupMe.Comment;
                this.Lat =  troupMe.Lat;
                this.Lon =  troupMe.Lon;

                this.IsIndented = !troupMe.IsSignificant;
                // The custom fields view model gets a placeholder resolver built from the trip and
                // this waypoint, plus the callback that refreshes the combined comment text.
                CustomFieldsVM = new ChartCollectionViewModel(customFieldDefinitions , new PlaceholderResolver(iMapTrip, troupMe), string.Empty, string.Empty, tracker , new WaypointItem(troupMe), CustomFieldsVM_CustomFieldValueChanged);
                currentTracker = tracker;
            }

        public int Id { get => _Id; set => _Id = value; }
        public bool IsFirst { get => isFirst; set => isFirst = value; }

        public bool IsIndented { get => isIndented; set => isIndented = value; }

        public ChartCollectionViewModel CustomFieldsVM { get => _CustomFieldsVM; private set => _CustomFieldsVM = value; }
            public string EtaString
            {
                get
                {
                    // The ETA is converted to local time before it is formatted with the shared
                    // format string. When there is no ETA, the row shows an empty string.
                    if (Eta.HasValue)
                    {
                        return Eta.Value.ToLocalTime().ToString(SharedStrings.EtaFormat, CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            public string EtaToolTip
            {
                get
                {
                    // When the ETA has no error, the tooltip puts Eta into a shared template. When
                    // it has an error, a fixed tooltip string is used.
                    if (!EtaErrored)
                    {
                        return string.Format(CultureInfo.CurrentCulture, SharedStrings.ETAWhenTrackerToolTip, Eta);
                    }
                    else
                    {
                        return SharedStrings.ETA_ToolTip;
                    }
                }
            }

            public bool EtaValid
            {
                get
                {
                    return Eta.HasValue;
                }
            }

            public DateTime? Eta { get => eta; set => eta = value; }
            public bool EtaErrored { get => etaErrored; set => etaErrored = value; }
            public bool EtaFixed { get => etaFixed; set => etaFixed = value; }
            public string Name { get => name; set => name = value; }
            public bool ShowComment
            {
                get
                {
                    // This depends on CommentsAndCustomFields. For example, a null comment with
                    // all custom fields empty gives false.
                    return !string.IsNullOrEmpty(CommentsAndCustomFields);
                }
            }
            public string Comment { get => comment; set => comment = value; }
            public string CommentsAndCustomFields
            {
                get
                {
                    // The comment comes first, then each custom field value in Items order. Null
                    // or empty entries are dropped before joining. For example, comment "Dock"
                    // with field values "" and "Gate 3" gives "Dock, Gate 3".
                    var fields = new List<string>();
                    fields.Add(Comment);
                    fields.AddRange(CustomFieldsVM.Items.Select(i => i.GetValue()));
                    const string separator = ", ";
                    return string.Join(separator, fields.Where(f => !string.IsNullOrEmpty(f)));
                }
            }

   public double Lat { get => _Lat; set => _Lat = value; }
            public double Lon { get => _Lon; set => _Lon = value; }
            public bool IsLast { get => _IsLast; set => _IsLast = value; }
            public FontWeight EtaFontWeight
            {
                get
                {
                    // A fixed ETA is shown demi-bold so it stands apart from ordinary ETAs.
                    if (this.EtaFixed)
                        return FontWeights.DemiBold;
                    else
                        return FontWeights.Normal;
                }
            }
            public TextDecorationCollection EtaTextDecorations
            {
                get
                {
                    // Returning null means no decoration is applied.
                    if (this.EtaErrored)
                        return TextDecorations.Underline;
                    return null;
                }
            }
            public Brush EtaFontColor
            {
                get
                {
                    if (EtaErrored)
                        return Brushes.Red;
                    // A non-errored ETA uses the brush stored under "CurrentTrackerColor" in the
                    // running application's resources, cast to Brush.
                    return (Brush)Application.Current.Resources["CurrentTrackerColor"];
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public ICommand OnSelect { get => _OnSelecet; }
            public ICommand OnFlyTo { get => _OnFlyTo; }
           

        // Regular properties

        public bool Selected
            {
                get { return _Selected; }
                set
                {
                    // Notification is raised only when the value actually changes.
                    if (_Selected != value)
                    {
                        _Selected = value;
                        OnPropertyChanged(nameof(Selected));
                        
                    }
                }
            }

            // When a PropertyValue is changed, raise the PropertyChanged event
            private void OnPropertyChanged(string strPropertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
            }

            /// <summary>
            /// The row is first marked Selected, which raises notification. Then a SelectTracker
            /// request is queued with this stop's Id.
            /// </summary>
            internal void SelectStop()
            {
                Selected = true;
               Select(Id);

            }

        private void Select(int id)
        {
            var m = new XmlMessage("SelectTracker");
            m.AddField("Id", id);
            currentTracker.QueueAndNotify(m);
        }
        internal void FlyToStop()
        {
            
           
                // Flying to a stop only queues a ZoomToTracker request with the Id. Selection is
                // left unchanged.
                ZoomToTracker(Id);
            
        } 

        private void ZoomToTracker(int id)
        {
            var m = new XmlMessage("ZoomToTracker");
            m.AddField("Id", id);
            currentTracker.QueueAndNotify(m);
        }

        /// <summary>
        /// Both names are raised because ShowComment is derived from CommentsAndCustomFields.
        /// </summary>
        private void CustomFieldsVM_CustomFieldValueChanged()
        {
            this.OnPropertyChanged("CommentsAndCustomFields");
            this.OnPropertyChanged("ShowComment");

        }

       
    }
}
