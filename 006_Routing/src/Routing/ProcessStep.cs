/*
 * Describes one timed step with a state, numeric ID, description text, start time, duration, power
 * setting and processed flag. Steps order by start time through CompareTo, so collections that
 * sort on IComparable put them in start order. Start is the only property whose setter clamps,
 * turning NaN or negative input into 0.0, but the constructors and CopyFrom write the start field
 * directly. Clone takes the parameterless constructor's defaults and then overwrites every field
 * through CopyFrom.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Routing
{
    public class ProcessStep : ICloneable, IComparable
    {
        private double start;
        private SeaSeverity state;
        private int id;
        private string description;
        private double duration;
        private double powerSetting;
        private bool isProcessed;

        public ProcessStep()
        {
            State = SeaSeverity.Option0;
            ID = int.MinValue;
            Description = string.Empty;
            start = 0.0;
            Duration = double.PositiveInfinity;
            IsProcessed = false;
            PowerSetting = 0.0;
        }

        public ProcessStep(SeaSeverity state, int id, string description, double start, double powerSetting)
        {
            State = state;
            ID = id;
            Description = description;
            // The start field is written directly, so a negative or NaN start is stored unclamped
            // here.
            this.start = start;
            // As in the parameterless constructor, Duration begins at positive infinity; the
            // six-argument overload chains here and then replaces it.
            Duration = double.PositiveInfinity;
            PowerSetting = powerSetting;
            IsProcessed = false;
        }

        /// <summary>
        /// Runs the five-argument constructor first, then overwrites its infinite default duration
        /// with the given one.
        /// </summary>
        public ProcessStep(SeaSeverity state, int id, string description, double start, double powerSetting, double duration)
            : this(state, id, description, start, powerSetting)
        {
            Duration = duration;
        }

        public ProcessStep(SeaSeverity state, double start, double powerSetting, double duration)
        {
            State = state;
            ID = int.MinValue;
            // ID stays at int.MinValue, and Description is a resource string chosen by state. A
            // state outside these four cases never assigns Description, so it stays null.
            switch (state)
            {
            case SeaSeverity.Option0:
                Description = ResourceStrings.GetString(412337);
                break;
            case SeaSeverity.Option2:
                Description = ResourceStrings.GetString(412352);
                break;
            case SeaSeverity.Option1:
                Description = ResourceStrings.GetString(412373);
                break;
            case SeaSeverity.Option3:
                Description = ResourceStrings.GetString(412394);
                break;
            }
            this.start = start;
            Duration = duration;
            PowerSetting = powerSetting;
            IsProcessed = false;
        }

        [DebuggerHidden]
        public SeaSeverity State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        [DebuggerHidden]
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        [DebuggerHidden]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public double Start
        {
            get
            {
                return start;
            }
            set
            {
                // For example, -2.0 stores 0.0, NaN stores 0.0 and 5.0 is stored as is.
                start = ((!double.IsNaN(value) && (value >= 0.0)) ? value : 0.0);
            }
        }

        [DebuggerHidden]
        public double Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        }

        [DebuggerHidden]
        public double PowerSetting
        {
            get
            {
                return powerSetting;
            }
            set
            {
                powerSetting = value;
            }
        }

        [DebuggerHidden]
        public bool IsProcessed
        {
            get
            {
                return isProcessed;
            }
            set
            {
                isProcessed = value;
            }
        }

        public override string ToString()
        {
            // Joins the fields with resource-string separators. string.Concat formats the numbers
            // with the current culture, while IsProcessed is appended with the invariant culture.
            string text = "" + State.ToString() + ResourceStrings.GetString(409231) + string.Concat(ID, ResourceStrings.GetString(409231)) + Description + ResourceStrings.GetString(409231) + string.Concat(start, ResourceStrings.GetString(412163)) + string.Concat(Duration, ResourceStrings.GetString(412163)) + string.Concat(PowerSetting, ResourceStrings.GetString(412178));
            return text + IsProcessed.ToString(CultureInfo.InvariantCulture);
        }

        public int CompareTo(object obj)
        {
            // Only start is compared, so two steps with equal starts return 0 whatever their other
            // fields hold. Starts of 1.5 and 3.0 give a negative result. Null or any
            // non-ProcessStep argument fails the pattern and throws ArgumentException.
            if (obj is ProcessStep x)
            {
                return start.CompareTo(x.start);
            }
            throw new ArgumentException(ResourceStrings.GetString(412197));
        }

        public void CopyFrom(ProcessStep other)
        {
            // Copies every field, with start taken unclamped; a null other throws
            // NullReferenceException.
            State = other.State;
            ID = other.ID;
            Description = other.Description;
            start = other.start;
            Duration = other.Duration;
            PowerSetting = other.PowerSetting;
            IsProcessed = other.IsProcessed;
        }

        public object Clone()
        {
            ProcessStep copy = new ProcessStep();
            copy.CopyFrom(this);
            return copy;
        }
    }
}
