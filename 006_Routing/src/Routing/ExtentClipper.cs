/*
 * Clips a segment to an axis-aligned box using endpoint outcodes and appends whatever remains to a
 * Polyline. AddClippedSegment drops segments that lie wholly beyond one edge and adds segments
 * that lie wholly inside unchanged. It passes the rest to ClipToExtent, which moves the outside
 * endpoint onto each crossed edge. The stored edge is only held and exposed.
 */
namespace Routing
{
    /// <summary>
    /// Clips segments to a rectangular extent before adding them to a line.
    /// </summary>
    internal struct ExtentClipper
    {
        private SphericalEdge edge;
        private BoundingBox extent;

        internal ExtentClipper(SphericalEdge edge, BoundingBox extent)
        {
            this.edge = edge;
            this.extent = extent;
        }

        internal SphericalEdge Edge
        {
            get { return edge; }
        }

        /// <summary>
        /// The line is passed by ref because Polyline is a struct whose AddSegment may create its
        /// lists and join segments into runs, so changes made to a copy would be lost.
        /// </summary>
        internal void AddClippedSegment(ref Polyline line, Vector2 from, Vector2 to)
        {
            int fromCode = GetOutCode(extent, from);
            int toCode = GetOutCode(extent, to);
            // A shared bit means both ends lie beyond the same edge, so no part of the segment can
            // be inside.
            if ((fromCode & toCode) != 0)
                return;
            if ((fromCode | toCode) != 0)
            {
                // When ClipToExtent returns false, the cut segment lies wholly outside and nothing
                // is added.
                if (!ClipToExtent(ref from, ref to, fromCode, toCode, extent))
                    return;
            }
            line.AddSegment(from, to);
        }

        /// <summary>
        /// Bit 1 is left of MinX, 2 is at or right of MaxX, 4 is below MinY and 8 is at or above
        /// MaxY, so the max edges count as outside.
        /// </summary>
        private static int GetOutCode(BoundingBox box, Vector2 point)
        {
            int code = 0;
            if (point.X < box.MinX)
                code |= 1;
            if (point.X >= box.MaxX)
                code |= 2;
            if (point.Y < box.MinY)
                code |= 4;
            if (point.Y >= box.MaxY)
                code |= 8;
            return code;
        }

        /// <summary>
        /// For example, with a 0..10 box, from (-5,5) and to (5,5) give codes 1 and 0. For bit 1, t
        /// = (0-5)/(-5-5) = 0.5, so from moves to (0,5), its code becomes 0, and the method returns
        /// true.
        /// </summary>
        private static bool ClipToExtent(ref Vector2 from, ref Vector2 to, int fromCode, int toCode, BoundingBox box)
        {
            for (int i = 0; i < 4; i++)
            {
                int bit = 1 << i;
                if ((fromCode & bit) == (toCode & bit))
                    continue;

                bool fromInside = (fromCode & bit) == 0;
                float insideX = fromInside ? from.X : to.X;
                float insideY = fromInside ? from.Y : to.Y;
                float outsideX = fromInside ? to.X : from.X;
                float outsideY = fromInside ? to.Y : from.Y;

                switch (i)
                {
                    case 0:
                        // This guards the division; t is the fraction of the way from the inside
                        // point toward the outside one.
                        if (insideX != outsideX)
                        {
                            float t = (box.MinX - insideX) / (outsideX - insideX);
                            outsideX = box.MinX;
                            outsideY = insideY + t * (outsideY - insideY);
                        }
                        break;
                    case 1:
                        if (insideX != outsideX)
                        {
                            float t = (box.MaxX - insideX) / (outsideX - insideX);
                            outsideX = box.MaxX;
                            outsideY = insideY + t * (outsideY - insideY);
                        }
                        break;
                    case 2:
                        if (insideY != outsideY)
                        {
                            float t = (box.MinY - insideY) / (outsideY - insideY);
                            outsideY = box.MinY;
                            outsideX = insideX + t * (outsideX - insideX);
                        }
                        break;
                    case 3:
                        if (insideY != outsideY)
                        {
                            float t = (box.MaxY - insideY) / (outsideY - insideY);
                            outsideY = box.MaxY;
                            outsideX = insideX + t * (outsideX - insideX);
                        }
                        break;
                }

                if (fromInside)
                {
                    to.X = outsideX;
                    to.Y = outsideY;
                    toCode = GetOutCode(box, to);
                }
                else
                {
                    from.X = outsideX;
                    from.Y = outsideY;
                    fromCode = GetOutCode(box, from);
                }

                // The codes are rechecked after each cut because the moved point can land beyond
                // an edge that the other end is also beyond.
                if ((fromCode & toCode) != 0)
                    return false;
            }
            return true;
        }
    }
}
