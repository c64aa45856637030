/*
 * Builds, writes and reads back a two-file evidence package that records whether a WinUI 3
 * migration may enter field acceptance. Save takes five upstream review objects and derives
 * readiness and safety flags from them. It picks the first blocking stop reason and hashes the
 * whole state into an evidence ID, then writes a key=value summary file and a tab-separated review
 * table into one directory. Load reverses this: it checks both headers, requires every expected
 * key and row, rebuilds the result from the summary, and then requires the review table's pass
 * flags and package evidence ID to agree with it. Argument problems and exceptions from file work
 * come back as failed result objects carrying a message and stop reason.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

/// <summary>
/// Holds no instance state, so each call works only from its arguments and the files on disk.
/// </summary>
public sealed class WinUiMigrationFieldAcceptancePackageService : IWinUiMigrationFieldAcceptancePackageService
{
    /// <summary>
    /// Both file names are fixed, so one directory holds at most one package; Save and Load join
    /// these names to the caller's directory path.
    /// </summary>
    public const string SummaryFileName = "winui3_field_acceptance_package_summary.txt";
    public const string ReviewFileName = "winui3_field_acceptance_package_review.tsv";

    /// <summary>
    /// ReadSummary requires this as the first line of the summary file and compares it ordinally,
    /// so a change in case or spacing rejects the file.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_FIELD_ACCEPTANCE_PACKAGE_SUMMARY_V1";
    /// <summary>
    /// ReadReview requires this exact text as the review file's first line.
    /// </summary>
    private const string ReviewHeader = "#AGT_WINUI3_FIELD_ACCEPTANCE_PACKAGE_REVIEW_V1";
    /// <summary>
    /// Must be the review file's second line exactly; the five names match the five tab-separated
    /// fields ReadReview requires on every later row.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";
    /// <summary>
    /// Every evidence ID from CreateEvidenceId is this prefix followed by 16 lowercase hex
    /// characters.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-field-acceptance-package-";

    /// <summary>
    /// These match the twenty key lines BuildSummaryLines writes, and TryBuildPackage indexes the
    /// parsed values by these names without checking again, so a key added to the writer must also
    /// be added here.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    [
        "EvidenceId",
        "PackageReady",
        "CanEnterFieldAcceptance",
        "GapReportClear",
        "CutoverSafetyReviewReady",
        "ManualApprovalReviewReady",
        "SwitchDesignReviewReady",
        "ProductionWritesDisabled",
        "RealInputDisabled",
        "ProductionCutoverCommandCanExecute",
        "ProductionCutoverCommandMustRemainDisabled",
        "FutureGuardedProductionCutoverImplementationRequired",
        "OpenGapCount",
        "ManifestEvidenceId",
        "GapReportEvidenceId",
        "CutoverSafetyEvidenceId",
        "ManualApprovalEvidenceId",
        "SwitchPlanEvidenceId",
        "Message",
        "StopReason"
    ];

    /// <summary>
    /// These match the eleven rows BuildReviewLines writes; Load and ReviewStateMatches index the
    /// parsed rows by these names directly, relying on ReadReview having checked them all.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    [
        "field-acceptance-package",
        "manifest-field-acceptance-ready",
        "gap-report-clear",
        "cutover-safety-review-ready",
        "manual-approval-review-ready",
        "switch-design-review-ready",
        "production-writes-disabled",
        "real-input-disabled",
        "production-cutover-command-disabled",
        "future-guarded-implementation-required",
        "no-open-evidence-gaps"
    ];

    /// <summary>
    /// Null, empty or whitespace-only input falls back to the current user's local application data
    /// folder; for example "D:\Data" gives "D:\Data\DradeRen\WinUiMigrationFieldAcceptancePackage".
    /// The folder is only named here, not created.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var root = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(root, "DradeRen", "WinUiMigrationFieldAcceptancePackage");
    }

    /// <summary>
    /// Arguments are checked in order and the first missing one decides the stop reason, so with
    /// both manifest and gapReport null the result names the manifest. With overwrite false, an
    /// existing summary or review file stops the save.
    /// </summary>
    public WinUiMigrationFieldAcceptancePackageResult Save(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationEvidenceGapReport gapReport,
        WinUiMigrationCutoverSafetyReview safetyReview,
        WinUiMigrationManualApprovalReview manualApprovalReview,
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        string directoryPath,
        bool overwrite = false)
    {
        if (manifest is null)
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 field acceptance manifest is required.", "winui3-field-acceptance-package-manifest-missing");
        }

        if (gapReport is null)
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 evidence gap report is required.", "winui3-field-acceptance-package-gap-report-missing");
        }

        if (safetyReview is null)
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 cutover safety review is required.", "winui3-field-acceptance-package-safety-review-missing");
        }

        if (manualApprovalReview is null)
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 manual approval review is required.", "winui3-field-acceptance-package-manual-approval-missing");
        }

        if (switchPlan is null)
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 production cutover switch design review is required.", "winui3-field-acceptance-package-switch-plan-missing");
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 field acceptance package directory is required.", "winui3-field-acceptance-package-directory-missing");
        }

        try
        {
            // The package state is computed before touching the file system, so both files are
            // written from one result; its isSuccess, createdDirectory and bytesWritten
            // placeholders are replaced by WithFileResult once the writes finish.
            var package = BuildPackageResult(
                isSuccess: false,
                createdDirectory: false,
                directoryPath,
                Path.Combine(directoryPath, SummaryFileName),
                Path.Combine(directoryPath, ReviewFileName),
                bytesWritten: 0,
                manifest,
                gapReport,
                safetyReview,
                manualApprovalReview,
                switchPlan);

            // Read before CreateDirectory, which also succeeds on an existing folder, so this
            // records whether this call made the folder.
            var createdDirectory = !Directory.Exists(directoryPath);
            Directory.CreateDirectory(directoryPath);

            var summaryPath = Path.Combine(directoryPath, SummaryFileName);
            var reviewPath = Path.Combine(directoryPath, ReviewFileName);

            // Either file alone is enough to stop the save. The directory may already have been
            // created above, and it stays in place when this returns.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 field acceptance package files already exist.", "winui3-field-acceptance-package-file-exists");
            }

            // The summary is written first; if the review write then throws, the catch reports a
            // failure while the summary written here stays on disk.
            File.WriteAllLines(summaryPath, BuildSummaryLines(package), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(package), Encoding.UTF8);

            // The byte count is read back from the files, so it includes line endings and any
            // encoding preamble, not just the text length.
            return WithFileResult(package, isSuccess: true, createdDirectory, summaryPath, reviewPath, GetTotalBytes(summaryPath, reviewPath));
        }
        catch (Exception exception)
        {
            // Any exception, such as a permission or IO error, becomes a failure whose message
            // carries the exception text; Failure still reports the size of whatever files exist
            // at the two paths.
            return Failure(directoryPath, Path.Combine(directoryPath, SummaryFileName), Path.Combine(directoryPath, ReviewFileName), $"WinUI 3 field acceptance package could not be saved: {exception.Message}", "winui3-field-acceptance-package-save-failed");
        }
    }

    /// <summary>
    /// Steps run in order: directory, each file, summary content, review content, then agreement
    /// between the two. The first failing step decides the stop reason. A result with IsSuccess
    /// true may still have PackageReady false, because it reports what the files say.
    /// </summary>
    public WinUiMigrationFieldAcceptancePackageResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 field acceptance package directory is required.", "winui3-field-acceptance-package-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            if (!Directory.Exists(directoryPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 field acceptance package directory was not found.", "winui3-field-acceptance-package-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 field acceptance package summary file was not found.", "winui3-field-acceptance-package-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 field acceptance package review file was not found.", "winui3-field-acceptance-package-review-file-missing");
            }

            // The summary is parsed before the review file, so when both are broken the summary's
            // problem is the one reported.
            var summaryResult = ReadSummary(summaryPath);
            if (!summaryResult.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, summaryResult.Message, summaryResult.StopReason);
            }

            var reviewResult = ReadReview(reviewPath);
            if (!reviewResult.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, reviewResult.Message, reviewResult.StopReason);
            }

            // TryBuildPackage fails when a flag is not a boolean or OpenGapCount is not a
            // non-negative integer. bytesWritten here is the combined size of both files as found
            // on disk.
            if (!TryBuildPackage(summaryResult.Values, directoryPath, summaryPath, reviewPath, GetTotalBytes(summaryPath, reviewPath), out var package) || package is null)
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 field acceptance package summary is incomplete.", "winui3-field-acceptance-package-summary-invalid");
            }

            // ReadReview already required this row, so the indexer finds it. Only this row's
            // EvidenceId is compared with the summary's EvidenceId.
            var row = reviewResult.Rows["field-acceptance-package"];
            if (!string.Equals(row.EvidenceId, package.EvidenceId, StringComparison.Ordinal))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 field acceptance package evidence ID does not match the review file.", "winui3-field-acceptance-package-evidence-id-mismatch");
            }

            // Each row's Passed flag is compared with the value derived from the summary; the
            // Required and Note columns play no part in this check.
            if (!ReviewStateMatches(reviewResult.Rows, package))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 field acceptance package state does not match the review file.", "winui3-field-acceptance-package-state-mismatch");
            }

            return package;
        }
        catch (Exception exception)
        {
            return Failure(directoryPath, summaryPath, reviewPath, $"WinUI 3 field acceptance package could not be loaded: {exception.Message}", "winui3-field-acceptance-package-load-failed");
        }
    }

    /// <summary>
    /// isSuccess, createdDirectory, the paths and bytesWritten pass straight into the result and
    /// affect neither the evidence ID nor the message.
    /// </summary>
    private static WinUiMigrationFieldAcceptancePackageResult BuildPackageResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationEvidenceGapReport gapReport,
        WinUiMigrationCutoverSafetyReview safetyReview,
        WinUiMigrationManualApprovalReview manualApprovalReview,
        WinUiMigrationProductionCutoverSwitchPlan switchPlan)
    {
        var canEnterFieldAcceptance = manifest.CanEnterFieldAcceptance;
        // The gap report counts as clear only when it allows field acceptance and also reports
        // zero open gaps; CanEnterFieldAcceptance true with OpenGapCount 1 gives false.
        var gapReportClear = gapReport.CanEnterFieldAcceptance && gapReport.OpenGapCount == 0;
        var cutoverSafetyReviewReady = safetyReview.CanRequestProductionCutoverReview;
        var manualApprovalReviewReady = manualApprovalReview.CanRequestManualCutoverApprovalReview;
        var switchDesignReviewReady = switchPlan.CanRequestProductionCutoverSwitchDesignReview;
        var productionWritesDisabled = manifest.WinUiProductionWritesRemainDisabled;
        var realInputDisabled = manifest.WinUiRealInputRemainsDisabled;
        var productionCutoverCommandCanExecute = switchPlan.WinUiProductionCutoverCommandCanExecute;
        // Counts as disabled only when the command cannot execute and is also marked
        // must-remain-disabled; CanExecute false with MustRemainDisabled false gives false, which
        // blocks with the command-enabled stop reason.
        var productionCutoverCommandDisabled = !switchPlan.WinUiProductionCutoverCommandCanExecute && switchPlan.WinUiProductionCutoverCommandMustRemainDisabled;
        var futureGuardedProductionCutoverImplementationRequired = switchPlan.RequiresFutureGuardedProductionCutoverImplementation;

        // Gets both the combined command flag and the raw must-remain-disabled flag, in the order
        // its checks run.
        var stopReason = ResolvePackageStopReason(
            canEnterFieldAcceptance,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            switchPlan.WinUiProductionCutoverCommandMustRemainDisabled,
            futureGuardedProductionCutoverImplementationRequired);

        // Ready exactly when every check in ResolvePackageStopReason passed and it returned an
        // empty string.
        var packageReady = string.IsNullOrWhiteSpace(stopReason);
        // The hash covers the derived flags, the open gap count, the five source evidence IDs and
        // the stop reason, so identical inputs give the same ID wherever the files are saved.
        var evidenceId = CreateEvidenceId(
            packageReady,
            canEnterFieldAcceptance,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandCanExecute,
            switchPlan.WinUiProductionCutoverCommandMustRemainDisabled,
            futureGuardedProductionCutoverImplementationRequired,
            gapReport.OpenGapCount,
            manifest.EvidenceId,
            gapReport.EvidenceId,
            safetyReview.EvidenceId,
            manualApprovalReview.EvidenceId,
            switchPlan.EvidenceId,
            stopReason);

        // For example, an open gap gives "WinUI 3 field acceptance package is blocked:
        // winui3-field-acceptance-package-gap-report-open."
        var message = packageReady
            ? "WinUI 3 field acceptance package is ready for operator review."
            : $"WinUI 3 field acceptance package is blocked: {stopReason}.";

        return new WinUiMigrationFieldAcceptancePackageResult(
            isSuccess,
            createdDirectory,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            packageReady,
            canEnterFieldAcceptance,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandCanExecute,
            switchPlan.WinUiProductionCutoverCommandMustRemainDisabled,
            futureGuardedProductionCutoverImplementationRequired,
            gapReport.OpenGapCount,
            manifest.EvidenceId,
            gapReport.EvidenceId,
            safetyReview.EvidenceId,
            manualApprovalReview.EvidenceId,
            switchPlan.EvidenceId,
            evidenceId,
            message,
            stopReason);
    }

    /// <summary>
    /// Writes the header and then one Key=value line per field in RequiredSummaryKeys order.
    /// Booleans become "True" or "False" and strings lose CR, LF and tab, so each entry stays on
    /// one line and ReadSummary can split it at the first '='.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(WinUiMigrationFieldAcceptancePackageResult package)
        =>
        [
            SummaryHeader,
            $"EvidenceId={FormatValue(package.EvidenceId)}",
            $"PackageReady={FormatValue(package.PackageReady)}",
            $"CanEnterFieldAcceptance={FormatValue(package.CanEnterFieldAcceptance)}",
            $"GapReportClear={FormatValue(package.GapReportClear)}",
            $"CutoverSafetyReviewReady={FormatValue(package.CutoverSafetyReviewReady)}",
            $"ManualApprovalReviewReady={FormatValue(package.ManualApprovalReviewReady)}",
            $"SwitchDesignReviewReady={FormatValue(package.SwitchDesignReviewReady)}",
            $"ProductionWritesDisabled={FormatValue(package.ProductionWritesDisabled)}",
            $"RealInputDisabled={FormatValue(package.RealInputDisabled)}",
            $"ProductionCutoverCommandCanExecute={FormatValue(package.ProductionCutoverCommandCanExecute)}",
            $"ProductionCutoverCommandMustRemainDisabled={FormatValue(package.ProductionCutoverCommandMustRemainDisabled)}",
            $"FutureGuardedProductionCutoverImplementationRequired={FormatValue(package.FutureGuardedProductionCutoverImplementationRequired)}",
            $"OpenGapCount={FormatValue(package.OpenGapCount)}",
            $"ManifestEvidenceId={FormatValue(package.ManifestEvidenceId)}",
            $"GapReportEvidenceId={FormatValue(package.GapReportEvidenceId)}",
            $"CutoverSafetyEvidenceId={FormatValue(package.CutoverSafetyEvidenceId)}",
            $"ManualApprovalEvidenceId={FormatValue(package.ManualApprovalEvidenceId)}",
            $"SwitchPlanEvidenceId={FormatValue(package.SwitchPlanEvidenceId)}",
            $"Message={FormatValue(package.Message)}",
            $"StopReason={FormatValue(package.StopReason)}"
        ];

    /// <summary>
    /// Writes the header, the column line, then one row per check, with Required always true. The
    /// command-disabled row combines the two command flags, and no-open-evidence-gaps is
    /// OpenGapCount == 0; ReviewStateMatches recomputes both the same way. Rows with no source
    /// evidence of their own carry the package EvidenceId.
    /// </summary>
    private static IReadOnlyList<string> BuildReviewLines(WinUiMigrationFieldAcceptancePackageResult package)
        =>
        [
            ReviewHeader,
            ReviewColumns,
            FormatReviewRow("field-acceptance-package", package.PackageReady, required: true, package.EvidenceId, package.Message),
            FormatReviewRow("manifest-field-acceptance-ready", package.CanEnterFieldAcceptance, required: true, package.ManifestEvidenceId, "Field acceptance manifest is ready."),
            FormatReviewRow("gap-report-clear", package.GapReportClear, required: true, package.GapReportEvidenceId, "Evidence gap report has no open gaps."),
            FormatReviewRow("cutover-safety-review-ready", package.CutoverSafetyReviewReady, required: true, package.CutoverSafetyEvidenceId, "Cutover safety review is ready."),
            FormatReviewRow("manual-approval-review-ready", package.ManualApprovalReviewReady, required: true, package.ManualApprovalEvidenceId, "Manual approval review is ready."),
            FormatReviewRow("switch-design-review-ready", package.SwitchDesignReviewReady, required: true, package.SwitchPlanEvidenceId, "Production cutover switch design review is ready."),
            FormatReviewRow("production-writes-disabled", package.ProductionWritesDisabled, required: true, package.EvidenceId, "WinUI production writes remain disabled."),
            FormatReviewRow("real-input-disabled", package.RealInputDisabled, required: true, package.EvidenceId, "WinUI real input remains disabled."),
            FormatReviewRow("production-cutover-command-disabled", !package.ProductionCutoverCommandCanExecute && package.ProductionCutoverCommandMustRemainDisabled, required: true, package.EvidenceId, "WinUI production cutover command remains disabled."),
            FormatReviewRow("future-guarded-implementation-required", package.FutureGuardedProductionCutoverImplementationRequired, required: true, package.EvidenceId, "A separate guarded production cutover implementation is still required."),
            FormatReviewRow("no-open-evidence-gaps", package.OpenGapCount == 0, required: true, package.GapReportEvidenceId, "Evidence gap report has zero open gaps.")
        ];

    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        // An empty file or any first line other than SummaryHeader fails before any key is read.
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failed("WinUI 3 field acceptance package summary header is invalid.", "winui3-field-acceptance-package-summary-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 1; index < lines.Length; index++)
        {
            var line = lines[index];
            // Splits at the first '=', so "Message=a=b" gives key "Message" and value "a=b".
            var separator = line.IndexOf('=');
            // Covers a line with no '=' (IndexOf gives -1) and a line with an empty key (0); a
            // blank line also fails here.
            if (separator <= 0)
            {
                return SummaryReadResult.Failed($"WinUI 3 field acceptance package summary line {index + 1} is malformed.", "winui3-field-acceptance-package-summary-malformed-line");
            }

            // A repeated key keeps its last value; keys outside RequiredSummaryKeys are stored and
            // then ignored.
            values[line[..separator]] = line[(separator + 1)..];
        }

        // Checking every required key here is what lets TryBuildPackage use the indexer without a
        // missing-key exception.
        foreach (var key in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(key))
            {
                return SummaryReadResult.Failed($"WinUI 3 field acceptance package summary is missing {key}.", "winui3-field-acceptance-package-summary-invalid");
            }
        }

        return SummaryReadResult.Success(values);
    }

    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        // Both the header and the column line must match before any row is read; a file with only
        // one line fails here.
        if (lines.Length < 2 || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal) || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failed("WinUI 3 field acceptance package review header is invalid.", "winui3-field-acceptance-package-review-invalid");
        }

        var rows = new Dictionary<string, ReviewRow>(StringComparer.Ordinal);
        for (var index = 2; index < lines.Length; index++)
        {
            // Split keeps empty fields, so "k\tTrue\tTrue\t\tnote" has five fields with an empty
            // evidence ID; an unsanitized tab in a note would make six and fail the row.
            var fields = lines[index].Split('\t');
            if (fields.Length != 5)
            {
                return ReviewReadResult.Failed($"WinUI 3 field acceptance package review line {index + 1} is malformed.", "winui3-field-acceptance-package-review-malformed-line");
            }

            // bool.TryParse ignores case and surrounding whitespace, so "true" and " False " pass
            // while "1" and "yes" fail.
            if (!bool.TryParse(fields[1], out var passed) || !bool.TryParse(fields[2], out var required))
            {
                return ReviewReadResult.Failed($"WinUI 3 field acceptance package review line {index + 1} has invalid boolean values.", "winui3-field-acceptance-package-review-malformed-line");
            }

            // A later row with the same key replaces an earlier one; rows with keys outside
            // RequiredReviewKeys are kept but never read.
            rows[fields[0]] = new ReviewRow(fields[0], passed, required, fields[3], fields[4]);
        }

        foreach (var key in RequiredReviewKeys)
        {
            if (!rows.ContainsKey(key))
            {
                return ReviewReadResult.Failed($"WinUI 3 field acceptance package review is missing {key}.", "winui3-field-acceptance-package-review-required-row-missing");
            }
        }

        return ReviewReadResult.Success(rows);
    }

    /// <summary>
    /// Expects values from a successful ReadSummary, since every key below is read with the
    /// indexer.
    /// </summary>
    private static bool TryBuildPackage(
        IReadOnlyDictionary<string, string> values,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        out WinUiMigrationFieldAcceptancePackageResult? package)
    {
        package = null;

        // Stops at the first value that does not parse and returns false with package null.
        // NumberStyles.None accepts digits only, so "3" parses while "-1", "+3", " 3" and anything
        // over int.MaxValue fail.
        if (!TryGetBoolean(values, "PackageReady", out var packageReady) ||
            !TryGetBoolean(values, "CanEnterFieldAcceptance", out var canEnterFieldAcceptance) ||
            !TryGetBoolean(values, "GapReportClear", out var gapReportClear) ||
            !TryGetBoolean(values, "CutoverSafetyReviewReady", out var cutoverSafetyReviewReady) ||
            !TryGetBoolean(values, "ManualApprovalReviewReady", out var manualApprovalReviewReady) ||
            !TryGetBoolean(values, "SwitchDesignReviewReady", out var switchDesignReviewReady) ||
            !TryGetBoolean(values, "ProductionWritesDisabled", out var productionWritesDisabled) ||
            !TryGetBoolean(values, "RealInputDisabled", out var realInputDisabled) ||
            !TryGetBoolean(values, "ProductionCutoverCommandCanExecute", out var productionCutoverCommandCanExecute) ||
            !TryGetBoolean(values, "ProductionCutoverCommandMustRemainDisabled", out var productionCutoverCommandMustRemainDisabled) ||
            !TryGetBoolean(values, "FutureGuardedProductionCutoverImplementationRequired", out var futureImplementationRequired) ||
            !int.TryParse(values["OpenGapCount"], NumberStyles.None, CultureInfo.InvariantCulture, out var openGapCount) ||
            openGapCount < 0)
        {
            return false;
        }

        package = new WinUiMigrationFieldAcceptancePackageResult(
            isSuccess: true,
            createdDirectory: false,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            packageReady,
            canEnterFieldAcceptance,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandCanExecute,
            productionCutoverCommandMustRemainDisabled,
            futureImplementationRequired,
            openGapCount,
            values["ManifestEvidenceId"],
            values["GapReportEvidenceId"],
            values["CutoverSafetyEvidenceId"],
            values["ManualApprovalEvidenceId"],
            values["SwitchPlanEvidenceId"],
            values["EvidenceId"],
            values["Message"],
            values["StopReason"]);

        // The built result is marked successful with createdDirectory false; Message, StopReason
        // and EvidenceId are taken from the file as written, not derived again.
        return true;
    }

    /// <summary>
    /// For example, a summary with OpenGapCount 2 needs the no-open-evidence-gaps row to have
    /// Passed False, and any single mismatch fails the whole check.
    /// </summary>
    private static bool ReviewStateMatches(IReadOnlyDictionary<string, ReviewRow> rows, WinUiMigrationFieldAcceptancePackageResult package)
        =>
        rows["field-acceptance-package"].Passed == package.PackageReady &&
        rows["manifest-field-acceptance-ready"].Passed == package.CanEnterFieldAcceptance &&
        rows["gap-report-clear"].Passed == package.GapReportClear &&
        rows["cutover-safety-review-ready"].Passed == package.CutoverSafetyReviewReady &&
        rows["manual-approval-review-ready"].Passed == package.ManualApprovalReviewReady &&
        rows["switch-design-review-ready"].Passed == package.SwitchDesignReviewReady &&
        rows["production-writes-disabled"].Passed == package.ProductionWritesDisabled &&
        rows["real-input-disabled"].Passed == package.RealInputDisabled &&
        rows["production-cutover-command-disabled"].Passed == (!package.ProductionCutoverCommandCanExecute && package.ProductionCutoverCommandMustRemainDisabled) &&
        rows["future-guarded-implementation-required"].Passed == package.FutureGuardedProductionCutoverImplementationRequired &&
        rows["no-open-evidence-gaps"].Passed == (package.OpenGapCount == 0);

    /// <summary>
    /// Checks run in a fixed order and the first failing one names the stop reason; an empty string
    /// means every check passed. With the manifest ready but the gap report open and the safety
    /// review also blocked, the result is gap-report-open and the safety problem is not reported.
    /// </summary>
    private static string ResolvePackageStopReason(
        bool canEnterFieldAcceptance,
        bool gapReportClear,
        bool cutoverSafetyReviewReady,
        bool manualApprovalReviewReady,
        bool switchDesignReviewReady,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool commandDisabled,
        bool commandMustRemainDisabled,
        bool futureImplementationRequired)
    {
        if (!canEnterFieldAcceptance)
        {
            return "winui3-field-acceptance-package-manifest-blocked";
        }

        if (!gapReportClear)
        {
            return "winui3-field-acceptance-package-gap-report-open";
        }

        if (!cutoverSafetyReviewReady)
        {
            return "winui3-field-acceptance-package-safety-review-blocked";
        }

        if (!manualApprovalReviewReady)
        {
            return "winui3-field-acceptance-package-manual-approval-blocked";
        }

        if (!switchDesignReviewReady)
        {
            return "winui3-field-acceptance-package-switch-design-review-blocked";
        }

        if (!productionWritesDisabled)
        {
            return "winui3-field-acceptance-package-production-writes-enabled";
        }

        if (!realInputDisabled)
        {
            return "winui3-field-acceptance-package-real-input-enabled";
        }

        if (!commandDisabled)
        {
            return "winui3-field-acceptance-package-command-enabled";
        }

        if (!commandMustRemainDisabled)
        {
            return "winui3-field-acceptance-package-command-not-guarded";
        }

        if (!futureImplementationRequired)
        {
            return "winui3-field-acceptance-package-future-implementation-not-required";
        }

        return string.Empty;
    }

    /// <summary>
    /// Copies every state field from the package and replaces only the success flag,
    /// directory-created flag, both paths and the byte count; DirectoryPath still comes from the
    /// package.
    /// </summary>
    private static WinUiMigrationFieldAcceptancePackageResult WithFileResult(
        WinUiMigrationFieldAcceptancePackageResult package,
        bool isSuccess,
        bool createdDirectory,
        string summaryPath,
        string reviewPath,
        long bytesWritten)
        =>
        new(
            isSuccess,
            createdDirectory,
            package.DirectoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            package.PackageReady,
            package.CanEnterFieldAcceptance,
            package.GapReportClear,
            package.CutoverSafetyReviewReady,
            package.ManualApprovalReviewReady,
            package.SwitchDesignReviewReady,
            package.ProductionWritesDisabled,
            package.RealInputDisabled,
            package.ProductionCutoverCommandCanExecute,
            package.ProductionCutoverCommandMustRemainDisabled,
            package.FutureGuardedProductionCutoverImplementationRequired,
            package.OpenGapCount,
            package.ManifestEvidenceId,
            package.GapReportEvidenceId,
            package.CutoverSafetyEvidenceId,
            package.ManualApprovalEvidenceId,
            package.SwitchPlanEvidenceId,
            package.EvidenceId,
            package.Message,
            package.StopReason);

    /// <summary>
    /// Builds newline-terminated label=value text, with booleans written as "True" or "False", so
    /// the first line reads "package-ready=True" for a ready package. The labels and their order
    /// are part of the hashed text, so changing either changes every ID.
    /// </summary>
    private static string CreateEvidenceId(
        bool packageReady,
        bool canEnterFieldAcceptance,
        bool gapReportClear,
        bool cutoverSafetyReviewReady,
        bool manualApprovalReviewReady,
        bool switchDesignReviewReady,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool commandCanExecute,
        bool commandMustRemainDisabled,
        bool futureImplementationRequired,
        int openGapCount,
        string manifestEvidenceId,
        string gapReportEvidenceId,
        string cutoverSafetyEvidenceId,
        string manualApprovalEvidenceId,
        string switchPlanEvidenceId,
        string stopReason)
    {
        var builder = new StringBuilder();
        builder.Append("package-ready=").Append(packageReady).Append('\n');
        builder.Append("field-acceptance=").Append(canEnterFieldAcceptance).Append('\n');
        builder.Append("gap-report-clear=").Append(gapReportClear).Append('\n');
        builder.Append("safety-review=").Append(cutoverSafetyReviewReady).Append('\n');
        builder.Append("manual-approval=").Append(manualApprovalReviewReady).Append('\n');
        builder.Append("switch-design-review=").Append(switchDesignReviewReady).Append('\n');
        builder.Append("production-writes-disabled=").Append(productionWritesDisabled).Append('\n');
        builder.Append("real-input-disabled=").Append(realInputDisabled).Append('\n');
        builder.Append("command-can-execute=").Append(commandCanExecute).Append('\n');
        builder.Append("command-must-remain-disabled=").Append(commandMustRemainDisabled).Append('\n');
        builder.Append("future-implementation-required=").Append(futureImplementationRequired).Append('\n');
        builder.Append("open-gaps=").Append(openGapCount).Append('\n');
        builder.Append("manifest=").Append(manifestEvidenceId).Append('\n');
        builder.Append("gap-report=").Append(gapReportEvidenceId).Append('\n');
        builder.Append("safety=").Append(cutoverSafetyEvidenceId).Append('\n');
        builder.Append("manual=").Append(manualApprovalEvidenceId).Append('\n');
        builder.Append("switch-plan=").Append(switchPlanEvidenceId).Append('\n');
        builder.Append("stop-reason=").Append(stopReason).Append('\n');

        // Only the first 8 of the 32 SHA-256 digest bytes are used, each as two lowercase hex
        // digits, giving 16 characters; a byte of 10 becomes "0a".
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
        var checksum = new StringBuilder(16);
        for (var i = 0; i < 8; i++)
        {
            checksum.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return $"{EvidenceIdPrefix}{checksum}";
    }

    /// <summary>
    /// Throws KeyNotFoundException for a missing key; callers rely on ReadSummary having checked
    /// that every key is present.
    /// </summary>
    private static bool TryGetBoolean(IReadOnlyDictionary<string, string> values, string key, out bool value)
        => bool.TryParse(values[key], out value);

    /// <summary>
    /// Invariant culture gives "True" or "False", which bool.TryParse accepts on load.
    /// </summary>
    private static string FormatValue(bool value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Invariant formatting writes plain digits, such as "12" for 12.
    /// </summary>
    private static string FormatValue(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// A null string is written as an empty value.
    /// </summary>
    private static string FormatValue(string? value) => SanitizeValue(value ?? string.Empty);

    /// <summary>
    /// The key is written without sanitizing; every caller passes one of the fixed row names.
    /// </summary>
    private static string FormatReviewRow(string key, bool passed, bool required, string evidenceId, string note)
        => string.Join('\t', key, FormatValue(passed), FormatValue(required), SanitizeValue(evidenceId), SanitizeValue(note));

    /// <summary>
    /// Each CR, LF and tab becomes one space, so "a\tb\r\nc" becomes "a b  c".
    /// </summary>
    private static string SanitizeValue(string value)
        => value.Replace("\r", " ", StringComparison.Ordinal).Replace("\n", " ", StringComparison.Ordinal).Replace("\t", " ", StringComparison.Ordinal);

    /// <summary>
    /// A path that does not exist, including an empty path string, adds nothing, so Failure with no
    /// paths reports 0.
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
    /// Every flag is false, every ID empty and OpenGapCount 0, so only the message, stop reason,
    /// paths and the size of any files found carry information.
    /// </summary>
    private static WinUiMigrationFieldAcceptancePackageResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
        => new(
            isSuccess: false,
            createdDirectory: false,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten: GetTotalBytes(summaryPath, reviewPath),
            packageReady: false,
            canEnterFieldAcceptance: false,
            gapReportClear: false,
            cutoverSafetyReviewReady: false,
            manualApprovalReviewReady: false,
            switchDesignReviewReady: false,
            productionWritesDisabled: false,
            realInputDisabled: false,
            productionCutoverCommandCanExecute: false,
            productionCutoverCommandMustRemainDisabled: false,
            futureGuardedProductionCutoverImplementationRequired: false,
            openGapCount: 0,
            manifestEvidenceId: string.Empty,
            gapReportEvidenceId: string.Empty,
            cutoverSafetyEvidenceId: string.Empty,
            manualApprovalEvidenceId: string.Empty,
            switchPlanEvidenceId: string.Empty,
            evidenceId: string.Empty,
            message,
            stopReason);

    /// <summary>
    /// A failed read carries an empty dictionary, so Values is never null.
    /// </summary>
    private sealed class SummaryReadResult
    {
        private SummaryReadResult(bool isSuccess, IReadOnlyDictionary<string, string> values, string message, string stopReason)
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
            => new(true, values, string.Empty, string.Empty);

        public static SummaryReadResult Failed(string message, string stopReason)
            => new(false, new Dictionary<string, string>(StringComparer.Ordinal), message, stopReason);
    }

    /// <summary>
    /// A failed read carries an empty dictionary, so Rows is never null.
    /// </summary>
    private sealed class ReviewReadResult
    {
        private ReviewReadResult(bool isSuccess, IReadOnlyDictionary<string, ReviewRow> rows, string message, string stopReason)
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
            => new(true, rows, string.Empty, string.Empty);

        public static ReviewReadResult Failed(string message, string stopReason)
            => new(false, new Dictionary<string, ReviewRow>(StringComparer.Ordinal), message, stopReason);
    }

    /// <summary>
    /// Load reads only Passed and EvidenceId; Key, Required and Note are kept as parsed.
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
