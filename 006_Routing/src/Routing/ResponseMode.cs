namespace Routing
{
    /// <summary>
    /// How an exchange set is written to its folder; Tabulated clears any earlier set first.
    /// </summary>
    internal enum ResponseMode
    {
        Tabulated,
    }
}
