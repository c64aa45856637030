/*
 * Writes a cutover switch plan to two UTF-8 text files in one directory and reads them back into a
 * plan. The first file is a key=value summary and the second is a tab-separated review table. Save
 * builds both line sets from the plan and writes the summary first, then the review. It refuses to
 * replace existing files unless overwrite is set. Load checks the directory and both files, parses
 * the summary and then the review, and rebuilds the plan from the summary alone. It then
 * cross-checks the review's evidence ID and every Passed flag against that plan. Each outcome,
 * including caught exceptions, comes back as a result object carrying a message and a stop-reason
 * code.
 */
using System.Globalization;
using System.Text;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationProductionCutoverSwitchPlanEvidenceFileService
    : IWinUiMigrationProductionCutoverSwitchPlanEvidenceFileService
{
    /// <summary>
    /// Save and Load both build paths from these names, so changing either one stops Load from
    /// finding files that are already saved.
    /// </summary>
    public const string SummaryFileName = "winui3_migration_switch_plan_summary.txt";
    public const string ReviewFileName = "winui3_migration_switch_plan_review.tsv";

    /// <summary>
    /// Each file's first line must equal its header exactly under ordinal comparison, or the reader
    /// rejects the file before parsing any content.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_MIGRATION_SWITCH_PLAN_SUMMARY_V1";
    private const string ReviewHeader = "#AGT_WINUI3_MIGRATION_SWITCH_PLAN_REVIEW_V1";
    /// <summary>
    /// ReadReview requires this exact line as the second line of the review file, and requires
    /// every later row to split into exactly these five tab-separated fields.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";

    /// <summary>
    /// ReadSummary fails when any of these keys is absent. TryBuildPlan and TryGetBoolean then read
    /// them with the plain indexer, relying on that check. Indexed list entries are not listed
    /// here; they are checked against their count keys in TryGetIndexedValues.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    {
        "EvidenceId",
        "CanRequestProductionCutoverSwitchDesignReview",
        "ManifestReady",
        "CutoverSafetyReviewReady",
        "ManualApprovalReviewReady",
        "CandidatePackagePathComplete",
        "CandidatePackageEvidenceIdComplete",
        "RollbackBaselinePathComplete",
        "RollbackRunbookPathComplete",
        "RollbackCommandReviewed",
        "OperatorConfirmationAccepted",
        "WinUiProductionWritesRemainDisabled",
        "WinUiRealInputRemainsDisabled",
        "WinUiProductionCutoverCommandCanExecute",
        "WinUiProductionCutoverCommandMustRemainDisabled",
        "RequiresFutureGuardedProductionCutoverImplementation",
        "ManifestEvidenceId",
        "CutoverSafetyEvidenceId",
        "ManualApprovalEvidenceId",
        "CandidatePackageEvidenceId",
        "Message",
        "StopReason",
        "MissingSwitchPlanKeyCount",
        "ChecklistLineCount"
    };

    /// <summary>
    /// Each key must appear as a review row. Load and ReviewStateMatches index these rows directly,
    /// so this check is what keeps those lookups from throwing. Rows with other keys are accepted
    /// and ignored.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    {
        "production-cutover-switch-design-review",
        "field-acceptance-manifest",
        "cutover-safety-review",
        "manual-approval-review",
        "candidate-package-path",
        "candidate-package-evidence-id",
        "rollback-baseline-path",
        "rollback-runbook-path",
        "rollback-command-review",
        "operator-confirmation",
        "production-writes-disabled",
        "real-input-disabled",
        "production-cutover-command-disabled",
        "future-guarded-implementation-required"
    };

    /// <summary>
    /// A null, empty or whitespace argument falls back to the user's local application data folder.
    /// For example, "D:\Data" yields "D:\Data\DradeRen\WinUiMigrationProductionCutoverSwitchPlan".
    /// The directory is not created here.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var resolvedLocalAppDataPath = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(
            resolvedLocalAppDataPath,
            "DradeRen",
            "WinUiMigrationProductionCutoverSwitchPlan");
    }

    public WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult Save(
        WinUiMigrationProductionCutoverSwitchPlan plan,
        string directoryPath,
        bool overwrite = false)
    {
        // Argument failures return before any file system access, so their result paths are empty
        // and the byte total is zero.
        if (plan is null)
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 production cutover switch plan is required.", "winui3-migration-switch-plan-evidence-plan-missing");
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 production cutover switch plan evidence directory is required.", "winui3-migration-switch-plan-evidence-directory-missing");
        }

        try
        {
            // This is captured before CreateDirectory, which does nothing for an existing
            // directory. The flag is therefore true only when this call made the directory.
            var directoryCreated = !Directory.Exists(directoryPath);
            Directory.CreateDirectory(directoryPath);

            var summaryPath = Path.Combine(directoryPath, SummaryFileName);
            var reviewPath = Path.Combine(directoryPath, ReviewFileName);

            // If either file exists, nothing is written. Both files are then left as they were
            // rather than having one replaced.
            if (!overwrite
                && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 production cutover switch plan evidence files already exist.", "winui3-migration-switch-plan-evidence-file-exists");
            }

            // The summary is written before the review. If the review write throws, the catch
            // reports failure even though the new summary may already be on disk.
            File.WriteAllLines(summaryPath, BuildSummaryLines(plan), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(plan), Encoding.UTF8);

            // The byte total is measured after writing and covers both files. The result carries
            // the same plan instance that was passed in, along with its evidence ID.
            return new WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult(
                true,
                directoryCreated,
                directoryPath,
                summaryPath,
                reviewPath,
                GetTotalBytes(summaryPath, reviewPath),
                plan,
                plan.EvidenceId,
                "WinUI 3 production cutover switch plan evidence files were saved.",
                string.Empty);
        }
        catch (Exception ex)
        {
            // The paths are rebuilt here because the try-block locals are out of scope. Failure
            // then reports the size of whatever files exist at this point.
            return Failure(
                directoryPath,
                Path.Combine(directoryPath, SummaryFileName),
                Path.Combine(directoryPath, ReviewFileName),
                "WinUI 3 production cutover switch plan evidence files could not be saved: " + ex.Message,
                "winui3-migration-switch-plan-evidence-save-failed");
        }
    }

    public WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 production cutover switch plan evidence directory is required.", "winui3-migration-switch-plan-evidence-directory-missing");
        }

        // The paths are computed outside the try block so the catch can still report them.
        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // These checks run in this order, so a missing directory is reported ahead of a
            // missing summary, and a missing summary ahead of a missing review.
            if (!Directory.Exists(directoryPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 production cutover switch plan evidence directory was not found.", "winui3-migration-switch-plan-evidence-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 production cutover switch plan evidence summary file was not found.", "winui3-migration-switch-plan-evidence-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 production cutover switch plan evidence review file was not found.", "winui3-migration-switch-plan-evidence-review-file-missing");
            }

            // A parse failure in either file is passed through with its own message and stop
            // reason.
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

            // A false result means a boolean failed to parse, or a list count was invalid, or an
            // indexed entry was missing. The null test exists for nullable flow analysis.
            if (!TryBuildPlan(summaryResult.Values, out var plan) || plan is null)
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 production cutover switch plan evidence summary is incomplete.", "winui3-migration-switch-plan-evidence-summary-invalid");
            }

            // This lookup cannot throw because ReadReview verified the required rows. The
            // comparison is ordinal, so a case difference in the evidence ID counts as a mismatch.
            var switchReview = reviewResult.Rows["production-cutover-switch-design-review"];
            if (!string.Equals(switchReview.EvidenceId, plan.EvidenceId, StringComparison.Ordinal))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 production cutover switch plan evidence ID does not match the review file.", "winui3-migration-switch-plan-evidence-id-mismatch");
            }

            // Only the Passed flags are compared against the plan. The Required and Note columns
            // of loaded rows are not checked.
            if (!ReviewStateMatches(reviewResult.Rows, plan))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 production cutover switch plan evidence state does not match the review file.", "winui3-migration-switch-plan-evidence-state-mismatch");
            }

            // The directoryCreated flag is false on load because Load never creates directories.
            return new WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult(
                true,
                false,
                directoryPath,
                summaryPath,
                reviewPath,
                GetTotalBytes(summaryPath, reviewPath),
                plan,
                plan.EvidenceId,
                "WinUI 3 production cutover switch plan evidence files were loaded.",
                string.Empty);
        }
        catch (Exception ex)
        {
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                "WinUI 3 production cutover switch plan evidence files could not be loaded: " + ex.Message,
                "winui3-migration-switch-plan-evidence-load-failed");
        }
    }

    /// <summary>
    /// The output is the header, then the fixed keys in the same order as RequiredSummaryKeys, then
    /// the indexed list entries. For example, missing keys "a" and "b" produce
    /// "MissingSwitchPlanKeyCount=2", "MissingSwitchPlanKey0=a" and "MissingSwitchPlanKey1=b". The
    /// reader builds a dictionary, so line order after the header does not matter to it.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(
        WinUiMigrationProductionCutoverSwitchPlan plan)
    {
        var lines = new List<string>
        {
            SummaryHeader,
            "EvidenceId=" + FormatValue(plan.EvidenceId),
            "CanRequestProductionCutoverSwitchDesignReview=" + FormatValue(plan.CanRequestProductionCutoverSwitchDesignReview),
            "ManifestReady=" + FormatValue(plan.ManifestReady),
            "CutoverSafetyReviewReady=" + FormatValue(plan.CutoverSafetyReviewReady),
            "ManualApprovalReviewReady=" + FormatValue(plan.ManualApprovalReviewReady),
            "CandidatePackagePathComplete=" + FormatValue(plan.CandidatePackagePathComplete),
            "CandidatePackageEvidenceIdComplete=" + FormatValue(plan.CandidatePackageEvidenceIdComplete),
            "RollbackBaselinePathComplete=" + FormatValue(plan.RollbackBaselinePathComplete),
            "RollbackRunbookPathComplete=" + FormatValue(plan.RollbackRunbookPathComplete),
            "RollbackCommandReviewed=" + FormatValue(plan.RollbackCommandReviewed),
            "OperatorConfirmationAccepted=" + FormatValue(plan.OperatorConfirmationAccepted),
            "WinUiProductionWritesRemainDisabled=" + FormatValue(plan.WinUiProductionWritesRemainDisabled),
            "WinUiRealInputRemainsDisabled=" + FormatValue(plan.WinUiRealInputRemainsDisabled),
            "WinUiProductionCutoverCommandCanExecute=" + FormatValue(plan.WinUiProductionCutoverCommandCanExecute),
            "WinUiProductionCutoverCommandMustRemainDisabled=" + FormatValue(plan.WinUiProductionCutoverCommandMustRemainDisabled),
            "RequiresFutureGuardedProductionCutoverImplementation=" + FormatValue(plan.RequiresFutureGuardedProductionCutoverImplementation),
            "ManifestEvidenceId=" + FormatValue(plan.ManifestEvidenceId),
            "CutoverSafetyEvidenceId=" + FormatValue(plan.CutoverSafetyEvidenceId),
            "ManualApprovalEvidenceId=" + FormatValue(plan.ManualApprovalEvidenceId),
            "CandidatePackageEvidenceId=" + FormatValue(plan.CandidatePackageEvidenceId),
            "Message=" + FormatValue(plan.Message),
            "StopReason=" + FormatValue(plan.StopReason),
            "MissingSwitchPlanKeyCount=" + FormatValue(plan.MissingSwitchPlanKeys.Count),
            "ChecklistLineCount=" + FormatValue(plan.ChecklistLines.Count)
        };

        AppendIndexedValues(lines, "MissingSwitchPlanKey", plan.MissingSwitchPlanKeys);
        AppendIndexedValues(lines, "ChecklistLine", plan.ChecklistLines);

        return lines;
    }

    private static IReadOnlyList<string> BuildReviewLines(
        WinUiMigrationProductionCutoverSwitchPlan plan)
    {
        // The writer emits one row for each of the fourteen required review keys, with Required
        // set to true in all of them. The command row's Passed value is derived: it is True only
        // when the command cannot execute and must remain disabled. For example, CanExecute=False
        // with MustRemainDisabled=True gives True, while CanExecute=True gives False.
        // ReviewStateMatches repeats this same expression, so both places must change together.
        return new[]
        {
            ReviewHeader,
            ReviewColumns,
            FormatReviewRow("production-cutover-switch-design-review", plan.CanRequestProductionCutoverSwitchDesignReview, true, plan.EvidenceId, plan.Message),
            FormatReviewRow("field-acceptance-manifest", plan.ManifestReady, true, plan.ManifestEvidenceId, "Field acceptance manifest is ready."),
            FormatReviewRow("cutover-safety-review", plan.CutoverSafetyReviewReady, true, plan.CutoverSafetyEvidenceId, "Cutover safety review is ready."),
            FormatReviewRow("manual-approval-review", plan.ManualApprovalReviewReady, true, plan.ManualApprovalEvidenceId, "Manual approval review is ready."),
            FormatReviewRow("candidate-package-path", plan.CandidatePackagePathComplete, true, plan.CandidatePackageEvidenceId, "Candidate package path is recorded."),
            FormatReviewRow("candidate-package-evidence-id", plan.CandidatePackageEvidenceIdComplete, true, plan.CandidatePackageEvidenceId, "Candidate package evidence ID is recorded."),
            FormatReviewRow("rollback-baseline-path", plan.RollbackBaselinePathComplete, true, plan.EvidenceId, "Rollback baseline path is recorded."),
            FormatReviewRow("rollback-runbook-path", plan.RollbackRunbookPathComplete, true, plan.EvidenceId, "Rollback runbook path is recorded."),
            FormatReviewRow("rollback-command-review", plan.RollbackCommandReviewed, true, plan.EvidenceId, "Rollback command was reviewed."),
            FormatReviewRow("operator-confirmation", plan.OperatorConfirmationAccepted, true, plan.EvidenceId, "Operator confirmation token was accepted."),
            FormatReviewRow("production-writes-disabled", plan.WinUiProductionWritesRemainDisabled, true, plan.EvidenceId, "WinUI production writes remain disabled."),
            FormatReviewRow("real-input-disabled", plan.WinUiRealInputRemainsDisabled, true, plan.EvidenceId, "WinUI real input remains disabled."),
            FormatReviewRow("production-cutover-command-disabled", !plan.WinUiProductionCutoverCommandCanExecute && plan.WinUiProductionCutoverCommandMustRemainDisabled, true, plan.EvidenceId, "WinUI production cutover command remains disabled."),
            FormatReviewRow("future-guarded-implementation-required", plan.RequiresFutureGuardedProductionCutoverImplementation, true, plan.EvidenceId, "A separate guarded production cutover implementation is still required.")
        };
    }

    /// <summary>
    /// The whole file is read into memory. An empty file or a wrong first line fails with the
    /// summary-invalid stop reason.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failed(
                "WinUI 3 production cutover switch plan evidence summary header is invalid.",
                "winui3-migration-switch-plan-evidence-summary-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);

        for (var index = 1; index < lines.Length; index++)
        {
            var line = lines[index];
            // Each line is split at its first '=' only. For example, "Message=a=b" gives key
            // "Message" and value "a=b".
            var separatorIndex = line.IndexOf('=');

            // An index of -1 means the line has no '=', and 0 means the key is empty. Both are
            // rejected, and this includes a blank line. The reported line number is 1-based.
            if (separatorIndex <= 0)
            {
                return SummaryReadResult.Failed(
                    $"WinUI 3 production cutover switch plan evidence summary line {index + 1} is malformed.",
                    "winui3-migration-switch-plan-evidence-summary-malformed-line");
            }

            // A repeated key raises no error; the later line's value replaces the earlier one.
            values[line[..separatorIndex]] = line[(separatorIndex + 1)..];
        }

        // This step only checks that the keys are present. Values are parsed later in
        // TryBuildPlan.
        foreach (var key in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(key))
            {
                return SummaryReadResult.Failed(
                    "WinUI 3 production cutover switch plan evidence summary is missing " + key + ".",
                    "winui3-migration-switch-plan-evidence-summary-invalid");
            }
        }

        return SummaryReadResult.Success(values);
    }

    /// <summary>
    /// The header and column lines must both be present and exact. Data rows start at index 2, so a
    /// file holding only those two lines then fails on the first missing required row.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        if (lines.Length < 2
            || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal)
            || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failed(
                "WinUI 3 production cutover switch plan evidence review header is invalid.",
                "winui3-migration-switch-plan-evidence-review-invalid");
        }

        var rows = new Dictionary<string, ReviewRow>(StringComparer.Ordinal);

        for (var index = 2; index < lines.Length; index++)
        {
            // Splitting on tabs only works because the writer replaces tabs inside values. A fifth
            // field that contained a tab would make the count differ from five.
            var parts = lines[index].Split('\t');
            if (parts.Length != 5)
            {
                return ReviewReadResult.Failed(
                    $"WinUI 3 production cutover switch plan evidence review line {index + 1} is malformed.",
                    "winui3-migration-switch-plan-evidence-review-malformed-line");
            }

            // bool.TryParse accepts "True" and "False" in any letter case, which matches what
            // FormatValue writes.
            if (!bool.TryParse(parts[1], out var passed)
                || !bool.TryParse(parts[2], out var required))
            {
                return ReviewReadResult.Failed(
                    $"WinUI 3 production cutover switch plan evidence review line {index + 1} has invalid boolean values.",
                    "winui3-migration-switch-plan-evidence-review-malformed-line");
            }

            // A repeated key raises no error; the later row replaces the earlier one.
            rows[parts[0]] = new ReviewRow(parts[0], passed, required, parts[3], parts[4]);
        }

        foreach (var key in RequiredReviewKeys)
        {
            if (!rows.ContainsKey(key))
            {
                return ReviewReadResult.Failed(
                    "WinUI 3 production cutover switch plan evidence review is missing " + key + ".",
                    "winui3-migration-switch-plan-evidence-review-required-row-missing");
            }
        }

        return ReviewReadResult.Success(rows);
    }

    /// <summary>
    /// String fields are copied as read. Characters that SanitizeValue replaced at save time come
    /// back as spaces, so a loaded plan can differ from the saved one in those characters.
    /// </summary>
    private static bool TryBuildPlan(
        IReadOnlyDictionary<string, string> values,
        out WinUiMigrationProductionCutoverSwitchPlan? plan)
    {
        plan = null;

        if (!TryGetBoolean(values, "CanRequestProductionCutoverSwitchDesignReview", out var canRequest)
            || !TryGetBoolean(values, "ManifestReady", out var manifestReady)
            || !TryGetBoolean(values, "CutoverSafetyReviewReady", out var cutoverSafetyReviewReady)
            || !TryGetBoolean(values, "ManualApprovalReviewReady", out var manualApprovalReviewReady)
            || !TryGetBoolean(values, "CandidatePackagePathComplete", out var candidatePackagePathComplete)
            || !TryGetBoolean(values, "CandidatePackageEvidenceIdComplete", out var candidatePackageEvidenceIdComplete)
            || !TryGetBoolean(values, "RollbackBaselinePathComplete", out var rollbackBaselinePathComplete)
            || !TryGetBoolean(values, "RollbackRunbookPathComplete", out var rollbackRunbookPathComplete)
            || !TryGetBoolean(values, "RollbackCommandReviewed", out var rollbackCommandReviewed)
            || !TryGetBoolean(values, "OperatorConfirmationAccepted", out var operatorConfirmationAccepted)
            || !TryGetBoolean(values, "WinUiProductionWritesRemainDisabled", out var writesDisabled)
            || !TryGetBoolean(values, "WinUiRealInputRemainsDisabled", out var realInputDisabled)
            || !TryGetBoolean(values, "WinUiProductionCutoverCommandCanExecute", out var commandCanExecute)
            || !TryGetBoolean(values, "WinUiProductionCutoverCommandMustRemainDisabled", out var commandMustRemainDisabled)
            || !TryGetBoolean(values, "RequiresFutureGuardedProductionCutoverImplementation", out var requiresFutureImplementation)
            || !TryGetIndexedValues(values, "MissingSwitchPlanKey", "MissingSwitchPlanKeyCount", out var missingSwitchPlanKeys)
            || !TryGetIndexedValues(values, "ChecklistLine", "ChecklistLineCount", out var checklistLines))
        {
            return false;
        }

        // The constructor arguments are positional, so their order must match its parameters.
        // EvidenceId is passed after Message and before StopReason.
        plan = new WinUiMigrationProductionCutoverSwitchPlan(
            canRequest,
            manifestReady,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            candidatePackagePathComplete,
            candidatePackageEvidenceIdComplete,
            rollbackBaselinePathComplete,
            rollbackRunbookPathComplete,
            rollbackCommandReviewed,
            operatorConfirmationAccepted,
            writesDisabled,
            realInputDisabled,
            commandCanExecute,
            commandMustRemainDisabled,
            requiresFutureImplementation,
            values["ManifestEvidenceId"],
            values["CutoverSafetyEvidenceId"],
            values["ManualApprovalEvidenceId"],
            values["CandidatePackageEvidenceId"],
            missingSwitchPlanKeys,
            checklistLines,
            values["Message"],
            values["EvidenceId"],
            values["StopReason"]);

        return true;
    }

    /// <summary>
    /// Each row's Passed value must equal the plan flag it was written from. The command row uses
    /// the same derived expression as BuildReviewLines.
    /// </summary>
    private static bool ReviewStateMatches(
        IReadOnlyDictionary<string, ReviewRow> rows,
        WinUiMigrationProductionCutoverSwitchPlan plan)
    {
        return rows["production-cutover-switch-design-review"].Passed == plan.CanRequestProductionCutoverSwitchDesignReview
            && rows["field-acceptance-manifest"].Passed == plan.ManifestReady
            && rows["cutover-safety-review"].Passed == plan.CutoverSafetyReviewReady
            && rows["manual-approval-review"].Passed == plan.ManualApprovalReviewReady
            && rows["candidate-package-path"].Passed == plan.CandidatePackagePathComplete
            && rows["candidate-package-evidence-id"].Passed == plan.CandidatePackageEvidenceIdComplete
            && rows["rollback-baseline-path"].Passed == plan.RollbackBaselinePathComplete
            && rows["rollback-runbook-path"].Passed == plan.RollbackRunbookPathComplete
            && rows["rollback-command-review"].Passed == plan.RollbackCommandReviewed
            && rows["operator-confirmation"].Passed == plan.OperatorConfirmationAccepted
            && rows["production-writes-disabled"].Passed == plan.WinUiProductionWritesRemainDisabled
            && rows["real-input-disabled"].Passed == plan.WinUiRealInputRemainsDisabled
            && rows["production-cutover-command-disabled"].Passed == (!plan.WinUiProductionCutoverCommandCanExecute && plan.WinUiProductionCutoverCommandMustRemainDisabled)
            && rows["future-guarded-implementation-required"].Passed == plan.RequiresFutureGuardedProductionCutoverImplementation;
    }

    /// <summary>
    /// The indexer throws if the key is absent. That cannot happen here because every key passed in
    /// is in RequiredSummaryKeys; a throw would otherwise end in Load's catch.
    /// </summary>
    private static bool TryGetBoolean(
        IReadOnlyDictionary<string, string> values,
        string key,
        out bool value)
    {
        return bool.TryParse(values[key], out value);
    }

    /// <summary>
    /// With NumberStyles.None, the count must be plain digits, with no sign and no surrounding
    /// spaces. Values such as "-1", " 2" or a number beyond int range fail to parse. A count of 2
    /// requires entries at suffix 0 and 1, and an entry at suffix 2 is ignored.
    /// </summary>
    private static bool TryGetIndexedValues(
        IReadOnlyDictionary<string, string> values,
        string valuePrefix,
        string countKey,
        out IReadOnlyList<string> indexedValues)
    {
        indexedValues = Array.Empty<string>();

        if (!int.TryParse(
                values[countKey],
                NumberStyles.None,
                CultureInfo.InvariantCulture,
                out var count)
            || count < 0)
        {
            return false;
        }

        var result = new List<string>(count);
        for (var index = 0; index < count; index++)
        {
            var key = valuePrefix + index;
            if (!values.TryGetValue(key, out var value))
            {
                return false;
            }

            result.Add(value);
        }

        indexedValues = result;
        return true;
    }

    private static void AppendIndexedValues(
        List<string> lines,
        string valuePrefix,
        IReadOnlyList<string> values)
    {
        // The indexes are zero-based, to match the keys that TryGetIndexedValues expects.
        for (var index = 0; index < values.Count; index++)
        {
            lines.Add(valuePrefix + index + "=" + FormatValue(values[index]));
        }
    }

    private static string FormatValue(bool value)
    {
        // The invariant culture gives "True" or "False", which both readers parse back.
        return value.ToString(CultureInfo.InvariantCulture);
    }

    private static string FormatValue(int value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    private static string FormatValue(string? value)
    {
        // A null value is written as an empty string, so it loads back as empty rather than null.
        return SanitizeValue(value ?? string.Empty);
    }

    private static string FormatReviewRow(
        string key,
        bool passed,
        bool required,
        string evidenceId,
        string note)
    {
        // The key is not sanitized because every caller passes a constant key with no tab or line
        // break.
        return string.Join(
            "\t",
            key,
            FormatValue(passed),
            FormatValue(required),
            SanitizeValue(evidenceId),
            SanitizeValue(note));
    }

    private static string SanitizeValue(string value)
    {
        // Carriage returns, line feeds and tabs each become one space, which keeps a value on one
        // line and inside its column. For example, "a\r\nb" becomes "a  b", with two spaces. The
        // change is not reversed on load.
        return value.Replace("\r", " ")
                    .Replace("\n", " ")
                    .Replace("\t", " ");
    }

    private static long GetTotalBytes(params string[] paths)
    {
        // Files that do not exist add nothing, so a failure before writing reports 0 bytes.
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

    private static WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
    {
        // A failure always has a null plan and an empty evidence ID. Its directoryCreated flag is
        // false even when Save created the directory before failing.
        return new WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult(
            false,
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            GetTotalBytes(summaryPath, reviewPath),
            null,
            string.Empty,
            message,
            stopReason);
    }

    /// <summary>
    /// The constructor is private, so instances come only from Success or Failed. A failed result
    /// carries an empty dictionary rather than null.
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
            return new SummaryReadResult(
                false,
                new Dictionary<string, string>(StringComparer.Ordinal),
                message,
                stopReason);
        }
    }

    /// <summary>
    /// This has the same shape as SummaryReadResult, keyed by row key. A failed result carries an
    /// empty row map.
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
    /// This holds one parsed review row. Load reads only Passed and EvidenceId, although all five
    /// columns are kept.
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
