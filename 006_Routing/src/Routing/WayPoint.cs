/*
 * Plain data holder: a name, an optional timestamp and an Angle3.
 */
using System;

namespace Routing
{
    internal class WayPoint
    {
        public string Name;
        public DateTime? Timestamp;
        public Angle3 Kind;
    }
}
