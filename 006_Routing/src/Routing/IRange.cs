namespace Routing
{
    /// <summary>
    /// A pair of values, X and Y; Vector2D takes its two components from one.
    /// </summary>
    internal interface IRange<out T>
    where T : struct

    {
        T X
        {
            get;
        }
        T Y
        {
            get;
        }
    }
}
