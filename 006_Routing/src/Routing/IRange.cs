namespace Routing
{
    /// <summary>
    /// A pair of end values, Minimum and Maximum; Vector2D takes its two components from one.
    /// </summary>
    internal interface IRange<out T>
    where T : struct

    {
        T Minimum
        {
            get;
        }
        T Maximum
        {
            get;
        }
    }
}
