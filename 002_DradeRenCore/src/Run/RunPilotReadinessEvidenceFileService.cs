/*
 * Saves a RunPilotReadinessEvidence record as two UTF-8 text files in one directory and reads them
 * back into an equivalent record. Save writes a key=value summary and a tab-separated review
 * table, each starting with a versioned header line. Load reads both files and parses the summary
 * into a new evidence object. It then checks that object against the review table's
 * pilot-readiness row. Outcomes come back as RunPilotReadinessEvidenceFileResult values with a
 * stop-reason code, and only the four caught I/O-related exception types are turned into results.
 * The private read-result classes carry parse output or an error from ReadSummary and ReadReview
 * back to Load.
 */
using System.Text;
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Line;

namespace DradeRen.Core.Run;

/// <summary>
/// The class has no instance fields. Every member works only on its arguments, the file system and,
/// for the default directory, environment folder lookups, so one instance can serve any number of
/// directories.
/// </summary>
public sealed class RunPilotReadinessEvidenceFileService : IRunPilotReadinessEvidenceFileService
{
    /// <summary>
    /// These two folder names are appended, in this order, under whichever root
    /// GetDefaultEvidenceDirectory settles on.
    /// </summary>
    private const string DefaultAppFolderName = "DradeRen";
    private const string DefaultEvidenceFolderName = "RunPilotReadinessEvidence";
    /// <summary>
    /// The file names are fixed, so a directory holds at most one evidence set, and a later Save
    /// with overwrite replaces it.
    /// </summary>
    private const string SummaryFileName = "run_pilot_readiness_summary.txt";
    private const string ReviewFileName = "run_pilot_readiness_review.tsv";
    /// <summary>
    /// Load compares the first line of each file against these headers with an ordinal match, so
    /// changing either text makes files already saved under the old header unreadable.
    /// </summary>
    private const string SummaryHeader = "#AGT_RUN_PILOT_READINESS_SUMMARY_V1";
    private const string ReviewHeader = "#AGT_RUN_PILOT_READINESS_REVIEW_V1";
    /// <summary>
    /// The reader compares the second line of the review file against this text verbatim. It then
    /// maps columns by position, fields[0] to fields[4], so column order here must match
    /// FormatReviewRow and ReadReview.
    /// </summary>
    private const string ReviewColumnHeader = "Key\tPassed\tRequired\tEvidenceId\tNote";
    /// <summary>
    /// There are fifteen keys, the same set of rows BuildReviewLines writes. ReadReview fails if
    /// any is absent, so adding or renaming a row means changing both places.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    {
        "pilot-readiness",
        "input-cutover",
        "line-capture",
        "environment-matrix",
        "rehearsal-executor",
        "rehearsal-only",
        "no-real-input",
        "winforms-baseline-review",
        "winui-dry-run-review",
        "action-log-review",
        "rollback-review",
        "evidence-differences-resolved",
        "operator-confirmation",
        "start-disabled",
        "real-input-disabled"
    };

    /// <summary>
    /// Falls back from the trimmed base directory to local application data and then to the temp
    /// path, so the result is never rooted at an empty string. For example, a base of "  D:\x  "
    /// gives D:\x\DradeRen\RunPilotReadinessEvidence.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? baseDirectory = null)
    {
        var root = string.Empty;
        if (!string.IsNullOrWhiteSpace(baseDirectory))
        {
            root = baseDirectory.Trim();
        }

        if (string.IsNullOrWhiteSpace(root))
        {
            // GetFolderPath can return an empty string when the folder is unavailable, which is
            // why the result is tested again below.
            root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        if (string.IsNullOrWhiteSpace(root))
        {
            root = Path.GetTempPath();
        }

        return Path.Combine(root, DefaultAppFolderName, DefaultEvidenceFolderName);
    }

    /// <summary>
    /// Writes the summary file first, then the review file, into directoryPath and creates the
    /// directory when needed. With overwrite false it refuses to touch either existing file.
    /// </summary>
    public RunPilotReadinessEvidenceFileResult Save(
        RunPilotReadinessEvidence evidence,
        string directoryPath,
        bool overwrite = true)
    {
        // A null record yields a failure with no evidence id, and nothing is written.
        if (evidence is null)
        {
            return Failure(
                "run-pilot-readiness-evidence-missing",
                "No Run pilot readiness evidence was available.",
                directoryPath);
        }

        // This failure still carries the evidence and its id, so a caller can retry with a valid
        // path without rebuilding the record.
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                "run-pilot-readiness-evidence-directory-missing",
                "No Run pilot readiness evidence directory was provided.",
                directoryPath,
                evidenceId: evidence.EvidenceId,
                evidence: evidence);
        }

        try
        {
            // The path is trimmed before resolution. A relative path is resolved against the
            // process's current directory, and the full path is what all results report.
            var fullDirectoryPath = Path.GetFullPath(directoryPath.Trim());
            // This must be read before CreateDirectory runs, or it would always be false.
            var directoryCreated = !Directory.Exists(fullDirectoryPath);
            // If the directory already exists, this call does nothing.
            Directory.CreateDirectory(fullDirectoryPath);

            var summaryPath = Path.Combine(fullDirectoryPath, SummaryFileName);
            var reviewPath = Path.Combine(fullDirectoryPath, ReviewFileName);

            // With overwrite false, one existing file is enough to refuse. No file is written and
            // the byte count is 0, but the directory may already have been created above, which
            // the result reports.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return new RunPilotReadinessEvidenceFileResult(
                    false,
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath,
                    "One or more Run pilot readiness evidence files already exist.",
                    "run-pilot-readiness-evidence-file-exists",
                    evidence.EvidenceId,
                    0,
                    directoryCreated,
                    evidence);
            }

            // WriteAllLines replaces any existing content. The summary is written before the
            // review, so if the second write throws, a new summary can sit next to an older review
            // file.
            File.WriteAllLines(summaryPath, BuildSummaryLines(evidence), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(evidence), Encoding.UTF8);

            // The size is measured from disk after both writes, so it includes line terminators
            // and any encoding preamble the writer emitted.
            return new RunPilotReadinessEvidenceFileResult(
                true,
                fullDirectoryPath,
                summaryPath,
                reviewPath,
                $"Run pilot readiness evidence saved to {fullDirectoryPath}.",
                string.Empty,
                evidence.EvidenceId,
                GetTotalBytes(summaryPath, reviewPath),
                directoryCreated,
                evidence);
        }
        catch (Exception exception) when (
            exception is IOException ||
            exception is UnauthorizedAccessException ||
            exception is ArgumentException ||
            exception is NotSupportedException)
        {
            // The raw directoryPath is reported here, not the resolved one, because path
            // resolution is one of the steps that can throw.
            return Failure(
                "run-pilot-readiness-evidence-save-failed",
                exception.Message,
                directoryPath,
                evidenceId: evidence.EvidenceId,
                evidence: evidence);
        }
    }

    /// <summary>
    /// Checks run in a fixed order: directory, file presence, summary format, review format,
    /// summary content, then the summary-to-review match. The first failure stops the load, so at
    /// most one problem is reported.
    /// </summary>
    public RunPilotReadinessEvidenceFileResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                "run-pilot-readiness-evidence-directory-missing",
                "No Run pilot readiness evidence directory was provided.",
                directoryPath);
        }

        try
        {
            var fullDirectoryPath = Path.GetFullPath(directoryPath.Trim());
            // A missing directory is reported with its resolved path.
            if (!Directory.Exists(fullDirectoryPath))
            {
                return Failure(
                    "run-pilot-readiness-evidence-directory-not-found",
                    $"Run pilot readiness evidence directory was not found: {fullDirectoryPath}.",
                    fullDirectoryPath);
            }

            var summaryPath = Path.Combine(fullDirectoryPath, SummaryFileName);
            var reviewPath = Path.Combine(fullDirectoryPath, ReviewFileName);
            // The summary is checked first, so when both files are absent the summary-missing
            // reason is the one returned.
            if (!File.Exists(summaryPath))
            {
                return Failure(
                    "run-pilot-readiness-evidence-summary-file-missing",
                    $"Run pilot readiness summary file was not found: {summaryPath}.",
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath);
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(
                    "run-pilot-readiness-evidence-review-file-missing",
                    $"Run pilot readiness review file was not found: {reviewPath}.",
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath);
            }

            // Read errors pass their own stop reason and message straight through to the caller's
            // result.
            var summaryResult = ReadSummary(summaryPath);
            if (!summaryResult.IsSuccess)
            {
                return Failure(
                    summaryResult.StopReason,
                    summaryResult.Message,
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath);
            }

            var reviewResult = ReadReview(reviewPath);
            if (!reviewResult.IsSuccess)
            {
                return Failure(
                    reviewResult.StopReason,
                    reviewResult.Message,
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath);
            }

            // Reaching this step means both files have valid headers and line formats. What
            // remains is key presence and boolean values in the summary.
            if (!TryBuildEvidence(
                    summaryResult.Values,
                    out var evidence,
                    out var validationMessage))
            {
                return Failure(
                    "run-pilot-readiness-evidence-summary-invalid",
                    validationMessage,
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath);
            }

            // Indexing cannot throw here, because ReadReview has already failed if pilot-readiness
            // or any other required row is missing.
            var readinessRow = reviewResult.Rows["pilot-readiness"];

            // The ids are compared case-sensitively, so a summary id of "Abc" against a review id
            // of "abc" is a mismatch. Only this row is checked against the summary, and the other
            // review rows need only exist and parse.
            if (!string.Equals(readinessRow.EvidenceId, evidence.EvidenceId, StringComparison.Ordinal))
            {
                return new RunPilotReadinessEvidenceFileResult(
                    false,
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath,
                    "Run pilot readiness summary did not match the review evidence id.",
                    "run-pilot-readiness-evidence-id-mismatch",
                    evidence.EvidenceId,
                    GetTotalBytes(summaryPath, reviewPath),
                    false,
                    evidence);
            }

            // For example, a summary line CanEnterPilotReview=true with a pilot-readiness row
            // whose Passed column is false gives the state-mismatch reason. The parsed evidence is
            // still attached to the result.
            if (readinessRow.Passed != evidence.CanEnterPilotReview)
            {
                return new RunPilotReadinessEvidenceFileResult(
                    false,
                    fullDirectoryPath,
                    summaryPath,
                    reviewPath,
                    "Run pilot readiness summary did not match the review pass state.",
                    "run-pilot-readiness-evidence-state-mismatch",
                    evidence.EvidenceId,
                    GetTotalBytes(summaryPath, reviewPath),
                    false,
                    evidence);
            }

            // A load never creates the directory, so directoryCreated is always false on this
            // path.
            return new RunPilotReadinessEvidenceFileResult(
                true,
                fullDirectoryPath,
                summaryPath,
                reviewPath,
                $"Run pilot readiness evidence loaded from {fullDirectoryPath}.",
                string.Empty,
                evidence.EvidenceId,
                GetTotalBytes(summaryPath, reviewPath),
                false,
                evidence);
        }
        catch (Exception exception) when (
            exception is IOException ||
            exception is UnauthorizedAccessException ||
            exception is ArgumentException ||
            exception is NotSupportedException)
        {
            // The original argument is reported, since GetFullPath itself may be what threw.
            return Failure(
                "run-pilot-readiness-evidence-load-failed",
                exception.Message,
                directoryPath);
        }
    }

    /// <summary>
    /// The header must come first. The keys here must be spelled exactly as TryBuildEvidence
    /// expects, and all twenty-two are needed for a later load to succeed.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(RunPilotReadinessEvidence evidence)
    {
        return new[]
        {
            SummaryHeader,
            FormatValue("EvidenceId", evidence.EvidenceId),
            FormatValue("CanEnterPilotReview", evidence.CanEnterPilotReview),
            FormatValue("StopReason", evidence.StopReason),
            FormatValue("Message", evidence.Message),
            FormatValue("WinUiStartCommandCanExecute", evidence.WinUiStartCommandCanExecute),
            FormatValue("WinUiRealInputMustRemainDisabled", evidence.WinUiRealInputMustRemainDisabled),
            FormatValue("InputCutoverApproved", evidence.InputCutoverApproved),
            FormatValue("LineCaptureGateReady", evidence.LineCaptureGateReady),
            FormatValue("EnvironmentMatrixReady", evidence.EnvironmentMatrixReady),
            FormatValue("RehearsalReady", evidence.RehearsalReady),
            FormatValue("RehearsalOnly", evidence.RehearsalOnly),
            FormatValue("RealInputSent", evidence.RealInputSent),
            FormatValue("WinFormsBaselineReviewed", evidence.WinFormsBaselineReviewed),
            FormatValue("WinUiDryRunReviewed", evidence.WinUiDryRunReviewed),
            FormatValue("ActionLogReviewed", evidence.ActionLogReviewed),
            FormatValue("RollbackPlanReviewed", evidence.RollbackPlanReviewed),
            FormatValue("EvidenceDifferencesResolved", evidence.EvidenceDifferencesResolved),
            FormatValue("OperatorConfirmed", evidence.OperatorConfirmed),
            FormatValue("InputCutoverApprovalEvidenceId", evidence.InputCutoverApprovalEvidenceId),
            FormatValue("LineCaptureGateEvidenceId", evidence.LineCaptureGateEvidenceId),
            FormatValue("EnvironmentMatrixEvidenceId", evidence.EnvironmentMatrixEvidenceId),
            FormatValue("RehearsalEvidenceId", evidence.RehearsalEvidenceId)
        };
    }

    /// <summary>
    /// The Passed column is derived from the evidence. For no-real-input and start-disabled it is
    /// negated, so true always means the condition is satisfied. Required is written as true for
    /// every row. The pilot-readiness row uses the record's StopReason as its note.
    /// </summary>
    private static IReadOnlyList<string> BuildReviewLines(RunPilotReadinessEvidence evidence)
    {
        return new List<string>
        {
            ReviewHeader,
            ReviewColumnHeader,
            FormatReviewRow("pilot-readiness", evidence.CanEnterPilotReview, true, evidence.EvidenceId, evidence.StopReason),
            FormatReviewRow("input-cutover", evidence.InputCutoverApproved, true, evidence.InputCutoverApprovalEvidenceId, "Input cutover approval must be ready."),
            FormatReviewRow("line-capture", evidence.LineCaptureGateReady, true, evidence.LineCaptureGateEvidenceId, "WinForms LINE capture oracle must be ready."),
            FormatReviewRow("environment-matrix", evidence.EnvironmentMatrixReady, true, evidence.EnvironmentMatrixEvidenceId, "Environment smoke matrix must be complete."),
            FormatReviewRow("rehearsal-executor", evidence.RehearsalReady, true, evidence.RehearsalEvidenceId, "Core run rehearsal must be callable."),
            FormatReviewRow("rehearsal-only", evidence.RehearsalOnly, true, evidence.RehearsalEvidenceId, "Pilot must remain rehearsal-only."),
            FormatReviewRow("no-real-input", !evidence.RealInputSent, true, evidence.RehearsalEvidenceId, "No real input may be sent during pilot review."),
            FormatReviewRow("winforms-baseline-review", evidence.WinFormsBaselineReviewed, true, evidence.EvidenceId, "WinForms baseline evidence reviewed."),
            FormatReviewRow("winui-dry-run-review", evidence.WinUiDryRunReviewed, true, evidence.EvidenceId, "WinUI dry-run evidence reviewed."),
            FormatReviewRow("action-log-review", evidence.ActionLogReviewed, true, evidence.EvidenceId, "Dry-run action log reviewed."),
            FormatReviewRow("rollback-review", evidence.RollbackPlanReviewed, true, evidence.EvidenceId, "Rollback plan reviewed."),
            FormatReviewRow("evidence-differences-resolved", evidence.EvidenceDifferencesResolved, true, evidence.EvidenceId, "Observed evidence differences resolved."),
            FormatReviewRow("operator-confirmation", evidence.OperatorConfirmed, true, evidence.EvidenceId, "Operator confirmation captured."),
            FormatReviewRow("start-disabled", !evidence.WinUiStartCommandCanExecute, true, evidence.EvidenceId, "WinUI start command remains disabled."),
            FormatReviewRow("real-input-disabled", evidence.WinUiRealInputMustRemainDisabled, true, evidence.EvidenceId, "Real input remains disabled.")
        };
    }

    /// <summary>
    /// Parses the summary into a key-to-value dictionary without checking which keys are present;
    /// TryBuildEvidence does that.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        // An empty file and a first line other than the exact header both give the same invalid
        // reason.
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failure(
                "run-pilot-readiness-evidence-summary-invalid",
                "Run pilot readiness summary header was invalid.");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var lineIndex = 1; lineIndex < lines.Length; lineIndex++)
        {
            var line = lines[lineIndex];
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // The text is split on the first '='. For example, "abc" gives -1 and "=x" gives 0,
            // and both are reported as malformed.
            var separatorIndex = line.IndexOf('=');
            if (separatorIndex <= 0)
            {
                return SummaryReadResult.Failure(
                    "run-pilot-readiness-evidence-summary-malformed-line",
                    $"Run pilot readiness summary line {lineIndex + 1} was malformed.");
            }

            // The key is trimmed but the value is kept verbatim, leading spaces included. Because
            // only the first '=' splits, "Message=a=b" yields key Message and value "a=b".
            var key = line.Substring(0, separatorIndex).Trim();
            var value = line.Substring(separatorIndex + 1);
            // A line like "  =x" passes the index check but trims to an empty key, so it is
            // reported separately.
            if (string.IsNullOrWhiteSpace(key))
            {
                return SummaryReadResult.Failure(
                    "run-pilot-readiness-evidence-summary-malformed-line",
                    $"Run pilot readiness summary line {lineIndex + 1} had no key.");
            }

            // A repeated key does not fail; the last occurrence wins.
            values[key] = value;
        }

        return SummaryReadResult.Success(values);
    }

    /// <summary>
    /// Parses the review table into rows keyed by their first column, then requires every key in
    /// RequiredReviewKeys.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        // At least the two header lines must exist; a file with just the version header fails
        // here.
        if (lines.Length < 2 || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failure(
                "run-pilot-readiness-evidence-review-invalid",
                "Run pilot readiness review header was invalid.");
        }

        if (!string.Equals(lines[1], ReviewColumnHeader, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failure(
                "run-pilot-readiness-evidence-review-invalid",
                "Run pilot readiness review columns were invalid.");
        }

        var rows = new Dictionary<string, ReviewRow>(StringComparer.Ordinal);
        // Data rows start at index 2, after the version header and the column header.
        for (var lineIndex = 2; lineIndex < lines.Length; lineIndex++)
        {
            var line = lines[lineIndex];
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Exactly five fields are required. Since FormatReviewRow replaces tabs inside fields,
            // a written row always splits this way, even when the note is empty, because a
            // trailing tab still yields a fifth empty field.
            var fields = line.Split('\t');
            if (fields.Length != 5)
            {
                return ReviewReadResult.Failure(
                    "run-pilot-readiness-evidence-review-malformed-line",
                    $"Run pilot readiness review line {lineIndex + 1} was malformed.");
            }

            // bool.TryParse accepts "true" and "false" without regard to case, so "True" passes
            // and "yes" fails.
            if (!TryParseBoolean(fields[1], out var passed) ||
                !TryParseBoolean(fields[2], out var required))
            {
                return ReviewReadResult.Failure(
                    "run-pilot-readiness-evidence-review-malformed-line",
                    $"Run pilot readiness review line {lineIndex + 1} had an invalid boolean value.");
            }

            // The key column is not trimmed, so a key with stray spaces will not satisfy the
            // required-key check.
            var row = new ReviewRow(fields[0], passed, required, fields[3], fields[4]);
            // Unknown keys are kept, and a duplicate key overwrites the earlier row.
            rows[row.Key] = row;
        }

        // This check runs only after every line has parsed, so a malformed line is reported ahead
        // of a missing row.
        foreach (var requiredKey in RequiredReviewKeys)
        {
            if (!rows.ContainsKey(requiredKey))
            {
                return ReviewReadResult.Failure(
                    "run-pilot-readiness-evidence-review-required-row-missing",
                    $"Run pilot readiness review row was missing: {requiredKey}.");
            }
        }

        return ReviewReadResult.Success(rows);
    }

    /// <summary>
    /// Turns the summary dictionary into an evidence object. It first checks that every key is
    /// present, then that every boolean key parses.
    /// </summary>
    private static bool TryBuildEvidence(
        IReadOnlyDictionary<string, string> values,
        out RunPilotReadinessEvidence evidence,
        out string validationMessage)
    {
        // The null placeholder only satisfies the out contract; callers must use evidence only
        // when the method returns true.
        evidence = null!;
        validationMessage = string.Empty;

        // These twenty-two keys match those BuildSummaryLines writes. Presence is checked before
        // parsing, so a missing key is reported by name.
        foreach (var key in new[]
                 {
                     "EvidenceId",
                     "CanEnterPilotReview",
                     "StopReason",
                     "Message",
                     "WinUiStartCommandCanExecute",
                     "WinUiRealInputMustRemainDisabled",
                     "InputCutoverApproved",
                     "LineCaptureGateReady",
                     "EnvironmentMatrixReady",
                     "RehearsalReady",
                     "RehearsalOnly",
                     "RealInputSent",
                     "WinFormsBaselineReviewed",
                     "WinUiDryRunReviewed",
                     "ActionLogReviewed",
                     "RollbackPlanReviewed",
                     "EvidenceDifferencesResolved",
                     "OperatorConfirmed",
                     "InputCutoverApprovalEvidenceId",
                     "LineCaptureGateEvidenceId",
                     "EnvironmentMatrixEvidenceId",
                     "RehearsalEvidenceId"
                 })
        {
            if (!values.ContainsKey(key))
            {
                validationMessage = $"Run pilot readiness summary key was missing: {key}.";
                return false;
            }
        }

        // The conditions short-circuit at the first unparsable value, and the message does not say
        // which key failed.
        if (!TryGetBoolean(values, "CanEnterPilotReview", out var canEnterPilotReview) ||
            !TryGetBoolean(values, "WinUiStartCommandCanExecute", out var startCanExecute) ||
            !TryGetBoolean(values, "WinUiRealInputMustRemainDisabled", out var realInputMustRemainDisabled) ||
            !TryGetBoolean(values, "InputCutoverApproved", out var inputCutoverApproved) ||
            !TryGetBoolean(values, "LineCaptureGateReady", out var lineCaptureGateReady) ||
            !TryGetBoolean(values, "EnvironmentMatrixReady", out var environmentMatrixReady) ||
            !TryGetBoolean(values, "RehearsalReady", out var rehearsalReady) ||
            !TryGetBoolean(values, "RehearsalOnly", out var rehearsalOnly) ||
            !TryGetBoolean(values, "RealInputSent", out var realInputSent) ||
            !TryGetBoolean(values, "WinFormsBaselineReviewed", out var winFormsBaselineReviewed) ||
            !TryGetBoolean(values, "WinUiDryRunReviewed", out var winUiDryRunReviewed) ||
            !TryGetBoolean(values, "ActionLogReviewed", out var actionLogReviewed) ||
            !TryGetBoolean(values, "RollbackPlanReviewed", out var rollbackPlanReviewed) ||
            !TryGetBoolean(values, "EvidenceDifferencesResolved", out var evidenceDifferencesResolved) ||
            !TryGetBoolean(values, "OperatorConfirmed", out var operatorConfirmed))
        {
            validationMessage = "Run pilot readiness summary contained an invalid boolean value.";
            return false;
        }

        // Arguments are positional and follow the constructor's order, not the summary's. Swapping
        // two boolean or two string arguments compiles but silently mislabels values.
        evidence = new RunPilotReadinessEvidence(
            canEnterPilotReview,
            startCanExecute,
            realInputMustRemainDisabled,
            inputCutoverApproved,
            lineCaptureGateReady,
            environmentMatrixReady,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            winFormsBaselineReviewed,
            winUiDryRunReviewed,
            actionLogReviewed,
            rollbackPlanReviewed,
            evidenceDifferencesResolved,
            operatorConfirmed,
            GetValue(values, "Message"),
            GetValue(values, "InputCutoverApprovalEvidenceId"),
            GetValue(values, "LineCaptureGateEvidenceId"),
            GetValue(values, "EnvironmentMatrixEvidenceId"),
            GetValue(values, "RehearsalEvidenceId"),
            GetValue(values, "EvidenceId"),
            GetValue(values, "StopReason"));
        return true;
    }

    /// <summary>
    /// Builds an unsuccessful result with a byte count of 0 and directoryCreated false, and turns
    /// null paths into empty strings.
    /// </summary>
    private static RunPilotReadinessEvidenceFileResult Failure(
        string stopReason,
        string message,
        string directoryPath,
        string summaryPath = "",
        string reviewPath = "",
        string evidenceId = "",
        RunPilotReadinessEvidence? evidence = null)
    {
        return new RunPilotReadinessEvidenceFileResult(
            false,
            directoryPath ?? string.Empty,
            summaryPath ?? string.Empty,
            reviewPath ?? string.Empty,
            message,
            stopReason,
            evidenceId,
            0,
            false,
            evidence);
    }

    /// <summary>
    /// Carriage returns and line feeds become spaces, so each value stays on its own line. For
    /// example, "a\r\nb" is written as "a  b" with two spaces.
    /// </summary>
    private static string FormatValue(string key, string value)
        => key + "=" + SanitizeValue(value);

    /// <summary>
    /// Booleans are written in the same lowercase form that the reader's bool.TryParse accepts.
    /// </summary>
    private static string FormatValue(string key, bool value)
        => FormatValue(key, FormatBoolean(value));

    /// <summary>
    /// Joins the five columns in the order ReviewColumnHeader lists. Only the text fields are
    /// sanitized, since formatted booleans cannot contain tabs or line breaks.
    /// </summary>
    private static string FormatReviewRow(
        string key,
        bool passed,
        bool required,
        string evidenceId,
        string note)
    {
        return string.Join("\t", new[]
        {
            SanitizeField(key),
            FormatBoolean(passed),
            FormatBoolean(required),
            SanitizeField(evidenceId),
            SanitizeField(note)
        });
    }

    /// <summary>
    /// Returns an empty string for a missing key. In TryBuildEvidence every key has already been
    /// confirmed present, so this fallback is not reached there.
    /// </summary>
    private static string GetValue(IReadOnlyDictionary<string, string> values, string key)
        => values.TryGetValue(key, out var value) ? value : string.Empty;

    /// <summary>
    /// Gives false both when the key is absent and when its text does not parse, and the caller
    /// treats either case as invalid.
    /// </summary>
    private static bool TryGetBoolean(
        IReadOnlyDictionary<string, string> values,
        string key,
        out bool value)
    {
        value = false;
        return values.TryGetValue(key, out var text) && TryParseBoolean(text, out value);
    }

    private static bool TryParseBoolean(string text, out bool value)
        => bool.TryParse(text, out value);

    private static string FormatBoolean(bool value)
        => value ? "true" : "false";

    /// <summary>
    /// A null value is written as an empty string, so a null field is read back as "" rather than
    /// null.
    /// </summary>
    private static string SanitizeValue(string? value)
        => (value ?? string.Empty).Replace("\r", " ", StringComparison.Ordinal).Replace("\n", " ", StringComparison.Ordinal);

    /// <summary>
    /// Tabs are replaced only for review fields. Summary values may keep tabs, because the summary
    /// is split on '=' rather than on tabs.
    /// </summary>
    private static string SanitizeField(string? value)
        => SanitizeValue(value).Replace("\t", " ", StringComparison.Ordinal);

    /// <summary>
    /// Files that do not exist are skipped rather than failing. For example, sizes of 512 and 300
    /// bytes give 812, and 512 alone if the second file is absent.
    /// </summary>
    private static long GetTotalBytes(params string[] paths)
    {
        long totalBytes = 0;
        foreach (var path in paths)
        {
            if (File.Exists(path))
            {
                totalBytes += new FileInfo(path).Length;
            }
        }

        return totalBytes;
    }

    /// <summary>
    /// Carries either the parsed summary dictionary or a stop reason and message from ReadSummary
    /// to Load.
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
            => new SummaryReadResult(true, values, string.Empty, string.Empty);

        /// <summary>
        /// A failure still carries an empty dictionary, so Values is never null.
        /// </summary>
        public static SummaryReadResult Failure(string stopReason, string message)
            => new SummaryReadResult(false, new Dictionary<string, string>(StringComparer.Ordinal), message, stopReason);
    }

    /// <summary>
    /// Carries either the parsed review rows or a stop reason and message from ReadReview to Load.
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
            => new ReviewReadResult(true, rows, string.Empty, string.Empty);

        /// <summary>
        /// As with the summary reader, a failure carries an empty dictionary rather than null.
        /// </summary>
        public static ReviewReadResult Failure(string stopReason, string message)
            => new ReviewReadResult(false, new Dictionary<string, ReviewRow>(StringComparer.Ordinal), message, stopReason);
    }

    /// <summary>
    /// Holds one parsed review line. Load reads only Passed and EvidenceId, and only from the
    /// pilot-readiness row.
    /// </summary>
    private sealed class ReviewRow
    {
        public ReviewRow(
            string key,
            bool passed,
            bool required,
            string evidenceId,
            string note)
        {
            // Null text arguments become empty strings, so later ordinal comparisons never see
            // null.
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
