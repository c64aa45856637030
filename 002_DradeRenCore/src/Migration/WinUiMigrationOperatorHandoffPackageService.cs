/*
 * Combines four saved migration evidence bundles (field evidence plan, field acceptance package,
 * field evidence import audit and cutover master gate) into one package directory, and checks such
 * a package later. Save loads each source bundle through its service and derives one PackageState
 * from their readiness and safety flags. It then copies each bundle's summary and review file into
 * a fixed subfolder and writes a key=value summary and a tab-separated review of the combined
 * state. Load parses those two files, checks that each listed included file exists inside the
 * package, reloads the copied bundles and rebuilds the state to compare with what was written. A
 * truncated SHA-256 evidence ID over the state and the included-file list ties the written files
 * to the recomputed state, and exceptions raised during the work come back as failure results with
 * a stop reason.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

/// <summary>
/// Holds only the four injected bundle services and no per-call state, so Save and Load calls share
/// nothing except the files on disk.
/// </summary>
public sealed class WinUiMigrationOperatorHandoffPackageService : IWinUiMigrationOperatorHandoffPackageService
{
    /// <summary>
    /// Both package files sit directly in the package directory. Save writes them and Load looks
    /// for them under these exact names, so renaming either one makes older packages fail to load
    /// with a summary-file-missing or review-file-missing stop reason.
    /// </summary>
    public const string SummaryFileName = "winui3_operator_handoff_package_summary.txt";
    public const string ReviewFileName = "winui3_operator_handoff_package_review.tsv";

    /// <summary>
    /// ReadSummary and ReadReview compare the first line to these headers ordinally. A header that
    /// differs in case or whitespace fails the load before any key is parsed.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_OPERATOR_HANDOFF_PACKAGE_SUMMARY_V1";
    private const string ReviewHeader = "#AGT_WINUI3_OPERATOR_HANDOFF_PACKAGE_REVIEW_V1";
    /// <summary>
    /// Must be the review file's second line exactly. ReadReview also requires every data row to
    /// have exactly seven tab-separated fields, so adding a column means changing this string,
    /// BuildReviewLine and the field count in ReadReview together.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tSourceDirectory\tTargetDirectory\tNote";
    /// <summary>
    /// Every evidence ID from BuildEvidenceId starts with this prefix, and Load rejects a summary
    /// whose EvidenceId lacks it before comparing the full value.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-operator-handoff-package-";

    /// <summary>
    /// Each name is used in two ways: as the subfolder that holds that bundle's copied files, and
    /// as the review row key for that bundle's readiness row. Changing one therefore moves both the
    /// copy location and the expected review key.
    /// </summary>
    private const string FieldEvidencePlanFolder = "field-evidence-plan";
    private const string FieldAcceptancePackageFolder = "field-acceptance-package";
    private const string FieldEvidenceImportAuditFolder = "field-evidence-import-audit";
    private const string CutoverMasterGateFolder = "cutover-master-gate";

    /// <summary>
    /// ReadSummary fails with summary-required-key-missing if any of these keys is absent. The
    /// numbered IncludedFileN keys are not listed here because ReadSummary checks them separately
    /// against IncludedFileCount.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    [
        "EvidenceId",
        "HandoffReady",
        "FieldEvidencePlanBundleReady",
        "FieldAcceptancePackageReady",
        "FieldEvidenceImportAuditReady",
        "CutoverMasterGateEvidenceReady",
        "ProductionWritesDisabled",
        "RealInputDisabled",
        "ProductionCutoverCommandDisabled",
        "FutureGuardedProductionCutoverImplementationRequired",
        "FieldEvidencePlanEvidenceId",
        "FieldAcceptancePackageEvidenceId",
        "FieldEvidenceImportAuditEvidenceId",
        "CutoverMasterGateEvidenceId",
        "IncludedFileCount",
        "Message",
        "StopReason"
    ];

    /// <summary>
    /// ReadReview fails if any of these row keys is absent. Rows with other keys are parsed and
    /// kept but never compared.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    [
        "operator-handoff-package",
        "field-evidence-plan",
        "field-acceptance-package",
        "field-evidence-import-audit",
        "cutover-master-gate",
        "production-writes-disabled",
        "real-input-disabled",
        "production-cutover-command-disabled",
        "future-guarded-implementation-required"
    ];

    /// <summary>
    /// Each service loads one bundle kind from a directory. Save points them at the caller's source
    /// directories, and Load points them at the copies inside the package subfolders.
    /// </summary>
    private readonly IWinUiMigrationFieldEvidenceCollectionPlanFileService fieldEvidenceCollectionPlanFileService;
    private readonly IWinUiMigrationFieldAcceptancePackageService fieldAcceptancePackageService;
    private readonly IWinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService
        fieldEvidenceCollectionPlanImportAuditFileService;
    private readonly IWinUiMigrationCutoverMasterGateEvidenceFileService cutoverMasterGateEvidenceFileService;

    /// <summary>
    /// Each null argument is replaced by a new default implementation, so a caller can supply only
    /// the services it wants to replace.
    /// </summary>
    public WinUiMigrationOperatorHandoffPackageService(
        IWinUiMigrationFieldEvidenceCollectionPlanFileService? fieldEvidenceCollectionPlanFileService = null,
        IWinUiMigrationFieldAcceptancePackageService? fieldAcceptancePackageService = null,
        IWinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService?
            fieldEvidenceCollectionPlanImportAuditFileService = null,
        IWinUiMigrationCutoverMasterGateEvidenceFileService? cutoverMasterGateEvidenceFileService = null)
    {
        this.fieldEvidenceCollectionPlanFileService = fieldEvidenceCollectionPlanFileService
            ?? new WinUiMigrationFieldEvidenceCollectionPlanFileService();
        this.fieldAcceptancePackageService = fieldAcceptancePackageService
            ?? new WinUiMigrationFieldAcceptancePackageService();
        this.fieldEvidenceCollectionPlanImportAuditFileService = fieldEvidenceCollectionPlanImportAuditFileService
            ?? new WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService();
        this.cutoverMasterGateEvidenceFileService = cutoverMasterGateEvidenceFileService
            ?? new WinUiMigrationCutoverMasterGateEvidenceFileService();
    }

    /// <summary>
    /// Null, empty or whitespace input falls back to the user's local application data folder. For
    /// example, "D:\data" gives "D:\data\DradeRen\WinUiMigrationOperatorHandoffPackage". The
    /// directory is only named here, not created.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        string root = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath!;

        return Path.Combine(root, "DradeRen", "WinUiMigrationOperatorHandoffPackage");
    }

    /// <summary>
    /// Runs in a fixed order: load all four sources, derive the state, check for existing output,
    /// create folders, copy bundle files, then write the summary and the review. A package whose
    /// gates are blocked is still written and returned with IsSuccess true; HandoffReady and
    /// StopReason show the blocked gate.
    /// </summary>
    public WinUiMigrationOperatorHandoffPackageResult Save(
        string fieldEvidencePlanDirectoryPath,
        string fieldAcceptancePackageDirectoryPath,
        string fieldEvidencePlanImportAuditDirectoryPath,
        string cutoverMasterGateEvidenceDirectoryPath,
        string directoryPath,
        bool overwrite = false)
    {
        // Checked before any path is combined, so this failure reports empty paths.
        if (string.IsNullOrWhiteSpace(directoryPath))
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 operator handoff package directory is required.", "winui3-operator-handoff-package-directory-missing");

        // Computed outside the try block so the catch handler can still report where the files
        // would have gone.
        string summaryPath = Path.Combine(directoryPath, SummaryFileName);
        string reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // Sources are loaded one at a time, and the first failure returns at once, so later
            // source directories are not read. The stop reason names which bundle could not be
            // loaded.
            WinUiMigrationFieldEvidenceCollectionPlanFileResult fieldPlan = fieldEvidenceCollectionPlanFileService.Load(fieldEvidencePlanDirectoryPath);
            if (!fieldPlan.IsSuccess)
                return SourceFailure(directoryPath, summaryPath, reviewPath, "winui3-operator-handoff-package-field-evidence-plan-missing");

            WinUiMigrationFieldAcceptancePackageResult fieldPackage = fieldAcceptancePackageService.Load(fieldAcceptancePackageDirectoryPath);
            if (!fieldPackage.IsSuccess)
                return SourceFailure(directoryPath, summaryPath, reviewPath, "winui3-operator-handoff-package-field-acceptance-package-missing");

            WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult importAudit = fieldEvidenceCollectionPlanImportAuditFileService.Load(fieldEvidencePlanImportAuditDirectoryPath);
            if (!importAudit.IsSuccess)
                return SourceFailure(directoryPath, summaryPath, reviewPath, "winui3-operator-handoff-package-field-evidence-import-audit-missing");

            WinUiMigrationCutoverMasterGateEvidenceFileResult masterGate = cutoverMasterGateEvidenceFileService.Load(cutoverMasterGateEvidenceDirectoryPath);
            if (!masterGate.IsSuccess)
                return SourceFailure(directoryPath, summaryPath, reviewPath, "winui3-operator-handoff-package-cutover-master-gate-missing");

            // A fixed list of eight relative paths. It goes into the evidence hash and the
            // summary, and Load later uses it to locate and size the copied files.
            IReadOnlyList<string> includedFiles = BuildIncludedFiles();
            // Built from the source loads, before anything is written. The summary and review
            // therefore describe the sources as they were read in this call.
            PackageState state = BuildState(fieldPlan, fieldPackage, importAudit, masterGate, includedFiles);

            string fieldPlanTarget = Path.Combine(directoryPath, FieldEvidencePlanFolder);
            string fieldPackageTarget = Path.Combine(directoryPath, FieldAcceptancePackageFolder);
            string importAuditTarget = Path.Combine(directoryPath, FieldEvidenceImportAuditFolder);
            string masterGateTarget = Path.Combine(directoryPath, CutoverMasterGateFolder);

            // Without overwrite, any one of the ten target files already existing stops the save
            // before any directory is created or file touched. This pre-check also keeps File.Copy
            // from throwing on an existing target later.
            if (!overwrite && HasExistingPackageFiles(summaryPath, reviewPath, fieldPlanTarget, fieldPackageTarget, importAuditTarget, masterGateTarget))
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package files already exist.", "winui3-operator-handoff-package-file-exists", includedFiles);

            // Captured before CreateDirectory, because afterwards the directory always exists and
            // the result could no longer tell whether this call created it.
            bool createdDirectory = !Directory.Exists(directoryPath);
            // CreateDirectory does nothing when the directory already exists, so these calls also
            // work on a rerun with overwrite.
            Directory.CreateDirectory(directoryPath);
            Directory.CreateDirectory(fieldPlanTarget);
            Directory.CreateDirectory(fieldPackageTarget);
            Directory.CreateDirectory(importAuditTarget);
            Directory.CreateDirectory(masterGateTarget);

            // The copies take the source's SummaryPath and ReviewPath but are stored under fixed
            // target names. These names must stay in step with BuildIncludedFiles and
            // HasExistingPackageFiles, or Load will look for files that were never written.
            CopyBundleFiles(fieldPlan.SummaryPath, fieldPlan.ReviewPath, fieldPlanTarget, "winui3_field_evidence_collection_plan_summary.txt", "winui3_field_evidence_collection_plan_review.tsv", overwrite);
            CopyBundleFiles(fieldPackage.SummaryPath, fieldPackage.ReviewPath, fieldPackageTarget, "winui3_field_acceptance_package_summary.txt", "winui3_field_acceptance_package_review.tsv", overwrite);
            CopyBundleFiles(importAudit.SummaryPath, importAudit.ReviewPath, importAuditTarget, "winui3_field_evidence_collection_plan_import_summary.txt", "winui3_field_evidence_collection_plan_import_review.tsv", overwrite);
            CopyBundleFiles(masterGate.SummaryPath, masterGate.ReviewPath, masterGateTarget, "winui3_cutover_master_gate_summary.txt", "winui3_cutover_master_gate_review.tsv", overwrite);

            // The summary and review are written after all copies succeed, so an exception while
            // copying leaves no new summary for Load to find.
            File.WriteAllLines(summaryPath, BuildSummaryLines(state), Encoding.UTF8);
            // The source directories are written into the review as given by the caller, beside
            // the package subfolders they were copied to.
            File.WriteAllLines(reviewPath, BuildReviewLines(state, fieldEvidencePlanDirectoryPath, fieldAcceptancePackageDirectoryPath, fieldEvidencePlanImportAuditDirectoryPath, cutoverMasterGateEvidenceDirectoryPath, fieldPlanTarget, fieldPackageTarget, importAuditTarget, masterGateTarget), Encoding.UTF8);

            // The reported byte count is the total current size of the summary, the review and
            // each included copy found on disk, not just the bytes this call produced.
            return ToResult(state, true, createdDirectory, directoryPath, summaryPath, reviewPath, GetTotalBytes(directoryPath, summaryPath, reviewPath, includedFiles));
        }
        catch (Exception ex)
        {
            // Any I/O or service exception becomes a failure result, with the exception message
            // appended to the fixed text.
            return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package could not be saved: " + ex.Message, "winui3-operator-handoff-package-save-failed");
        }
    }

    /// <summary>
    /// Checks run from cheapest to deepest: directory and file existence, summary parse, review
    /// parse, included-file presence, reload of the copied bundles, then evidence ID and state
    /// comparison. The first failing check decides the stop reason.
    /// </summary>
    public WinUiMigrationOperatorHandoffPackageResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 operator handoff package directory is required.", "winui3-operator-handoff-package-directory-missing");

        string summaryPath = Path.Combine(directoryPath, SummaryFileName);
        string reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // Missing directory, summary and review each get their own stop reason, so a caller
            // can tell which part of the package is absent.
            if (!Directory.Exists(directoryPath))
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package directory was not found.", "winui3-operator-handoff-package-directory-not-found");

            if (!File.Exists(summaryPath))
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package summary file was not found.", "winui3-operator-handoff-package-summary-file-missing");

            if (!File.Exists(reviewPath))
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package review file was not found.", "winui3-operator-handoff-package-review-file-missing");

            SummaryReadResult summary = ReadSummary(summaryPath);
            if (!summary.IsSuccess)
                return Failure(directoryPath, summaryPath, reviewPath, summary.Message, summary.StopReason);

            ReviewReadResult review = ReadReview(reviewPath);
            if (!review.IsSuccess)
                return Failure(directoryPath, summaryPath, reviewPath, review.Message, review.StopReason);

            // Each listed path must resolve inside the package directory and exist. A path that
            // escapes the root fails as invalid before any existence check.
            foreach (string includedFile in summary.IncludedFiles)
            {
                if (!TryResolveIncludedFile(directoryPath, includedFile, out string fullPath))
                    return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package included file path is invalid.", "winui3-operator-handoff-package-included-file-invalid", summary.IncludedFiles);

                if (!File.Exists(fullPath))
                    return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package included file is missing.", "winui3-operator-handoff-package-included-file-missing", summary.IncludedFiles);
            }

            // The copies are loaded from the package's own subfolders, not from the original
            // source directories, so Load works even after the sources are moved or deleted.
            WinUiMigrationFieldEvidenceCollectionPlanFileResult fieldPlan = fieldEvidenceCollectionPlanFileService.Load(Path.Combine(directoryPath, FieldEvidencePlanFolder));
            WinUiMigrationFieldAcceptancePackageResult fieldPackage = fieldAcceptancePackageService.Load(Path.Combine(directoryPath, FieldAcceptancePackageFolder));
            WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult importAudit = fieldEvidenceCollectionPlanImportAuditFileService.Load(Path.Combine(directoryPath, FieldEvidenceImportAuditFolder));
            WinUiMigrationCutoverMasterGateEvidenceFileResult masterGate = cutoverMasterGateEvidenceFileService.Load(Path.Combine(directoryPath, CutoverMasterGateFolder));

            // A single combined check: unlike Save, this does not say which of the four copies
            // failed.
            if (!fieldPlan.IsSuccess || !fieldPackage.IsSuccess || !importAudit.IsSuccess || !masterGate.IsSuccess)
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package source copies are missing or invalid.", "winui3-operator-handoff-package-source-copy-invalid", summary.IncludedFiles);

            // The state is rebuilt with the summary's own included-file list. That list goes into
            // the recomputed evidence ID, so an edited list changes the ID and fails the next
            // check.
            PackageState state = BuildState(fieldPlan, fieldPackage, importAudit, masterGate, summary.IncludedFiles);

            // The indexer cannot throw here because ReadSummary already required EvidenceId. The
            // stored ID must carry the prefix and equal the ID recomputed from the copies; any
            // change in a copied bundle's flags or evidence IDs changes the hash.
            if (!summary.Values["EvidenceId"].StartsWith(EvidenceIdPrefix, StringComparison.Ordinal)
                || !string.Equals(summary.Values["EvidenceId"], state.EvidenceId, StringComparison.Ordinal))
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package evidence ID is invalid.", "winui3-operator-handoff-package-evidence-id-mismatch", summary.IncludedFiles);

            // Even when the evidence ID matches, each readiness flag, source evidence ID, message
            // and stop reason written in the summary must equal the rebuilt value.
            if (!SummaryStateMatches(summary, state))
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package summary state does not match source copies.", "winui3-operator-handoff-package-state-mismatch", summary.IncludedFiles);

            // ReadReview has already guaranteed this row exists, so the indexer is safe.
            ReviewRow handoffRow = review.Rows["operator-handoff-package"];
            if (!string.Equals(handoffRow.EvidenceId, state.EvidenceId, StringComparison.Ordinal))
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package review evidence ID is invalid.", "winui3-operator-handoff-package-evidence-id-mismatch", summary.IncludedFiles);

            // Only key, Passed, Required and EvidenceId are compared. The source, target and note
            // columns are not checked on load.
            if (!ReviewStateMatches(review.Rows, state))
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package review state does not match source copies.", "winui3-operator-handoff-package-state-mismatch", summary.IncludedFiles);

            // Load never creates anything, so createdDirectory is always false here.
            return ToResult(state, true, false, directoryPath, summaryPath, reviewPath, GetTotalBytes(directoryPath, summaryPath, reviewPath, summary.IncludedFiles));
        }
        catch (Exception ex)
        {
            return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff package could not be loaded: " + ex.Message, "winui3-operator-handoff-package-load-failed");
        }
    }

    /// <summary>
    /// Shares one message across the four source-load failures in Save; only the stop reason says
    /// which bundle failed.
    /// </summary>
    private static WinUiMigrationOperatorHandoffPackageResult SourceFailure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string stopReason)
    {
        return Failure(
            directoryPath,
            summaryPath,
            reviewPath,
            "WinUI 3 operator handoff package source bundle is missing or invalid.",
            stopReason);
    }

    /// <summary>
    /// Every flag is false, each evidence ID is empty and bytesWritten is 0, so a caller reading a
    /// failed result never sees a stale ready or disabled flag. Included files are passed only
    /// where the list is already known.
    /// </summary>
    private static WinUiMigrationOperatorHandoffPackageResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason,
        IReadOnlyList<string>? includedFiles = null)
    {
        return new WinUiMigrationOperatorHandoffPackageResult(
            isSuccess: false,
            createdDirectory: false,
            directoryPath: directoryPath,
            summaryPath: summaryPath,
            reviewPath: reviewPath,
            bytesWritten: 0,
            handoffReady: false,
            fieldEvidencePlanBundleReady: false,
            fieldAcceptancePackageReady: false,
            fieldEvidenceImportAuditReady: false,
            cutoverMasterGateEvidenceReady: false,
            productionWritesDisabled: false,
            realInputDisabled: false,
            productionCutoverCommandDisabled: false,
            futureGuardedProductionCutoverImplementationRequired: false,
            fieldEvidencePlanEvidenceId: string.Empty,
            fieldAcceptancePackageEvidenceId: string.Empty,
            fieldEvidenceImportAuditEvidenceId: string.Empty,
            cutoverMasterGateEvidenceId: string.Empty,
            evidenceId: string.Empty,
            message: message,
            stopReason: stopReason,
            includedFiles: includedFiles);
    }

    /// <summary>
    /// Derives every flag, the message, the stop reason and the evidence ID from the four loaded
    /// bundles. Save and Load both use it, which is what lets Load compare its rebuilt state with
    /// the written files.
    /// </summary>
    private static PackageState BuildState(
        WinUiMigrationFieldEvidenceCollectionPlanFileResult fieldPlan,
        WinUiMigrationFieldAcceptancePackageResult fieldPackage,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult importAudit,
        WinUiMigrationCutoverMasterGateEvidenceFileResult masterGate,
        IReadOnlyList<string> includedFiles)
    {
        // A bundle counts as ready only when its load succeeded and its own readiness flag is set.
        // The import audit needs both ImportSucceeded and CanEnterFieldAcceptance.
        bool fieldPlanReady = fieldPlan.IsSuccess && fieldPlan.CanCollectFieldEvidence;
        bool fieldPackageReady = fieldPackage.IsSuccess && fieldPackage.PackageReady;
        bool importAuditReady = importAudit.IsSuccess && importAudit.ImportSucceeded && importAudit.CanEnterFieldAcceptance;
        bool masterGateReady = masterGate.IsSuccess && masterGate.CanRequestGuardedProductionCutoverImplementationReview;
        // The safety flags require the field acceptance package and the master gate to agree. If
        // either one reports production writes or real input enabled, the combined flag is false.
        bool productionWritesDisabled = fieldPackage.ProductionWritesDisabled && masterGate.ProductionWritesDisabled;
        bool realInputDisabled = fieldPackage.RealInputDisabled && masterGate.RealInputDisabled;
        // True only when both bundles say the cutover command cannot execute and both say it must
        // remain disabled. For example, a master gate that reports the command executable makes
        // this false even if the field package is fully locked.
        bool productionCutoverCommandDisabled =
            !fieldPackage.ProductionCutoverCommandCanExecute
            && fieldPackage.ProductionCutoverCommandMustRemainDisabled
            && !masterGate.WinUiProductionCutoverCommandCanExecute
            && masterGate.WinUiProductionCutoverCommandMustRemainDisabled;
        // Requires both bundles to report that a future guarded cutover implementation is still
        // required.
        bool futureImplementationRequired = fieldPackage.FutureGuardedProductionCutoverImplementationRequired
            && masterGate.FutureGuardedProductionCutoverImplementationRequired;

        // Only one reason is kept: the first failing gate in ResolveStopReason's fixed order.
        string stopReason = ResolveStopReason(
            fieldPlanReady,
            fieldPackageReady,
            importAuditReady,
            masterGateReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            futureImplementationRequired);

        // Handoff readiness is derived only from the stop reason, so adding a new gate only needs
        // a new branch in ResolveStopReason to block readiness.
        bool handoffReady = string.IsNullOrWhiteSpace(stopReason);

        // Only these two messages are produced. Load compares the stored Message to the rebuilt
        // one, so changing either text makes existing packages fail with state-mismatch.
        string message = handoffReady
            ? "Operator handoff package is ready for review."
            : "Operator handoff package is saved for review, but at least one gate is blocked.";

        // The hash input includes all flags, the four source evidence IDs, the stop reason and the
        // included files, but not the message.
        string evidenceId = BuildEvidenceId(
            handoffReady,
            fieldPlanReady,
            fieldPackageReady,
            importAuditReady,
            masterGateReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            futureImplementationRequired,
            fieldPlan.EvidenceId,
            fieldPackage.EvidenceId,
            importAudit.EvidenceId,
            masterGate.EvidenceId,
            stopReason,
            includedFiles);

        return new PackageState(
            handoffReady,
            fieldPlanReady,
            fieldPackageReady,
            importAuditReady,
            masterGateReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            futureImplementationRequired,
            fieldPlan.EvidenceId,
            fieldPackage.EvidenceId,
            importAudit.EvidenceId,
            masterGate.EvidenceId,
            evidenceId,
            message,
            stopReason,
            includedFiles);
    }

    /// <summary>
    /// Gates are checked in a fixed order and the first false one wins. For example, with the plan
    /// ready, the package not ready and production writes enabled, the result is
    /// field-acceptance-package-blocked. All eight true gives an empty string, which BuildState
    /// treats as handoff ready.
    /// </summary>
    private static string ResolveStopReason(
        bool fieldPlanReady,
        bool fieldPackageReady,
        bool importAuditReady,
        bool masterGateReady,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool futureGuardedProductionCutoverImplementationRequired)
    {
        if (!fieldPlanReady)
            return "winui3-operator-handoff-package-field-evidence-plan-blocked";

        if (!fieldPackageReady)
            return "winui3-operator-handoff-package-field-acceptance-package-blocked";

        if (!importAuditReady)
            return "winui3-operator-handoff-package-field-evidence-import-audit-blocked";

        if (!masterGateReady)
            return "winui3-operator-handoff-package-cutover-master-gate-blocked";

        if (!productionWritesDisabled)
            return "winui3-operator-handoff-package-production-writes-enabled";

        if (!realInputDisabled)
            return "winui3-operator-handoff-package-real-input-enabled";

        if (!productionCutoverCommandDisabled)
            return "winui3-operator-handoff-package-production-cutover-command-enabled";

        if (!futureGuardedProductionCutoverImplementationRequired)
            return "winui3-operator-handoff-package-future-implementation-not-required";

        return string.Empty;
    }

    /// <summary>
    /// The order matters: it is the order of the IncludedFileN keys, the order hashed into the
    /// evidence ID, and the order IncludedFilesMatch compares.
    /// </summary>
    private static IReadOnlyList<string> BuildIncludedFiles()
    {
        return
        [
            JoinPackagePath(FieldEvidencePlanFolder, "winui3_field_evidence_collection_plan_summary.txt"),
            JoinPackagePath(FieldEvidencePlanFolder, "winui3_field_evidence_collection_plan_review.tsv"),
            JoinPackagePath(FieldAcceptancePackageFolder, "winui3_field_acceptance_package_summary.txt"),
            JoinPackagePath(FieldAcceptancePackageFolder, "winui3_field_acceptance_package_review.tsv"),
            JoinPackagePath(FieldEvidenceImportAuditFolder, "winui3_field_evidence_collection_plan_import_summary.txt"),
            JoinPackagePath(FieldEvidenceImportAuditFolder, "winui3_field_evidence_collection_plan_import_review.tsv"),
            JoinPackagePath(CutoverMasterGateFolder, "winui3_cutover_master_gate_summary.txt"),
            JoinPackagePath(CutoverMasterGateFolder, "winui3_cutover_master_gate_review.tsv")
        ];
    }

    /// <summary>
    /// Always joins with a forward slash, so the summary text and the evidence hash are the same on
    /// every OS. TryResolveIncludedFile turns the slash into the local separator when resolving.
    /// </summary>
    private static string JoinPackagePath(string folder, string fileName)
    {
        return folder + "/" + fileName;
    }

    /// <summary>
    /// Returns true if any single one of the ten files exists. Empty subfolders alone do not count,
    /// so a directory left with only folders can be reused without overwrite.
    /// </summary>
    private static bool HasExistingPackageFiles(
        string summaryPath,
        string reviewPath,
        string fieldPlanTargetDirectory,
        string fieldPackageTargetDirectory,
        string importAuditTargetDirectory,
        string masterGateTargetDirectory)
    {
        return File.Exists(summaryPath)
            || File.Exists(reviewPath)
            || File.Exists(Path.Combine(fieldPlanTargetDirectory, "winui3_field_evidence_collection_plan_summary.txt"))
            || File.Exists(Path.Combine(fieldPlanTargetDirectory, "winui3_field_evidence_collection_plan_review.tsv"))
            || File.Exists(Path.Combine(fieldPackageTargetDirectory, "winui3_field_acceptance_package_summary.txt"))
            || File.Exists(Path.Combine(fieldPackageTargetDirectory, "winui3_field_acceptance_package_review.tsv"))
            || File.Exists(Path.Combine(importAuditTargetDirectory, "winui3_field_evidence_collection_plan_import_summary.txt"))
            || File.Exists(Path.Combine(importAuditTargetDirectory, "winui3_field_evidence_collection_plan_import_review.tsv"))
            || File.Exists(Path.Combine(masterGateTargetDirectory, "winui3_cutover_master_gate_summary.txt"))
            || File.Exists(Path.Combine(masterGateTargetDirectory, "winui3_cutover_master_gate_review.tsv"));
    }

    /// <summary>
    /// File.Copy throws if a target exists and overwrite is false. Save's earlier existence check
    /// prevents that except when files appear in between, and that exception then comes back as
    /// save-failed.
    /// </summary>
    private static void CopyBundleFiles(
        string sourceSummaryPath,
        string sourceReviewPath,
        string targetDirectory,
        string targetSummaryFileName,
        string targetReviewFileName,
        bool overwrite)
    {
        File.Copy(sourceSummaryPath, Path.Combine(targetDirectory, targetSummaryFileName), overwrite);
        File.Copy(sourceReviewPath, Path.Combine(targetDirectory, targetReviewFileName), overwrite);
    }

    /// <summary>
    /// Writes the header, one key=value line per field, the count, IncludedFile0 to IncludedFile7,
    /// then the message and stop reason. Strings go through EscapeField so a value can never break
    /// across lines; each boolean is lowercase true or false.
    /// </summary>
    private static IEnumerable<string> BuildSummaryLines(PackageState state)
    {
        yield return SummaryHeader;
        yield return "EvidenceId=" + EscapeField(state.EvidenceId);
        yield return "HandoffReady=" + FormatBoolean(state.HandoffReady);
        yield return "FieldEvidencePlanBundleReady=" + FormatBoolean(state.FieldEvidencePlanBundleReady);
        yield return "FieldAcceptancePackageReady=" + FormatBoolean(state.FieldAcceptancePackageReady);
        yield return "FieldEvidenceImportAuditReady=" + FormatBoolean(state.FieldEvidenceImportAuditReady);
        yield return "CutoverMasterGateEvidenceReady=" + FormatBoolean(state.CutoverMasterGateEvidenceReady);
        yield return "ProductionWritesDisabled=" + FormatBoolean(state.ProductionWritesDisabled);
        yield return "RealInputDisabled=" + FormatBoolean(state.RealInputDisabled);
        yield return "ProductionCutoverCommandDisabled=" + FormatBoolean(state.ProductionCutoverCommandDisabled);
        yield return "FutureGuardedProductionCutoverImplementationRequired=" + FormatBoolean(state.FutureGuardedProductionCutoverImplementationRequired);
        yield return "FieldEvidencePlanEvidenceId=" + EscapeField(state.FieldEvidencePlanEvidenceId);
        yield return "FieldAcceptancePackageEvidenceId=" + EscapeField(state.FieldAcceptancePackageEvidenceId);
        yield return "FieldEvidenceImportAuditEvidenceId=" + EscapeField(state.FieldEvidenceImportAuditEvidenceId);
        yield return "CutoverMasterGateEvidenceId=" + EscapeField(state.CutoverMasterGateEvidenceId);
        // Must come before the IncludedFileN lines are read back, because ReadSummary uses this
        // count to decide how many numbered keys to require.
        yield return "IncludedFileCount=" + state.IncludedFiles.Count.ToString(CultureInfo.InvariantCulture);

        for (int i = 0; i < state.IncludedFiles.Count; i++)
            yield return "IncludedFile" + i.ToString(CultureInfo.InvariantCulture) + "=" + EscapeField(state.IncludedFiles[i]);

        yield return "Message=" + EscapeField(state.Message);
        yield return "StopReason=" + EscapeField(state.StopReason);
    }

    /// <summary>
    /// Writes the header, the column line and nine rows in the same keys as RequiredReviewKeys. The
    /// handoff row has empty source and target columns.
    /// </summary>
    private static IEnumerable<string> BuildReviewLines(
        PackageState state,
        string fieldPlanSourceDirectory,
        string fieldPackageSourceDirectory,
        string importAuditSourceDirectory,
        string masterGateSourceDirectory,
        string fieldPlanTargetDirectory,
        string fieldPackageTargetDirectory,
        string importAuditTargetDirectory,
        string masterGateTargetDirectory)
    {
        yield return ReviewHeader;
        yield return ReviewColumns;
        yield return BuildReviewLine("operator-handoff-package", state.HandoffReady, true, state.EvidenceId, string.Empty, string.Empty, state.Message);
        // A row that is not ready gets the package's overall stop reason as its note. That reason
        // names the first blocked gate in ResolveStopReason order, which may belong to a different
        // row.
        yield return BuildReviewLine(FieldEvidencePlanFolder, state.FieldEvidencePlanBundleReady, true, state.FieldEvidencePlanEvidenceId, fieldPlanSourceDirectory, fieldPlanTargetDirectory, state.FieldEvidencePlanBundleReady ? "Field evidence plan is ready." : state.StopReason);
        yield return BuildReviewLine(FieldAcceptancePackageFolder, state.FieldAcceptancePackageReady, true, state.FieldAcceptancePackageEvidenceId, fieldPackageSourceDirectory, fieldPackageTargetDirectory, state.FieldAcceptancePackageReady ? "Field acceptance package is ready." : state.StopReason);
        yield return BuildReviewLine(FieldEvidenceImportAuditFolder, state.FieldEvidenceImportAuditReady, true, state.FieldEvidenceImportAuditEvidenceId, importAuditSourceDirectory, importAuditTargetDirectory, state.FieldEvidenceImportAuditReady ? "Field evidence import audit is ready." : state.StopReason);
        yield return BuildReviewLine(CutoverMasterGateFolder, state.CutoverMasterGateEvidenceReady, true, state.CutoverMasterGateEvidenceId, masterGateSourceDirectory, masterGateTargetDirectory, state.CutoverMasterGateEvidenceReady ? "Cutover master gate evidence is ready." : state.StopReason);
        // The four safety rows reuse the master gate's evidence ID and directories, although their
        // flags combine the field acceptance package with the master gate.
        yield return BuildReviewLine("production-writes-disabled", state.ProductionWritesDisabled, true, state.CutoverMasterGateEvidenceId, masterGateSourceDirectory, masterGateTargetDirectory, state.ProductionWritesDisabled ? "Production writes remain disabled." : state.StopReason);
        yield return BuildReviewLine("real-input-disabled", state.RealInputDisabled, true, state.CutoverMasterGateEvidenceId, masterGateSourceDirectory, masterGateTargetDirectory, state.RealInputDisabled ? "Real input remains disabled." : state.StopReason);
        yield return BuildReviewLine("production-cutover-command-disabled", state.ProductionCutoverCommandDisabled, true, state.CutoverMasterGateEvidenceId, masterGateSourceDirectory, masterGateTargetDirectory, state.ProductionCutoverCommandDisabled ? "Production cutover command remains disabled." : state.StopReason);
        yield return BuildReviewLine("future-guarded-implementation-required", state.FutureGuardedProductionCutoverImplementationRequired, true, state.CutoverMasterGateEvidenceId, masterGateSourceDirectory, masterGateTargetDirectory, state.FutureGuardedProductionCutoverImplementationRequired ? "Future guarded production implementation remains required." : state.StopReason);
    }

    /// <summary>
    /// Every text field is escaped so that tabs and line breaks in paths or notes cannot add
    /// columns or rows, which keeps ReadReview's seven-field rule true for files this class writes.
    /// </summary>
    private static string BuildReviewLine(
        string key,
        bool passed,
        bool required,
        string evidenceId,
        string sourceDirectory,
        string targetDirectory,
        string note)
    {
        return string.Join(
            "\t",
            EscapeField(key),
            FormatBoolean(passed),
            FormatBoolean(required),
            EscapeField(evidenceId),
            EscapeField(sourceDirectory),
            EscapeField(targetDirectory),
            EscapeField(note));
    }

    /// <summary>
    /// Parses the summary into an ordinal key/value map and extracts the included files. It fails
    /// on a bad header, a line without a key, a repeated key, a missing required key, a bad count
    /// or a missing numbered file key.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        string[] lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        // Checking Length first keeps lines[0] from throwing on an empty file.
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return new SummaryReadResult(
                false,
                new Dictionary<string, string>(StringComparer.Ordinal),
                Array.Empty<string>(),
                "WinUI 3 operator handoff package summary header is invalid.",
                "winui3-operator-handoff-package-summary-header-invalid");
        }

        Dictionary<string, string> values = new(StringComparer.Ordinal);
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i];
            // Blank lines are skipped, so trailing newlines or empty lines between entries do not
            // fail the parse.
            if (string.IsNullOrWhiteSpace(line))
                continue;

            // IndexOf returns -1 when there is no '=' and 0 when the key is empty; both are
            // rejected.
            int separatorIndex = line.IndexOf('=');
            if (separatorIndex <= 0)
            {
                return new SummaryReadResult(
                    false,
                    values,
                    Array.Empty<string>(),
                    "WinUI 3 operator handoff package summary is malformed.",
                    "winui3-operator-handoff-package-summary-malformed");
            }

            string key = line.Substring(0, separatorIndex);
            // Only the first '=' splits the line, so a value may itself contain '='. For example,
            // "Message=a=b" stores key "Message" with value "a=b".
            string value = line.Substring(separatorIndex + 1);
            // A repeated key fails rather than letting a later line silently replace an earlier
            // value.
            if (values.ContainsKey(key))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    Array.Empty<string>(),
                    "WinUI 3 operator handoff package summary has duplicate keys.",
                    "winui3-operator-handoff-package-summary-malformed");
            }

            values.Add(key, value);
        }

        foreach (string requiredKey in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(requiredKey))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    Array.Empty<string>(),
                    "WinUI 3 operator handoff package summary is missing required keys.",
                    "winui3-operator-handoff-package-summary-required-key-missing");
            }
        }

        // TryParseInt accepts only a non-negative invariant-culture integer, so "-1", "3.0" or ""
        // fail here.
        if (!TryParseInt(values["IncludedFileCount"], out int includedFileCount))
        {
            return new SummaryReadResult(
                false,
                values,
                Array.Empty<string>(),
                "WinUI 3 operator handoff package summary included file count is invalid.",
                "winui3-operator-handoff-package-summary-invalid");
        }

        List<string> includedFiles = new();
        // Requires IncludedFile0 through IncludedFile(count-1). Numbered keys at or beyond the
        // count are kept in the map but ignored. For example, a count of 2 with IncludedFile0 and
        // IncludedFile2 fails at index 1.
        for (int i = 0; i < includedFileCount; i++)
        {
            string key = "IncludedFile" + i.ToString(CultureInfo.InvariantCulture);
            if (!values.TryGetValue(key, out string? includedFile))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    includedFiles,
                    "WinUI 3 operator handoff package summary is missing included files.",
                    "winui3-operator-handoff-package-summary-required-key-missing");
            }

            includedFiles.Add(includedFile);
        }

        return new SummaryReadResult(true, values, includedFiles, string.Empty, string.Empty);
    }

    /// <summary>
    /// Parses the review into a map from row key to ReviewRow, after exact checks of the header and
    /// the column line. It fails on a malformed or repeated row, or when any required row is
    /// missing.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        string[] lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal))
        {
            return new ReviewReadResult(
                false,
                new Dictionary<string, ReviewRow>(StringComparer.Ordinal),
                "WinUI 3 operator handoff package review header is invalid.",
                "winui3-operator-handoff-package-review-header-invalid");
        }

        // A file with only a header has Length 1 and fails here, before lines[1] is read.
        if (lines.Length < 2 || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return new ReviewReadResult(
                false,
                new Dictionary<string, ReviewRow>(StringComparer.Ordinal),
                "WinUI 3 operator handoff package review columns are invalid.",
                "winui3-operator-handoff-package-review-columns-invalid");
        }

        Dictionary<string, ReviewRow> rows = new(StringComparer.Ordinal);
        for (int i = 2; i < lines.Length; i++)
        {
            string line = lines[i];
            if (string.IsNullOrWhiteSpace(line))
                continue;

            // Split keeps empty fields, so a row with an empty source or target column still has
            // seven parts. A field holding an unescaped tab would add a part and fail the row.
            string[] parts = line.Split('\t');
            // Both boolean columns must parse through TryParseBool, so a value such as "yes" in
            // Passed or Required marks the row malformed.
            if (parts.Length != 7 || !TryParseBool(parts[1], out bool passed) || !TryParseBool(parts[2], out bool required))
            {
                return new ReviewReadResult(
                    false,
                    rows,
                    "WinUI 3 operator handoff package review is malformed.",
                    "winui3-operator-handoff-package-review-malformed");
            }

            // The key is taken as written, without trimming or case folding, so keys differing
            // only in case are separate rows.
            if (rows.ContainsKey(parts[0]))
            {
                return new ReviewReadResult(
                    false,
                    rows,
                    "WinUI 3 operator handoff package review has duplicate keys.",
                    "winui3-operator-handoff-package-review-malformed");
            }

            rows.Add(parts[0], new ReviewRow(parts[0], passed, required, parts[3], parts[4], parts[5], parts[6]));
        }

        foreach (string requiredKey in RequiredReviewKeys)
        {
            if (!rows.ContainsKey(requiredKey))
            {
                return new ReviewReadResult(
                    false,
                    rows,
                    "WinUI 3 operator handoff package review is missing required rows.",
                    "winui3-operator-handoff-package-review-required-row-missing");
            }
        }

        return new ReviewReadResult(true, rows, string.Empty, string.Empty);
    }

    /// <summary>
    /// Compares every summary field except EvidenceId, which Load checks beforehand. The chain
    /// stops at the first mismatch. Boolean values are parsed case-insensitively, and string values
    /// must match exactly.
    /// </summary>
    private static bool SummaryStateMatches(SummaryReadResult summary, PackageState state)
    {
        return BoolValueMatches(summary.Values, "HandoffReady", state.HandoffReady)
            && BoolValueMatches(summary.Values, "FieldEvidencePlanBundleReady", state.FieldEvidencePlanBundleReady)
            && BoolValueMatches(summary.Values, "FieldAcceptancePackageReady", state.FieldAcceptancePackageReady)
            && BoolValueMatches(summary.Values, "FieldEvidenceImportAuditReady", state.FieldEvidenceImportAuditReady)
            && BoolValueMatches(summary.Values, "CutoverMasterGateEvidenceReady", state.CutoverMasterGateEvidenceReady)
            && BoolValueMatches(summary.Values, "ProductionWritesDisabled", state.ProductionWritesDisabled)
            && BoolValueMatches(summary.Values, "RealInputDisabled", state.RealInputDisabled)
            && BoolValueMatches(summary.Values, "ProductionCutoverCommandDisabled", state.ProductionCutoverCommandDisabled)
            && BoolValueMatches(summary.Values, "FutureGuardedProductionCutoverImplementationRequired", state.FutureGuardedProductionCutoverImplementationRequired)
            && StringValueMatches(summary.Values, "FieldEvidencePlanEvidenceId", state.FieldEvidencePlanEvidenceId)
            && StringValueMatches(summary.Values, "FieldAcceptancePackageEvidenceId", state.FieldAcceptancePackageEvidenceId)
            && StringValueMatches(summary.Values, "FieldEvidenceImportAuditEvidenceId", state.FieldEvidenceImportAuditEvidenceId)
            && StringValueMatches(summary.Values, "CutoverMasterGateEvidenceId", state.CutoverMasterGateEvidenceId)
            && StringValueMatches(summary.Values, "Message", state.Message)
            && StringValueMatches(summary.Values, "StopReason", state.StopReason)
            && IncludedFilesMatch(summary.IncludedFiles, state.IncludedFiles);
    }

    /// <summary>
    /// Each of the nine required rows must have the rebuilt Passed flag, Required true and the
    /// expected evidence ID.
    /// </summary>
    private static bool ReviewStateMatches(IReadOnlyDictionary<string, ReviewRow> rows, PackageState state)
    {
        return ReviewRowMatches(rows, "operator-handoff-package", state.HandoffReady, true, state.EvidenceId)
            && ReviewRowMatches(rows, FieldEvidencePlanFolder, state.FieldEvidencePlanBundleReady, true, state.FieldEvidencePlanEvidenceId)
            && ReviewRowMatches(rows, FieldAcceptancePackageFolder, state.FieldAcceptancePackageReady, true, state.FieldAcceptancePackageEvidenceId)
            && ReviewRowMatches(rows, FieldEvidenceImportAuditFolder, state.FieldEvidenceImportAuditReady, true, state.FieldEvidenceImportAuditEvidenceId)
            && ReviewRowMatches(rows, CutoverMasterGateFolder, state.CutoverMasterGateEvidenceReady, true, state.CutoverMasterGateEvidenceId)
            && ReviewRowMatches(rows, "production-writes-disabled", state.ProductionWritesDisabled, true, state.CutoverMasterGateEvidenceId)
            && ReviewRowMatches(rows, "real-input-disabled", state.RealInputDisabled, true, state.CutoverMasterGateEvidenceId)
            && ReviewRowMatches(rows, "production-cutover-command-disabled", state.ProductionCutoverCommandDisabled, true, state.CutoverMasterGateEvidenceId)
            && ReviewRowMatches(rows, "future-guarded-implementation-required", state.FutureGuardedProductionCutoverImplementationRequired, true, state.CutoverMasterGateEvidenceId);
    }

    /// <summary>
    /// A missing key, an unparseable value or a different value all count as a mismatch.
    /// </summary>
    private static bool BoolValueMatches(IReadOnlyDictionary<string, string> values, string key, bool expected)
    {
        return values.TryGetValue(key, out string? value)
            && TryParseBool(value, out bool actual)
            && actual == expected;
    }

    /// <summary>
    /// A null expected value is treated as an empty string, so a stored empty value matches it.
    /// </summary>
    private static bool StringValueMatches(IReadOnlyDictionary<string, string> values, string key, string expected)
    {
        return values.TryGetValue(key, out string? value)
            && string.Equals(value, expected ?? string.Empty, StringComparison.Ordinal);
    }

    /// <summary>
    /// Order-sensitive and ordinal. The same files in a different order do not match.
    /// </summary>
    private static bool IncludedFilesMatch(IReadOnlyList<string> actual, IReadOnlyList<string> expected)
    {
        if (actual.Count != expected.Count)
            return false;

        for (int i = 0; i < actual.Count; i++)
        {
            if (!string.Equals(actual[i], expected[i], StringComparison.Ordinal))
                return false;
        }

        return true;
    }

    /// <summary>
    /// A null expected evidence ID compares as empty, matching ReviewRow's own handling of null.
    /// </summary>
    private static bool ReviewRowMatches(IReadOnlyDictionary<string, ReviewRow> rows, string key, bool passed, bool required, string evidenceId)
    {
        return rows.TryGetValue(key, out ReviewRow? row)
            && row.Passed == passed
            && row.Required == required
            && string.Equals(row.EvidenceId, evidenceId ?? string.Empty, StringComparison.Ordinal);
    }

    /// <summary>
    /// Accepts only a relative path that stays inside rootDirectory. It rejects empty, rooted or
    /// '.' and '..' segment paths, and any text containing "..", so a name like "a..b" also fails.
    /// On success fullPath is the absolute path; on failure it is empty.
    /// </summary>
    private static bool TryResolveIncludedFile(string rootDirectory, string relativePath, out string fullPath)
    {
        fullPath = string.Empty;
        if (string.IsNullOrWhiteSpace(relativePath) || Path.IsPathRooted(relativePath) || relativePath.IndexOf("..", StringComparison.Ordinal) >= 0)
            return false;

        // Both slash kinds are treated as separators here, so "a\..\b" is caught even on systems
        // where the backslash is an ordinary character.
        string[] parts = relativePath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts.Any(part => string.Equals(part, ".", StringComparison.Ordinal) || string.Equals(part, "..", StringComparison.Ordinal)))
            return false;

        // A trailing separator is added so the prefix test below compares whole folder names.
        // Without it, a root "C:\pkg" would accept "C:\pkg2\file".
        string root = Path.GetFullPath(rootDirectory);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
            && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        {
            root += Path.DirectorySeparatorChar;
        }

        // Forward slashes become the local separator and GetFullPath resolves the path. For
        // example, root "C:\pkg" with "field-evidence-plan/x.txt" gives
        // "C:\pkg\field-evidence-plan\x.txt".
        string candidate = Path.GetFullPath(Path.Combine(rootDirectory, relativePath.Replace('/', Path.DirectorySeparatorChar)));
        // The prefix test ignores case, so a difference only in letter case between root and
        // candidate does not reject the path.
        if (!candidate.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            return false;

        fullPath = candidate;
        return true;
    }

    /// <summary>
    /// Maps the state onto the public result, with the caller's success flag, created-directory
    /// flag, paths and byte total.
    /// </summary>
    private static WinUiMigrationOperatorHandoffPackageResult ToResult(
        PackageState state,
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten)
    {
        return new WinUiMigrationOperatorHandoffPackageResult(
            isSuccess,
            createdDirectory,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            state.HandoffReady,
            state.FieldEvidencePlanBundleReady,
            state.FieldAcceptancePackageReady,
            state.FieldEvidenceImportAuditReady,
            state.CutoverMasterGateEvidenceReady,
            state.ProductionWritesDisabled,
            state.RealInputDisabled,
            state.ProductionCutoverCommandDisabled,
            state.FutureGuardedProductionCutoverImplementationRequired,
            state.FieldEvidencePlanEvidenceId,
            state.FieldAcceptancePackageEvidenceId,
            state.FieldEvidenceImportAuditEvidenceId,
            state.CutoverMasterGateEvidenceId,
            state.EvidenceId,
            state.Message,
            state.StopReason,
            state.IncludedFiles);
    }

    /// <summary>
    /// Joins the nine flags, the four source evidence IDs, the stop reason and the included paths
    /// with '|' and hashes the UTF-8 bytes with SHA-256. The first 8 hash bytes become 16 lowercase
    /// hex characters after the prefix. Any change to a flag, an ID, the stop reason, or the order
    /// or text of an included path changes the ID.
    /// </summary>
    private static string BuildEvidenceId(
        bool handoffReady,
        bool fieldPlanReady,
        bool fieldPackageReady,
        bool importAuditReady,
        bool masterGateReady,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool futureGuardedProductionCutoverImplementationRequired,
        string fieldPlanEvidenceId,
        string fieldPackageEvidenceId,
        string importAuditEvidenceId,
        string masterGateEvidenceId,
        string stopReason,
        IReadOnlyList<string> includedFiles)
    {
        StringBuilder builder = new();
        builder.Append(FormatBoolean(handoffReady)).Append('|');
        builder.Append(FormatBoolean(fieldPlanReady)).Append('|');
        builder.Append(FormatBoolean(fieldPackageReady)).Append('|');
        builder.Append(FormatBoolean(importAuditReady)).Append('|');
        builder.Append(FormatBoolean(masterGateReady)).Append('|');
        builder.Append(FormatBoolean(productionWritesDisabled)).Append('|');
        builder.Append(FormatBoolean(realInputDisabled)).Append('|');
        builder.Append(FormatBoolean(productionCutoverCommandDisabled)).Append('|');
        builder.Append(FormatBoolean(futureGuardedProductionCutoverImplementationRequired)).Append('|');
        // Null IDs are hashed as empty strings, so a null ID and an empty ID give the same
        // evidence ID.
        builder.Append(fieldPlanEvidenceId ?? string.Empty).Append('|');
        builder.Append(fieldPackageEvidenceId ?? string.Empty).Append('|');
        builder.Append(importAuditEvidenceId ?? string.Empty).Append('|');
        builder.Append(masterGateEvidenceId ?? string.Empty).Append('|');
        builder.Append(stopReason ?? string.Empty);

        // Each included path is preceded by '|', so with the eight fixed files the input ends in
        // eight '|'-separated path segments after the stop reason.
        foreach (string includedFile in includedFiles)
            builder.Append('|').Append(includedFile);

        byte[] bytes = Encoding.UTF8.GetBytes(builder.ToString());
        using SHA256 sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash(bytes);
        // Keeping 8 of the 32 hash bytes shortens the ID; Load compares only this truncated form.
        return EvidenceIdPrefix + ToHex(hash, 8);
    }

    /// <summary>
    /// Writes each byte as two lowercase hex digits, for example 0x0A as "0a", and stops at
    /// byteCount or the array's end, whichever comes first.
    /// </summary>
    private static string ToHex(byte[] bytes, int byteCount)
    {
        StringBuilder builder = new(byteCount * 2);
        for (int i = 0; i < byteCount && i < bytes.Length; i++)
            builder.Append(bytes[i].ToString("x2", CultureInfo.InvariantCulture));

        return builder.ToString();
    }

    /// <summary>
    /// Files that are absent or whose paths do not resolve are skipped rather than failing. For
    /// example, a 1,200-byte summary, a 900-byte review and copies totalling 10,000 bytes give
    /// 12,100.
    /// </summary>
    private static long GetTotalBytes(
        string rootDirectory,
        string summaryPath,
        string reviewPath,
        IEnumerable<string> includedFiles)
    {
        long bytes = 0;
        if (File.Exists(summaryPath))
            bytes += new FileInfo(summaryPath).Length;
        if (File.Exists(reviewPath))
            bytes += new FileInfo(reviewPath).Length;

        foreach (string includedFile in includedFiles)
        {
            if (TryResolveIncludedFile(rootDirectory, includedFile, out string fullPath) && File.Exists(fullPath))
                bytes += new FileInfo(fullPath).Length;
        }

        return bytes;
    }

    /// <summary>
    /// Null becomes empty, then CR, LF and tab become spaces and the result is trimmed. For
    /// example, " a\tb\n" becomes "a b". The trim means a value with leading or trailing spaces is
    /// stored without them.
    /// </summary>
    private static string EscapeField(string? value)
    {
        return (value ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Trim();
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "true" : "false";
    }

    /// <summary>
    /// Accepts "true" or "false" in any letter case; anything else, including surrounding spaces,
    /// fails with result false.
    /// </summary>
    private static bool TryParseBool(string value, out bool result)
    {
        if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
        {
            result = true;
            return true;
        }

        if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
        {
            result = false;
            return true;
        }

        result = false;
        return false;
    }

    /// <summary>
    /// Negative numbers are rejected, so IncludedFileCount can never make ReadSummary loop with a
    /// negative bound.
    /// </summary>
    private static bool TryParseInt(string value, out int result)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) && result >= 0;
    }

    /// <summary>
    /// The single derived view of a package, shared by the file writers, the Load comparisons and
    /// ToResult. Null strings and a null file list are stored as empty values.
    /// </summary>
    private sealed class PackageState
    {
        public PackageState(
            bool handoffReady,
            bool fieldEvidencePlanBundleReady,
            bool fieldAcceptancePackageReady,
            bool fieldEvidenceImportAuditReady,
            bool cutoverMasterGateEvidenceReady,
            bool productionWritesDisabled,
            bool realInputDisabled,
            bool productionCutoverCommandDisabled,
            bool futureGuardedProductionCutoverImplementationRequired,
            string fieldEvidencePlanEvidenceId,
            string fieldAcceptancePackageEvidenceId,
            string fieldEvidenceImportAuditEvidenceId,
            string cutoverMasterGateEvidenceId,
            string evidenceId,
            string message,
            string stopReason,
            IReadOnlyList<string> includedFiles)
        {
            HandoffReady = handoffReady;
            FieldEvidencePlanBundleReady = fieldEvidencePlanBundleReady;
            FieldAcceptancePackageReady = fieldAcceptancePackageReady;
            FieldEvidenceImportAuditReady = fieldEvidenceImportAuditReady;
            CutoverMasterGateEvidenceReady = cutoverMasterGateEvidenceReady;
            ProductionWritesDisabled = productionWritesDisabled;
            RealInputDisabled = realInputDisabled;
            ProductionCutoverCommandDisabled = productionCutoverCommandDisabled;
            FutureGuardedProductionCutoverImplementationRequired = futureGuardedProductionCutoverImplementationRequired;
            FieldEvidencePlanEvidenceId = fieldEvidencePlanEvidenceId ?? string.Empty;
            FieldAcceptancePackageEvidenceId = fieldAcceptancePackageEvidenceId ?? string.Empty;
            FieldEvidenceImportAuditEvidenceId = fieldEvidenceImportAuditEvidenceId ?? string.Empty;
            CutoverMasterGateEvidenceId = cutoverMasterGateEvidenceId ?? string.Empty;
            EvidenceId = evidenceId ?? string.Empty;
            Message = message ?? string.Empty;
            StopReason = stopReason ?? string.Empty;
            IncludedFiles = includedFiles ?? Array.Empty<string>();
        }

        public bool HandoffReady { get; }

        public bool FieldEvidencePlanBundleReady { get; }

        public bool FieldAcceptancePackageReady { get; }

        public bool FieldEvidenceImportAuditReady { get; }

        public bool CutoverMasterGateEvidenceReady { get; }

        public bool ProductionWritesDisabled { get; }

        public bool RealInputDisabled { get; }

        public bool ProductionCutoverCommandDisabled { get; }

        public bool FutureGuardedProductionCutoverImplementationRequired { get; }

        public string FieldEvidencePlanEvidenceId { get; }

        public string FieldAcceptancePackageEvidenceId { get; }

        public string FieldEvidenceImportAuditEvidenceId { get; }

        public string CutoverMasterGateEvidenceId { get; }

        public string EvidenceId { get; }

        public string Message { get; }

        public string StopReason { get; }

        public IReadOnlyList<string> IncludedFiles { get; }
    }

    /// <summary>
    /// The parsed summary map and included-file list, or a failure with message and stop reason. On
    /// failure Values may hold the entries read before the error.
    /// </summary>
    private sealed class SummaryReadResult
    {
        public SummaryReadResult(
            bool isSuccess,
            IReadOnlyDictionary<string, string> values,
            IReadOnlyList<string> includedFiles,
            string message,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Values = values;
            IncludedFiles = includedFiles;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }

        public IReadOnlyDictionary<string, string> Values { get; }

        public IReadOnlyList<string> IncludedFiles { get; }

        public string Message { get; }

        public string StopReason { get; }
    }

    /// <summary>
    /// The parsed review rows by key, or a failure with message and stop reason. On failure Rows
    /// may be partly filled.
    /// </summary>
    private sealed class ReviewReadResult
    {
        public ReviewReadResult(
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
    }

    /// <summary>
    /// One parsed review data row. Null text fields become empty strings, so ReviewRowMatches can
    /// compare evidence IDs without null checks.
    /// </summary>
    private sealed class ReviewRow
    {
        public ReviewRow(
            string key,
            bool passed,
            bool required,
            string evidenceId,
            string sourceDirectory,
            string targetDirectory,
            string note)
        {
            Key = key;
            Passed = passed;
            Required = required;
            EvidenceId = evidenceId ?? string.Empty;
            SourceDirectory = sourceDirectory ?? string.Empty;
            TargetDirectory = targetDirectory ?? string.Empty;
            Note = note ?? string.Empty;
        }

        public string Key { get; }

        public bool Passed { get; }

        public bool Required { get; }

        public string EvidenceId { get; }

        public string SourceDirectory { get; }

        public string TargetDirectory { get; }

        public string Note { get; }
    }
}
