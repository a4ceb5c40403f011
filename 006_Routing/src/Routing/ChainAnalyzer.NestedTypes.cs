/*
 * Declares helper types nested in ChainAnalyzer: a point-kind accessor and enum, a public
 * configuration enum, and a box of minimum and maximum coordinates.
 */
namespace Routing
{
    using System.Xml.Serialization;

    internal partial class ChainAnalyzer
    {
        private partial struct PointTypeHolder
        {
            /// <summary>
            /// Only members of PointTypeHolder can set the kind.
            /// </summary>
            internal PointKind PointType { get { return pointType; } private set { pointType = value; } }
        }
        private enum PointKind : int
        {
            /// <summary>
            /// None is 0, so a default PointKind value is None.
            /// </summary>
            None,
            First,
            Second,
        }
        public enum Config : int
        {
            Default,
            Alternate,
        }
        private class Bounds
        {
            /// <summary>
            /// These are public fields, and nothing here checks that each minimum is at or below
            /// its maximum.
            /// </summary>
            public double MinX;
            public double MinY;
            public double MaxX;
            public double MaxY;
        }
    }
}
