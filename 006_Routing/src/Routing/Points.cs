/*
 * Plain integer and float 2D offsets; the two-point constructors store to minus from on each axis,
 * so to (5,3) and from (2,7) give (3,-4).
 */
namespace Routing;

#pragma warning disable CA1051

internal struct PixelOffset {
    public int X;
    public int Y;

    public PixelOffset(int x, int y) {
        X = x;
        Y = y;
    }

    public PixelOffset(CellIndex to, CellIndex from) {
        X = to.X - from.X;
        Y = to.Y - from.Y;
    }
}

internal struct ScaledOffset {
    public float X;
    public float Y;

    public ScaledOffset(float x, float y) {
        X = x;
        Y = y;
    }

    public ScaledOffset(Vector2 to, Vector2 from) {
        X = to.X - from.X;
        Y = to.Y - from.Y;
    }
}

#pragma warning restore CA1051
