/*
 * Holds one logged vessel reading: time, fuel flow, speed, draft, rpm, weather, power output, and
 * wind and wave resistance. Most setters clamp out-of-range input to 0 instead of throwing. Clone
 * creates a new instance and fills it through CopyFrom, which copies the weather snapshot via its
 * own Clone rather than sharing the reference. ToString writes all fields tab-separated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Routing
{
    public class VesselState : ICloneable
    {
        private double _FuelFlow;
        private double _Speed;
        private double _Draft;
        private double _Rpm;
        private DateTime _LogTime;
        private WeatherSnapshot _Weather;
        private double _PowerOut;
        private double _WindResistance;
        private double _WaveResistance;

        public VesselState()
        {
            // LogTime starts at DateTime.MaxValue and Rpm at 999.9 rather than 0. These defaults
            // are kept only until a caller sets real values.
            this.LogTime = DateTime.MaxValue;
            _FuelFlow = 0;
            _Speed = 0;
            _Draft = 0;
            _Rpm = 999.9;
            _Weather = new WeatherSnapshot();
            _PowerOut = 0.0;
            WindResistance = 0.0;
            WaveResistance = 0.0;
        }

        
        public DateTime LogTime
        {
            get { return this._LogTime; }
            set { this._LogTime = value; }
        }

        public double FuelFlow
        {
            get { return _FuelFlow; }
            set { _FuelFlow = value >= 0 ? value : 0; }
        }


        public double Speed
        {
            get { return _Speed; }
            // Accepts -360 to 360 inclusive. A value outside that range, such as 400, becomes 0
            // rather than being cut to the nearest bound.
            set { _Speed = (value >= -360 && value <= 360) ? value : 0; }
        }


        public double Draft
        {
            get { return _Draft; }
            set { _Draft = value >= 0 ? value : 0; }
        }

        public double Rpm
        {
            get { return _Rpm; }
            // Zero and negative input both store 0, so Rpm is never negative after a set.
            set { _Rpm = (value > 0) ? (double)value : 0; }
        }

        public WeatherSnapshot Weather
        {
            get { return _Weather; }
            set { _Weather = value; }
        }

        public double PowerOut
        {
            get { return _PowerOut; }
            set { _PowerOut = value > 0 ? value : 0; }
        }

        public double WindResistance
        {
            get { return _WindResistance; }
            set { _WindResistance = value; }
        }

        public double WaveResistance
        {
            get { return _WaveResistance; }
            set { _WaveResistance = value; }
        }

        public override string ToString()
        {
            // Only LogTime uses the invariant culture. The doubles follow the current culture, so
            // decimal separators can vary between machines.
            return LogTime.ToString(CultureInfo.InvariantCulture) + "\t" + _FuelFlow + "\t" + Speed + "\t" + Draft + "\t" + Rpm + "\t" + Weather + "\t" + PowerOut + "\t" + WindResistance + "\t" + WaveResistance;
        }

        public void CopyFrom(VesselState engineLogData)
        {
            // The source and its Weather must be non-null. Backing fields are copied directly,
            // bypassing the setters' clamping.
            this.LogTime = engineLogData.LogTime;
            this._FuelFlow = engineLogData._FuelFlow;
            this._Speed = engineLogData._Speed;
            this._Draft = engineLogData._Draft;
            this._Rpm = engineLogData._Rpm;
            this._Weather = engineLogData._Weather.Clone() as WeatherSnapshot;

            this._PowerOut = engineLogData._PowerOut;
            this._WindResistance = engineLogData._WindResistance;
            this._WaveResistance = engineLogData._WaveResistance;


        }

        public object Clone()
        {
            // The constructor's defaults are all overwritten by CopyFrom.
            VesselState engineLogData = new VesselState();
            engineLogData.CopyFrom(this);
            return engineLogData;
        }
    }
}
