/*
 * Clips line segments to a float rectangle with outcodes and appends the visible part of each to a
 * PolylineSet. ClipLine gets an outcode for each end from ComputeOutCode, drops or passes whole
 * segments when the codes decide it, and hands the rest to ClipToBounds, which slides the outer
 * end onto each crossed side in turn. The Interval is only stored and exposed through Range.
 */
using System;

namespace Routing
{
  internal struct LineClipper
  {
    private Interval interval;
    private FloatBounds bounds;
    internal Interval Range
    {
      get
      {
        return this.interval;
      }
    }
    internal LineClipper(Interval interval, FloatBounds bounds)
    {
      this.interval = interval;
      this.bounds = bounds;
    }
    internal void ClipLine(ref PolylineSet polylines, FloatPoint start, FloatPoint end)
    {
      int startCode = LineClipper.ComputeOutCode(this.bounds, start);
      int endCode = LineClipper.ComputeOutCode(this.bounds, end);
      // A shared set bit means both ends lie beyond the same side, so no part can be visible; when
      // neither code has a bit set, the segment is added unchanged.
      if ((startCode & endCode) != 0)
      {
        return;
      }
      if ((startCode | endCode) != 0)
      {
        if (!LineClipper.ClipToBounds(ref start, ref end, startCode, endCode, this.bounds))
        {
          return;
        }
      }
      polylines.AddSegment(start, end);
    }
    /// <summary>
    /// Bounds are half-open: a point on MinX or MinY counts as inside, while one on MaxX or MaxY
    /// counts as outside, since those tests use &gt;=.
    /// </summary>
    private static int ComputeOutCode(FloatBounds bounds, FloatPoint point)
    {
      int code = Constants.GetInt(11116);
      if ((double)point.X < (double)bounds.MinX)
      {
        code |= Constants.GetInt(11120);
      }
      if ((double)point.X >= (double)bounds.MaxX)
      {
        code |= Constants.GetInt(11124);
      }
      if ((double)point.Y < (double)bounds.MinY)
      {
        code |= Constants.GetInt(11128);
      }
      if ((double)point.Y >= (double)bounds.MaxY)
      {
        code |= Constants.GetInt(11132);
      }
      return code;
    }
    private static bool ClipToBounds(ref FloatPoint start, ref FloatPoint end, int startCode, int endCode, FloatBounds bounds)
    {
      // Each side is handled at most once, in this order; bit 1<<i stands for side i as the switch
      // reads it: 0 MinX, 1 MaxX, 2 MinY, 3 MaxY.
      for (int i = 0; i < 4; i++)
      {
        int bit = 1 << (i & 31);
        if ((startCode & bit) != (endCode & bit))
        {
          // Only a side on which the two ends differ is cut; the end lying outside that side
          // becomes "to" and is moved, while the inner end stays put.
          bool moveEnd = (startCode & bit) == 0;
          float fromX = moveEnd ? start.X : end.X;
          float fromY = moveEnd ? start.Y : end.Y;
          float toX = moveEnd ? end.X : start.X;
          float toY = moveEnd ? end.Y : start.Y;
          switch (i)
          {
            case 0:
              if (fromX != toX)
              {
                float t = (bounds.MinX - fromX) / (toX - fromX);
                toX = bounds.MinX;
                toY = fromY + t * (toY - fromY);
              }
              break;
            case 1:
              if (fromX != toX)
              {
                // t is the fraction of the way from the inner end to the outer one where the line
                // meets the side, e.g. from (0,0) to (10,5) with MaxX 8 gives t 0.8 and a new end
                // of (8,4).
                float t = (bounds.MaxX - fromX) / (toX - fromX);
                toX = bounds.MaxX;
                toY = fromY + t * (toY - fromY);
              }
              break;
            case 2:
              if (fromY != toY)
              {
                float t = (bounds.MinY - fromY) / (toY - fromY);
                toY = bounds.MinY;
                toX = fromX + t * (toX - fromX);
              }
              break;
            case 3:
              if (fromY != toY)
              {
                float t = (bounds.MaxY - fromY) / (toY - fromY);
                toY = bounds.MaxY;
                toX = fromX + t * (toX - fromX);
              }
              break;
          }
          if (moveEnd)
          {
            end.X = toX;
            end.Y = toY;
            endCode = LineClipper.ComputeOutCode(bounds, end);
          }
          else
          {
            start.X = toX;
            start.Y = toY;
            startCode = LineClipper.ComputeOutCode(bounds, start);
          }
          // The moved end's code is recomputed first; a new shared bit means the line misses the
          // rectangle entirely, so nothing is added.
          if ((startCode & endCode) != 0)
          {
            return false;
          }
        }
      }
      return true;
    }
  }
}
