using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
    /// <summary>
    /// A structure for representing a grid lines
    /// </summary>
    struct Polyline
    {
        /// <summary>
        /// The collection of points of the grid lines.
        /// </summary>
        List<Vector2>Doc;
        /// <summary>
        /// The number of consecutive points in Doc that make up each line.
        /// </summary>
        /// <remarks>
        /// The sum of the integers will always be equal to Doc.Count
        /// </remarks>
        List<int> numLines;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Polyline"/> struct.
        /// </summary>
        /// <param name="points">The points</param>
        /// <param name="lines">The number of points of each line</param>
        public Polyline(List<Vector2>points, List<int>lines)
        {
            Doc = points;
            numLines = lines;
        }

        /// <summary>
        /// Gets the points
        /// </summary>
        /// <value>The points.</value>
        /// <remarks>To generate lines based on points, the <see cref="Polyline.Lines"/> property should be used</remarks>
        public IList<Vector2>Points
        {
            get { return Doc; }
        }

        /// <summary>
        /// Gets the number of points of each line.
        /// </summary>
        /// <value>The run lengths.</value>
        /// <example>if Doc contains the following, a1, a2, a3, b1, b2, 
        /// then RunLengths would contain the numbers 3, 2, which would generate the Lines:
        /// a1-a2-a3, b1-b2</example>
        [Obsolete("Use the Lines property instead of iterating this yourself. This property will be made internal soon")]
        public IList<int> RunLengths
        {
            get { return numLines; }
        }

        /// <summary>
        /// Gets the Lines, e.g. the points that should be represented with a line
        /// </summary>
        public IEnumerable<IList<Vector2>>Lines
        {
            get
            {
                // The run walk below assumes numLines sums to Doc.Count; each yielded window is a
                // view over Doc starting where the previous run ended, e.g. runs 3, 2 give windows
                // at offsets 0 and 3.
                if (IsEmpty)
                    yield break;

                int l = 0;

                foreach (int ll in numLines)
                {
                    var v = new ListWindow<Vector2>(Doc, l, ll);
                    yield return v;
                    l += ll;
                }
                yield break;
            }
        }

        /// <summary>
        /// Adds the point p1 and p2
        /// </summary>
        /// <param name="p1">P1</param>
        /// <param name="p2">P2</param>
        internal void AddSegment(Vector2 p1, Vector2 p2)
        {
            // A default struct has both lists null, so the first segment allocates them together
            // and they stay in step.
            if (Doc == null)
            {
                Doc = new List<Vector2>();
                numLines = new List<int>();
            }
            // An empty Doc always starts a new two-point run.
            if (!Doc.Any())
            {
                Doc.Add(p1);
                Doc.Add(p2);
                numLines.Add(2);
            }
            else
                if (HasDifferentCoords(Doc.Last(), p1))
            {
                if (numLines.Last() == 2)
                {
                    //the last line has no length, so it is replaced by the new segment
                    if (!HasDifferentCoords(Doc[Doc.Count - 2],
                        Doc.Last()))
                    {
                        Doc[Doc.Count - 2] = p1;
                        Doc[Doc.Count - 1] = p2;
                        return;
                    }
                }
                Doc.Add(p1);
                Doc.Add(p2);
                numLines.Add(2);
            }
            else if (HasDifferentCoords(Doc.Last(), p2))
            {
                Doc.Add(p2);
                numLines[numLines.Count - 1]++;
            }

        }

        /// <summary>
        /// Points count as the same when both axis differences are at most 0.3, e.g. (1.0, 1.0) and
        /// (1.25, 0.9) match, (1.0, 1.0) and (1.31, 1.0) do not.
        /// </summary>
        private static bool HasDifferentCoords(Vector2 p1, Vector2 p2)
        {   
            float dx = p1.X - p2.X;
            float dy = p1.Y - p2.Y;
            return Math.Abs(dx) > 0.3f || Math.Abs(dy) > 0.3f;
        }

        internal void RemoveLastRun()
        {
            if (numLines != null)
            {
                if (numLines.Any())
                {
                    // Only a last run shorter than two points, or a two-point run without length,
                    // is dropped; longer runs are left in place.
                    if (numLines.Last() < 2 || (numLines.Last() == 2 &&
                        !HasDifferentCoords(Doc[Doc.Count - 2], Doc.Last())))
                    {
                        // Points and run length are removed together to keep the sum of numLines
                        // equal to Doc.Count.
                        Doc.RemoveRange(Doc.Count - numLines.Last(), numLines.Last());
                        numLines.RemoveAt(numLines.Count - 1);
                    }
                }
            }
        }

        public bool IsEmpty
        {
            get { return Doc == null || Doc.Count == 0; }
        }

        /// <summary>
        /// Grows the capacity of the collection <see cref="Doc"/> by <paramref name="expectedCount"/>
        /// </summary>
        /// <param name="expectedCount">The expected count.</param>
        internal void EnsureCapacity(int expectedCount)
        {
            if (Doc == null)
            {
                Doc = new List<Vector2>(expectedCount);
                numLines = new List<int>();
            }
            else
                Doc.Capacity += expectedCount;
        }

        public override string ToString()
        {
            var lines = Lines.ToList();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("Num lines: {0}", lines.Count));
            int l = 0;
            foreach (var line in lines)
            {
                sb.AppendLine(string.Format("Line {0}", l++));
                foreach (var point in line)
                    sb.AppendLine(point.ToString());
            }
            return sb.ToString();
        }
    }

    struct GridBox
    {
        int x1;
        int x2;
        int y1;
        int y2;

        public GridBox(int X1, int X2, int Y1, int Y2)
        {
            x1 = X1;
            x2 = X2;
            y1 = Y1;
            y2 = Y2;
        }

        public GridBox(ScaledPoint2 p1, ScaledPoint2 p2)
            : this(p1.X, p2.X, p1.Y, p2.Y)
        {
        }

        public int X1
        {
            get { return x1; }
        }

        public int X2
        {
            get { return x2; }
        }
    }
}
