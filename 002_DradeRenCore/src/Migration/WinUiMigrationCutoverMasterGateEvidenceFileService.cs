/*
 * Saves a WinUI 3 cutover master gate snapshot as two UTF-8 text files in one directory, and reads
 * them back with cross-checks. Save copies the gate's fields into a result. It then writes a
 * key=value summary with indexed list entries and a tab-separated review table that restates each
 * check as a row. Load needs both files. It parses the summary into a dictionary, rebuilds a typed
 * result from it, and accepts that result only when the review's master-gate evidence ID and every
 * row's Passed flag agree with values recomputed from the summary. Checked failures and exceptions
 * caught inside the file work come back as a result with IsSuccess false, a message and a
 * stop-reason code.
 */
using System.Globalization;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationCutoverMasterGateEvidenceFileService : IWinUiMigrationCutoverMasterGateEvidenceFileService
{
    /// <summary>
    /// The file names are fixed, so one directory holds at most one saved snapshot. Saving again
    /// into the same directory needs overwrite set to true.
    /// </summary>
    public const string SummaryFileName = "winui3_cutover_master_gate_summary.txt";
    public const string ReviewFileName = "winui3_cutover_master_gate_review.tsv";

    /// <summary>
    /// The first line of each file must equal its header exactly, using an ordinal comparison, or
    /// Load rejects the file before reading any values.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_CUTOVER_MASTER_GATE_SUMMARY_V1";
    private const string ReviewHeader = "#AGT_WINUI3_CUTOVER_MASTER_GATE_REVIEW_V1";
    /// <summary>
    /// The review's second line must match this text exactly. Its five tab-separated names match
    /// the five parts that ReadReview requires on every data row.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";

    /// <summary>
    /// Load rejects a summary that lacks any of these keys. The indexed MissingMasterGateKeyN and
    /// ChecklistLineN entries are not listed here; TryGetIndexedValues checks them against the two
    /// count keys. Extra keys are tolerated and ignored.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    [
        "EvidenceId",
        "CanRequestGuardedProductionCutoverImplementationReview",
        "ManifestReady",
        "GapReportClear",
        "CutoverSafetyReviewReady",
        "ManualApprovalReviewReady",
        "SwitchDesignReviewReady",
        "FieldAcceptancePackageReady",
        "FieldEvidenceImportAuditReady",
        "ProductionWritesDisabled",
        "RealInputDisabled",
        "WinUiProductionCutoverCommandCanExecute",
        "WinUiProductionCutoverCommandMustRemainDisabled",
        "FutureGuardedProductionCutoverImplementationRequired",
        "OpenGapCount",
        "ManifestEvidenceId",
        "GapReportEvidenceId",
        "CutoverSafetyEvidenceId",
        "ManualApprovalEvidenceId",
        "SwitchPlanEvidenceId",
        "FieldAcceptancePackageEvidenceId",
        "FieldEvidenceImportAuditEvidenceId",
        "MissingMasterGateKeyCount",
        "ChecklistLineCount",
        "Message",
        "StopReason"
    ];

    /// <summary>
    /// These are the rows BuildReviewLines writes and ReviewStateMatches compares. Load refuses a
    /// review that lacks any of them. Extra rows are parsed but never compared.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    [
        "cutover-master-gate",
        "manifest-ready",
        "gap-report-clear",
        "cutover-safety-review-ready",
        "manual-approval-review-ready",
        "switch-design-review-ready",
        "field-acceptance-package-ready",
        "field-evidence-import-audit-ready",
        "production-writes-disabled",
        "real-input-disabled",
        "production-cutover-command-disabled",
        "future-guarded-implementation-required",
        "no-open-evidence-gaps",
        "no-missing-master-gate-keys"
    ];

    /// <summary>
    /// Null, empty or whitespace input falls back to the current user's local application data
    /// folder. For example, the root "X:\Local" gives
    /// "X:\Local\DradeRen\WinUiMigrationCutoverMasterGate". The directory is only computed here,
    /// not created.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var root = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(root, "DradeRen", "WinUiMigrationCutoverMasterGate");
    }

    /// <summary>
    /// The steps run in order: validate the arguments, ensure the directory exists, refuse existing
    /// files unless overwrite is set, write the summary and then the review, and report the
    /// combined size read back from disk.
    /// </summary>
    public WinUiMigrationCutoverMasterGateEvidenceFileResult Save(
        WinUiMigrationCutoverMasterGate masterGate,
        string directoryPath,
        bool overwrite = false)
    {
        if (masterGate is null)
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 cutover master gate is required.",
                "winui3-cutover-master-gate-evidence-master-gate-missing");
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 cutover master gate evidence directory is required.",
                "winui3-cutover-master-gate-evidence-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // The directory's existence is recorded before CreateDirectory, which does nothing for
            // an existing directory. This lets the success result report whether this call created
            // it.
            var createdDirectory = !Directory.Exists(directoryPath);
            Directory.CreateDirectory(directoryPath);

            // Either file being present is enough to refuse the save. With overwrite set to true,
            // WriteAllLines replaces both files completely instead of appending.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 cutover master gate evidence files already exist.",
                    "winui3-cutover-master-gate-evidence-file-exists");
            }

            // This intermediate result only feeds the two line builders. Its success flag,
            // directory flag and zero byte count are never written to either file.
            var evidenceResult = FromMasterGate(
                masterGate,
                isSuccess: false,
                createdDirectory: false,
                directoryPath,
                summaryPath,
                reviewPath,
                bytesWritten: 0);

            // The summary is written before the review. If the review write throws, the new
            // summary stays on disk, and the catch's failure result counts its bytes.
            File.WriteAllLines(summaryPath, BuildSummaryLines(evidenceResult), System.Text.Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(evidenceResult), System.Text.Encoding.UTF8);

            // A fresh result is built with the real createdDirectory flag and the byte size
            // measured after both writes, so BytesWritten reflects the files as they now exist.
            return FromMasterGate(
                masterGate,
                isSuccess: true,
                createdDirectory,
                directoryPath,
                summaryPath,
                reviewPath,
                GetTotalBytes(summaryPath, reviewPath));
        }
        catch (Exception exception)
        {
            // Any exception from creating the directory, checking existence or writing becomes a
            // save-failed result. The exception's message is appended to the text.
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                "WinUI 3 cutover master gate evidence could not be saved: " + exception.Message,
                "winui3-cutover-master-gate-evidence-save-failed");
        }
    }

    /// <summary>
    /// The checks run in a fixed order, and the first one to fail picks the stop reason: directory,
    /// summary file, review file, summary parse, review parse, typed rebuild, evidence-ID match,
    /// then row-state match.
    /// </summary>
    public WinUiMigrationCutoverMasterGateEvidenceFileResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 cutover master gate evidence directory is required.",
                "winui3-cutover-master-gate-evidence-directory-missing");
        }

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
                    "WinUI 3 cutover master gate evidence directory was not found.",
                    "winui3-cutover-master-gate-evidence-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 cutover master gate evidence summary file was not found.",
                    "winui3-cutover-master-gate-evidence-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 cutover master gate evidence review file was not found.",
                    "winui3-cutover-master-gate-evidence-review-file-missing");
            }

            var summaryRead = ReadSummary(summaryPath);
            if (!summaryRead.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, summaryRead.Message, summaryRead.StopReason);
            }

            var reviewRead = ReadReview(reviewPath);
            if (!reviewRead.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, reviewRead.Message, reviewRead.StopReason);
            }

            // ReadSummary already guaranteed every required key, so this rebuild fails only on
            // values that don't parse. The null test lets the code below use result without a
            // nullable warning.
            if (!TryBuildResult(
                    summaryRead.Values,
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    GetTotalBytes(summaryPath, reviewPath),
                    out var result) ||
                result is null)
            {
                // This "incomplete" failure also covers unparsable booleans or counts and any
                // missing indexed entry, not only absent keys.
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 cutover master gate evidence summary is incomplete.",
                    "winui3-cutover-master-gate-evidence-summary-invalid");
            }

            // This lookup cannot miss because ReadReview requires this row. Both IDs passed
            // through the same sanitizing on save, so an ordinal comparison is enough. IDs that
            // differ only in case do not match.
            var masterGateReview = reviewRead.Rows["cutover-master-gate"];
            if (!string.Equals(masterGateReview.EvidenceId, result.EvidenceId, StringComparison.Ordinal))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 cutover master gate evidence ID does not match the review file.",
                    "winui3-cutover-master-gate-evidence-id-mismatch");
            }

            // Only the Passed flags are compared. The Required column, the notes and the other
            // rows' evidence IDs are parsed but not checked here.
            if (!ReviewStateMatches(reviewRead.Rows, result))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 cutover master gate evidence state does not match the review file.",
                    "winui3-cutover-master-gate-evidence-state-mismatch");
            }

            // The loaded result has IsSuccess true and CreatedDirectory false. Its byte count is
            // the current size of both files, not bytes written by this call.
            return result;
        }
        catch (Exception exception)
        {
            // Read or access exceptions from any step above become a load-failed result carrying
            // the exception's message.
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                "WinUI 3 cutover master gate evidence could not be loaded: " + exception.Message,
                "winui3-cutover-master-gate-evidence-load-failed");
        }
    }

    /// <summary>
    /// The result constructor takes its arguments by position. This method, TryBuildResult and
    /// Failure must all follow the same argument order if that constructor changes.
    /// </summary>
    private static WinUiMigrationCutoverMasterGateEvidenceFileResult FromMasterGate(
        WinUiMigrationCutoverMasterGate masterGate,
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten)
    {
        return new WinUiMigrationCutoverMasterGateEvidenceFileResult(
            isSuccess,
            createdDirectory,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            masterGate.CanRequestGuardedProductionCutoverImplementationReview,
            masterGate.ManifestReady,
            masterGate.GapReportClear,
            masterGate.CutoverSafetyReviewReady,
            masterGate.ManualApprovalReviewReady,
            masterGate.SwitchDesignReviewReady,
            masterGate.FieldAcceptancePackageReady,
            masterGate.FieldEvidenceImportAuditReady,
            masterGate.ProductionWritesDisabled,
            masterGate.RealInputDisabled,
            masterGate.WinUiProductionCutoverCommandCanExecute,
            masterGate.WinUiProductionCutoverCommandMustRemainDisabled,
            masterGate.FutureGuardedProductionCutoverImplementationRequired,
            masterGate.OpenGapCount,
            masterGate.ManifestEvidenceId,
            masterGate.GapReportEvidenceId,
            masterGate.CutoverSafetyEvidenceId,
            masterGate.ManualApprovalEvidenceId,
            masterGate.SwitchPlanEvidenceId,
            masterGate.FieldAcceptancePackageEvidenceId,
            masterGate.FieldEvidenceImportAuditEvidenceId,
            masterGate.MissingMasterGateKeys,
            masterGate.ChecklistLines,
            masterGate.EvidenceId,
            masterGate.Message,
            masterGate.StopReason);
    }

    /// <summary>
    /// The summary writes the header, then the fixed keys in RequiredSummaryKeys order, then the
    /// list entries. Each list appears as a count key plus zero-based entries. For example, missing
    /// keys "A" and "B" give MissingMasterGateKeyCount=2, MissingMasterGateKey0=A and
    /// MissingMasterGateKey1=B. An '=' inside a value survives because the reader splits each line
    /// at its first '='.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(WinUiMigrationCutoverMasterGateEvidenceFileResult result)
    {
        var lines = new List<string>
        {
            SummaryHeader,
            "EvidenceId=" + FormatValue(result.EvidenceId),
            "CanRequestGuardedProductionCutoverImplementationReview=" + FormatValue(result.CanRequestGuardedProductionCutoverImplementationReview),
            "ManifestReady=" + FormatValue(result.ManifestReady),
            "GapReportClear=" + FormatValue(result.GapReportClear),
            "CutoverSafetyReviewReady=" + FormatValue(result.CutoverSafetyReviewReady),
            "ManualApprovalReviewReady=" + FormatValue(result.ManualApprovalReviewReady),
            "SwitchDesignReviewReady=" + FormatValue(result.SwitchDesignReviewReady),
            "FieldAcceptancePackageReady=" + FormatValue(result.FieldAcceptancePackageReady),
            "FieldEvidenceImportAuditReady=" + FormatValue(result.FieldEvidenceImportAuditReady),
            "ProductionWritesDisabled=" + FormatValue(result.ProductionWritesDisabled),
            "RealInputDisabled=" + FormatValue(result.RealInputDisabled),
            "WinUiProductionCutoverCommandCanExecute=" + FormatValue(result.WinUiProductionCutoverCommandCanExecute),
            "WinUiProductionCutoverCommandMustRemainDisabled=" + FormatValue(result.WinUiProductionCutoverCommandMustRemainDisabled),
            "FutureGuardedProductionCutoverImplementationRequired=" + FormatValue(result.FutureGuardedProductionCutoverImplementationRequired),
            "OpenGapCount=" + FormatValue(result.OpenGapCount),
            "ManifestEvidenceId=" + FormatValue(result.ManifestEvidenceId),
            "GapReportEvidenceId=" + FormatValue(result.GapReportEvidenceId),
            "CutoverSafetyEvidenceId=" + FormatValue(result.CutoverSafetyEvidenceId),
            "ManualApprovalEvidenceId=" + FormatValue(result.ManualApprovalEvidenceId),
            "SwitchPlanEvidenceId=" + FormatValue(result.SwitchPlanEvidenceId),
            "FieldAcceptancePackageEvidenceId=" + FormatValue(result.FieldAcceptancePackageEvidenceId),
            "FieldEvidenceImportAuditEvidenceId=" + FormatValue(result.FieldEvidenceImportAuditEvidenceId),
            "MissingMasterGateKeyCount=" + FormatValue(result.MissingMasterGateKeys.Count),
            "ChecklistLineCount=" + FormatValue(result.ChecklistLines.Count),
            "Message=" + FormatValue(result.Message),
            "StopReason=" + FormatValue(result.StopReason)
        };

        // The list entries come after StopReason, but the reader loads every line into a
        // dictionary, so the order of lines does not matter on load.
        AppendIndexedValues(lines, "MissingMasterGateKey", result.MissingMasterGateKeys);
        AppendIndexedValues(lines, "ChecklistLine", result.ChecklistLines);
        return lines;
    }

    /// <summary>
    /// Every row is marked required (true). Most rows copy a flag. Two rows combine values:
    /// production-cutover-command-disabled passes only when the command cannot execute and must
    /// remain disabled, so CanExecute true gives False either way. no-open-evidence-gaps passes
    /// only for a count of zero, so 3 gives False. ReviewStateMatches repeats these expressions, so
    /// both places must change together.
    /// </summary>
    private static IReadOnlyList<string> BuildReviewLines(WinUiMigrationCutoverMasterGateEvidenceFileResult result)
    {
        return
        [
            ReviewHeader,
            ReviewColumns,
            FormatReviewRow("cutover-master-gate", result.CanRequestGuardedProductionCutoverImplementationReview, true, result.EvidenceId, result.Message),
            FormatReviewRow("manifest-ready", result.ManifestReady, true, result.ManifestEvidenceId, "Migration evidence manifest is ready."),
            FormatReviewRow("gap-report-clear", result.GapReportClear, true, result.GapReportEvidenceId, "Evidence gap report has no open gaps."),
            FormatReviewRow("cutover-safety-review-ready", result.CutoverSafetyReviewReady, true, result.CutoverSafetyEvidenceId, "Cutover safety review is ready."),
            FormatReviewRow("manual-approval-review-ready", result.ManualApprovalReviewReady, true, result.ManualApprovalEvidenceId, "Manual approval review is ready."),
            FormatReviewRow("switch-design-review-ready", result.SwitchDesignReviewReady, true, result.SwitchPlanEvidenceId, "Production cutover switch design review is ready."),
            FormatReviewRow("field-acceptance-package-ready", result.FieldAcceptancePackageReady, true, result.FieldAcceptancePackageEvidenceId, "Field acceptance package is ready."),
            FormatReviewRow("field-evidence-import-audit-ready", result.FieldEvidenceImportAuditReady, true, result.FieldEvidenceImportAuditEvidenceId, "Field evidence import audit is ready."),
            FormatReviewRow("production-writes-disabled", result.ProductionWritesDisabled, true, result.EvidenceId, "WinUI production writes remain disabled."),
            FormatReviewRow("real-input-disabled", result.RealInputDisabled, true, result.EvidenceId, "WinUI real input remains disabled."),
            FormatReviewRow("production-cutover-command-disabled", !result.WinUiProductionCutoverCommandCanExecute && result.WinUiProductionCutoverCommandMustRemainDisabled, true, result.EvidenceId, "WinUI production cutover command remains disabled."),
            FormatReviewRow("future-guarded-implementation-required", result.FutureGuardedProductionCutoverImplementationRequired, true, result.EvidenceId, "A separate guarded production cutover implementation is still required."),
            FormatReviewRow("no-open-evidence-gaps", result.OpenGapCount == 0, true, result.GapReportEvidenceId, "Evidence gap report has zero open gaps."),
            FormatReviewRow("no-missing-master-gate-keys", result.MissingMasterGateKeys.Count == 0, true, result.EvidenceId, "All master gate keys are present.")
        ];
    }

    /// <summary>
    /// This returns every key=value pair after the header as raw strings. Typed parsing is left to
    /// TryBuildResult.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        var lines = File.ReadAllLines(summaryPath, System.Text.Encoding.UTF8);
        // The reader consumes the byte-order mark that Encoding.UTF8 wrote, so the first line
        // compares against the bare header. An empty file fails the same way as a wrong header.
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failed(
                "WinUI 3 cutover master gate evidence summary header is invalid.",
                "winui3-cutover-master-gate-evidence-summary-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 1; index < lines.Length; index++)
        {
            var line = lines[index];
            // A line with no '=' (-1) or an empty key (0) is rejected. So is a blank line anywhere
            // after the header.
            var separator = line.IndexOf('=');
            if (separator <= 0)
            {
                return SummaryReadResult.Failed(
                    $"WinUI 3 cutover master gate evidence summary line {index + 1} is malformed.",
                    "winui3-cutover-master-gate-evidence-summary-malformed-line");
            }

            // A repeated key overwrites the earlier value, so the last occurrence wins without an
            // error. Line numbers in the messages above are 1-based, which is why they use index +
            // 1.
            values[line[..separator]] = line[(separator + 1)..];
        }

        // Missing keys are checked only after every line has parsed, so a malformed line is
        // reported ahead of a missing key.
        foreach (var requiredKey in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(requiredKey))
            {
                return SummaryReadResult.Failed(
                    "WinUI 3 cutover master gate evidence summary is missing " + requiredKey + ".",
                    "winui3-cutover-master-gate-evidence-summary-invalid");
            }
        }

        return SummaryReadResult.Success(values);
    }

    /// <summary>
    /// The review needs the header and the column row. Each later line becomes a row keyed by its
    /// first column.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, System.Text.Encoding.UTF8);
        if (lines.Length < 2 ||
            !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal) ||
            !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failed(
                "WinUI 3 cutover master gate evidence review header is invalid.",
                "winui3-cutover-master-gate-evidence-review-invalid");
        }

        var rows = new Dictionary<string, ReviewRow>(StringComparer.Ordinal);
        for (var index = 2; index < lines.Length; index++)
        {
            // Writers replace tabs in IDs and notes, so a valid row always splits into exactly
            // five parts. A blank line splits into one part and is rejected.
            var parts = lines[index].Split('\t');
            if (parts.Length != 5)
            {
                return ReviewReadResult.Failed(
                    $"WinUI 3 cutover master gate evidence review line {index + 1} is malformed.",
                    "winui3-cutover-master-gate-evidence-review-malformed-line");
            }

            // bool.TryParse ignores case and surrounding whitespace, so "True" and "false" both
            // parse. A value such as "1" or "yes" fails.
            if (!bool.TryParse(parts[1], out var passed) || !bool.TryParse(parts[2], out var required))
            {
                return ReviewReadResult.Failed(
                    $"WinUI 3 cutover master gate evidence review line {index + 1} has invalid boolean values.",
                    "winui3-cutover-master-gate-evidence-review-malformed-line");
            }

            // A repeated row key replaces the earlier row, so the last one wins.
            rows[parts[0]] = new ReviewRow(parts[0], passed, required, parts[3], parts[4]);
        }

        foreach (var requiredKey in RequiredReviewKeys)
        {
            if (!rows.ContainsKey(requiredKey))
            {
                return ReviewReadResult.Failed(
                    "WinUI 3 cutover master gate evidence review is missing " + requiredKey + ".",
                    "winui3-cutover-master-gate-evidence-review-required-row-missing");
            }
        }

        return ReviewReadResult.Success(rows);
    }

    /// <summary>
    /// The dictionary indexer is used directly for the required keys, which ReadSummary already
    /// checked. The first value that fails to parse stops the chain and yields false with a null
    /// result.
    /// </summary>
    private static bool TryBuildResult(
        IReadOnlyDictionary<string, string> values,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        out WinUiMigrationCutoverMasterGateEvidenceFileResult? result)
    {
        result = null;

        // OpenGapCount and the count keys are parsed with NumberStyles.None, which allows digits
        // only. "3" parses, while "-1", "+3", " 3" and values too large for int are all rejected.
        if (!TryGetBoolean(values, "CanRequestGuardedProductionCutoverImplementationReview", out var canRequest) ||
            !TryGetBoolean(values, "ManifestReady", out var manifestReady) ||
            !TryGetBoolean(values, "GapReportClear", out var gapReportClear) ||
            !TryGetBoolean(values, "CutoverSafetyReviewReady", out var cutoverSafetyReviewReady) ||
            !TryGetBoolean(values, "ManualApprovalReviewReady", out var manualApprovalReviewReady) ||
            !TryGetBoolean(values, "SwitchDesignReviewReady", out var switchDesignReviewReady) ||
            !TryGetBoolean(values, "FieldAcceptancePackageReady", out var fieldAcceptancePackageReady) ||
            !TryGetBoolean(values, "FieldEvidenceImportAuditReady", out var fieldEvidenceImportAuditReady) ||
            !TryGetBoolean(values, "ProductionWritesDisabled", out var productionWritesDisabled) ||
            !TryGetBoolean(values, "RealInputDisabled", out var realInputDisabled) ||
            !TryGetBoolean(values, "WinUiProductionCutoverCommandCanExecute", out var commandCanExecute) ||
            !TryGetBoolean(values, "WinUiProductionCutoverCommandMustRemainDisabled", out var mustRemainDisabled) ||
            !TryGetBoolean(values, "FutureGuardedProductionCutoverImplementationRequired", out var futureRequired) ||
            !int.TryParse(values["OpenGapCount"], NumberStyles.None, CultureInfo.InvariantCulture, out var openGapCount) ||
            openGapCount < 0 ||
            !TryGetIndexedValues(values, "MissingMasterGateKey", "MissingMasterGateKeyCount", out var missingKeys) ||
            !TryGetIndexedValues(values, "ChecklistLine", "ChecklistLineCount", out var checklistLines))
        {
            return false;
        }

        // The strings are taken as stored. Characters that sanitizing changed on save stay as
        // spaces, so a loaded value can differ from the gate's original.
        result = new WinUiMigrationCutoverMasterGateEvidenceFileResult(
            true,
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            canRequest,
            manifestReady,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            fieldAcceptancePackageReady,
            fieldEvidenceImportAuditReady,
            productionWritesDisabled,
            realInputDisabled,
            commandCanExecute,
            mustRemainDisabled,
            futureRequired,
            openGapCount,
            values["ManifestEvidenceId"],
            values["GapReportEvidenceId"],
            values["CutoverSafetyEvidenceId"],
            values["ManualApprovalEvidenceId"],
            values["SwitchPlanEvidenceId"],
            values["FieldAcceptancePackageEvidenceId"],
            values["FieldEvidenceImportAuditEvidenceId"],
            missingKeys,
            checklistLines,
            values["EvidenceId"],
            values["Message"],
            values["StopReason"]);
        return true;
    }

    /// <summary>
    /// This recomputes each row's expected Passed flag from the summary-derived result and requires
    /// all 14 to agree. The indexers cannot miss because ReadReview verified every required row.
    /// </summary>
    private static bool ReviewStateMatches(
        IReadOnlyDictionary<string, ReviewRow> rows,
        WinUiMigrationCutoverMasterGateEvidenceFileResult result)
    {
        return rows["cutover-master-gate"].Passed == result.CanRequestGuardedProductionCutoverImplementationReview &&
               rows["manifest-ready"].Passed == result.ManifestReady &&
               rows["gap-report-clear"].Passed == result.GapReportClear &&
               rows["cutover-safety-review-ready"].Passed == result.CutoverSafetyReviewReady &&
               rows["manual-approval-review-ready"].Passed == result.ManualApprovalReviewReady &&
               rows["switch-design-review-ready"].Passed == result.SwitchDesignReviewReady &&
               rows["field-acceptance-package-ready"].Passed == result.FieldAcceptancePackageReady &&
               rows["field-evidence-import-audit-ready"].Passed == result.FieldEvidenceImportAuditReady &&
               rows["production-writes-disabled"].Passed == result.ProductionWritesDisabled &&
               rows["real-input-disabled"].Passed == result.RealInputDisabled &&
               rows["production-cutover-command-disabled"].Passed == (!result.WinUiProductionCutoverCommandCanExecute && result.WinUiProductionCutoverCommandMustRemainDisabled) &&
               rows["future-guarded-implementation-required"].Passed == result.FutureGuardedProductionCutoverImplementationRequired &&
               rows["no-open-evidence-gaps"].Passed == (result.OpenGapCount == 0) &&
               rows["no-missing-master-gate-keys"].Passed == (result.MissingMasterGateKeys.Count == 0);
    }

    /// <summary>
    /// The indexer throws on an absent key. Callers pass only keys from RequiredSummaryKeys, which
    /// ReadSummary has already verified.
    /// </summary>
    private static bool TryGetBoolean(IReadOnlyDictionary<string, string> values, string key, out bool value)
    {
        return bool.TryParse(values[key], out value);
    }

    /// <summary>
    /// A negative or unparsable count fails the read. After that, every index from 0 to count minus
    /// 1 must exist, and entries past the count are ignored. For example, a count of 2 with only
    /// ChecklistLine0 and ChecklistLine2 fails because ChecklistLine1 is missing.
    /// </summary>
    private static bool TryGetIndexedValues(
        IReadOnlyDictionary<string, string> values,
        string valuePrefix,
        string countKey,
        out IReadOnlyList<string> indexedValues)
    {
        indexedValues = Array.Empty<string>();

        if (!int.TryParse(values[countKey], NumberStyles.None, CultureInfo.InvariantCulture, out var count) ||
            count < 0)
        {
            return false;
        }

        var collected = new List<string>(count);
        for (var index = 0; index < count; index++)
        {
            var key = $"{valuePrefix}{index}";
            if (!values.TryGetValue(key, out var value))
            {
                return false;
            }

            collected.Add(value);
        }

        indexedValues = collected;
        return true;
    }

    /// <summary>
    /// This writes zero-based keys in list order, matching what TryGetIndexedValues looks up on
    /// load.
    /// </summary>
    private static void AppendIndexedValues(List<string> lines, string valuePrefix, IReadOnlyList<string> values)
    {
        for (var index = 0; index < values.Count; index++)
        {
            lines.Add($"{valuePrefix}{index}={FormatValue(values[index])}");
        }
    }

    /// <summary>
    /// The invariant output "True" or "False" is what bool.TryParse accepts on load.
    /// </summary>
    private static string FormatValue(bool value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Invariant formatting keeps counts as plain digits, which the NumberStyles.None parse on load
    /// accepts.
    /// </summary>
    private static string FormatValue(int value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A null string is written as empty, so a missing message or ID loads back as "" rather than
    /// null.
    /// </summary>
    private static string FormatValue(string value)
    {
        return SanitizeValue(value ?? string.Empty);
    }

    /// <summary>
    /// The key is not sanitized because every caller passes one of the fixed row names.
    /// </summary>
    private static string FormatReviewRow(string key, bool passed, bool required, string evidenceId, string note)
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
    /// Each carriage return, line feed and tab becomes one space, so "a\r\nb" becomes "a  b". This
    /// keeps a value on one line and inside one column, but the change cannot be undone on load.
    /// </summary>
    private static string SanitizeValue(string value)
    {
        return value.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
    }

    /// <summary>
    /// A path that doesn't exist counts as zero bytes. For example, a 1200-byte summary with no
    /// review reports 1200, and empty paths report 0.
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
    /// Every gate flag is false, counts are zero and the lists are empty. Only the paths, message
    /// and stop reason carry information, plus the size of any files already present at those
    /// paths.
    /// </summary>
    private static WinUiMigrationCutoverMasterGateEvidenceFileResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
    {
        return new WinUiMigrationCutoverMasterGateEvidenceFileResult(
            false,
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            GetTotalBytes(summaryPath, reviewPath),
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            0,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            Array.Empty<string>(),
            Array.Empty<string>(),
            string.Empty,
            message,
            stopReason);
    }

    /// <summary>
    /// This carries the parsed key/value pairs or a failure. Failed supplies an empty dictionary,
    /// so Values is never null.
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

        public static SummaryReadResult Failed(string message, string stopReason)
        {
            return new SummaryReadResult(false, new Dictionary<string, string>(StringComparer.Ordinal), message, stopReason);
        }
    }

    /// <summary>
    /// This carries the parsed rows keyed by row name or a failure. Failed supplies an empty
    /// dictionary, so Rows is never null.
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
    /// This holds one parsed review line. Key repeats the dictionary key, and only Passed and
    /// EvidenceId are read after parsing.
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
