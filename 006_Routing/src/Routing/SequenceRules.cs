/*
 * Compares a submission package's manifest sequence with the last processed sequence, and builds
 * report text from the two. A missing manifest, or a sequence of -1, makes both checks false. The
 * report uses -1 as the received value when there is no manifest.
 */
namespace Routing;

using System.Text;

internal class SequenceRules
{
    internal static bool HasNewerSequence(SubmissionPackage package, int sequence)
    {
        if (!package.HasManifest)
            return false;
        if (sequence == -1)
            return false;

        // Newer means at least one sequence was skipped. With sequence 4, next is 5, so a manifest
        // of 7 gives true and 5 or 6 gives false.
        var next = sequence + 1;
        return package.Manifest.Sequence > next;
    }

    internal static bool IsUpToDate(SubmissionPackage package, int sequence)
    {
        if (!package.HasManifest)
            return false;
        if (sequence == -1)
            return false;

        // With sequence 4, a manifest of 3 or 4 counts as up to date, and 5 does not.
        return package.Manifest.Sequence <= sequence;
    }

    internal static string BuildSequenceReport(SubmissionPackage package, int sequence)
    {
        var received = package.Manifest?.Sequence ?? -1;
        // Expected is one past the last processed sequence. With sequence 4, the report expects 5.
        var expected = sequence + 1;

        var sb = new StringBuilder();
        sb.AppendLine(ResourceStrings.GetString(50290));
        sb.AppendLine();
        sb.AppendLine(string.Format(ResourceStrings.GetString(50335), received, expected));
        sb.AppendLine();
        sb.AppendLine(ResourceStrings.GetString(50430));
        return sb.ToString();
    }

    internal static string BuildSequenceSummary(SubmissionPackage package, int sequence)
    {
        var sb = new StringBuilder();
        sb.AppendLine(ResourceStrings.GetString(50517));
        // Formats the manifest sequence and the current sequence into the summary, so the package
        // needs a manifest here.
        sb.AppendLine(string.Format(ResourceStrings.GetString(50578), package.Manifest.Sequence, sequence));
        return sb.ToString();
    }
}
