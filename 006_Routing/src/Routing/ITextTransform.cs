namespace Routing
{
    /// <summary>
    /// InverseTransform is expected to undo Transform, so that text survives a round trip.
    /// </summary>
    public interface ITextTransform
    {
        string Transform(string text);
        string InverseTransform(string text);
    }
}
