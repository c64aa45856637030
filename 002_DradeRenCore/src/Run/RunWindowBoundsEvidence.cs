/*
 * Defines the window-bounds evidence record and the result of a file operation, plus a service
 * that round-trips the record through two UTF-8 text files in one directory: a key=value summary
 * and a tab-separated review table. Save flattens the record into both files. Load reads them
 * back, checks each header, and requires every review row to be present, passed, required and
 * tagged with the summary's evidence id before it rebuilds the record. Load also rejects any
 * bundle whose flags show the window is not ready, or whose start, real-input or Win32 adapter
 * guards are not disabled, so only a fully passing review loads as success.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DradeRen.Core.Automation;
using DradeRen.Core.Windows;

namespace DradeRen.Core.Run;

public sealed class RunWindowBoundsEvidenceRequest
{
    public RunWindowBoundsEvidenceRequest(WindowTargetSnapshot windowSnapshot)
    {
        WindowSnapshot = windowSnapshot;
    }

    public WindowTargetSnapshot WindowSnapshot { get; }
}

/// <summary>
/// Immutable evidence record. The constructor replaces every null string with empty, null bounds
/// with AutomationBounds.Empty and null summary lines with an empty array, so the save code can
/// read WindowBounds.Left and similar members without null checks.
/// </summary>
public sealed class RunWindowBoundsEvidence
{
    public RunWindowBoundsEvidence(
        bool canReviewWindowBounds,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool guardedWin32AdapterMustRemainDisabled,
        bool windowSnapshotReady,
        bool desktopBoundsReady,
        bool windowBoundsReady,
        bool windowBoundsInsideDesktop,
        string targetQuery,
        string targetTitle,
        string targetProcessName,
        string targetClassName,
        string windowSnapshotEvidenceId,
        AutomationBounds windowBounds,
        AutomationBounds desktopBounds,
        IReadOnlyList<string> summaryLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        CanReviewWindowBounds = canReviewWindowBounds;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        GuardedWin32AdapterMustRemainDisabled = guardedWin32AdapterMustRemainDisabled;
        WindowSnapshotReady = windowSnapshotReady;
        DesktopBoundsReady = desktopBoundsReady;
        WindowBoundsReady = windowBoundsReady;
        WindowBoundsInsideDesktop = windowBoundsInsideDesktop;
        TargetQuery = targetQuery ?? string.Empty;
        TargetTitle = targetTitle ?? string.Empty;
        TargetProcessName = targetProcessName ?? string.Empty;
        TargetClassName = targetClassName ?? string.Empty;
        WindowSnapshotEvidenceId = windowSnapshotEvidenceId ?? string.Empty;
        WindowBounds = windowBounds ?? AutomationBounds.Empty;
        DesktopBounds = desktopBounds ?? AutomationBounds.Empty;
        SummaryLines = summaryLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanReviewWindowBounds { get; }

    public bool WinUiStartCommandCanExecute { get; }

    public bool WinUiRealInputMustRemainDisabled { get; }

    public bool GuardedWin32AdapterMustRemainDisabled { get; }

    public bool WindowSnapshotReady { get; }

    public bool DesktopBoundsReady { get; }

    public bool WindowBoundsReady { get; }

    public bool WindowBoundsInsideDesktop { get; }

    public string TargetQuery { get; }

    public string TargetTitle { get; }

    public string TargetProcessName { get; }

    public string TargetClassName { get; }

    public string WindowSnapshotEvidenceId { get; }

    public AutomationBounds WindowBounds { get; }

    public AutomationBounds DesktopBounds { get; }

    public IReadOnlyList<string> SummaryLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

/// <summary>
/// Outcome of a Save or Load, with BytesWritten clamped to zero or more. On Save, Evidence is
/// always the record that was passed in. On Load, it is set only when a record was rebuilt, which
/// happens only on success.
/// </summary>
public sealed class RunWindowBoundsEvidenceFileResult
{
    public RunWindowBoundsEvidenceFileResult(
        bool isSuccess,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason,
        string evidenceId,
        long bytesWritten,
        bool createdDirectory,
        RunWindowBoundsEvidence? evidence)
    {
        IsSuccess = isSuccess;
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        BytesWritten = bytesWritten < 0 ? 0 : bytesWritten;
        CreatedDirectory = createdDirectory;
        Evidence = evidence;
    }

    public bool IsSuccess { get; }

    public string DirectoryPath { get; }

    public string SummaryPath { get; }

    public string ReviewPath { get; }

    public string Message { get; }

    public string StopReason { get; }

    public string EvidenceId { get; }

    public long BytesWritten { get; }

    public bool CreatedDirectory { get; }

    public RunWindowBoundsEvidence? Evidence { get; }
}

public sealed class RunWindowBoundsEvidenceFileService : IRunWindowBoundsEvidenceFileService
{
    /// <summary>
    /// Both file names are fixed, so one directory holds at most one bundle. Each header is written
    /// as the first line of its file, and Load compares it ordinally, so a first line that differs
    /// in any character fails to load.
    /// </summary>
    private const string SummaryFileName = "run_window_bounds_summary.txt";
    private const string ReviewFileName = "run_window_bounds_review.tsv";
    private const string SummaryHeader = "#AGT_RUN_WINDOW_BOUNDS_SUMMARY_V1";
    private const string ReviewHeader = "#AGT_RUN_WINDOW_BOUNDS_REVIEW_V1";

    /// <summary>
    /// A null, empty or whitespace base falls back to the user's local application data folder.
    /// Otherwise the trimmed base is used. Either root then gets the DradeRen and
    /// RunWindowBoundsEvidence subfolders appended, which is the same path NormalizeDirectory
    /// builds for a blank directory.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? baseDirectory = null)
    {
        string root = string.IsNullOrWhiteSpace(baseDirectory)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : baseDirectory.Trim();

        return System.IO.Path.Combine(root, "DradeRen", "RunWindowBoundsEvidence");
    }

    /// <summary>
    /// Writes the summary, then the review. I/O, access, unsupported-path and invalid-data errors
    /// are returned as a failed result rather than thrown, while a null evidence throws
    /// immediately. With overwrite false, existing files are left untouched.
    /// </summary>
    public RunWindowBoundsEvidenceFileResult Save(
        RunWindowBoundsEvidence evidence,
        string directoryPath,
        bool overwrite = true)
    {
        if (evidence is null)
            throw new ArgumentNullException(nameof(evidence));

        string normalizedDirectory = NormalizeDirectory(directoryPath);
        string summaryPath = System.IO.Path.Combine(normalizedDirectory, SummaryFileName);
        string reviewPath = System.IO.Path.Combine(normalizedDirectory, ReviewFileName);

        try
        {
            // Captured before CreateDirectory, which does nothing when the folder already exists,
            // so the flag reports whether this call created the folder.
            bool createdDirectory = !System.IO.Directory.Exists(normalizedDirectory);
            System.IO.Directory.CreateDirectory(normalizedDirectory);

            // With overwrite off, either file being present blocks both writes. For example, an
            // existing summary with no review still returns
            // run-window-bounds-evidence-file-exists, reports zero bytes and writes nothing.
            if (!overwrite && (System.IO.File.Exists(summaryPath) || System.IO.File.Exists(reviewPath)))
            {
                return CreateResult(
                    false,
                    normalizedDirectory,
                    summaryPath,
                    reviewPath,
                    "Window bounds evidence files already exist.",
                    "run-window-bounds-evidence-file-exists",
                    evidence.EvidenceId,
                    0,
                    createdDirectory,
                    evidence);
            }

            // The summary is written before the review, so a failure on the second write can leave
            // a new summary next to an old or absent review. Load then rejects the pair through
            // the review-missing check or the per-row evidence-id comparison.
            System.IO.File.WriteAllText(summaryPath, BuildSummaryContent(evidence), System.Text.Encoding.UTF8);
            System.IO.File.WriteAllText(reviewPath, BuildReviewContent(evidence), System.Text.Encoding.UTF8);

            // Measured from disk after writing, so the count reflects the encoded file sizes
            // rather than the string lengths.
            long bytesWritten = GetLength(summaryPath) + GetLength(reviewPath);

            return CreateResult(
                true,
                normalizedDirectory,
                summaryPath,
                reviewPath,
                "Window bounds evidence bundle saved.",
                string.Empty,
                evidence.EvidenceId,
                bytesWritten,
                createdDirectory,
                evidence);
        }
        catch (Exception ex) when (
            ex is System.IO.IOException ||
            ex is UnauthorizedAccessException ||
            ex is NotSupportedException ||
            ex is System.IO.InvalidDataException)
        {
            // Failed saves report zero bytes and createdDirectory false. Exceptions outside the
            // four filtered types still propagate to the caller.
            return CreateResult(
                false,
                normalizedDirectory,
                summaryPath,
                reviewPath,
                "Window bounds evidence bundle could not be saved: " + ex.Message,
                "run-window-bounds-evidence-save-failed",
                evidence.EvidenceId,
                0,
                false,
                evidence);
        }
    }

    /// <summary>
    /// Checks that both files exist, parses them, then validates. A bad header surfaces as
    /// InvalidDataException from the readers and lands in the catch as
    /// run-window-bounds-evidence-load-failed. Load never writes, so BytesWritten is 0 and
    /// CreatedDirectory is false on every result.
    /// </summary>
    public RunWindowBoundsEvidenceFileResult Load(string directoryPath)
    {
        string normalizedDirectory = NormalizeDirectory(directoryPath);
        string summaryPath = System.IO.Path.Combine(normalizedDirectory, SummaryFileName);
        string reviewPath = System.IO.Path.Combine(normalizedDirectory, ReviewFileName);

        try
        {
            // The summary is checked first, so when both files are missing the stop reason names
            // only the summary.
            if (!System.IO.File.Exists(summaryPath))
            {
                return CreateResult(
                    false,
                    normalizedDirectory,
                    summaryPath,
                    reviewPath,
                    "Window bounds summary file is missing.",
                    "run-window-bounds-evidence-summary-missing",
                    string.Empty,
                    0,
                    false,
                    null);
            }

            if (!System.IO.File.Exists(reviewPath))
            {
                return CreateResult(
                    false,
                    normalizedDirectory,
                    summaryPath,
                    reviewPath,
                    "Window bounds review file is missing.",
                    "run-window-bounds-evidence-review-missing",
                    string.Empty,
                    0,
                    false,
                    null);
            }

            var summary = ReadSummary(summaryPath);
            var review = ReadReview(reviewPath);

            // On validation failure the stop reason comes from TryBuildEvidence, and the evidence
            // id is whatever the summary recorded, which may be empty.
            if (!TryBuildEvidence(summary, review, out RunWindowBoundsEvidence? evidence, out string stopReason))
            {
                return CreateResult(
                    false,
                    normalizedDirectory,
                    summaryPath,
                    reviewPath,
                    "Window bounds evidence bundle could not be validated.",
                    stopReason,
                    GetValue(summary, "EvidenceId"),
                    0,
                    false,
                    evidence);
            }

            // Guards the nullable out value before EvidenceId is read from it below.
            if (evidence is null)
            {
                return CreateResult(
                    false,
                    normalizedDirectory,
                    summaryPath,
                    reviewPath,
                    "Window bounds evidence bundle could not be validated.",
                    "run-window-bounds-evidence-load-empty",
                    GetValue(summary, "EvidenceId"),
                    0,
                    false,
                    null);
            }

            return CreateResult(
                true,
                normalizedDirectory,
                summaryPath,
                reviewPath,
                "Window bounds evidence bundle loaded.",
                string.Empty,
                evidence.EvidenceId,
                0,
                false,
                evidence);
        }
        catch (Exception ex) when (
            ex is System.IO.IOException ||
            ex is UnauthorizedAccessException ||
            ex is NotSupportedException ||
            ex is System.IO.InvalidDataException)
        {
            return CreateResult(
                false,
                normalizedDirectory,
                summaryPath,
                reviewPath,
                "Window bounds evidence bundle could not be loaded: " + ex.Message,
                "run-window-bounds-evidence-load-failed",
                string.Empty,
                0,
                false,
                null);
        }
    }

    /// <summary>
    /// Emits one key=value line per field in a fixed order after the header, then one SummaryLine
    /// entry per summary line. Booleans and integers are formatted with the invariant culture so
    /// the Load parsers read them back regardless of the current culture. Each bounds value is
    /// flattened into four integer keys, and the text ends with a newline.
    /// </summary>
    private static string BuildSummaryContent(RunWindowBoundsEvidence evidence)
    {
        var lines = new List<string>
        {
            SummaryHeader,
            FormatValue("EvidenceId", evidence.EvidenceId),
            FormatValue("CanReviewWindowBounds", evidence.CanReviewWindowBounds),
            FormatValue("StopReason", evidence.StopReason),
            FormatValue("Message", evidence.Message),
            FormatValue("WinUiStartCommandCanExecute", evidence.WinUiStartCommandCanExecute),
            FormatValue("WinUiRealInputMustRemainDisabled", evidence.WinUiRealInputMustRemainDisabled),
            FormatValue("GuardedWin32AdapterMustRemainDisabled", evidence.GuardedWin32AdapterMustRemainDisabled),
            FormatValue("WindowSnapshotReady", evidence.WindowSnapshotReady),
            FormatValue("DesktopBoundsReady", evidence.DesktopBoundsReady),
            FormatValue("WindowBoundsReady", evidence.WindowBoundsReady),
            FormatValue("WindowBoundsInsideDesktop", evidence.WindowBoundsInsideDesktop),
            FormatValue("TargetQuery", evidence.TargetQuery),
            FormatValue("TargetTitle", evidence.TargetTitle),
            FormatValue("TargetProcessName", evidence.TargetProcessName),
            FormatValue("TargetClassName", evidence.TargetClassName),
            FormatValue("WindowSnapshotEvidenceId", evidence.WindowSnapshotEvidenceId),
            FormatValue("WindowBoundsLeft", evidence.WindowBounds.Left),
            FormatValue("WindowBoundsTop", evidence.WindowBounds.Top),
            FormatValue("WindowBoundsWidth", evidence.WindowBounds.Width),
            FormatValue("WindowBoundsHeight", evidence.WindowBounds.Height),
            FormatValue("DesktopBoundsLeft", evidence.DesktopBounds.Left),
            FormatValue("DesktopBoundsTop", evidence.DesktopBounds.Top),
            FormatValue("DesktopBoundsWidth", evidence.DesktopBounds.Width),
            FormatValue("DesktopBoundsHeight", evidence.DesktopBounds.Height)
        };

        // SummaryLine can repeat, so ReadSummary skips it rather than storing it in its
        // dictionary, and Load regenerates these lines from the parsed flags.
        foreach (string line in evidence.SummaryLines)
        {
            lines.Add(FormatValue("SummaryLine", line));
        }

        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    /// <summary>
    /// Writes eight rows, all marked required, each taking its passed value from one flag. The
    /// start-disabled row stores the negation of WinUiStartCommandCanExecute, so True means the
    /// check passed, as it does for the other rows. These keys must match requiredRows in
    /// TryBuildEvidence, because Load fails on any missing row.
    /// </summary>
    private static string BuildReviewContent(RunWindowBoundsEvidence evidence)
    {
        string[] rows =
        {
            BuildReviewRow("window-bounds-evidence", evidence.CanReviewWindowBounds, true, evidence.EvidenceId),
            BuildReviewRow("window-snapshot", evidence.WindowSnapshotReady, true, evidence.EvidenceId),
            BuildReviewRow("desktop-bounds", evidence.DesktopBoundsReady, true, evidence.EvidenceId),
            BuildReviewRow("window-bounds", evidence.WindowBoundsReady, true, evidence.EvidenceId),
            BuildReviewRow("window-inside-desktop", evidence.WindowBoundsInsideDesktop, true, evidence.EvidenceId),
            BuildReviewRow("start-disabled", !evidence.WinUiStartCommandCanExecute, true, evidence.EvidenceId),
            BuildReviewRow("real-input-disabled", evidence.WinUiRealInputMustRemainDisabled, true, evidence.EvidenceId),
            BuildReviewRow("guarded-win32-adapter-disabled", evidence.GuardedWin32AdapterMustRemainDisabled, true, evidence.EvidenceId)
        };

        return ReviewHeader
               + Environment.NewLine
               + "Key\tPassed\tRequired\tEvidenceId\tNote"
               + Environment.NewLine
               + string.Join(Environment.NewLine, rows)
               + Environment.NewLine;
    }

    /// <summary>
    /// Example: key window-bounds, passed false and evidence id ev1 give window-bounds, False,
    /// True, ev1, Blocked joined by tabs. Only the evidence id is sanitized, because the only
    /// caller passes fixed keys and the booleans format as True or False.
    /// </summary>
    private static string BuildReviewRow(string key, bool passed, bool required, string evidenceId)
    {
        string[] fields =
        {
            key,
            passed.ToString(System.Globalization.CultureInfo.InvariantCulture),
            required.ToString(System.Globalization.CultureInfo.InvariantCulture),
            SanitizeField(evidenceId),
            passed ? "OK" : "Blocked"
        };

        return string.Join("\t", fields);
    }

    /// <summary>
    /// Throws InvalidDataException for an empty file or a first line that is not exactly
    /// SummaryHeader. Each later line splits at its first '=', so values may themselves contain
    /// '='. Lines with no '=' or a leading '=' (an empty key) are skipped, and a repeated key keeps
    /// its last value.
    /// </summary>
    private static Dictionary<string, string> ReadSummary(string summaryPath)
    {
        string[] lines = System.IO.File.ReadAllLines(summaryPath, System.Text.Encoding.UTF8);

        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            throw new System.IO.InvalidDataException("Window bounds summary header is invalid.");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);

        for (int index = 1; index < lines.Length; index++)
        {
            string line = lines[index];
            int separatorIndex = line.IndexOf('=');

            if (separatorIndex <= 0)
            {
                continue;
            }

            string key = line[..separatorIndex];
            string value = line[(separatorIndex + 1)..];

            if (string.Equals(key, "SummaryLine", StringComparison.Ordinal))
            {
                continue;
            }

            values[key] = value;
        }

        return values;
    }

    /// <summary>
    /// Requires the header and the exact column line in the first two positions. Each data row is
    /// split on tabs. Rows with fewer than five fields are ignored, fields past the fifth are
    /// dropped, and a repeated key keeps the last row. An unparseable Passed or Required field
    /// becomes false, which TryRequireReviewRow then reports as blocked.
    /// </summary>
    private static Dictionary<string, ReviewRow> ReadReview(string reviewPath)
    {
        string[] lines = System.IO.File.ReadAllLines(reviewPath, System.Text.Encoding.UTF8);

        if (lines.Length < 2
            || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal)
            || !string.Equals(lines[1], "Key\tPassed\tRequired\tEvidenceId\tNote", StringComparison.Ordinal))
        {
            throw new System.IO.InvalidDataException("Window bounds review header is invalid.");
        }

        var rows = new Dictionary<string, ReviewRow>(StringComparer.Ordinal);

        for (int index = 2; index < lines.Length; index++)
        {
            string[] fields = lines[index].Split('\t');

            if (fields.Length < 5)
            {
                continue;
            }

            rows[fields[0]] = new ReviewRow(
                fields[0],
                TryParseBoolean(fields[1], out bool passed) && passed,
                TryParseBoolean(fields[2], out bool required) && required,
                fields[3],
                fields[4]);
        }

        return rows;
    }

    /// <summary>
    /// Validates in a fixed order and stops at the first failure: evidence id present, every review
    /// row, the eight summary booleans, the eight bounds integers, then the gate flags. Because the
    /// review rows mirror the flags, a saved record with WindowBoundsInsideDesktop false fails at
    /// the window-inside-desktop row with
    /// run-window-bounds-evidence-review-window-inside-desktop-blocked before any summary flag is
    /// parsed.
    /// </summary>
    private static bool TryBuildEvidence(
        IReadOnlyDictionary<string, string> summary,
        IReadOnlyDictionary<string, ReviewRow> review,
        out RunWindowBoundsEvidence? evidence,
        out string stopReason)
    {
        evidence = null;
        stopReason = string.Empty;

        string evidenceId = GetValue(summary, "EvidenceId");

        if (string.IsNullOrWhiteSpace(evidenceId))
        {
            stopReason = "run-window-bounds-evidence-id-missing";
            return false;
        }

        string[] requiredRows =
        {
            "window-bounds-evidence",
            "window-snapshot",
            "desktop-bounds",
            "window-bounds",
            "window-inside-desktop",
            "start-disabled",
            "real-input-disabled",
            "guarded-win32-adapter-disabled"
        };

        foreach (string key in requiredRows)
        {
            if (!TryRequireReviewRow(review, key, evidenceId, out stopReason))
            {
                return false;
            }
        }

        // A missing key reads as an empty string, which fails to parse, so an absent field gives
        // the same summary-invalid stop reason as a malformed one.
        if (!TryGetBoolean(summary, "CanReviewWindowBounds", out bool canReviewWindowBounds)
            || !TryGetBoolean(summary, "WinUiStartCommandCanExecute", out bool winUiStartCommandCanExecute)
            || !TryGetBoolean(summary, "WinUiRealInputMustRemainDisabled", out bool winUiRealInputMustRemainDisabled)
            || !TryGetBoolean(summary, "GuardedWin32AdapterMustRemainDisabled", out bool guardedWin32AdapterMustRemainDisabled)
            || !TryGetBoolean(summary, "WindowSnapshotReady", out bool windowSnapshotReady)
            || !TryGetBoolean(summary, "DesktopBoundsReady", out bool desktopBoundsReady)
            || !TryGetBoolean(summary, "WindowBoundsReady", out bool windowBoundsReady)
            || !TryGetBoolean(summary, "WindowBoundsInsideDesktop", out bool windowBoundsInsideDesktop))
        {
            stopReason = "run-window-bounds-evidence-summary-invalid";
            return false;
        }

        if (!TryGetInt(summary, "WindowBoundsLeft", out int windowLeft)
            || !TryGetInt(summary, "WindowBoundsTop", out int windowTop)
            || !TryGetInt(summary, "WindowBoundsWidth", out int windowWidth)
            || !TryGetInt(summary, "WindowBoundsHeight", out int windowHeight)
            || !TryGetInt(summary, "DesktopBoundsLeft", out int desktopLeft)
            || !TryGetInt(summary, "DesktopBoundsTop", out int desktopTop)
            || !TryGetInt(summary, "DesktopBoundsWidth", out int desktopWidth)
            || !TryGetInt(summary, "DesktopBoundsHeight", out int desktopHeight))
        {
            stopReason = "run-window-bounds-evidence-summary-invalid";
            return false;
        }

        // The summary's own flags must also show a passing review, so a summary edited to disagree
        // with rows that all passed is rejected. This is also why every record that loads has the
        // start command, real input and Win32 adapter guards in their disabled state.
        if (!canReviewWindowBounds
            || winUiStartCommandCanExecute
            || !winUiRealInputMustRemainDisabled
            || !guardedWin32AdapterMustRemainDisabled
            || !windowSnapshotReady
            || !desktopBoundsReady
            || !windowBoundsReady
            || !windowBoundsInsideDesktop)
        {
            stopReason = "run-window-bounds-evidence-review-blocked";
            return false;
        }

        // Bounds are rebuilt from the eight parsed integers. The stored SummaryLine entries were
        // discarded on read, so the summary lines are regenerated from the loaded values instead.
        var windowBounds = new AutomationBounds(windowLeft, windowTop, windowWidth, windowHeight);
        var desktopBounds = new AutomationBounds(desktopLeft, desktopTop, desktopWidth, desktopHeight);
        IReadOnlyList<string> summaryLines = BuildLoadedSummaryLines(
            canReviewWindowBounds,
            windowSnapshotReady,
            GetValue(summary, "WindowSnapshotEvidenceId"),
            desktopBoundsReady,
            desktopBounds,
            windowBoundsReady,
            windowBounds,
            windowBoundsInsideDesktop,
            GetValue(summary, "StopReason"));

        evidence = new RunWindowBoundsEvidence(
            canReviewWindowBounds,
            winUiStartCommandCanExecute,
            winUiRealInputMustRemainDisabled,
            guardedWin32AdapterMustRemainDisabled,
            windowSnapshotReady,
            desktopBoundsReady,
            windowBoundsReady,
            windowBoundsInsideDesktop,
            GetValue(summary, "TargetQuery"),
            GetValue(summary, "TargetTitle"),
            GetValue(summary, "TargetProcessName"),
            GetValue(summary, "TargetClassName"),
            GetValue(summary, "WindowSnapshotEvidenceId"),
            windowBounds,
            desktopBounds,
            summaryLines,
            GetValue(summary, "Message"),
            evidenceId,
            GetValue(summary, "StopReason"));

        return true;
    }

    /// <summary>
    /// Produces ten fixed lines. The start, real-input and Win32 adapter lines are constant
    /// Disabled texts, which holds because its only caller runs the gate check first. A blank
    /// snapshot evidence id or stop reason prints as (unknown), and each bounds value is shown
    /// through its string conversion.
    /// </summary>
    private static IReadOnlyList<string> BuildLoadedSummaryLines(
        bool canReview,
        bool windowSnapshotReady,
        string windowSnapshotEvidenceId,
        bool desktopBoundsReady,
        AutomationBounds desktopBounds,
        bool windowBoundsReady,
        AutomationBounds windowBounds,
        bool windowBoundsInsideDesktop,
        string stopReason)
    {
        return new[]
        {
            "Window bounds evidence: " + (canReview ? "Ready" : "Blocked"),
            "Window snapshot: " + (windowSnapshotReady ? "Ready" : "Blocked"),
            "Window snapshot evidence: " + FormatUnknown(windowSnapshotEvidenceId),
            $"Desktop bounds: {(desktopBoundsReady ? "Ready" : "Missing")} ({desktopBounds})",
            $"Window bounds: {(windowBoundsReady ? "Ready" : "Missing")} ({windowBounds})",
            "Window bounds inside desktop: " + (windowBoundsInsideDesktop ? "Yes" : "No"),
            "Start command: Disabled",
            "Real input: Disabled",
            "Guarded Win32 adapter: Disabled",
            "Stop reason: " + FormatUnknown(stopReason)
        };
    }

    /// <summary>
    /// Checks run in this order: the row is missing, then blocked (not required or not passed),
    /// then its evidence id does not match the summary's, compared ordinally. Each stop reason
    /// embeds the key; for example, a missing desktop-bounds row gives
    /// run-window-bounds-evidence-review-desktop-bounds-missing.
    /// </summary>
    private static bool TryRequireReviewRow(
        IReadOnlyDictionary<string, ReviewRow> review,
        string key,
        string evidenceId,
        out string stopReason)
    {
        stopReason = string.Empty;

        if (!review.TryGetValue(key, out ReviewRow? row))
        {
            stopReason = "run-window-bounds-evidence-review-" + key + "-missing";
            return false;
        }

        if (!row.Required || !row.Passed)
        {
            stopReason = "run-window-bounds-evidence-review-" + key + "-blocked";
            return false;
        }

        if (!string.Equals(row.EvidenceId, evidenceId, StringComparison.Ordinal))
        {
            stopReason = "run-window-bounds-evidence-review-" + key + "-evidence-id-mismatch";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Trims a given path, and a null or blank path falls back to the default folder, so Save and
    /// Load called with empty strings both use the same location.
    /// </summary>
    private static string NormalizeDirectory(string directoryPath)
    {
        return string.IsNullOrWhiteSpace(directoryPath)
            ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DradeRen", "RunWindowBoundsEvidence")
            : directoryPath.Trim();
    }

    private static RunWindowBoundsEvidenceFileResult CreateResult(
        bool isSuccess,
        string directory,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason,
        string evidenceId,
        long bytesWritten,
        bool createdDirectory,
        RunWindowBoundsEvidence? evidence)
    {
        return new RunWindowBoundsEvidenceFileResult(
            isSuccess,
            directory,
            summaryPath,
            reviewPath,
            message,
            stopReason,
            evidenceId,
            bytesWritten,
            createdDirectory,
            evidence);
    }

    /// <summary>
    /// Returns 0 for a missing file rather than letting FileInfo report it.
    /// </summary>
    private static long GetLength(string path)
    {
        return System.IO.File.Exists(path)
            ? new System.IO.FileInfo(path).Length
            : 0;
    }

    private static string FormatValue(string key, bool value)
    {
        return FormatValue(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    private static string FormatValue(string key, int value)
    {
        return FormatValue(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    private static string FormatValue(string key, string value)
    {
        return key + "=" + SanitizeValue(value);
    }

    /// <summary>
    /// Keeps each summary value on one line: CR and LF each become a space and the result is
    /// trimmed, so "a", CR, LF, "b", space is stored as "a  b". Leading and trailing whitespace
    /// therefore does not survive a round trip.
    /// </summary>
    private static string SanitizeValue(string value)
    {
        return (value ?? string.Empty)
            .Replace('\r', ' ')
            .Replace('\n', ' ')
            .Trim();
    }

    /// <summary>
    /// Also turns tabs into spaces, so the value cannot split a review row into extra columns.
    /// </summary>
    private static string SanitizeField(string value)
    {
        return SanitizeValue(value).Replace('\t', ' ');
    }

    private static bool TryGetBoolean(
        IReadOnlyDictionary<string, string> values,
        string key,
        out bool value)
    {
        return TryParseBoolean(GetValue(values, key), out value);
    }

    /// <summary>
    /// The invariant culture with NumberStyles.Integer accepts an optional sign and surrounding
    /// whitespace. Values outside the int range, or an empty string from a missing key, fail.
    /// </summary>
    private static bool TryGetInt(
        IReadOnlyDictionary<string, string> values,
        string key,
        out int value)
    {
        return int.TryParse(
            GetValue(values, key),
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture,
            out value);
    }

    /// <summary>
    /// Accepts whatever bool.TryParse accepts (True or False in any case), plus yes and no in any
    /// case. Anything else, including an empty string, returns false and sets the result to false.
    /// </summary>
    private static bool TryParseBoolean(string value, out bool result)
    {
        if (bool.TryParse(value, out result))
        {
            return true;
        }

        if (string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase))
        {
            result = true;
            return true;
        }

        if (string.Equals(value, "no", StringComparison.OrdinalIgnoreCase))
        {
            result = false;
            return true;
        }

        result = false;
        return false;
    }

    /// <summary>
    /// A missing key reads as an empty string, so callers cannot tell an absent key from an empty
    /// value.
    /// </summary>
    private static string GetValue(IReadOnlyDictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out string? value) ? value : string.Empty;
    }

    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }

    /// <summary>
    /// Parsed form of one review row, stored in ReadReview's dictionary under its Key field.
    /// </summary>
    private sealed record ReviewRow(
        string Key,
        bool Passed,
        bool Required,
        string EvidenceId,
        string Note);
}
