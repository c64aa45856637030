/*
 * Writes a pilot comparison evidence object to one directory as two UTF-8 text files and reads
 * them back with cross-checks. The summary file holds key=value lines and the review file holds a
 * tab-separated table. Save writes the summary first and then the review. Load parses the summary
 * into a dictionary and the review into rows keyed by their first column. It rebuilds the evidence
 * from the summary alone, then checks the review's required rows, the pilot row's ID and five
 * state rows against it. File-level failures and caught exceptions come back as a
 * RunPilotComparisonEvidenceFileResult carrying a message and a stop-reason code. The header,
 * column and required-key constants are shared by writer and reader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DradeRen.Core.Run
{
/// <summary>
/// Outcome of one Save or Load call, for both success and failure; failures are told apart by
/// StopReason.
/// </summary>
public sealed class RunPilotComparisonEvidenceFileResult
{
    public RunPilotComparisonEvidenceFileResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        RunPilotComparisonEvidence evidence,
        string evidenceId,
        string message,
        string stopReason)
    {
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        // Null strings become empty, so callers can read every string property without a null
        // check.
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        // Negative counts are clamped, so -5 is stored as 0.
        BytesWritten = Math.Max(0L, bytesWritten);
        // Evidence is kept as given and is null on failures that happen before any evidence is
        // available.
        Evidence = evidence;
        EvidenceId = evidenceId ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }
    public bool CreatedDirectory { get; }
    public string DirectoryPath { get; }
    public string SummaryPath { get; }
    public string ReviewPath { get; }
    /// <summary>
    /// Measured from disk after the call, so on failures it is the combined size of whichever of
    /// the two files currently exist, not bytes written by that call.
    /// </summary>
    public long BytesWritten { get; }
    public RunPilotComparisonEvidence Evidence { get; }
    public string EvidenceId { get; }
    public string Message { get; }
    public string StopReason { get; }
}

public sealed class RunPilotComparisonEvidenceFileService : IRunPilotComparisonEvidenceFileService
{
    private const string SummaryFileName = "run_pilot_comparison_summary.txt";
    private const string ReviewFileName = "run_pilot_comparison_review.tsv";
    /// <summary>
    /// Must be the exact first line of the summary file; ReadSummary compares it ordinally.
    /// </summary>
    private const string SummaryHeader = "#AGT_RUN_PILOT_COMPARISON_SUMMARY_V1";
    /// <summary>
    /// Must be the exact first line of the review file, followed by ReviewColumns as the second
    /// line.
    /// </summary>
    private const string ReviewHeader = "#AGT_RUN_PILOT_COMPARISON_REVIEW_V1";
    /// <summary>
    /// Five tab-separated columns; ReadReview rejects any data row that does not split into exactly
    /// five parts.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";
    /// <summary>
    /// Load fails if any of these 20 row keys is missing from the review file; BuildReviewLines
    /// emits exactly these keys. Extra rows in a file are accepted and ignored.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    {
        "pilot-comparison",
        "pilot-readiness",
        "winui-readiness",
        "line-capture",
        "line-capture-evidence-match",
        "environment-matrix",
        "environment-evidence-match",
        "rehearsal-executor",
        "rehearsal-evidence-match",
        "friend-list-comparison",
        "dry-run-plan-comparison",
        "environment-comparison",
        "action-log-comparison",
        "no-blocking-differences",
        "rollback-review",
        "operator-confirmation",
        "production-cutover-disabled",
        "future-production-switch-required",
        "start-disabled",
        "real-input-disabled"
    };

    /// <summary>
    /// ReadSummary fails if any of these 30 keys is missing. Indexed keys such as DifferenceLine0
    /// are not listed here; TryGetIndexedValues checks them against the two count keys.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    {
        "EvidenceId",
        "CanCompletePilotComparison",
        "CanRequestProductionCutover",
        "RequiresFutureProductionCutoverSwitch",
        "WinUiStartCommandCanExecute",
        "WinUiRealInputMustRemainDisabled",
        "PilotReadinessReady",
        "WinUiReadinessReady",
        "LineCaptureReady",
        "LineCaptureEvidenceMatches",
        "EnvironmentReady",
        "EnvironmentEvidenceMatches",
        "RehearsalReady",
        "RehearsalEvidenceMatches",
        "FriendListCompared",
        "DryRunPlanCompared",
        "EnvironmentCompared",
        "ActionLogCompared",
        "NoBlockingDifferences",
        "RollbackReviewed",
        "OperatorConfirmed",
        "PilotReadinessEvidenceId",
        "WinUiReadinessEvidenceId",
        "LineCaptureGateEvidenceId",
        "EnvironmentMatrixEvidenceId",
        "RehearsalEvidenceId",
        "Message",
        "StopReason",
        "DifferenceLineCount",
        "SummaryLineCount"
    };

    /// <summary>
    /// A blank or whitespace argument falls back to the current user's LocalApplicationData folder.
    /// The "DradeRen" and "RunPilotComparisonEvidence" subfolders are appended in both cases.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var localAppData = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(localAppData, "DradeRen", "RunPilotComparisonEvidence");
    }

    /// <summary>
    /// Refuses to replace existing files unless overwrite is true. On success it reports whether
    /// this call created the directory and the combined size of both files. The summary is written
    /// before the review, so a throw during the review write leaves the new summary on disk.
    /// </summary>
    public RunPilotComparisonEvidenceFileResult Save(
        RunPilotComparisonEvidence evidence,
        string directoryPath,
        bool overwrite = false)
    {
        // Checked before the directory so that this failure carries no evidence and no evidence
        // ID.
        if (evidence is null)
        {
            return Failure(
                directoryPath,
                string.Empty,
                string.Empty,
                "Pilot comparison evidence is required.",
                "run-pilot-comparison-evidence-missing");
        }

        // The raw argument is echoed back; a null here becomes an empty DirectoryPath through the
        // result constructor.
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                directoryPath,
                string.Empty,
                string.Empty,
                "Pilot comparison evidence directory is required.",
                "run-pilot-comparison-evidence-directory-missing",
                evidence,
                evidence.EvidenceId);
        }

        // Relative paths resolve against the process's current directory. This runs outside the
        // try block, so an exception from GetFullPath reaches the caller instead of becoming a
        // failure result.
        var fullDirectoryPath = Path.GetFullPath(directoryPath);
        var summaryPath = Path.Combine(fullDirectoryPath, SummaryFileName);
        var reviewPath = Path.Combine(fullDirectoryPath, ReviewFileName);

        try
        {
            // Captured before CreateDirectory, which does nothing when the directory already
            // exists, so the flag is true only when this call made it.
            var createdDirectory = !Directory.Exists(fullDirectoryPath);
            Directory.CreateDirectory(fullDirectoryPath);

            // Either file being present blocks the save, and nothing is written. The failure
            // reports the size of what is already there.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath,
                    "Pilot comparison evidence files already exist.",
                    "run-pilot-comparison-evidence-file-exists",
                    evidence,
                    evidence.EvidenceId,
                    GetTotalBytes(summaryPath, reviewPath));
            }

            // Encoding.UTF8 writes a byte-order mark, and File.ReadAllLines removes it when
            // reading, so the header still compares equal on load.
            File.WriteAllLines(summaryPath, BuildSummaryLines(evidence), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(evidence), Encoding.UTF8);
            // Read back from disk, so the count includes the byte-order marks and line
            // terminators.
            var bytesWritten = GetTotalBytes(summaryPath, reviewPath);

            return new RunPilotComparisonEvidenceFileResult(
                isSuccess: true,
                createdDirectory: createdDirectory,
                directoryPath: fullDirectoryPath,
                summaryPath: summaryPath,
                reviewPath: reviewPath,
                bytesWritten: bytesWritten,
                evidence: evidence,
                evidenceId: evidence.EvidenceId,
                message: "Pilot comparison evidence saved to " + fullDirectoryPath + ".",
                stopReason: string.Empty);
        }
        catch (Exception ex)
        {
            return Failure(
                fullDirectoryPath,
                summaryPath,
                reviewPath,
                "Pilot comparison evidence save failed: " + ex.Message,
                "run-pilot-comparison-evidence-save-failed",
                evidence,
                evidence.EvidenceId,
                GetTotalBytes(summaryPath, reviewPath));
        }
    }

    /// <summary>
    /// Checks run in a fixed order: argument, directory, summary file, review file, summary parse,
    /// review parse, evidence build, required rows, ID match, state match. The first failure
    /// decides the stop reason.
    /// </summary>
    public RunPilotComparisonEvidenceFileResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                directoryPath,
                string.Empty,
                string.Empty,
                "Pilot comparison evidence directory is required.",
                "run-pilot-comparison-evidence-directory-missing");
        }

        var fullDirectoryPath = Path.GetFullPath(directoryPath);
        var summaryPath = Path.Combine(fullDirectoryPath, SummaryFileName);
        var reviewPath = Path.Combine(fullDirectoryPath, ReviewFileName);

        try
        {
            // File-existence checks come before any parsing, so a missing review is reported even
            // when the summary would also fail to parse.
            if (!Directory.Exists(fullDirectoryPath))
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, "Pilot comparison evidence directory was not found.", "run-pilot-comparison-evidence-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, "Pilot comparison evidence summary file was not found.", "run-pilot-comparison-evidence-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, "Pilot comparison evidence review file was not found.", "run-pilot-comparison-evidence-review-file-missing");
            }

            // The summary is parsed first, so if both files are malformed only the summary error
            // is reported.
            var summaryRead = ReadSummary(summaryPath);
            if (!summaryRead.IsSuccess)
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, summaryRead.Message, summaryRead.StopReason, bytesWritten: GetTotalBytes(summaryPath, reviewPath));
            }

            var reviewRead = ReadReview(reviewPath);
            if (!reviewRead.IsSuccess)
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, reviewRead.Message, reviewRead.StopReason, bytesWritten: GetTotalBytes(summaryPath, reviewPath));
            }

            // The evidence comes only from summary values; the review file is used only for the
            // checks that follow.
            if (!TryBuildEvidence(summaryRead.Values, out var evidence, out var buildMessage, out var buildReason))
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, buildMessage, buildReason, bytesWritten: GetTotalBytes(summaryPath, reviewPath));
            }

            // TryBuildEvidence sets evidence whenever it returns true; this check narrows the
            // nullable type for the code below.
            if (evidence is null)
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, "Pilot comparison evidence summary contains invalid values.", "run-pilot-comparison-evidence-summary-invalid", bytesWritten: GetTotalBytes(summaryPath, reviewPath));
            }

            // Only the presence of each key is checked here; the Required column and most rows'
            // Passed values are not compared with the summary.
            foreach (var requiredKey in RequiredReviewKeys)
            {
                if (!reviewRead.Rows.ContainsKey(requiredKey))
                {
                    return Failure(fullDirectoryPath, summaryPath, reviewPath, "Pilot comparison evidence review row is missing: " + requiredKey + ".", "run-pilot-comparison-evidence-review-required-row-missing", evidence, evidence.EvidenceId, GetTotalBytes(summaryPath, reviewPath));
                }
            }

            // The ordinal comparison is case-sensitive, so IDs differing only in letter case count
            // as a mismatch.
            var pilotRow = reviewRead.Rows["pilot-comparison"];
            if (!string.Equals(pilotRow.EvidenceId, evidence.EvidenceId, StringComparison.Ordinal))
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, "Pilot comparison evidence ID does not match the review file.", "run-pilot-comparison-evidence-id-mismatch", evidence, evidence.EvidenceId, GetTotalBytes(summaryPath, reviewPath));
            }

            // Two rows store the negation of a summary flag. For example, summary
            // CanRequestProductionCutover=False requires the production-cutover-disabled row to
            // read True, and WinUiStartCommandCanExecute=True requires start-disabled to read
            // False. The readiness and comparison rows are not compared.
            if (pilotRow.Passed != evidence.CanCompletePilotComparison
                || reviewRead.Rows["production-cutover-disabled"].Passed != !evidence.CanRequestProductionCutover
                || reviewRead.Rows["future-production-switch-required"].Passed != evidence.RequiresFutureProductionCutoverSwitch
                || reviewRead.Rows["start-disabled"].Passed != !evidence.WinUiStartCommandCanExecute
                || reviewRead.Rows["real-input-disabled"].Passed != evidence.WinUiRealInputMustRemainDisabled)
            {
                return Failure(fullDirectoryPath, summaryPath, reviewPath, "Pilot comparison evidence state does not match the review file.", "run-pilot-comparison-evidence-state-mismatch", evidence, evidence.EvidenceId, GetTotalBytes(summaryPath, reviewPath));
            }

            // createdDirectory is false because Load never creates anything. BytesWritten here is
            // the size of the two files just read.
            return new RunPilotComparisonEvidenceFileResult(
                isSuccess: true,
                createdDirectory: false,
                directoryPath: fullDirectoryPath,
                summaryPath: summaryPath,
                reviewPath: reviewPath,
                bytesWritten: GetTotalBytes(summaryPath, reviewPath),
                evidence: evidence,
                evidenceId: evidence.EvidenceId,
                message: "Pilot comparison evidence loaded from " + fullDirectoryPath + ".",
                stopReason: string.Empty);
        }
        catch (Exception ex)
        {
            return Failure(
                fullDirectoryPath,
                summaryPath,
                reviewPath,
                "Pilot comparison evidence load failed: " + ex.Message,
                "run-pilot-comparison-evidence-load-failed",
                bytesWritten: GetTotalBytes(summaryPath, reviewPath));
        }
    }

    /// <summary>
    /// Line order is: header, the 29 fixed keys ending with DifferenceLineCount, then
    /// DifferenceLine0..N-1, SummaryLineCount, and SummaryLine0..M-1. For two difference lines and
    /// no summary lines, this gives DifferenceLineCount=2, DifferenceLine0=…, DifferenceLine1=…,
    /// SummaryLineCount=0. Booleans are written as True or False.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(RunPilotComparisonEvidence evidence)
    {
        var lines = new List<string>
        {
            SummaryHeader,
            FormatValue("EvidenceId", evidence.EvidenceId),
            FormatValue("CanCompletePilotComparison", evidence.CanCompletePilotComparison),
            FormatValue("CanRequestProductionCutover", evidence.CanRequestProductionCutover),
            FormatValue("RequiresFutureProductionCutoverSwitch", evidence.RequiresFutureProductionCutoverSwitch),
            FormatValue("WinUiStartCommandCanExecute", evidence.WinUiStartCommandCanExecute),
            FormatValue("WinUiRealInputMustRemainDisabled", evidence.WinUiRealInputMustRemainDisabled),
            FormatValue("PilotReadinessReady", evidence.PilotReadinessReady),
            FormatValue("WinUiReadinessReady", evidence.WinUiReadinessReady),
            FormatValue("LineCaptureReady", evidence.LineCaptureReady),
            FormatValue("LineCaptureEvidenceMatches", evidence.LineCaptureEvidenceMatches),
            FormatValue("EnvironmentReady", evidence.EnvironmentReady),
            FormatValue("EnvironmentEvidenceMatches", evidence.EnvironmentEvidenceMatches),
            FormatValue("RehearsalReady", evidence.RehearsalReady),
            FormatValue("RehearsalEvidenceMatches", evidence.RehearsalEvidenceMatches),
            FormatValue("FriendListCompared", evidence.FriendListCompared),
            FormatValue("DryRunPlanCompared", evidence.DryRunPlanCompared),
            FormatValue("EnvironmentCompared", evidence.EnvironmentCompared),
            FormatValue("ActionLogCompared", evidence.ActionLogCompared),
            FormatValue("NoBlockingDifferences", evidence.NoBlockingDifferences),
            FormatValue("RollbackReviewed", evidence.RollbackReviewed),
            FormatValue("OperatorConfirmed", evidence.OperatorConfirmed),
            FormatValue("PilotReadinessEvidenceId", evidence.PilotReadinessEvidenceId),
            FormatValue("WinUiReadinessEvidenceId", evidence.WinUiReadinessEvidenceId),
            FormatValue("LineCaptureGateEvidenceId", evidence.LineCaptureGateEvidenceId),
            FormatValue("EnvironmentMatrixEvidenceId", evidence.EnvironmentMatrixEvidenceId),
            FormatValue("RehearsalEvidenceId", evidence.RehearsalEvidenceId),
            FormatValue("Message", evidence.Message),
            FormatValue("StopReason", evidence.StopReason),
            FormatValue("DifferenceLineCount", evidence.DifferenceLines.Count)
        };

        // Each count line is written before its items, but ReadSummary stores everything in a
        // dictionary, so reading does not depend on this order.
        AppendIndexedValues(lines, "DifferenceLine", evidence.DifferenceLines);
        lines.Add(FormatValue("SummaryLineCount", evidence.SummaryLines.Count));
        AppendIndexedValues(lines, "SummaryLine", evidence.SummaryLines);

        return lines;
    }

    /// <summary>
    /// Required is written as true on every row. Notes are fixed text except on the
    /// pilot-comparison row, which carries evidence.Message. The production-cutover-disabled and
    /// start-disabled rows store negated flags, and Load compares them with that inversion.
    /// </summary>
    private static IReadOnlyList<string> BuildReviewLines(RunPilotComparisonEvidence evidence)
    {
        return new[]
        {
            ReviewHeader,
            ReviewColumns,
            FormatReviewRow("pilot-comparison", evidence.CanCompletePilotComparison, true, evidence.EvidenceId, evidence.Message),
            FormatReviewRow("pilot-readiness", evidence.PilotReadinessReady, true, evidence.PilotReadinessEvidenceId, "Pilot readiness evidence is ready."),
            FormatReviewRow("winui-readiness", evidence.WinUiReadinessReady, true, evidence.WinUiReadinessEvidenceId, "WinUI readiness evidence is ready."),
            FormatReviewRow("line-capture", evidence.LineCaptureReady, true, evidence.LineCaptureGateEvidenceId, "LINE capture parity gate evidence is ready."),
            FormatReviewRow("line-capture-evidence-match", evidence.LineCaptureEvidenceMatches, true, evidence.LineCaptureGateEvidenceId, "LINE capture evidence ID matches the pilot readiness dependency."),
            FormatReviewRow("environment-matrix", evidence.EnvironmentReady, true, evidence.EnvironmentMatrixEvidenceId, "Environment matrix evidence is ready."),
            FormatReviewRow("environment-evidence-match", evidence.EnvironmentEvidenceMatches, true, evidence.EnvironmentMatrixEvidenceId, "Environment evidence ID matches the pilot readiness dependency."),
            FormatReviewRow("rehearsal-executor", evidence.RehearsalReady, true, evidence.RehearsalEvidenceId, "Rehearsal executor evidence is ready."),
            FormatReviewRow("rehearsal-evidence-match", evidence.RehearsalEvidenceMatches, true, evidence.RehearsalEvidenceId, "Rehearsal evidence ID matches the pilot readiness dependency."),
            FormatReviewRow("friend-list-comparison", evidence.FriendListCompared, true, evidence.EvidenceId, "WinForms and WinUI friend list capture were compared."),
            FormatReviewRow("dry-run-plan-comparison", evidence.DryRunPlanCompared, true, evidence.EvidenceId, "WinForms and WinUI dry-run plans were compared."),
            FormatReviewRow("environment-comparison", evidence.EnvironmentCompared, true, evidence.EvidenceId, "WinForms and WinUI environment checks were compared."),
            FormatReviewRow("action-log-comparison", evidence.ActionLogCompared, true, evidence.EvidenceId, "WinForms and WinUI action logs were compared."),
            FormatReviewRow("no-blocking-differences", evidence.NoBlockingDifferences, true, evidence.EvidenceId, "No blocking differences remain."),
            FormatReviewRow("rollback-review", evidence.RollbackReviewed, true, evidence.EvidenceId, "Rollback plan was reviewed."),
            FormatReviewRow("operator-confirmation", evidence.OperatorConfirmed, true, evidence.EvidenceId, "Operator confirmed pilot comparison completion."),
            FormatReviewRow("production-cutover-disabled", !evidence.CanRequestProductionCutover, true, evidence.EvidenceId, "Production cutover remains disabled."),
            FormatReviewRow("future-production-switch-required", evidence.RequiresFutureProductionCutoverSwitch, true, evidence.EvidenceId, "A future production cutover switch is still required."),
            FormatReviewRow("start-disabled", !evidence.WinUiStartCommandCanExecute, true, evidence.EvidenceId, "WinUI Start remains disabled."),
            FormatReviewRow("real-input-disabled", evidence.WinUiRealInputMustRemainDisabled, true, evidence.EvidenceId, "WinUI real input remains disabled.")
        };
    }

    /// <summary>
    /// Returns the raw key/value strings; value parsing happens later in TryBuildEvidence.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        // An empty file or any header mismatch, including extra spaces, fails before any key is
        // read.
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failure("Pilot comparison evidence summary header is invalid.", "run-pilot-comparison-evidence-summary-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 1; index < lines.Length; index++)
        {
            var line = lines[index];
            // Blank or whitespace-only lines are skipped, so trailing empty lines do not count as
            // malformed.
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Splits at the first '=', so a value may itself contain '=' (A=b=c gives key A and
            // value b=c), but a key cannot.
            var separator = line.IndexOf('=');
            // Covers both a line with no '=' (-1) and a line with an empty key (0).
            if (separator <= 0)
            {
                return SummaryReadResult.Failure("Pilot comparison evidence summary line is malformed: " + line + ".", "run-pilot-comparison-evidence-summary-malformed-line");
            }

            // When a key appears more than once, the later line wins without error.
            values[line.Substring(0, separator)] = line.Substring(separator + 1);
        }

        // Only presence is checked here; a key with an unparsable value passes and fails later in
        // TryBuildEvidence.
        foreach (var requiredKey in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(requiredKey))
            {
                return SummaryReadResult.Failure("Pilot comparison evidence summary key is missing: " + requiredKey + ".", "run-pilot-comparison-evidence-summary-invalid");
            }
        }

        return SummaryReadResult.Success(values);
    }

    /// <summary>
    /// Both the header line and the column line must match exactly. The data rows follow, keyed by
    /// their first column.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        if (lines.Length < 2
            || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal)
            || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failure("Pilot comparison evidence review header is invalid.", "run-pilot-comparison-evidence-review-invalid");
        }

        var rows = new Dictionary<string, ReviewRow>(StringComparer.Ordinal);
        for (var index = 2; index < lines.Length; index++)
        {
            var line = lines[index];
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // SanitizeValue turns tabs in written values into spaces, so rows produced by
            // BuildReviewLines always split into five parts.
            var columns = line.Split('\t');
            // bool.TryParse ignores letter case, so true and TRUE are both accepted in the Passed
            // and Required columns.
            if (columns.Length != 5 || !bool.TryParse(columns[1], out var passed) || !bool.TryParse(columns[2], out var required))
            {
                return ReviewReadResult.Failure("Pilot comparison evidence review line is malformed: " + line + ".", "run-pilot-comparison-evidence-review-malformed-line");
            }

            // When a key appears more than once, the later row overwrites the earlier one.
            rows[columns[0]] = new ReviewRow(columns[0], passed, required, columns[3], columns[4]);
        }

        return ReviewReadResult.Success(rows);
    }

    /// <summary>
    /// Parses the 20 boolean flags and the two indexed lists. Any failure yields the same generic
    /// invalid-values message, without naming which key failed. The string fields are read with the
    /// indexer, which cannot miss here because ReadSummary already required those keys.
    /// </summary>
    private static bool TryBuildEvidence(
        IReadOnlyDictionary<string, string> values,
        out RunPilotComparisonEvidence? evidence,
        out string message,
        out string stopReason)
    {
        evidence = null;
        message = string.Empty;
        stopReason = string.Empty;

        if (!TryGetBoolean(values, "CanCompletePilotComparison", out var canComplete)
            || !TryGetBoolean(values, "CanRequestProductionCutover", out var canCutover)
            || !TryGetBoolean(values, "RequiresFutureProductionCutoverSwitch", out var requiresSwitch)
            || !TryGetBoolean(values, "WinUiStartCommandCanExecute", out var startEnabled)
            || !TryGetBoolean(values, "WinUiRealInputMustRemainDisabled", out var realInputBlocked)
            || !TryGetBoolean(values, "PilotReadinessReady", out var pilotReady)
            || !TryGetBoolean(values, "WinUiReadinessReady", out var winUiReady)
            || !TryGetBoolean(values, "LineCaptureReady", out var lineReady)
            || !TryGetBoolean(values, "LineCaptureEvidenceMatches", out var lineMatches)
            || !TryGetBoolean(values, "EnvironmentReady", out var envReady)
            || !TryGetBoolean(values, "EnvironmentEvidenceMatches", out var envMatches)
            || !TryGetBoolean(values, "RehearsalReady", out var rehearsalReady)
            || !TryGetBoolean(values, "RehearsalEvidenceMatches", out var rehearsalMatches)
            || !TryGetBoolean(values, "FriendListCompared", out var friendCompared)
            || !TryGetBoolean(values, "DryRunPlanCompared", out var dryRunCompared)
            || !TryGetBoolean(values, "EnvironmentCompared", out var envCompared)
            || !TryGetBoolean(values, "ActionLogCompared", out var actionCompared)
            || !TryGetBoolean(values, "NoBlockingDifferences", out var noBlockingDifferences)
            || !TryGetBoolean(values, "RollbackReviewed", out var rollbackReviewed)
            || !TryGetBoolean(values, "OperatorConfirmed", out var operatorConfirmed)
            || !TryGetIndexedValues(values, "DifferenceLine", "DifferenceLineCount", out var differenceLines)
            || !TryGetIndexedValues(values, "SummaryLine", "SummaryLineCount", out var summaryLines))
        {
            message = "Pilot comparison evidence summary contains invalid values.";
            stopReason = "run-pilot-comparison-evidence-summary-invalid";
            return false;
        }

        // The last three arguments are passed as Message, EvidenceId, StopReason, which is not the
        // order they appear in the summary file; keep this order aligned with the constructor's
        // parameters.
        evidence = new RunPilotComparisonEvidence(
            canComplete,
            canCutover,
            requiresSwitch,
            startEnabled,
            realInputBlocked,
            pilotReady,
            winUiReady,
            lineReady,
            lineMatches,
            envReady,
            envMatches,
            rehearsalReady,
            rehearsalMatches,
            friendCompared,
            dryRunCompared,
            envCompared,
            actionCompared,
            noBlockingDifferences,
            rollbackReviewed,
            operatorConfirmed,
            values["PilotReadinessEvidenceId"],
            values["WinUiReadinessEvidenceId"],
            values["LineCaptureGateEvidenceId"],
            values["EnvironmentMatrixEvidenceId"],
            values["RehearsalEvidenceId"],
            differenceLines,
            summaryLines,
            values["Message"],
            values["EvidenceId"],
            values["StopReason"]);

        return true;
    }

    /// <summary>
    /// Fails on a missing key and on text other than true or false in any letter case; value is
    /// false whenever it returns false.
    /// </summary>
    private static bool TryGetBoolean(IReadOnlyDictionary<string, string> values, string key, out bool value)
    {
        value = false;
        return values.TryGetValue(key, out var rawValue) && bool.TryParse(rawValue, out value);
    }

    /// <summary>
    /// Reads countKey, then requires every key from prefix0 to prefix(count-1). For example,
    /// SummaryLineCount=2 needs SummaryLine0 and SummaryLine1, and a SummaryLine2 entry would be
    /// ignored. A missing item makes the whole list fail.
    /// </summary>
    private static bool TryGetIndexedValues(
        IReadOnlyDictionary<string, string> values,
        string itemKeyPrefix,
        string countKey,
        out IReadOnlyList<string> indexedValues)
    {
        indexedValues = Array.Empty<string>();

        if (!values.TryGetValue(countKey, out var rawCount)
            || !int.TryParse(rawCount, NumberStyles.None, CultureInfo.InvariantCulture, out var count)
            || count < 0)
        {
            return false;
        }

        var parsedValues = new List<string>(count);
        for (var index = 0; index < count; index++)
        {
            if (!values.TryGetValue(itemKeyPrefix + index, out var rawValue))
            {
                return false;
            }

            parsedValues.Add(rawValue);
        }

        // Left as the empty array on every failure path, so callers never receive null.
        indexedValues = parsedValues;
        return true;
    }

    /// <summary>
    /// Item keys use a zero-based suffix that must match what TryGetIndexedValues looks up.
    /// </summary>
    private static void AppendIndexedValues(ICollection<string> lines, string keyPrefix, IReadOnlyList<string> values)
    {
        for (var index = 0; index < values.Count; index++)
        {
            lines.Add(FormatValue(keyPrefix + index, values[index]));
        }
    }

    private static string FormatValue(string key, bool value)
    {
        // Invariant formatting writes True or False, which bool.TryParse reads back regardless of
        // the current culture.
        return FormatValue(key, value.ToString(CultureInfo.InvariantCulture));
    }

    private static string FormatValue(string key, int value)
    {
        return FormatValue(key, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Only the value is sanitized; keys come from the fixed names in this class.
    /// </summary>
    private static string FormatValue(string key, string value)
    {
        return key + "=" + SanitizeValue(value);
    }

    /// <summary>
    /// Column order must match ReviewColumns: key, passed, required, evidence ID, note.
    /// </summary>
    private static string FormatReviewRow(string key, bool passed, bool required, string evidenceId, string note)
    {
        return string.Join(
            "\t",
            SanitizeValue(key),
            passed.ToString(CultureInfo.InvariantCulture),
            required.ToString(CultureInfo.InvariantCulture),
            SanitizeValue(evidenceId),
            SanitizeValue(note));
    }

    /// <summary>
    /// Maps null to empty and replaces CR, LF and tab each with a space, which keeps every value on
    /// one line and in one column. The change is lossy: "a\r\nb" is saved as "a  b" and loads back
    /// that way.
    /// </summary>
    private static string SanitizeValue(string value)
    {
        return (value ?? string.Empty)
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Replace("\t", " ", StringComparison.Ordinal);
    }

    /// <summary>
    /// Blank or missing paths add nothing, so this returns 0 when neither file exists.
    /// </summary>
    private static long GetTotalBytes(params string[] filePaths)
    {
        long total = 0L;
        foreach (var filePath in filePaths)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                continue;
            }

            total += new FileInfo(filePath).Length;
        }

        return total;
    }

    /// <summary>
    /// createdDirectory is always false here, even when Save had already created the directory
    /// before failing.
    /// </summary>
    private static RunPilotComparisonEvidenceFileResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason,
        RunPilotComparisonEvidence? evidence = null,
        string evidenceId = "",
        long bytesWritten = 0L)
    {
        return new RunPilotComparisonEvidenceFileResult(
            isSuccess: false,
            createdDirectory: false,
            directoryPath: directoryPath,
            summaryPath: summaryPath,
            reviewPath: reviewPath,
            bytesWritten: bytesWritten,
            evidence: evidence,
            evidenceId: evidenceId,
            message: message,
            stopReason: stopReason);
    }

    /// <summary>
    /// A failure result carries an empty dictionary rather than null.
    /// </summary>
    private sealed class SummaryReadResult
    {
        private SummaryReadResult(
            bool isSuccess,
            IReadOnlyDictionary<string, string> values,
            string message,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Values = values;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }
        public IReadOnlyDictionary<string, string> Values { get; }
        public string Message { get; }
        public string StopReason { get; }

        public static SummaryReadResult Success(IReadOnlyDictionary<string, string> values)
        {
            return new SummaryReadResult(true, values, string.Empty, string.Empty);
        }

        public static SummaryReadResult Failure(string message, string stopReason)
        {
            return new SummaryReadResult(false, new Dictionary<string, string>(), message, stopReason);
        }
    }

    /// <summary>
    /// A failure result carries an empty row dictionary rather than null.
    /// </summary>
    private sealed class ReviewReadResult
    {
        private ReviewReadResult(
            bool isSuccess,
            IReadOnlyDictionary<string, ReviewRow> rows,
            string message,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Rows = rows;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }
        public IReadOnlyDictionary<string, ReviewRow> Rows { get; }
        public string Message { get; }
        public string StopReason { get; }

        public static ReviewReadResult Success(IReadOnlyDictionary<string, ReviewRow> rows)
        {
            return new ReviewReadResult(true, rows, string.Empty, string.Empty);
        }

        public static ReviewReadResult Failure(string message, string stopReason)
        {
            return new ReviewReadResult(false, new Dictionary<string, ReviewRow>(), message, stopReason);
        }
    }

    /// <summary>
    /// One parsed review row; null parts become empty strings.
    /// </summary>
    private sealed class ReviewRow
    {
        public ReviewRow(string key, bool passed, bool required, string evidenceId, string note)
        {
            Key = key ?? string.Empty;
            Passed = passed;
            Required = required;
            EvidenceId = evidenceId ?? string.Empty;
            Note = note ?? string.Empty;
        }

        public string Key { get; }
        public bool Passed { get; }
        public bool Required { get; }
        public string EvidenceId { get; }
        public string Note { get; }
    }
}
}
