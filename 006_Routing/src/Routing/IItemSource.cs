/*
 * Declares small contracts and enums: a read-only array of struct items, a start and end range
 * that extends IValueSet, a resolver from a package download and path to an installed package, and
 * several named-value enums.
 */
namespace Routing
{
    public interface IItemSource<out T>
    where T : struct

    {
        T[] Items
        {
            get;
        }
    }

    internal interface IBoundedRange<out T> : IValueSet<T>
    where T : struct

    {
        T Start
        {
            get;
        }
        T End
        {
            get;
        }
    }

    public enum Severity2
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Fatal = 4,
    }

    /// <summary>
    /// Stored as a byte; its eight members fill 0 to 7, leaving 8 to 255 unnamed.
    /// </summary>
    internal enum StatusCode : byte
    {
        Status0 = 0,
        Status1 = 1,
        Status2 = 2,
        Status3 = 3,
        Status4 = 4,
        Status5 = 5,
        Status6 = 6,
        Status7 = 7,
    }

    /// <summary>
    /// Starts at 1, so default(SortOrder3), which is 0, is neither Ascending nor Descending.
    /// </summary>
    internal enum SortOrder3
    {
        Ascending = 1,
        Descending = 2,
    }

    internal enum Priority4
    {
        Lowest = 0,
        Low = 1,
        Normal = 2,
        High = 3,
        Highest = 4,
    }

    internal enum LayerKind
    {
        Base = 0,
        Overlay = 1,
        Annotation = 2,
    }

    internal interface IReferenceResolver
    {
        InstalledPackage Resolve(IPackageDownload package, string path);
    }

    internal enum ToggleState2
    {
        Off = 0,
        On = 1,
    }
}
