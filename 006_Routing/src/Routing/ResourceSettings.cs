/*
 * Reads a fixed set of named settings from the "common" entry of a Package and exposes them as
 * strings and doubles. The constructor looks up each item right away but wraps its AsString or
 * AsDouble conversion in a Lazy. Each property therefore converts its value on first read and
 * returns the cached result after that.
 */
using System;

namespace Routing
{
    internal class ResourceSettings
    {
        private readonly Lazy<string> _AmlCommonDigital;
        private readonly Lazy<string> _AmlCommonAnalog;
        private readonly Lazy<string> _GlonassDigital;
        private readonly Lazy<string> _GlonassAnalog;
        private readonly Lazy<string> _GpsDigital;
        private readonly Lazy<string> _GpsAnalog;
        private readonly Lazy<string> _MtrmDigital;
        private readonly Lazy<string> _MtrmAnalog;
        private readonly Lazy<double> _LimitInflation;
        private readonly Lazy<double> _CrossCount;
        private readonly Lazy<double> _CheckFillingSdfDk;
        private readonly Lazy<double> _TimeCorrection;

        internal ResourceSettings(Package source)
        {
            // This lookup, and every GetItem call below, runs once at construction, so a missing
            // entry or item is reported when the object is built.
            var amlSettings = source.Entries.Find("common");
            // Each key is taken from the nameof of the matching property, so renaming a property
            // also changes the setting name that is read.
            _AmlCommonDigital = new Lazy<string>(amlSettings.GetItem(nameof(AmlCommonDigital)).AsString);
            _AmlCommonAnalog = new Lazy<string>(amlSettings.GetItem(nameof(AmlCommonAnalog)).AsString);
            _GlonassDigital = new Lazy<string>(amlSettings.GetItem(nameof(GlonassDigital)).AsString);
            _GlonassAnalog = new Lazy<string>(amlSettings.GetItem(nameof(GlonassAnalog)).AsString);
            _GpsDigital = new Lazy<string>(amlSettings.GetItem(nameof(GpsDigital)).AsString);
            _GpsAnalog = new Lazy<string>(amlSettings.GetItem(nameof(GpsAnalog)).AsString);
            _MtrmDigital = new Lazy<string>(amlSettings.GetItem(nameof(MtrmDigital)).AsString);
            _MtrmAnalog = new Lazy<string>(amlSettings.GetItem(nameof(MtrmAnalog)).AsString);
            _LimitInflation = new Lazy<double>(amlSettings.GetItem(nameof(LimitInflation)).AsDouble);
            _CrossCount = new Lazy<double>(amlSettings.GetItem(nameof(CrossCount)).AsDouble);
            _CheckFillingSdfDk = new Lazy<double>(amlSettings.GetItem(nameof(CheckFillingSdfDk)).AsDouble);
            _TimeCorrection = new Lazy<double>(amlSettings.GetItem(nameof(TimeCorrection)).AsDouble);
        }

        public string AmlCommonDigital => _AmlCommonDigital.Value;
        public string AmlCommonAnalog => _AmlCommonAnalog.Value;
        public string GlonassDigital => _GlonassDigital.Value;
        public string GlonassAnalog => _GlonassAnalog.Value;
        public string GpsDigital => _GpsDigital.Value;
        public string GpsAnalog => _GpsAnalog.Value;
        public string MtrmDigital => _MtrmDigital.Value;
        public string MtrmAnalog => _MtrmAnalog.Value;
        public double LimitInflation => _LimitInflation.Value;
        public double CrossCount => _CrossCount.Value;
        public double CheckFillingSdfDk => _CheckFillingSdfDk.Value;
        public double TimeCorrection => _TimeCorrection.Value;

        /// <summary>
        /// Reading these properties forces their lazy conversions. The text leaves out
        /// AmlCommonDigital and AmlCommonAnalog, so those two are not converted by this call.
        /// </summary>
        public override string ToString()
        {
            return GlonassDigital + ", " + GlonassAnalog + ", " + GpsDigital + ", " + GpsAnalog + ", " + MtrmDigital + ", " + MtrmAnalog
                + ", " + LimitInflation + ", " + CrossCount + ", " + CheckFillingSdfDk
                + ", " + TimeCorrection;
        }
    }
}
