/*
 * A path paired with its date, both set once in the constructor, so paths can be sorted and
 * filtered by date.
 */
using System;

public class DatedPath<TPath, TDate>
{
    public TDate DateTime { get; private set; }
    public TPath Path { get; private set; }
    public DatedPath(TPath path, TDate dateTime)
    {
        DateTime = dateTime;
        Path = path;
    }
}
