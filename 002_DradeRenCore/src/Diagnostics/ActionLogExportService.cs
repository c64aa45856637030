using System.Globalization;
using System.Text;

namespace DradeRen.Core.Diagnostics;

/// <summary>
/// Renders action log entries as CSV or TSV: a header row, then one row per entry in the order
/// given, lines ending in CRLF. CSV quotes a field holding a comma, quote or line break and doubles
/// its quotes; TSV cannot quote, so tabs and line breaks inside a field become spaces. Bounds are
/// written only when valid.
/// </summary>
public sealed class ActionLogExportService
{
    private const string LineEnding = "\r\n";

    private static readonly string[] Columns =
    {
        "Timestamp",
        "Level",
        "Source",
        "Action",
        "Message",
        "EvidenceId",
        "Target",
        "Bounds",
        "StopReason"
    };

    /// <summary>
    /// The title names the suggested file, for example "LINE Friends" gives
    /// line-friends-action-log-20240101-120000.csv.
    /// </summary>
    public ActionLogExportResult Export(
        IReadOnlyList<ActionLogEntry> entries,
        ActionLogExportFormat format,
        string title)
    {
        if (format != ActionLogExportFormat.Csv && format != ActionLogExportFormat.Tsv)
        {
            return new ActionLogExportResult(
                false,
                format,
                0,
                string.Empty,
                string.Empty,
                $"Action log export format {format} is not supported.");
        }

        char separator = format == ActionLogExportFormat.Csv ? ',' : '\t';
        var builder = new StringBuilder();
        AppendRow(builder, Columns, format, separator);
        foreach (ActionLogEntry entry in entries)
        {
            AppendRow(
                builder,
                new[]
                {
                    entry.Timestamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture),
                    entry.Level.ToString(),
                    entry.Source,
                    entry.ActionName,
                    entry.Message,
                    entry.EvidenceId,
                    entry.TargetSummary,
                    entry.Bounds.IsValid ? entry.Bounds.ToString() : string.Empty,
                    entry.StopReason
                },
                format,
                separator);
        }

        string extension = format == ActionLogExportFormat.Csv ? "csv" : "tsv";
        string fileName = $"{CreateFileNamePrefix(title)}-{DateTimeOffset.Now:yyyyMMdd-HHmmss}.{extension}";
        string entryText = entries.Count == 1 ? "entry" : "entries";
        return new ActionLogExportResult(
            true,
            format,
            entries.Count,
            fileName,
            builder.ToString(),
            $"Action log export is ready: {entries.Count} {entryText} as {extension.ToUpperInvariant()}.");
    }

    private static void AppendRow(StringBuilder builder, IEnumerable<string> fields, ActionLogExportFormat format, char separator)
    {
        builder.Append(string.Join(separator, fields.Select(field => format == ActionLogExportFormat.Csv ? EscapeCsv(field) : EscapeTsv(field))));
        builder.Append(LineEnding);
    }

    private static string EscapeCsv(string field)
    {
        if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
        {
            return field;
        }

        return "\"" + field.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }

    private static string EscapeTsv(string field)
    {
        return field.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
    }

    /// <summary>
    /// ASCII letters (lowercased) and digits are kept and every other run of characters becomes one
    /// dash; a title with neither gives "action-log" alone.
    /// </summary>
    private static string CreateFileNamePrefix(string title)
    {
        var builder = new StringBuilder();
        foreach (char character in title ?? string.Empty)
        {
            if (char.IsAsciiLetterOrDigit(character))
            {
                builder.Append(char.ToLowerInvariant(character));
            }
            else if (builder.Length > 0 && builder[^1] != '-')
            {
                builder.Append('-');
            }
        }

        string stem = builder.ToString().Trim('-');
        return stem.Length == 0 ? "action-log" : stem + "-action-log";
    }
}
