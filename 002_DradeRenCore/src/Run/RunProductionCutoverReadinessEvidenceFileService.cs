/*
 * Saves one production cutover readiness evidence object as two UTF-8 text files in a directory,
 * and reads them back with checks. Save turns the evidence into a key=value summary file
 * (BuildSummaryLines) and a tab-separated review file (BuildReviewLines), and refuses to replace
 * existing files unless overwrite is set. Load checks the directory and both files, then parses
 * the summary and the review (ReadSummary, ReadReview). It rebuilds the evidence from the summary
 * alone (TryBuildEvidence), then checks it against the review rows by evidence ID and by each
 * row's pass state. Exceptions raised during file work are caught and returned as a failure result
 * with a message and a stop-reason code.
 */
using System.Globalization;
using System.Text;

namespace DradeRen.Core.Run;

/// <summary>
/// Holds no instance state, and every helper is static. Because the two file names are fixed, a
/// directory holds at most one saved evidence set.
/// </summary>
public sealed class RunProductionCutoverReadinessEvidenceFileService
    : IRunProductionCutoverReadinessEvidenceFileService
{
    private const string SummaryFileName = "run_production_cutover_readiness_summary.txt";
    private const string ReviewFileName = "run_production_cutover_readiness_review.tsv";
    /// <summary>
    /// Must be the exact first line of the summary file. ReadSummary compares it ordinally, so a
    /// first line that differs in any character, including case, is rejected as invalid.
    /// </summary>
    private const string SummaryHeader = "#AGT_RUN_PRODUCTION_CUTOVER_READINESS_SUMMARY_V1";
    /// <summary>
    /// Must be the exact first line of the review file, compared ordinally in the same way as the
    /// summary header.
    /// </summary>
    private const string ReviewHeader = "#AGT_RUN_PRODUCTION_CUTOVER_READINESS_REVIEW_V1";
    /// <summary>
    /// Must be the exact second line of the review file. Its five tab-separated names follow the
    /// field order FormatReviewRow writes and the five-field check in ReadReview.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";

    /// <summary>
    /// Keys ReadSummary requires before it accepts a summary; they are the same 29 keys
    /// BuildSummaryLines writes after the header. ChecklistLine entries are not listed because
    /// TryGetIndexedValues checks them against ChecklistLineCount. TryBuildEvidence reads these
    /// keys with the indexer, so any key it reads must stay in this list.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    [
        "EvidenceId",
        "CanRequestProductionCutoverReview",
        "WinUiStartCommandCanExecute",
        "WinUiRealInputMustRemainDisabled",
        "PilotReadinessBundleLoaded",
        "PilotComparisonBundleLoaded",
        "PilotReadinessReady",
        "LoadedPilotReadinessReady",
        "PilotComparisonComplete",
        "LoadedPilotComparisonComplete",
        "PilotReadinessEvidenceMatches",
        "PilotComparisonEvidenceMatches",
        "LineCaptureEvidenceMatches",
        "EnvironmentEvidenceMatches",
        "RehearsalEvidenceMatches",
        "PilotReadinessBundleReviewed",
        "PilotComparisonBundleReviewed",
        "ProductionRollbackReviewed",
        "OperatorConfirmed",
        "PilotReadinessEvidenceId",
        "LoadedPilotReadinessEvidenceId",
        "PilotComparisonEvidenceId",
        "LoadedPilotComparisonEvidenceId",
        "LineCaptureGateEvidenceId",
        "EnvironmentMatrixEvidenceId",
        "RehearsalEvidenceId",
        "Message",
        "StopReason",
        "ChecklistLineCount"
    ];

    /// <summary>
    /// Row keys ReadReview requires; they are the same 18 keys BuildReviewLines writes. Load and
    /// ReviewStateMatches index the row dictionary by these keys directly, so a row missing from
    /// this list could surface as a KeyNotFoundException, which Load's catch reports as a load
    /// failure.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    [
        "production-cutover-readiness",
        "pilot-readiness-bundle-loaded",
        "pilot-comparison-bundle-loaded",
        "pilot-readiness-ready",
        "loaded-pilot-readiness-ready",
        "pilot-comparison-complete",
        "loaded-pilot-comparison-complete",
        "pilot-readiness-evidence-match",
        "pilot-comparison-evidence-match",
        "line-capture-evidence-match",
        "environment-evidence-match",
        "rehearsal-evidence-match",
        "pilot-readiness-bundle-review",
        "pilot-comparison-bundle-review",
        "production-rollback-review",
        "operator-confirmation",
        "start-disabled",
        "real-input-disabled"
    ];

    /// <summary>
    /// A null, empty or whitespace-only argument falls back to the current user's local application
    /// data folder. For example, a base of X gives
    /// X\DradeRen\RunProductionCutoverReadinessEvidence. The path is only computed; no directory is
    /// created.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var baseDir = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(baseDir, "DradeRen", "RunProductionCutoverReadinessEvidence");
    }

    public RunProductionCutoverReadinessEvidenceFileResult Save(
        RunProductionCutoverReadinessEvidence evidence,
        string directoryPath,
        bool overwrite = false)
    {
        // The argument checks return failures with empty paths, so GetTotalBytes in Failure finds
        // no files and reports 0 bytes.
        if (evidence is null)
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "Production cutover readiness evidence is required.",
                "run-production-cutover-readiness-evidence-missing");
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "Production cutover readiness evidence directory is required.",
                "run-production-cutover-readiness-evidence-directory-missing");
        }

        try
        {
            // Recorded before CreateDirectory, which does nothing for a directory that already
            // exists. As a result, createdDirectory is true only when this call made the
            // directory.
            var directoryCreated = !Directory.Exists(directoryPath);
            Directory.CreateDirectory(directoryPath);

            var summaryPath = Path.Combine(directoryPath, SummaryFileName);
            var reviewPath = Path.Combine(directoryPath, ReviewFileName);

            // Either file blocks the save: if only the review file is left in the directory, the
            // summary is not written either. With overwrite set, WriteAllLines replaces each
            // file's whole content.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "Production cutover readiness evidence files already exist.",
                    "run-production-cutover-readiness-evidence-file-exists");
            }

            // The summary is written before the review. If the review write throws, the new
            // summary stays on disk, and the catch reports a failure whose byte count includes it.
            // Encoding.UTF8 writes a byte-order mark, which ReadAllLines with the same encoding
            // skips.
            File.WriteAllLines(summaryPath, BuildSummaryLines(evidence), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(evidence), Encoding.UTF8);

            // bytesWritten is the size of both files on disk after writing. It therefore includes
            // the byte-order marks and line endings, not just the text.
            return new RunProductionCutoverReadinessEvidenceFileResult(
                isSuccess: true,
                createdDirectory: directoryCreated,
                directoryPath: directoryPath,
                summaryPath: summaryPath,
                reviewPath: reviewPath,
                bytesWritten: GetTotalBytes(summaryPath, reviewPath),
                evidence: evidence,
                evidenceId: evidence.EvidenceId,
                message: "Production cutover readiness evidence files were saved.",
                stopReason: string.Empty);
        }
        catch (Exception ex)
        {
            // The paths are rebuilt here because the ones above are scoped to the try block. The
            // exception message goes into the failure message, while the stop reason is fixed.
            return Failure(
                directoryPath,
                Path.Combine(directoryPath, SummaryFileName),
                Path.Combine(directoryPath, ReviewFileName),
                $"Production cutover readiness evidence files could not be saved: {ex.Message}",
                "run-production-cutover-readiness-evidence-save-failed");
        }
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure is returned: directory, summary file,
    /// review file, summary parse, review parse, evidence build, evidence ID, then each row's
    /// state. Only the summary supplies the evidence; the review file is used only to confirm it.
    /// </summary>
    public RunProductionCutoverReadinessEvidenceFileResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "Production cutover readiness evidence directory is required.",
                "run-production-cutover-readiness-evidence-directory-missing");
        }

        // Built before the try so that the catch and every failure can report both expected paths,
        // even when neither file exists.
        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            if (!Directory.Exists(directoryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "Production cutover readiness evidence directory was not found.",
                    "run-production-cutover-readiness-evidence-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "Production cutover readiness evidence summary file was not found.",
                    "run-production-cutover-readiness-evidence-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "Production cutover readiness evidence review file was not found.",
                    "run-production-cutover-readiness-evidence-review-file-missing");
            }

            var summaryResult = ReadSummary(summaryPath);
            if (!summaryResult.IsSuccess)
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    summaryResult.Message,
                    summaryResult.StopReason);
            }

            var reviewResult = ReadReview(reviewPath);
            if (!reviewResult.IsSuccess)
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    reviewResult.Message,
                    reviewResult.StopReason);
            }

            // TryBuildEvidence sets evidence whenever it returns true, so the null test only
            // narrows the nullable type.
            if (!TryBuildEvidence(summaryResult.Values, out var evidence) || evidence is null)
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "Production cutover readiness evidence summary is incomplete.",
                    "run-production-cutover-readiness-evidence-summary-invalid");
            }

            // ReadReview has already confirmed this row exists, so the indexer does not throw. The
            // comparison is ordinal, so IDs that differ only in case count as a mismatch. Only
            // this row's EvidenceId is compared with the summary; the other rows' IDs are not
            // checked.
            var summaryReviewRow = reviewResult.Rows["production-cutover-readiness"];
            if (!string.Equals(summaryReviewRow.EvidenceId, evidence.EvidenceId, StringComparison.Ordinal))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "Production cutover readiness evidence ID does not match the review file.",
                    "run-production-cutover-readiness-evidence-id-mismatch");
            }

            // Passes only when every row's Passed flag equals the matching summary flag. The
            // Required and Note columns take no part in the check.
            if (!ReviewStateMatches(reviewResult.Rows, evidence))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "Production cutover readiness evidence state does not match the review file.",
                    "run-production-cutover-readiness-evidence-state-mismatch");
            }

            // createdDirectory is false because loading never creates anything. bytesWritten here
            // is the combined size of the two files just read.
            return new RunProductionCutoverReadinessEvidenceFileResult(
                isSuccess: true,
                createdDirectory: false,
                directoryPath: directoryPath,
                summaryPath: summaryPath,
                reviewPath: reviewPath,
                bytesWritten: GetTotalBytes(summaryPath, reviewPath),
                evidence: evidence,
                evidenceId: evidence.EvidenceId,
                message: "Production cutover readiness evidence files were loaded.",
                stopReason: string.Empty);
        }
        catch (Exception ex)
        {
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                $"Production cutover readiness evidence files could not be loaded: {ex.Message}",
                "run-production-cutover-readiness-evidence-load-failed");
        }
    }

    /// <summary>
    /// Writes the header, then one Key=value line per field in RequiredSummaryKeys order, then the
    /// checklist lines. Booleans come out as True or False, and strings pass through SanitizeValue,
    /// so a Message with a line break is saved with a space there and loads back changed. Values
    /// may contain '=', since ReadSummary splits only at the first one.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(RunProductionCutoverReadinessEvidence evidence)
    {
        var lines = new List<string>
        {
            SummaryHeader,
            $"EvidenceId={FormatValue(evidence.EvidenceId)}",
            $"CanRequestProductionCutoverReview={FormatValue(evidence.CanRequestProductionCutoverReview)}",
            $"WinUiStartCommandCanExecute={FormatValue(evidence.WinUiStartCommandCanExecute)}",
            $"WinUiRealInputMustRemainDisabled={FormatValue(evidence.WinUiRealInputMustRemainDisabled)}",
            $"PilotReadinessBundleLoaded={FormatValue(evidence.PilotReadinessBundleLoaded)}",
            $"PilotComparisonBundleLoaded={FormatValue(evidence.PilotComparisonBundleLoaded)}",
            $"PilotReadinessReady={FormatValue(evidence.PilotReadinessReady)}",
            $"LoadedPilotReadinessReady={FormatValue(evidence.LoadedPilotReadinessReady)}",
            $"PilotComparisonComplete={FormatValue(evidence.PilotComparisonComplete)}",
            $"LoadedPilotComparisonComplete={FormatValue(evidence.LoadedPilotComparisonComplete)}",
            $"PilotReadinessEvidenceMatches={FormatValue(evidence.PilotReadinessEvidenceMatches)}",
            $"PilotComparisonEvidenceMatches={FormatValue(evidence.PilotComparisonEvidenceMatches)}",
            $"LineCaptureEvidenceMatches={FormatValue(evidence.LineCaptureEvidenceMatches)}",
            $"EnvironmentEvidenceMatches={FormatValue(evidence.EnvironmentEvidenceMatches)}",
            $"RehearsalEvidenceMatches={FormatValue(evidence.RehearsalEvidenceMatches)}",
            $"PilotReadinessBundleReviewed={FormatValue(evidence.PilotReadinessBundleReviewed)}",
            $"PilotComparisonBundleReviewed={FormatValue(evidence.PilotComparisonBundleReviewed)}",
            $"ProductionRollbackReviewed={FormatValue(evidence.ProductionRollbackReviewed)}",
            $"OperatorConfirmed={FormatValue(evidence.OperatorConfirmed)}",
            $"PilotReadinessEvidenceId={FormatValue(evidence.PilotReadinessEvidenceId)}",
            $"LoadedPilotReadinessEvidenceId={FormatValue(evidence.LoadedPilotReadinessEvidenceId)}",
            $"PilotComparisonEvidenceId={FormatValue(evidence.PilotComparisonEvidenceId)}",
            $"LoadedPilotComparisonEvidenceId={FormatValue(evidence.LoadedPilotComparisonEvidenceId)}",
            $"LineCaptureGateEvidenceId={FormatValue(evidence.LineCaptureGateEvidenceId)}",
            $"EnvironmentMatrixEvidenceId={FormatValue(evidence.EnvironmentMatrixEvidenceId)}",
            $"RehearsalEvidenceId={FormatValue(evidence.RehearsalEvidenceId)}",
            $"Message={FormatValue(evidence.Message)}",
            $"StopReason={FormatValue(evidence.StopReason)}",
            $"ChecklistLineCount={FormatValue(evidence.ChecklistLines.Count)}"
        };

        // Appended after the count line. With three checklist lines, the file gains
        // ChecklistLine0, ChecklistLine1 and ChecklistLine2, and ChecklistLineCount reads 3.
        AppendIndexedValues(lines, "ChecklistLine", evidence.ChecklistLines);
        return lines;
    }

    /// <summary>
    /// Produces the header line, the column line and one row per key in RequiredReviewKeys, each
    /// marked required. Passed copies the matching summary flag, which ReviewStateMatches relies
    /// on. The EvidenceId column holds whichever source ID relates to that check. The Note is fixed
    /// text, except on the first row, which carries the evidence Message.
    /// </summary>
    private static IReadOnlyList<string> BuildReviewLines(RunProductionCutoverReadinessEvidence evidence)
    {
        // The start-disabled row is the one inverted flag: Passed is true when
        // WinUiStartCommandCanExecute is false. ReviewStateMatches applies the same negation, so
        // the two must change together.
        return new[]
        {
            ReviewHeader,
            ReviewColumns,
            FormatReviewRow(
                "production-cutover-readiness",
                evidence.CanRequestProductionCutoverReview,
                required: true,
                evidence.EvidenceId,
                evidence.Message),
            FormatReviewRow(
                "pilot-readiness-bundle-loaded",
                evidence.PilotReadinessBundleLoaded,
                required: true,
                evidence.LoadedPilotReadinessEvidenceId,
                "Pilot readiness evidence bundle is loaded."),
            FormatReviewRow(
                "pilot-comparison-bundle-loaded",
                evidence.PilotComparisonBundleLoaded,
                required: true,
                evidence.LoadedPilotComparisonEvidenceId,
                "Pilot comparison evidence bundle is loaded."),
            FormatReviewRow(
                "pilot-readiness-ready",
                evidence.PilotReadinessReady,
                required: true,
                evidence.PilotReadinessEvidenceId,
                "Current pilot readiness evidence is ready."),
            FormatReviewRow(
                "loaded-pilot-readiness-ready",
                evidence.LoadedPilotReadinessReady,
                required: true,
                evidence.LoadedPilotReadinessEvidenceId,
                "Loaded pilot readiness evidence is ready."),
            FormatReviewRow(
                "pilot-comparison-complete",
                evidence.PilotComparisonComplete,
                required: true,
                evidence.PilotComparisonEvidenceId,
                "Current pilot comparison evidence is complete."),
            FormatReviewRow(
                "loaded-pilot-comparison-complete",
                evidence.LoadedPilotComparisonComplete,
                required: true,
                evidence.LoadedPilotComparisonEvidenceId,
                "Loaded pilot comparison evidence is complete."),
            FormatReviewRow(
                "pilot-readiness-evidence-match",
                evidence.PilotReadinessEvidenceMatches,
                required: true,
                evidence.LoadedPilotReadinessEvidenceId,
                "Pilot readiness evidence IDs match."),
            FormatReviewRow(
                "pilot-comparison-evidence-match",
                evidence.PilotComparisonEvidenceMatches,
                required: true,
                evidence.LoadedPilotComparisonEvidenceId,
                "Pilot comparison evidence IDs match."),
            FormatReviewRow(
                "line-capture-evidence-match",
                evidence.LineCaptureEvidenceMatches,
                required: true,
                evidence.LineCaptureGateEvidenceId,
                "LINE capture evidence ID matches across readiness and comparison."),
            FormatReviewRow(
                "environment-evidence-match",
                evidence.EnvironmentEvidenceMatches,
                required: true,
                evidence.EnvironmentMatrixEvidenceId,
                "Environment evidence ID matches across readiness and comparison."),
            FormatReviewRow(
                "rehearsal-evidence-match",
                evidence.RehearsalEvidenceMatches,
                required: true,
                evidence.RehearsalEvidenceId,
                "Rehearsal evidence ID matches across readiness and comparison."),
            FormatReviewRow(
                "pilot-readiness-bundle-review",
                evidence.PilotReadinessBundleReviewed,
                required: true,
                evidence.LoadedPilotReadinessEvidenceId,
                "Pilot readiness bundle was reviewed."),
            FormatReviewRow(
                "pilot-comparison-bundle-review",
                evidence.PilotComparisonBundleReviewed,
                required: true,
                evidence.LoadedPilotComparisonEvidenceId,
                "Pilot comparison bundle was reviewed."),
            FormatReviewRow(
                "production-rollback-review",
                evidence.ProductionRollbackReviewed,
                required: true,
                evidence.EvidenceId,
                "Production rollback was reviewed."),
            FormatReviewRow(
                "operator-confirmation",
                evidence.OperatorConfirmed,
                required: true,
                evidence.EvidenceId,
                "Operator confirmed production cutover readiness review."),
            FormatReviewRow(
                "start-disabled",
                !evidence.WinUiStartCommandCanExecute,
                required: true,
                evidence.EvidenceId,
                "WinUI Start remains disabled."),
            FormatReviewRow(
                "real-input-disabled",
                evidence.WinUiRealInputMustRemainDisabled,
                required: true,
                evidence.EvidenceId,
                "WinUI real input remains disabled.")
        };
    }

    /// <summary>
    /// Returns the summary's key/value pairs, or the first problem found. An empty file, or a first
    /// line that is not exactly SummaryHeader, fails as invalid.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failed(
                "Production cutover readiness evidence summary header is invalid.",
                "run-production-cutover-readiness-evidence-summary-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 1; index < lines.Length; index++)
        {
            var line = lines[index];
            var separator = line.IndexOf('=');
            if (separator <= 0)
            {
                return SummaryReadResult.Failed(
                    $"Production cutover readiness evidence summary line {index + 1} is malformed.",
                    "run-production-cutover-readiness-evidence-summary-malformed-line");
            }

            // Splits at the first '=' only, so Message=a=b stores key Message with value a=b. A
            // repeated key keeps its last value, and keys not in RequiredSummaryKeys are kept
            // without complaint.
            values[line[..separator]] = line[(separator + 1)..];
        }

        // Key presence is checked only after every line has parsed, so a malformed line is
        // reported before a missing key.
        foreach (var key in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(key))
            {
                return SummaryReadResult.Failed(
                    $"Production cutover readiness evidence summary is missing {key}.",
                    "run-production-cutover-readiness-evidence-summary-invalid");
            }
        }

        return SummaryReadResult.Success(values);
    }

    /// <summary>
    /// Needs at least the header and column lines, each matching exactly. A file with both lines
    /// but no rows fails later, on the first missing required row.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        if (lines.Length < 2 ||
            !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal) ||
            !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failed(
                "Production cutover readiness evidence review header is invalid.",
                "run-production-cutover-readiness-evidence-review-invalid");
        }

        var rows = new Dictionary<string, ReviewRow>(StringComparer.Ordinal);
        for (var index = 2; index < lines.Length; index++)
        {
            // A row must split on tabs into exactly five fields. SanitizeValue keeps tabs out of
            // saved values, so a row written by FormatReviewRow splits into five. An empty last
            // field still counts, because the trailing tab yields an empty string.
            var fields = lines[index].Split('\t');
            if (fields.Length != 5)
            {
                return ReviewReadResult.Failed(
                    $"Production cutover readiness evidence review line {index + 1} is malformed.",
                    "run-production-cutover-readiness-evidence-review-malformed-line");
            }

            // bool.TryParse accepts True and False in any letter case, with surrounding
            // whitespace. Anything else, such as 1 or yes, marks the line malformed.
            if (!bool.TryParse(fields[1], out var passed) || !bool.TryParse(fields[2], out var required))
            {
                return ReviewReadResult.Failed(
                    $"Production cutover readiness evidence review line {index + 1} has invalid boolean values.",
                    "run-production-cutover-readiness-evidence-review-malformed-line");
            }

            // A later row with the same key replaces the earlier one. Rows with unknown keys are
            // stored but never read.
            rows[fields[0]] = new ReviewRow(fields[0], passed, required, fields[3], fields[4]);
        }

        foreach (var key in RequiredReviewKeys)
        {
            if (!rows.ContainsKey(key))
            {
                return ReviewReadResult.Failed(
                    $"Production cutover readiness evidence review is missing {key}.",
                    "run-production-cutover-readiness-evidence-review-required-row-missing");
            }
        }

        return ReviewReadResult.Success(rows);
    }

    /// <summary>
    /// Turns the parsed summary into evidence, and returns false on the first flag that is not a
    /// valid boolean or on a bad checklist. It indexes values directly and relies on ReadSummary
    /// having confirmed every required key; a missing key would throw rather than return false.
    /// </summary>
    private static bool TryBuildEvidence(
        IReadOnlyDictionary<string, string> values,
        out RunProductionCutoverReadinessEvidence? evidence)
    {
        evidence = null;

        // The conditions short-circuit, so parsing stops at the first failure and evidence stays
        // null.
        if (!TryGetBoolean(values, "CanRequestProductionCutoverReview", out var canRequest) ||
            !TryGetBoolean(values, "WinUiStartCommandCanExecute", out var startCanExecute) ||
            !TryGetBoolean(values, "WinUiRealInputMustRemainDisabled", out var realInputMustRemainDisabled) ||
            !TryGetBoolean(values, "PilotReadinessBundleLoaded", out var pilotReadinessBundleLoaded) ||
            !TryGetBoolean(values, "PilotComparisonBundleLoaded", out var pilotComparisonBundleLoaded) ||
            !TryGetBoolean(values, "PilotReadinessReady", out var pilotReadinessReady) ||
            !TryGetBoolean(values, "LoadedPilotReadinessReady", out var loadedPilotReadinessReady) ||
            !TryGetBoolean(values, "PilotComparisonComplete", out var pilotComparisonComplete) ||
            !TryGetBoolean(values, "LoadedPilotComparisonComplete", out var loadedPilotComparisonComplete) ||
            !TryGetBoolean(values, "PilotReadinessEvidenceMatches", out var pilotReadinessMatches) ||
            !TryGetBoolean(values, "PilotComparisonEvidenceMatches", out var pilotComparisonMatches) ||
            !TryGetBoolean(values, "LineCaptureEvidenceMatches", out var lineCaptureMatches) ||
            !TryGetBoolean(values, "EnvironmentEvidenceMatches", out var environmentMatches) ||
            !TryGetBoolean(values, "RehearsalEvidenceMatches", out var rehearsalMatches) ||
            !TryGetBoolean(values, "PilotReadinessBundleReviewed", out var pilotReadinessBundleReviewed) ||
            !TryGetBoolean(values, "PilotComparisonBundleReviewed", out var pilotComparisonBundleReviewed) ||
            !TryGetBoolean(values, "ProductionRollbackReviewed", out var productionRollbackReviewed) ||
            !TryGetBoolean(values, "OperatorConfirmed", out var operatorConfirmed) ||
            !TryGetIndexedValues(values, "ChecklistLine", "ChecklistLineCount", out var checklistLines))
        {
            return false;
        }

        // String fields are taken as stored, so the IDs and Message are the sanitized text in the
        // file, which may differ from the text that was saved.
        evidence = new RunProductionCutoverReadinessEvidence(
            canRequestProductionCutoverReview: canRequest,
            winUiStartCommandCanExecute: startCanExecute,
            winUiRealInputMustRemainDisabled: realInputMustRemainDisabled,
            pilotReadinessBundleLoaded: pilotReadinessBundleLoaded,
            pilotComparisonBundleLoaded: pilotComparisonBundleLoaded,
            pilotReadinessReady: pilotReadinessReady,
            loadedPilotReadinessReady: loadedPilotReadinessReady,
            pilotComparisonComplete: pilotComparisonComplete,
            loadedPilotComparisonComplete: loadedPilotComparisonComplete,
            pilotReadinessEvidenceMatches: pilotReadinessMatches,
            pilotComparisonEvidenceMatches: pilotComparisonMatches,
            lineCaptureEvidenceMatches: lineCaptureMatches,
            environmentEvidenceMatches: environmentMatches,
            rehearsalEvidenceMatches: rehearsalMatches,
            pilotReadinessBundleReviewed: pilotReadinessBundleReviewed,
            pilotComparisonBundleReviewed: pilotComparisonBundleReviewed,
            productionRollbackReviewed: productionRollbackReviewed,
            operatorConfirmed: operatorConfirmed,
            pilotReadinessEvidenceId: values["PilotReadinessEvidenceId"],
            loadedPilotReadinessEvidenceId: values["LoadedPilotReadinessEvidenceId"],
            pilotComparisonEvidenceId: values["PilotComparisonEvidenceId"],
            loadedPilotComparisonEvidenceId: values["LoadedPilotComparisonEvidenceId"],
            lineCaptureGateEvidenceId: values["LineCaptureGateEvidenceId"],
            environmentMatrixEvidenceId: values["EnvironmentMatrixEvidenceId"],
            rehearsalEvidenceId: values["RehearsalEvidenceId"],
            checklistLines: checklistLines!,
            message: values["Message"],
            evidenceId: values["EvidenceId"],
            stopReason: values["StopReason"]);

        return true;
    }

    /// <summary>
    /// Each row's Passed flag must equal the summary flag BuildReviewLines derived it from, so
    /// changing a flag in one file but not the other fails here. start-disabled is compared against
    /// the negated start flag, matching how that row was written.
    /// </summary>
    private static bool ReviewStateMatches(
        IReadOnlyDictionary<string, ReviewRow> rows,
        RunProductionCutoverReadinessEvidence evidence)
    {
        return rows["production-cutover-readiness"].Passed ==
            evidence.CanRequestProductionCutoverReview &&
            rows["pilot-readiness-bundle-loaded"].Passed ==
            evidence.PilotReadinessBundleLoaded &&
            rows["pilot-comparison-bundle-loaded"].Passed ==
            evidence.PilotComparisonBundleLoaded &&
            rows["pilot-readiness-ready"].Passed == evidence.PilotReadinessReady &&
            rows["loaded-pilot-readiness-ready"].Passed ==
            evidence.LoadedPilotReadinessReady &&
            rows["pilot-comparison-complete"].Passed ==
            evidence.PilotComparisonComplete &&
            rows["loaded-pilot-comparison-complete"].Passed ==
            evidence.LoadedPilotComparisonComplete &&
            rows["pilot-readiness-evidence-match"].Passed ==
            evidence.PilotReadinessEvidenceMatches &&
            rows["pilot-comparison-evidence-match"].Passed ==
            evidence.PilotComparisonEvidenceMatches &&
            rows["line-capture-evidence-match"].Passed ==
            evidence.LineCaptureEvidenceMatches &&
            rows["environment-evidence-match"].Passed ==
            evidence.EnvironmentEvidenceMatches &&
            rows["rehearsal-evidence-match"].Passed ==
            evidence.RehearsalEvidenceMatches &&
            rows["pilot-readiness-bundle-review"].Passed ==
            evidence.PilotReadinessBundleReviewed &&
            rows["pilot-comparison-bundle-review"].Passed ==
            evidence.PilotComparisonBundleReviewed &&
            rows["production-rollback-review"].Passed ==
            evidence.ProductionRollbackReviewed &&
            rows["operator-confirmation"].Passed ==
            evidence.OperatorConfirmed &&
            rows["start-disabled"].Passed == !evidence.WinUiStartCommandCanExecute &&
            rows["real-input-disabled"].Passed ==
            evidence.WinUiRealInputMustRemainDisabled;
    }

    /// <summary>
    /// Uses the indexer, so the key must already be known to exist. An unparsable value returns
    /// false and sets value to false.
    /// </summary>
    private static bool TryGetBoolean(
        IReadOnlyDictionary<string, string> values,
        string key,
        out bool value)
    {
        return bool.TryParse(values[key], out value);
    }

    /// <summary>
    /// Reads countKey as a plain decimal integer, then requires prefix0 through prefix(count-1).
    /// NumberStyles.None rejects signs, spaces and separators, so -1, " 2" and 1,000 all fail. For
    /// ChecklistLineCount=2, ChecklistLine0 and ChecklistLine1 must exist, and an extra
    /// ChecklistLine5 is ignored. A count of 0 yields an empty list.
    /// </summary>
    private static bool TryGetIndexedValues(
        IReadOnlyDictionary<string, string> values,
        string valuePrefix,
        string countKey,
        out IReadOnlyList<string>? indexedValues)
    {
        // Starts as an empty array, so the out value is non-null even when the method returns
        // false.
        indexedValues = Array.Empty<string>();

        if (!int.TryParse(
                values[countKey],
                NumberStyles.None,
                CultureInfo.InvariantCulture,
                out var count) ||
            count < 0)
        {
            return false;
        }

        var parsed = new List<string>(count);
        for (var index = 0; index < count; index++)
        {
            var key = $"{valuePrefix}{index}";
            if (!values.TryGetValue(key, out var value))
            {
                return false;
            }

            parsed.Add(value);
        }

        indexedValues = parsed;
        return true;
    }

    /// <summary>
    /// Writes zero-based, contiguous keys, which is the layout TryGetIndexedValues expects.
    /// </summary>
    private static void AppendIndexedValues(
        List<string> lines,
        string valuePrefix,
        IReadOnlyList<string> values)
    {
        for (var index = 0; index < values.Count; index++)
        {
            lines.Add($"{valuePrefix}{index}={FormatValue(values[index])}");
        }
    }

    /// <summary>
    /// Produces invariant True or False, which bool.TryParse reads back.
    /// </summary>
    private static string FormatValue(bool value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The invariant culture keeps the count as plain digits, so the NumberStyles.None parse in
    /// TryGetIndexedValues accepts it.
    /// </summary>
    private static string FormatValue(int value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Null becomes an empty string, so a null ID is saved as Key= and loads back as empty.
    /// </summary>
    private static string FormatValue(string? value)
    {
        return SanitizeValue(value ?? string.Empty);
    }

    /// <summary>
    /// Joins the five columns with tabs in ReviewColumns order. The key is not sanitized; the
    /// callers pass fixed keys that contain no tabs or line breaks.
    /// </summary>
    private static string FormatReviewRow(
        string key,
        bool passed,
        bool required,
        string evidenceId,
        string note)
    {
        return string.Join(
            '\t',
            key,
            FormatValue(passed),
            FormatValue(required),
            SanitizeValue(evidenceId),
            SanitizeValue(note));
    }

    /// <summary>
    /// Replaces each carriage return, line feed and tab with one space, so a value cannot add lines
    /// to either file or extra fields to a review row. For example, a, CR, LF, b becomes a, two
    /// spaces, b. Nothing reverses this on load.
    /// </summary>
    private static string SanitizeValue(string value)
    {
        return value
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Replace("\t", " ", StringComparison.Ordinal);
    }

    /// <summary>
    /// Sums the sizes of the paths that exist and skips the rest, so missing files and empty paths
    /// count as zero.
    /// </summary>
    private static long GetTotalBytes(params string[] paths)
    {
        long total = 0;
        foreach (var path in paths)
        {
            if (File.Exists(path))
            {
                total += new FileInfo(path).Length;
            }
        }

        return total;
    }

    /// <summary>
    /// Every failure reports no evidence and an empty ID. bytesWritten still sums whatever files
    /// exist at the given paths, so a save refused because the files exist reports their current
    /// size.
    /// </summary>
    private static RunProductionCutoverReadinessEvidenceFileResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
    {
        return new RunProductionCutoverReadinessEvidenceFileResult(
            isSuccess: false,
            createdDirectory: false,
            directoryPath: directoryPath,
            summaryPath: summaryPath,
            reviewPath: reviewPath,
            bytesWritten: GetTotalBytes(summaryPath, reviewPath),
            evidence: null,
            evidenceId: string.Empty,
            message: message,
            stopReason: stopReason);
    }

    /// <summary>
    /// Outcome of ReadSummary. The private constructor means instances are created only through
    /// Success and Failed.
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

        /// <summary>
        /// A failure carries an empty dictionary rather than null, so Values is never null.
        /// </summary>
        public static SummaryReadResult Failed(string message, string stopReason)
        {
            return new SummaryReadResult(
                false,
                new Dictionary<string, string>(StringComparer.Ordinal),
                message,
                stopReason);
        }
    }

    /// <summary>
    /// Outcome of ReadReview, built only through Success and Failed in the same way as
    /// SummaryReadResult.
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

        /// <summary>
        /// A failure carries an empty row dictionary rather than null, so Rows is never null.
        /// </summary>
        public static ReviewReadResult Failed(string message, string stopReason)
        {
            return new ReviewReadResult(
                false,
                new Dictionary<string, ReviewRow>(StringComparer.Ordinal),
                message,
                stopReason);
        }
    }

    /// <summary>
    /// One parsed review line. Key repeats the dictionary key. Load reads Passed and EvidenceId,
    /// while Required and Note are kept but not checked.
    /// </summary>
    private sealed class ReviewRow
    {
        public ReviewRow(string key, bool passed, bool required, string evidenceId, string note)
        {
            Key = key;
            Passed = passed;
            Required = required;
            EvidenceId = evidenceId;
            Note = note;
        }

        public string Key { get; }

        public bool Passed { get; }

        public bool Required { get; }

        public string EvidenceId { get; }

        public string Note { get; }
    }
}
