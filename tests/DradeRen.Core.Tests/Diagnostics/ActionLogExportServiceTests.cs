/*
 * These tests turn two log entries into CSV and TSV text and check the exact escaping, the column
 * order and the file names. The first entry holds a comma, quotes, a tab and a CRLF, plus valid
 * bounds. The second has bounds with zero width and no evidence id, target or stop reason.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using Xunit;

namespace DradeRen.Core.Tests.Diagnostics;

public class ActionLogExportServiceTests
{
    private static readonly DateTimeOffset Time = new(2024, 1, 2, 3, 4, 5, 678, TimeSpan.FromHours(8));

    /// <summary>
    /// The second entry's width of 0 makes its bounds invalid, so the Bounds column is left empty
    /// in both formats.
    /// </summary>
    private static readonly ActionLogEntry[] Entries =
    {
        new(Time, ActionLogLevel.Warning, "LINE", "Find, window", "Said \"hi\"\tthen\r\nleft", "ev-1", "LINE (line)", new AutomationBounds(10, 20, 300, 400), "stopped"),
        new(Time, ActionLogLevel.Trace, "LINE", "Scan", "plain", bounds: new AutomationBounds(5, 5, 0, 10))
    };

    [Fact]
    public void CsvQuotesFieldsThatNeedItAndWritesOnlyValidBounds()
    {
        // The source name "LINE Friends" becomes the lowercase, dash-joined prefix
        // "line-friends-".
        ActionLogExportResult result = new ActionLogExportService().Export(Entries, ActionLogExportFormat.Csv, "LINE Friends");

        Assert.True(result.IsSuccess);
        Assert.Equal(2, result.EntryCount);
        Assert.StartsWith("line-friends-action-log-", result.FileName);
        Assert.EndsWith(".csv", result.FileName);
        // Fields with a comma, quote or line break are wrapped in quotes, and inner quotes are
        // doubled. The tab and CRLF are kept verbatim inside the quotes. The bounds text contains
        // commas, so it is quoted too. Timestamps keep milliseconds and the +08:00 offset, and
        // each row, the last included, ends in CRLF.
        Assert.Equal(
            "Timestamp,Level,Source,Action,Message,EvidenceId,Target,Bounds,StopReason\r\n" +
            "2024-01-02T03:04:05.678+08:00,Warning,LINE,\"Find, window\",\"Said \"\"hi\"\"\tthen\r\nleft\",ev-1,LINE (line),\"x=10, y=20, width=300, height=400\",stopped\r\n" +
            "2024-01-02T03:04:05.678+08:00,Trace,LINE,Scan,plain,,,,\r\n",
            result.Content);
    }

    [Fact]
    public void TsvTurnsTabsAndLineBreaksInsideFieldsIntoSpaces()
    {
        // The test expects the name to start straight with "action-log-", so this non-ASCII source
        // name adds no prefix.
        ActionLogExportResult result = new ActionLogExportService().Export(Entries, ActionLogExportFormat.Tsv, "診斷");

        string[] lines = result.Content.Split("\r\n");
        Assert.Equal("Timestamp\tLevel\tSource\tAction\tMessage\tEvidenceId\tTarget\tBounds\tStopReason", lines[0]);
        // The tab and the CR and LF each become one space, so "then\r\nleft" turns into "then
        // left" with two spaces.
        Assert.Equal("Said \"hi\" then  left", lines[1].Split('\t')[4]);
        Assert.Equal(9, lines[1].Split('\t').Length);
        // Four parts: the header, two rows and the empty string after the final CRLF.
        Assert.Equal(4, lines.Length);
        Assert.StartsWith("action-log-", result.FileName);
        Assert.EndsWith(".tsv", result.FileName);
    }

    [Fact]
    public void UnknownFormatFailsWithoutContent()
    {
        // 7 is cast to the enum but names none of its formats.
        ActionLogExportResult result = new ActionLogExportService().Export(Entries, (ActionLogExportFormat)7, "Diagnostics");

        Assert.False(result.IsSuccess);
        Assert.Equal(string.Empty, result.Content);
    }
}
