/*
 * Pairs a port with an optional time, with copying through Assign, cloning and two text forms.
 * Clone builds an empty instance and runs Assign on it, so both follow the same copying rules.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Destination
    {
        public virtual Port Port { get; set; }

        public Time Time { get; set; }

        public Destination Assign(Destination destination)
        {
            if (destination == null) throw new ArgumentNullException(nameof(destination));
            // Time is copied only while this instance has none, and the copy goes into a new Time
            // object; an existing Time is left unchanged.
            if (Time == null)
                if (destination.Time != null)
                {
                    Time = new Time();
                    Time.Assign(destination.Time);
                }
            Port = destination.Port;
            return this;
        }

        public Destination Clone()
        {
            Destination newDestination = new Destination();
            newDestination.Assign(this);
            return newDestination;
        }

        public override string ToString()
        {
            return Port?.ToString() ?? string.Empty;
        }

        public string ToLongString()
        {
            if (Port == null)
                return string.Empty;
            // With a time this yields the port text, a comma and the time text; without one it
            // yields the port text alone.
            return string.Format("{0}{1}",
                Port,
                Time != null ? string.Format(", {0}", Time) : string.Empty);
        }
    }
}
