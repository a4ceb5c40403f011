/*
 * Internal to its assembly, with explicit values from UpToDate 0 to Error 3.
 */
namespace OBBEBEX.Enums
{
    internal enum UpdateConfidence
    {
        UpToDate = 0,
        UpToDateActionsAvailable = 1,
        Warning = 2,
        Error = 3
    }
}
