/*
 * Axis-aligned float rectangle for grid regions: Expand grows it, Intersect overlaps two boxes,
 * and Contains tests a cell with half-open ranges, so a cell on MaxX or MaxY falls outside. Zero
 * width or zero height counts as empty, which is also how Intersect reports no overlap.
 */
using System;

namespace Routing;

internal struct BoundingBox
{
    internal float MinX;
    internal float MinY;
    internal float MaxX;
    internal float MaxY;

    internal BoundingBox(float minX, float minY, float maxX, float maxY) {
        MinX = minX;
        MinY = minY;
        MaxX = maxX;
        MaxY = maxY;
    }

    /// <summary>
    /// Each margin field moves its own edge outward, so box (2,2,8,8) with margin (1,1,1,1) gives
    /// (1,1,9,9); negative margin values shrink the box instead.
    /// </summary>
    internal static BoundingBox Expand(BoundingBox box, BoundingBox margin) {
        return new(
            box.MinX - margin.MinX,
            box.MinY - margin.MinY,
            box.MaxX + margin.MaxX,
            box.MaxY + margin.MaxY
        );
    }
    public BoundingBox(BoundingBox other) : this(other.MinX, other.MinY, other.MaxX, other.MaxY) { }
    /// <summary>
    /// Left and top become the minimum corner, right and bottom the maximum corner.
    /// </summary>
    public BoundingBox(IntRect2 rect) : this(rect.left, rect.top, rect.right, rect.bottom) { }

    internal bool IsEmpty =>
        MinX == MaxX ||
        MinY == MaxY;

    private static bool IsInRange(float value, float min, float max) => value >= min && value < max;

    /// <summary>
    /// On each axis the start that falls inside the other box's half-open range is used, which is
    /// the larger of the two starts, together with the smaller of the two ends. Example:
    /// (0,0,10,10) with (5,2,20,8) gives (5,2,10,8). If either axis has no such start, the all-zero
    /// box is returned and IsEmpty reports true for it.
    /// </summary>
    internal static BoundingBox Intersect(BoundingBox first, BoundingBox second) {
        if (IsInRange(first.MinX, second.MinX, second.MaxX))
        {
            if (IsInRange(first.MinY, second.MinY, second.MaxY))
            {
                return new(
                    first.MinX,
                    first.MinY,
                    Math.Min(first.MaxX, second.MaxX),
                    Math.Min(first.MaxY, second.MaxY));
            }
            else if (IsInRange(second.MinY, first.MinY, first.MaxY))
            {
                return new(
                    first.MinX,
                    second.MinY,
                    Math.Min(first.MaxX, second.MaxX),
                    Math.Min(first.MaxY, second.MaxY));
            }
        }
        else if (IsInRange(second.MinX, first.MinX, first.MaxX))
        {
            if (IsInRange(first.MinY, second.MinY, second.MaxY))
            {
                return new(
                    second.MinX,
                    first.MinY,
                    Math.Min(first.MaxX, second.MaxX),
                    Math.Min(first.MaxY, second.MaxY));
            }
            else if (IsInRange(second.MinY, first.MinY, first.MaxY))
            {
                return new(
                    second.MinX,
                    second.MinY,
                    Math.Min(first.MaxX, second.MaxX),
                    Math.Min(first.MaxY, second.MaxY));
            }
        }

        return new(0f, 0f, 0f, 0f);
    }

    internal bool Contains(CellIndex cell) {
        if (IsEmpty)
        {
            return false;
        }
        if (IsInRange(cell.X, MinX, MaxX))
        {
            return IsInRange(cell.Y, MinY, MaxY);
        }
        return false;
    }
}
