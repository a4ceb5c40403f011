/*
 * Copies one Leg3 into a display row and turns its bearing, distance, speed and ETA into text in
 * the chosen units. It also gives the row's font weight, underline, colour and margin for its
 * speed and layout. Only the two unit setters raise PropertyChanged, and only for the text that
 * depends on them. The other values are set once in the constructor and raise nothing when changed
 * later.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Routing {
    public class LegViewModel : IWriterOptions, System.ComponentModel.INotifyPropertyChanged {
        private bool  greatCircle ;

        private Angle3  speed ;

        private bool  speedFixed ;

        private bool  speedErrored ;

        private Length2  distance ;

        private Angle  bearing ;

        private bool  isIndented ;

        private System.Nullable<System.DateTime>  eta ;

        private bool  etaFixed ;

        /// <summary>
        /// Backing delegate for PropertyChanged. It is changed only through the compare-exchange
        /// loops in the event accessors.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler  propertyChanged ;

        /// <summary>
        /// Eta and EtaFixed are not taken from the leg, so EtaString is empty until Eta is
        /// assigned. The unit assignments here raise events, but no handler can be attached yet.
        /// </summary>
        public LegViewModel( Leg3  leg, Length2.LengthUnit  distanceUnits, Angle3.AngleUnit  speedUnits) {

            GreatCircle  =   leg.GreatCircle;

            Speed  =   leg.Speed;

            SpeedFixed  =   leg.SpeedFixed;

            SpeedErrored  =   leg.SpeedErrored;

            Distance  =   leg.Distance;

            // BearingToNext is wrapped in a nullable before the conversion to an Angle.
            Bearing  =   Angle.FromDegrees( new System.Nullable<double>( leg.BearingToNext ) );

            SelectedDistanceUnits  =   distanceUnits;

            SelectedSpeedUnits  =   speedUnits;
        }

        public bool GreatCircle { get {

            return  greatCircle  ;
        } set {

             greatCircle  = value;
        } }

        public  Angle3 Speed { get {

            return  speed  ;
        } set {

             speed  = value;
        } }

        public bool SpeedFixed { get {

            return  speedFixed  ;
        } set {

             speedFixed  = value;
        } }

        public bool SpeedErrored { get {

            return  speedErrored  ;
        } set {

             speedErrored  = value;
        } }

        public  Length2 Distance { get {

            return  distance  ;
        } set {

             distance  = value;
        } }

        public  Angle Bearing { get {

            return  bearing  ;
        } set {

             bearing  = value;
        } }

        public string BearingAsString {
            get {
                // No bearing text is given for great-circle legs or for an undefined bearing.
                if (!Bearing.IsDefined || GreatCircle) {
                    return string.Empty;
                }
                // The value is rounded to whole degrees, and the padding counts the degree sign.
                // So 7 becomes "7º", then "07º", then "07ºt", while 45 gives "45ºt" unchanged.
                return string.Format(CultureInfo.InvariantCulture, "{0:f0}º",
                    (object)Bearing.GetValueIn(Severity2.None)).PadLeft(3, '0') + "t";
            }
        }

        public bool IsIndented { get {

            return  isIndented  ;
        } set {

             isIndented  = value;
        } }

        public System.Nullable<System.DateTime> Eta { get {

            return  eta  ;
        } set {

             eta  = value;
        } }

        public bool EtaFixed { get {

            return  etaFixed  ;
        } set {

             etaFixed  = value;
        } }

        public string EtaString
        {
            get
            {
                DateTime? eta = Eta;
                // Same short local time format as the other rows. A null Eta gives an empty
                // string.
                return eta == null ? "" : eta.Value.ToString("t", CultureInfo.CurrentCulture);
            }
        }

        public bool SpeedValid
        {
            get { return Speed.IsValid; }
        }

        public string DistanceWithUnitsAsString
        {
            get
            {
                Length2 val = Distance;
                // An invalid distance gives an empty string. Otherwise the distance is shown with
                // one decimal in SelectedDistanceUnits.
                return !val.IsValid ? String.Empty : val.Format(SelectedDistanceUnits, "0.0", null);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged {
            // The new combined delegate is stored only if the field still holds the value it was
            // built from. Otherwise the loop rebuilds it, so handlers added at the same time are
            // not lost.
            add {
                PropertyChangedEventHandler val;
                PropertyChangedEventHandler oldvalue;
                PropertyChangedEventHandler comparand = propertyChanged;
                do {
                    oldvalue = comparand;
                    val = (PropertyChangedEventHandler) Delegate.Combine(oldvalue, (Delegate) value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref propertyChanged, val, oldvalue);
                } while (comparand != oldvalue);
            }
            // Same retry loop as add, removing the handler with Delegate.Remove.
            remove {
                PropertyChangedEventHandler val;
                PropertyChangedEventHandler oldvalue;
                PropertyChangedEventHandler comparand = propertyChanged;
                do {
                    oldvalue = comparand;
                    val = (PropertyChangedEventHandler) Delegate.Remove(oldvalue, (Delegate) value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref propertyChanged, val, oldvalue);
                } while (comparand != oldvalue);
            }
        }

        private void OnPropertyChanged(  string propertyName) {
            // The field is copied to a local before the null check, so a handler removed after the
            // check cannot leave a null to invoke.
            PropertyChangedEventHandler handler = propertyChanged;
            if (handler == null) {
                return;
            }
            handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private Length2.LengthUnit selectedDistanceUnits;

        public Length2.LengthUnit SelectedDistanceUnits
        {
            get { return selectedDistanceUnits; }
            set
            {
                // The event is raised only on a real change, and only for the distance text that
                // depends on the unit.
                if (selectedDistanceUnits != value)
                {
                    selectedDistanceUnits = value;
                    OnPropertyChanged("DistanceWithUnitsAsString");
                }
            }
        }

        private Angle3.AngleUnit selectedSpeedUnits;

        public Angle3.AngleUnit SelectedSpeedUnits
        {
            get { return selectedSpeedUnits; }
            set
            {
                // Changing the unit raises the event only for SpeedWithUnitsAsString.
                if (selectedSpeedUnits != value) {
                    selectedSpeedUnits = value;
                    OnPropertyChanged("SpeedWithUnitsAsString");
                }
            }
        }

        public string SpeedWithUnitsAsString
        {
            get {
                // An invalid speed shows as an empty string, not as a formatted number.
                if (!SpeedValid) {
                    return string.Empty;
                }
                Angle3 speed = Speed;
                return speed.Format(SelectedSpeedUnits, "0.0", null);
            }
        }
    
        public FontWeight SpeedFontWeight 
        {
            get
            {
                // A fixed speed is shown in bold.
                return SpeedFixed ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        public System.Windows.TextDecorationCollection SpeedFontDecorations 
        {
            // A speed with an error is underlined, and this returns null when there is no error.
            get { return SpeedErrored ? System.Windows.TextDecorations.Underline : null; }
        }

        public Brush SpeedFontColor
        {
            get
            {
                // A speed with an error is red. Otherwise the colour comes from the
                // ThemeForeground resource.
                return SpeedErrored ? Brushes.Red : (Brush)ResourceLoader.Resources["ThemeForeground"];
            }
        }

        public Thickness LineThickness
        {
            get
            {
                // Indented rows lose 2 units of margin on each side: the left goes from 16 to 14
                // and the right from 6 to 4.
                return IsIndented ? new Thickness(14, 0, 4, 0) : new Thickness(16, 0, 6, 0);
            }
        }

        public string Name { get; set; }

        public string Comment { get; set; }
    }
}
