namespace Routing
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One version of a chart series: its number, base/withdrawal flags, files and dates.
    /// </summary>
    public interface IRateRecord
    {
        IDataSeries Cell { get; }
        MajorMinorVersion VersionNumber { get; }
        bool IsBase { get; }
        bool IsWithdrawal { get; }
        IReadOnlyList<NamedSize> Entries { get; }
        DateTime? IssueDate { get; }
        DateTime? ApplicationDate { get; }
    }
}
