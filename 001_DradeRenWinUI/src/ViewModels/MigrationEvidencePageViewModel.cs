/*
 * Builds the display state for a WinUI migration evidence page. Each public action evaluates,
 * saves or loads one evidence artifact through an injected service and returns either a fresh
 * MigrationEvidencePageState or, for the operator-machine check, a
 * MigrationOperatorMachineEvidencePageStatus. Manifest-driven actions go through BuildState.
 * Artifact actions call EvaluateReviews and the gap report themselves, then call
 * BuildStateFromEvaluated, which adds the collection plan and master gate and picks the info bar
 * severity, title, message and operation text by a fixed stage priority. The class keeps no
 * mutable state, so actions may run in any order, and loads of later-stage artifacts pair the
 * loaded result with panels rebuilt from a default manifest.
 */
using System.Globalization;
using System.Text;
using DradeRen.Core.Migration;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// All fields are readonly service references set once in the constructor, so an instance carries
/// no page data between calls. Whatever a previous Save or Load produced lives only in the returned
/// state object, and the page has to keep that object itself. Every public method that reaches
/// BuildStateFromEvaluated evaluates the safety review, manual approval review, switch plan,
/// collection plan and master gate again from its own inputs instead of reusing earlier results.
/// </summary>
internal sealed class MigrationEvidencePageViewModel
{
    /// <summary>
    /// These five file names are used only as display text in
    /// BuildOperatorMachineEvidenceChecklist; nothing in this class opens or checks these files.
    /// The return-packet placement line in that checklist spells the same names as literal text, so
    /// renaming a constant here changes the "Required files" lines but not that placement line.
    /// </summary>
    private const string EnvironmentSmokeMatrixFileName = "environment_smoke_matrix.tsv";
    private const string EnvironmentSmokeMatrixSummaryFileName = "environment_smoke_matrix_summary.txt";
    private const string LineFriendsFileName = "line_friends.txt";
    private const string LineFriendsCaptureStatusFileName = "line_friends_capture_status.txt";
    private const string LineCaptureParityGateFileName = "line_capture_parity_gate.txt";
    /// <summary>
    /// The convenience constructor hands this same manifest service instance to the evidence import
    /// service and to the field evidence plan import service. Plain evaluation, loadable import and
    /// plan import therefore all build their manifests through one object.
    /// </summary>
    private readonly IWinUiMigrationEvidenceManifestService manifestService;
    private readonly IWinUiMigrationEvidenceImportService importService;
    private readonly IWinUiMigrationCutoverSafetyReviewService safetyReviewService;
    private readonly IWinUiMigrationManualApprovalReviewService manualApprovalReviewService;
    private readonly IWinUiMigrationProductionCutoverSwitchPlanService switchPlanService;
    private readonly IWinUiMigrationProductionCutoverSwitchPlanEvidenceFileService switchPlanFileService;
    private readonly IWinUiMigrationEvidenceGapReportService gapReportService;
    private readonly IWinUiMigrationFieldEvidenceCollectionPlanService fieldEvidenceCollectionPlanService;
    private readonly IWinUiMigrationFieldEvidenceCollectionPlanFileService fieldEvidenceCollectionPlanFileService;
    private readonly IWinUiMigrationFieldEvidenceCollectionPlanImportService fieldEvidenceCollectionPlanImportService;
    private readonly IWinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService fieldEvidenceCollectionPlanImportAuditFileService;
    private readonly IWinUiMigrationFieldAcceptancePackageService fieldAcceptancePackageService;
    private readonly IWinUiMigrationCutoverMasterGateService cutoverMasterGateService;
    private readonly IWinUiMigrationCutoverMasterGateEvidenceFileService cutoverMasterGateEvidenceFileService;
    private readonly IWinUiMigrationOperatorHandoffPackageService operatorHandoffPackageService;
    private readonly IWinUiMigrationOperatorHandoffSignOffService operatorHandoffSignOffService;
    private readonly IWinUiMigrationReleaseReadinessReviewService releaseReadinessReviewService;
    private readonly IWinUiMigrationPostCutoverRollbackReadinessService postCutoverRollbackReadinessService;
    private readonly IWinUiMigrationFinalAuditService finalAuditService;
    private readonly IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService;
    private readonly IWinUiMigrationOperatorMachineEvidenceStatusFileService operatorMachineEvidenceStatusFileService;

    /// <summary>
    /// Parameterless entry point for the page. It creates one default manifest service and chains
    /// to the next constructor, which builds every other service with its default implementation.
    /// </summary>
    public MigrationEvidencePageViewModel()
        : this(new WinUiMigrationEvidenceManifestService())
    {
    }

    /// <summary>
    /// Only the manifest service is shared. It is stored here and is also passed into
    /// WinUiMigrationEvidenceImportService and
    /// WinUiMigrationFieldEvidenceCollectionPlanImportService, while every other service gets a
    /// fresh instance with no arguments. A caller that supplies its own manifest service therefore
    /// changes the manifest behaviour of both import paths as well.
    /// </summary>
    internal MigrationEvidencePageViewModel(IWinUiMigrationEvidenceManifestService manifestService)
        : this(
            manifestService,
            new WinUiMigrationEvidenceImportService(manifestService),
            new WinUiMigrationCutoverSafetyReviewService(),
            new WinUiMigrationManualApprovalReviewService(),
            new WinUiMigrationProductionCutoverSwitchPlanService(),
            new WinUiMigrationProductionCutoverSwitchPlanEvidenceFileService(),
            new WinUiMigrationEvidenceGapReportService(),
            new WinUiMigrationFieldEvidenceCollectionPlanService(),
            new WinUiMigrationFieldEvidenceCollectionPlanFileService(),
            new WinUiMigrationFieldEvidenceCollectionPlanImportService(manifestService),
            new WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService(),
            new WinUiMigrationFieldAcceptancePackageService(),
            new WinUiMigrationCutoverMasterGateService(),
            new WinUiMigrationCutoverMasterGateEvidenceFileService(),
            new WinUiMigrationOperatorHandoffPackageService(),
            new WinUiMigrationOperatorHandoffSignOffService(),
            new WinUiMigrationReleaseReadinessReviewService(),
            new WinUiMigrationPostCutoverRollbackReadinessService(),
            new WinUiMigrationFinalAuditService(),
            new WinUiMigrationOperatorMachineEvidenceStatusService(),
            new WinUiMigrationOperatorMachineEvidenceStatusFileService())
    {
    }

    /// <summary>
    /// Full injection constructor taking all 21 services. It only checks and stores them and calls
    /// none of them, so no evaluation or file access happens until a public method runs.
    /// </summary>
    internal MigrationEvidencePageViewModel(
        IWinUiMigrationEvidenceManifestService manifestService,
        IWinUiMigrationEvidenceImportService importService,
        IWinUiMigrationCutoverSafetyReviewService safetyReviewService,
        IWinUiMigrationManualApprovalReviewService manualApprovalReviewService,
        IWinUiMigrationProductionCutoverSwitchPlanService switchPlanService,
        IWinUiMigrationProductionCutoverSwitchPlanEvidenceFileService switchPlanFileService,
        IWinUiMigrationEvidenceGapReportService gapReportService,
        IWinUiMigrationFieldEvidenceCollectionPlanService fieldEvidenceCollectionPlanService,
        IWinUiMigrationFieldEvidenceCollectionPlanFileService fieldEvidenceCollectionPlanFileService,
        IWinUiMigrationFieldEvidenceCollectionPlanImportService fieldEvidenceCollectionPlanImportService,
        IWinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService fieldEvidenceCollectionPlanImportAuditFileService,
        IWinUiMigrationFieldAcceptancePackageService fieldAcceptancePackageService,
        IWinUiMigrationCutoverMasterGateService cutoverMasterGateService,
        IWinUiMigrationCutoverMasterGateEvidenceFileService cutoverMasterGateEvidenceFileService,
        IWinUiMigrationOperatorHandoffPackageService operatorHandoffPackageService,
        IWinUiMigrationOperatorHandoffSignOffService operatorHandoffSignOffService,
        IWinUiMigrationReleaseReadinessReviewService releaseReadinessReviewService,
        IWinUiMigrationPostCutoverRollbackReadinessService postCutoverRollbackReadinessService,
        IWinUiMigrationFinalAuditService finalAuditService,
        IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService,
        IWinUiMigrationOperatorMachineEvidenceStatusFileService operatorMachineEvidenceStatusFileService)
    {
        // A null argument throws ArgumentNullException naming that parameter. The checks run in
        // declaration order, so when several arguments are null the first one in the parameter
        // list is the one reported, and the object is never returned half-initialised.
        this.manifestService = manifestService ?? throw new ArgumentNullException(nameof(manifestService));
        this.importService = importService ?? throw new ArgumentNullException(nameof(importService));
        this.safetyReviewService = safetyReviewService ?? throw new ArgumentNullException(nameof(safetyReviewService));
        this.manualApprovalReviewService = manualApprovalReviewService ?? throw new ArgumentNullException(nameof(manualApprovalReviewService));
        this.switchPlanService = switchPlanService ?? throw new ArgumentNullException(nameof(switchPlanService));
        this.switchPlanFileService = switchPlanFileService ?? throw new ArgumentNullException(nameof(switchPlanFileService));
        this.gapReportService = gapReportService ?? throw new ArgumentNullException(nameof(gapReportService));
        this.fieldEvidenceCollectionPlanService = fieldEvidenceCollectionPlanService ?? throw new ArgumentNullException(nameof(fieldEvidenceCollectionPlanService));
        this.fieldEvidenceCollectionPlanFileService = fieldEvidenceCollectionPlanFileService ?? throw new ArgumentNullException(nameof(fieldEvidenceCollectionPlanFileService));
        this.fieldEvidenceCollectionPlanImportService = fieldEvidenceCollectionPlanImportService ?? throw new ArgumentNullException(nameof(fieldEvidenceCollectionPlanImportService));
        this.fieldEvidenceCollectionPlanImportAuditFileService = fieldEvidenceCollectionPlanImportAuditFileService ?? throw new ArgumentNullException(nameof(fieldEvidenceCollectionPlanImportAuditFileService));
        this.fieldAcceptancePackageService = fieldAcceptancePackageService ?? throw new ArgumentNullException(nameof(fieldAcceptancePackageService));
        this.cutoverMasterGateService = cutoverMasterGateService ?? throw new ArgumentNullException(nameof(cutoverMasterGateService));
        this.cutoverMasterGateEvidenceFileService = cutoverMasterGateEvidenceFileService ?? throw new ArgumentNullException(nameof(cutoverMasterGateEvidenceFileService));
        this.operatorHandoffPackageService = operatorHandoffPackageService ?? throw new ArgumentNullException(nameof(operatorHandoffPackageService));
        this.operatorHandoffSignOffService = operatorHandoffSignOffService ?? throw new ArgumentNullException(nameof(operatorHandoffSignOffService));
        this.releaseReadinessReviewService = releaseReadinessReviewService ?? throw new ArgumentNullException(nameof(releaseReadinessReviewService));
        this.postCutoverRollbackReadinessService = postCutoverRollbackReadinessService ?? throw new ArgumentNullException(nameof(postCutoverRollbackReadinessService));
        this.finalAuditService = finalAuditService ?? throw new ArgumentNullException(nameof(finalAuditService));
        this.operatorMachineEvidenceStatusService = operatorMachineEvidenceStatusService ?? throw new ArgumentNullException(nameof(operatorMachineEvidenceStatusService));
        this.operatorMachineEvidenceStatusFileService = operatorMachineEvidenceStatusFileService ?? throw new ArgumentNullException(nameof(operatorMachineEvidenceStatusFileService));
    }

    /// <summary>
    /// Each Default…Directory property asks its service on every read rather than caching a value,
    /// so the page sees whatever path the service reports at the moment it binds to or reads the
    /// property.
    /// </summary>
    public string DefaultEvidenceDirectory => manifestService.GetDefaultEvidenceDirectory();

    public string DefaultSwitchPlanEvidenceDirectory => switchPlanFileService.GetDefaultEvidenceDirectory();

    public string DefaultFieldEvidencePlanDirectory => fieldEvidenceCollectionPlanFileService.GetDefaultEvidenceDirectory();

    public string DefaultFieldEvidencePlanImportAuditDirectory => fieldEvidenceCollectionPlanImportAuditFileService.GetDefaultEvidenceDirectory();

    public string DefaultFieldAcceptancePackageDirectory => fieldAcceptancePackageService.GetDefaultEvidenceDirectory();

    public string DefaultCutoverMasterGateEvidenceDirectory => cutoverMasterGateEvidenceFileService.GetDefaultEvidenceDirectory();

    public string DefaultOperatorHandoffPackageDirectory => operatorHandoffPackageService.GetDefaultEvidenceDirectory();

    public string DefaultOperatorHandoffSignOffDirectory => operatorHandoffSignOffService.GetDefaultEvidenceDirectory();

    public string DefaultReleaseReadinessReviewDirectory => releaseReadinessReviewService.GetDefaultEvidenceDirectory();

    public string DefaultPostCutoverRollbackReadinessDirectory => postCutoverRollbackReadinessService.GetDefaultEvidenceDirectory();

    public string DefaultFinalAuditDirectory => finalAuditService.GetDefaultEvidenceDirectory();

    /// <summary>
    /// This default comes from the status file service, the same service that
    /// SaveOperatorMachineEvidenceStatus and LoadOperatorMachineEvidenceStatus use for the status
    /// folder, not from operatorMachineEvidenceStatusService.
    /// </summary>
    public string DefaultOperatorMachineEvidenceStatusDirectory => operatorMachineEvidenceStatusFileService.GetDefaultEvidenceDirectory();

    /// <summary>
    /// Read-only check: BuildStatus inspects the two evidence folders and nothing is saved. The
    /// operation summary is two lines joined by Environment.NewLine, a headline chosen by
    /// AllRequiredEvidenceReady and a flag line. For example, with Ready false,
    /// RequiresRealOperatorMachineEvidence true and RuntimeLibraryFilesCreateReadyEvidence false,
    /// the second line reads "Ready=False; RequiresRealOperatorMachineEvidence=True;
    /// RuntimeLibraryFilesCreateReadyEvidence=False". These booleans are written by hand as
    /// True/False, not through FormatBoolean, so the line matches the Key=Value style of
    /// FormatOperatorMachineEvidenceStatusOperation.
    /// </summary>
    public MigrationOperatorMachineEvidencePageStatus CheckOperatorMachineEvidence(string environmentEvidenceDirectoryPath, string lineCaptureEvidenceDirectoryPath)
    {
        var status = operatorMachineEvidenceStatusService.BuildStatus(environmentEvidenceDirectoryPath, lineCaptureEvidenceDirectoryPath);
        return BuildOperatorMachineEvidencePageStatus(
            status,
            "Check operator-machine evidence status: " +
            (status.AllRequiredEvidenceReady ? "ready for field acceptance review." : "waiting for real operator-machine evidence.") +
            Environment.NewLine +
            "Ready=" + (status.AllRequiredEvidenceReady ? "True" : "False") +
            "; RequiresRealOperatorMachineEvidence=" + (status.RequiresRealOperatorMachineEvidence ? "True" : "False") +
            "; RuntimeLibraryFilesCreateReadyEvidence=" + (status.RuntimeLibraryFilesCreateReadyEvidence ? "True" : "False"));
    }

    public MigrationOperatorMachineEvidencePageStatus SaveOperatorMachineEvidenceStatus(
        string environmentEvidenceDirectoryPath,
        string lineCaptureEvidenceDirectoryPath,
        string statusDirectoryPath,
        bool overwrite)
    {
        // The status is built from the two folders before the save, so a status object exists even
        // when the save result carries none.
        var status = operatorMachineEvidenceStatusService.BuildStatus(environmentEvidenceDirectoryPath, lineCaptureEvidenceDirectoryPath);
        var result = operatorMachineEvidenceStatusFileService.Save(status, statusDirectoryPath, overwrite);
        // The status the file service returns is preferred. When it returns null, the freshly
        // built status is shown instead, so the page never receives a null status, and the
        // operation text still reports the save outcome from the result.
        return BuildOperatorMachineEvidencePageStatus(
            result.Status ?? status,
            FormatOperatorMachineEvidenceStatusOperation("Save operator-machine evidence status", result));
    }

    public MigrationOperatorMachineEvidencePageStatus LoadOperatorMachineEvidenceStatus(string statusDirectoryPath)
    {
        // Loads a previously saved status. No evidence folder is inspected unless the load yields
        // no status.
        var result = operatorMachineEvidenceStatusFileService.Load(statusDirectoryPath);
        // When the load yields no status, a status is built from two empty folder paths so that
        // BuildOperatorMachineEvidencePageStatus always gets a non-null value. The operation text
        // is still built from the load result, so its StopReason and Message stay visible.
        var status = result.Status ?? operatorMachineEvidenceStatusService.BuildStatus(string.Empty, string.Empty);
        return BuildOperatorMachineEvidencePageStatus(
            status,
            FormatOperatorMachineEvidenceStatusOperation("Load operator-machine evidence status", result));
    }

    /// <summary>
    /// Initial page state: the service's default manifest with no file or import result. The info
    /// bar therefore falls through to the switch plan's
    /// CanRequestProductionCutoverSwitchDesignReview, and the operation text is "Evaluate: not
    /// saved or loaded.". No switch plan input is passed here, so BuildState hands null to
    /// EvaluateReviews.
    /// </summary>
    public MigrationEvidencePageState CreateDefaultState()
    {
        return BuildState(
            manifestService.CreateDefaultManifest(),
            operationName: "Evaluate");
    }

    public MigrationEvidencePageState Evaluate(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled)
    {
        // Overload for callers without switch plan fields. It forwards
        // MigrationCutoverSwitchPlanInput.Empty, the same value EvaluateReviews would substitute
        // for null.
        return Evaluate(inputItems, productionWritesRemainDisabled, realInputRemainsDisabled, MigrationCutoverSwitchPlanInput.Empty);
    }

    public MigrationEvidencePageState Evaluate(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        // Evaluation only: the input rows are converted, the manifest is evaluated with the two
        // safety flags, and no file is read or written. With no result objects passed, the
        // operation text always ends up as "Evaluate: not saved or loaded.".
        var manifest = manifestService.Evaluate(ToCoreItems(inputItems), productionWritesRemainDisabled, realInputRemainsDisabled);
        return BuildState(manifest, "Evaluate", switchPlanInput: switchPlanInput);
    }

    public MigrationEvidencePageState Save(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string directoryPath,
        bool overwrite)
    {
        // Forwards an empty switch plan input. The saved manifest does not depend on that input;
        // it only affects the review panels shown afterwards.
        return Save(inputItems, productionWritesRemainDisabled, realInputRemainsDisabled, directoryPath, overwrite, MigrationCutoverSwitchPlanInput.Empty);
    }

    public MigrationEvidencePageState Save(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string directoryPath,
        bool overwrite,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        // The manifest is evaluated before saving, so what is handed to Save is the evaluated form
        // of the current rows together with the two safety flags, not the raw rows.
        var evaluatedManifest = manifestService.Evaluate(ToCoreItems(inputItems), productionWritesRemainDisabled, realInputRemainsDisabled);
        var result = manifestService.Save(evaluatedManifest, directoryPath, overwrite);
        // If the save result carries a manifest, that one is displayed; otherwise the evaluated
        // manifest is shown. Because the result is passed on, a failed save turns the info bar to
        // Warning with the title "Migration evidence needs review", and FormatOperation prints the
        // folder, summary path, manifest path and byte count.
        return BuildState(result.Manifest ?? evaluatedManifest, "Save", result, switchPlanInput: switchPlanInput);
    }

    public MigrationEvidencePageState Load(string directoryPath)
    {
        // Forwards an empty switch plan input, so the switch plan panel after a plain load
        // reflects only the loaded manifest.
        return Load(directoryPath, MigrationCutoverSwitchPlanInput.Empty);
    }

    public MigrationEvidencePageState Load(string directoryPath, MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        var result = manifestService.Load(directoryPath);
        // A failed load falls back to the default manifest so the review panels still render. The
        // load result is still passed along, so its failure decides the info bar and
        // FormatOperation shows its stop reason.
        var manifest = result.Manifest ?? manifestService.CreateDefaultManifest();
        // The caller's switch plan input is applied to the loaded manifest, so the switch plan
        // panel combines saved evidence with whatever the page currently holds in its switch plan
        // fields.
        return BuildState(manifest, "Load", result, switchPlanInput: switchPlanInput);
    }

    public MigrationEvidencePageState SaveSwitchPlan(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string directoryPath,
        bool overwrite,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        // Only the switch plan is saved here; the manifest is evaluated from the current rows but
        // not written. This path calls EvaluateReviews and the gap report itself instead of
        // BuildState, because the state has to carry the switch plan file result and may show a
        // plan other than the evaluated one.
        var manifest = manifestService.Evaluate(ToCoreItems(inputItems), productionWritesRemainDisabled, realInputRemainsDisabled);
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, switchPlanInput);
        var gapReport = gapReportService.Evaluate(manifest);
        // The evaluated switch plan goes to the file service. The gap report computed just before
        // is not used by the save; it is needed only because BuildStateFromEvaluated requires it.
        var fileResult = switchPlanFileService.Save(switchPlan, directoryPath, overwrite);
        // The plan reported by the file service is shown when present, else the evaluated plan,
        // and that same plan feeds the master gate built in BuildStateFromEvaluated. A successful
        // save leaves severity and title to that plan's
        // CanRequestProductionCutoverSwitchDesignReview, because switchPlanFileResult only forces
        // Warning on failure. The message, however, always comes from the file result.
        return BuildStateFromEvaluated(manifest, safetyReview, manualApprovalReview, fileResult.Plan ?? switchPlan, gapReport, "Save switch review", switchPlanFileResult: fileResult);
    }

    public MigrationEvidencePageState LoadSwitchPlan(string directoryPath)
    {
        var fileResult = switchPlanFileService.Load(directoryPath);
        // The manifest is the default one; only the switch plan comes from disk. Reviews are
        // evaluated with Empty input only to have a fallback plan when the load yields none, so
        // the manifest, safety and approval panels show defaults beside the loaded plan.
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        // Whenever fileResult.Plan is present it replaces the fallback plan, so the master gate
        // and the fallback info bar judge the loaded plan against a default manifest.
        return BuildStateFromEvaluated(manifest, safetyReview, manualApprovalReview, fileResult.Plan ?? switchPlan, gapReport, "Load switch review", switchPlanFileResult: fileResult);
    }

    public MigrationEvidencePageState SaveFieldEvidencePlan(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string directoryPath,
        bool overwrite,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        var manifest = manifestService.Evaluate(ToCoreItems(inputItems), productionWritesRemainDisabled, realInputRemainsDisabled);
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, switchPlanInput);
        var gapReport = gapReportService.Evaluate(manifest);
        // The collection plan is evaluated from the current manifest and gap report and then
        // saved. The plan object itself is not handed on: BuildStateFromEvaluated evaluates the
        // collection plan again from the same manifest and gap report for the displayed text, and
        // only the file result is passed along.
        var collectionPlan = fieldEvidenceCollectionPlanService.Evaluate(manifest, gapReport);
        var fileResult = fieldEvidenceCollectionPlanFileService.Save(collectionPlan, directoryPath, overwrite);
        // The file result is the only optional result here, so the info bar reflects the save. It
        // shows Warning if IsSuccess is false, Success if CanEnterFieldAcceptance is true, and
        // Warning otherwise.
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Save field evidence plan",
            fieldEvidenceCollectionPlanFileResult: fileResult);
    }

    public MigrationEvidencePageState LoadFieldEvidencePlan(string directoryPath)
    {
        // The loaded plan shows up only through its file result, in the info bar and the operation
        // text. The plan panel inside the manifest text is evaluated from the default manifest,
        // not from the loaded file.
        var fileResult = fieldEvidenceCollectionPlanFileService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load field evidence plan",
            fieldEvidenceCollectionPlanFileResult: fileResult);
    }

    public MigrationEvidencePageState ImportFieldEvidencePlan(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string directoryPath,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        // The plan import service receives the current rows together with the plan folder and the
        // two safety flags. It returns a manifest, which is what the page displays, and a nested
        // loadable import result.
        var importResult = fieldEvidenceCollectionPlanImportService.ImportFromPlanDirectory(
            ToCoreItems(inputItems),
            directoryPath,
            productionWritesRemainDisabled,
            realInputRemainsDisabled);
        // The nested LoadableImportResult is passed as importResult, but every resolver checks the
        // plan import result first. The severity, title, message and operation text on this path
        // therefore all come from the plan import result.
        return BuildState(
            importResult.Manifest,
            "Import field evidence plan",
            importResult: importResult.LoadableImportResult,
            switchPlanInput: switchPlanInput,
            fieldEvidenceCollectionPlanImportResult: importResult);
    }

    public MigrationEvidencePageState SaveFieldEvidencePlanImportAudit(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string planDirectoryPath,
        string auditDirectoryPath,
        bool overwrite,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        // Runs the same plan import as ImportFieldEvidencePlan instead of reusing an earlier
        // result, so the audit describes the plan folder and rows as they are at the moment of
        // saving.
        var importResult = fieldEvidenceCollectionPlanImportService.ImportFromPlanDirectory(
            ToCoreItems(inputItems),
            planDirectoryPath,
            productionWritesRemainDisabled,
            realInputRemainsDisabled);
        // The audit file service receives the whole import result, including its per-item results,
        // together with the audit folder; overwrite is passed through unchanged.
        var auditResult = fieldEvidenceCollectionPlanImportAuditFileService.Save(
            importResult,
            auditDirectoryPath,
            overwrite);
        // Both the import result and the audit result are kept. The audit file result is checked
        // before the plan import result in every resolver, so a failed audit save shows "Field
        // evidence plan import audit needs review" even when the import itself succeeded.
        return BuildState(
            importResult.Manifest,
            "Save field evidence plan import audit",
            importResult: importResult.LoadableImportResult,
            switchPlanInput: switchPlanInput,
            fieldEvidenceCollectionPlanImportResult: importResult,
            fieldEvidenceCollectionPlanImportAuditFileResult: auditResult);
    }

    public MigrationEvidencePageState LoadFieldEvidencePlanImportAudit(string directoryPath)
    {
        // Loads an audit on its own. BuildStateFromEvaluated passes this audit result into the
        // master gate request, so the gate panel's "Field evidence import audit ready" line
        // reflects the loaded file, while the other gate inputs come from a default manifest.
        var fileResult = fieldEvidenceCollectionPlanImportAuditFileService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load field evidence plan import audit",
            fieldEvidenceCollectionPlanImportAuditFileResult: fileResult);
    }

    public MigrationEvidencePageState SaveFieldAcceptancePackage(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string directoryPath,
        bool overwrite,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        var manifest = manifestService.Evaluate(ToCoreItems(inputItems), productionWritesRemainDisabled, realInputRemainsDisabled);
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, switchPlanInput);
        var gapReport = gapReportService.Evaluate(manifest);
        // The package service receives the manifest, the gap report and the three reviews computed
        // here from the current rows and switch input, plus the target folder and the overwrite
        // flag.
        var packageResult = fieldAcceptancePackageService.Save(
            manifest,
            gapReport,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            directoryPath,
            overwrite);
        // Only the package result is passed, so the master gate panel evaluated afterwards uses
        // this package result as its field acceptance input, and the package's PackageReady
        // decides between Success and Warning.
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Save field acceptance package",
            fieldAcceptancePackageResult: packageResult);
    }

    public MigrationEvidencePageState LoadFieldAcceptancePackage(string directoryPath)
    {
        // A loaded package is combined with default-manifest panels. The master gate panel
        // receives the loaded package, while every other gate input comes from defaults.
        var packageResult = fieldAcceptancePackageService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load field acceptance package",
            fieldAcceptancePackageResult: packageResult);
    }

    public MigrationEvidencePageState SaveCutoverMasterGateEvidence(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string fieldEvidencePlanImportAuditDirectoryPath,
        string fieldAcceptancePackageDirectoryPath,
        string directoryPath,
        bool overwrite,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        // Saves the master gate. The manifest and reviews come from the current rows and switch
        // input, while the import audit and the field acceptance package are read back from their
        // saved folders rather than recomputed.
        var manifest = manifestService.Evaluate(ToCoreItems(inputItems), productionWritesRemainDisabled, realInputRemainsDisabled);
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, switchPlanInput);
        var gapReport = gapReportService.Evaluate(manifest);
        // Both loads must happen before cutoverMasterGateService.Evaluate because their results
        // are inputs to the gate request. A failed load is still passed on as a result object
        // rather than stopping the save.
        var fieldEvidencePlanImportAuditResult = fieldEvidenceCollectionPlanImportAuditFileService.Load(fieldEvidencePlanImportAuditDirectoryPath);
        var fieldAcceptancePackageResult = fieldAcceptancePackageService.Load(fieldAcceptancePackageDirectoryPath);
        // The master gate request takes the manifest, gap report, both reviews, the switch plan
        // and the two loaded results. The cutover command flag is fixed false, as in every review
        // and gate request in this class.
        var masterGate = cutoverMasterGateService.Evaluate(new WinUiMigrationCutoverMasterGateRequest(
            manifest,
            gapReport,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            fieldAcceptancePackageResult,
            fieldEvidencePlanImportAuditResult,
            winUiProductionCutoverCommandReportedEnabled: false));
        // The evaluated gate is saved. BuildStateFromEvaluated then evaluates the gate again with
        // the same loaded audit and package, so the displayed panel and the saved gate are built
        // from the same inputs.
        var masterGateResult = cutoverMasterGateEvidenceFileService.Save(
            masterGate,
            directoryPath,
            overwrite);
        // The two loaded results are kept in the state as well, but the master gate file result is
        // checked earlier in every resolver. It therefore decides the info bar and the operation
        // text.
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Save cutover master gate evidence",
            fieldEvidenceCollectionPlanImportAuditFileResult: fieldEvidencePlanImportAuditResult,
            fieldAcceptancePackageResult: fieldAcceptancePackageResult,
            cutoverMasterGateEvidenceFileResult: masterGateResult);
    }

    public MigrationEvidencePageState LoadCutoverMasterGateEvidence(string directoryPath)
    {
        // The loaded gate evidence appears only through its file result. The gate panel is
        // evaluated again from a default manifest with no package or audit result, so it can
        // differ from what the loaded file reports.
        var fileResult = cutoverMasterGateEvidenceFileService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load cutover master gate evidence",
            cutoverMasterGateEvidenceFileResult: fileResult);
    }

    public MigrationEvidencePageState SaveOperatorHandoffPackage(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string fieldEvidencePlanDirectoryPath,
        string fieldAcceptancePackageDirectoryPath,
        string fieldEvidencePlanImportAuditDirectoryPath,
        string cutoverMasterGateEvidenceDirectoryPath,
        string directoryPath,
        bool overwrite,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        // The manifest and reviews come from the current rows and switch input, but nothing
        // computed here is passed to the handoff package service; they only fill the page panels.
        var manifest = manifestService.Evaluate(ToCoreItems(inputItems), productionWritesRemainDisabled, realInputRemainsDisabled);
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, switchPlanInput);
        var gapReport = gapReportService.Evaluate(manifest);
        // These four loads feed only the page state, so the panels and the master gate show what
        // those folders hold. The handoff package service itself receives the folder paths, not
        // these loaded results.
        var fieldEvidencePlanResult = fieldEvidenceCollectionPlanFileService.Load(fieldEvidencePlanDirectoryPath);
        var fieldEvidencePlanImportAuditResult = fieldEvidenceCollectionPlanImportAuditFileService.Load(fieldEvidencePlanImportAuditDirectoryPath);
        var fieldAcceptancePackageResult = fieldAcceptancePackageService.Load(fieldAcceptancePackageDirectoryPath);
        var cutoverMasterGateResult = cutoverMasterGateEvidenceFileService.Load(cutoverMasterGateEvidenceDirectoryPath);
        var packageResult = operatorHandoffPackageService.Save(
            fieldEvidencePlanDirectoryPath,
            fieldAcceptancePackageDirectoryPath,
            fieldEvidencePlanImportAuditDirectoryPath,
            cutoverMasterGateEvidenceDirectoryPath,
            directoryPath,
            overwrite);
        // All five results are kept, and the handoff package result outranks the other four in
        // every resolver. The title reads "Operator handoff package ready", "…blocked" or "…needs
        // review" depending on HandoffReady and IsSuccess.
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Save operator handoff package",
            fieldEvidenceCollectionPlanFileResult: fieldEvidencePlanResult,
            fieldEvidenceCollectionPlanImportAuditFileResult: fieldEvidencePlanImportAuditResult,
            fieldAcceptancePackageResult: fieldAcceptancePackageResult,
            cutoverMasterGateEvidenceFileResult: cutoverMasterGateResult,
            operatorHandoffPackageResult: packageResult);
    }

    public MigrationEvidencePageState LoadOperatorHandoffPackage(string directoryPath)
    {
        // The state holds only the loaded handoff package, so the master gate panel on this path
        // receives neither a field acceptance package nor an import audit.
        var packageResult = operatorHandoffPackageService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load operator handoff package",
            operatorHandoffPackageResult: packageResult);
    }

    public MigrationEvidencePageState SaveOperatorHandoffSignOff(
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string operatorHandoffPackageDirectoryPath,
        string directoryPath,
        bool overwrite,
        bool handoffPackageArchived,
        bool cutoverMasterGateReviewed,
        bool manualReviewerSignOffRecorded,
        string reviewerName,
        string reviewNote)
    {
        // Sign-off uses no evidence rows. The handoff package is loaded from its folder and its
        // result is embedded in the request whatever the load reported, including a failed load.
        var packageResult = operatorHandoffPackageService.Load(operatorHandoffPackageDirectoryPath);
        // The request takes positional arguments, so their order must match the request
        // constructor. The two literal true values after realInputRemainsDisabled are fixed and
        // cannot be set by the caller, and the two safety flags reach only this request, not a
        // manifest.
        var request = new WinUiMigrationOperatorHandoffSignOffRequest(
            packageResult,
            handoffPackageArchived,
            cutoverMasterGateReviewed,
            manualReviewerSignOffRecorded,
            productionWritesRemainDisabled,
            realInputRemainsDisabled,
            true,
            true,
            reviewerName,
            reviewNote);
        // The sign-off request is saved to directoryPath with overwrite passed through unchanged.
        var signOffResult = operatorHandoffSignOffService.Save(request, directoryPath, overwrite);

        // The review panels are rebuilt from a default manifest with Empty switch input because
        // sign-off has no manifest rows. The loaded package and the sign-off result are both kept,
        // and the sign-off result, which ranks higher, decides the info bar.
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Save operator handoff sign-off",
            operatorHandoffPackageResult: packageResult,
            operatorHandoffSignOffResult: signOffResult);
    }

    public MigrationEvidencePageState LoadOperatorHandoffSignOff(string directoryPath)
    {
        // Loads a sign-off on its own. Only the sign-off result reaches the state, so the handoff
        // package fields stay null.
        var signOffResult = operatorHandoffSignOffService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load operator handoff sign-off",
            operatorHandoffSignOffResult: signOffResult);
    }

    public MigrationEvidencePageState SaveReleaseReadinessReview(
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string operatorHandoffSignOffDirectoryPath,
        string directoryPath,
        bool overwrite,
        string releaseNotesPath,
        string releaseNotesEvidenceId,
        bool releaseNotesReviewed,
        string rollbackInstructionsPath,
        string rollbackInstructionsEvidenceId,
        bool rollbackInstructionsReviewed,
        string installerPackageDecisionPath,
        string installerPackageDecisionEvidenceId,
        bool installerPackageDecisionReviewed,
        string finalOperatorInstructionsPath,
        string finalOperatorInstructionsEvidenceId,
        bool finalOperatorInstructionsReviewed,
        bool reviewerSignOffRecorded,
        string reviewerName,
        string reviewNote)
    {
        // The previous sign-off is loaded from its folder and passed into the release request as
        // is, so whatever that load reports becomes part of the release readiness input.
        var operatorHandoffSignOffResult = operatorHandoffSignOffService.Load(operatorHandoffSignOffDirectoryPath);
        // Positional arguments: four document triples of path, evidence ID and reviewed flag, in
        // the same order as the method parameters, then the reviewer flag, the two safety flags,
        // two literal true values, name and note. Several neighbouring parameters are strings, so
        // swapping two of them still compiles, and only reading the call confirms the order.
        var request = new WinUiMigrationReleaseReadinessReviewRequest(
            operatorHandoffSignOffResult,
            releaseNotesPath,
            releaseNotesEvidenceId,
            releaseNotesReviewed,
            rollbackInstructionsPath,
            rollbackInstructionsEvidenceId,
            rollbackInstructionsReviewed,
            installerPackageDecisionPath,
            installerPackageDecisionEvidenceId,
            installerPackageDecisionReviewed,
            finalOperatorInstructionsPath,
            finalOperatorInstructionsEvidenceId,
            finalOperatorInstructionsReviewed,
            reviewerSignOffRecorded,
            productionWritesRemainDisabled,
            realInputRemainsDisabled,
            true,
            true,
            reviewerName,
            reviewNote);
        // Saves the release readiness review to directoryPath with overwrite passed through
        // unchanged.
        var result = releaseReadinessReviewService.Save(request, directoryPath, overwrite);

        // Panels come from a default manifest. The release result outranks the loaded sign-off
        // result in every resolver, so the sign-off only appears as a stored field of the state.
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Save release readiness review",
            operatorHandoffSignOffResult: operatorHandoffSignOffResult,
            releaseReadinessReviewResult: result);
    }

    public MigrationEvidencePageState LoadReleaseReadinessReview(string directoryPath)
    {
        // Loads a release readiness review on its own; no sign-off result is attached to this
        // state.
        var result = releaseReadinessReviewService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load release readiness review",
            releaseReadinessReviewResult: result);
    }

    public MigrationEvidencePageState SavePostCutoverRollbackReadiness(
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        string releaseReadinessReviewDirectoryPath,
        string directoryPath,
        bool overwrite,
        string guardedImplementationReviewPath,
        string guardedImplementationReviewEvidenceId,
        bool guardedImplementationReviewArchived,
        string postCutoverSmokePath,
        string postCutoverSmokeEvidenceId,
        bool postCutoverSmokeReviewed,
        string rollbackCommandReviewPath,
        string rollbackCommandReviewEvidenceId,
        bool rollbackCommandReviewReviewed,
        string rollbackRunbookExecutionPath,
        string rollbackRunbookExecutionEvidenceId,
        bool rollbackRunbookExecutionReviewed,
        string archivedWinFormsPackagePath,
        string archivedWinFormsPackageEvidenceId,
        bool archivedWinFormsPackageReviewed,
        string restoredAgtValidationPath,
        string restoredAgtValidationEvidenceId,
        bool restoredAgtValidationReviewed,
        string operatorAcceptanceRecordPath,
        string operatorAcceptanceRecordEvidenceId,
        bool operatorAcceptanceRecordReviewed,
        string productionExecutableIdentificationPath,
        string productionExecutableIdentificationEvidenceId,
        bool productionExecutableIdentificationReviewed,
        string incidentRollbackOwner,
        bool reviewerSignOffRecorded,
        bool winFormsFallbackArtifactsRetained,
        string fallbackRetentionPlanPath,
        string fallbackRetentionPlanEvidenceId,
        bool fallbackRetentionPlanReviewed,
        string reviewerName,
        string reviewNote)
    {
        // The release readiness review is loaded first because its result is the first argument of
        // the rollback request; a failed load is still passed on as a result object.
        var releaseReadinessReviewResult = releaseReadinessReviewService.Load(releaseReadinessReviewDirectoryPath);
        // Positional request: eight evidence triples from guarded implementation review through
        // production executable identification, then the incident owner, the reviewer sign-off,
        // the two safety flags, one literal true, the caller's winFormsFallbackArtifactsRetained,
        // the fallback retention triple, name and note. Every path/ID/flag triple must stay in
        // that order to match the constructor.
        var request = new WinUiMigrationPostCutoverRollbackReadinessRequest(
            releaseReadinessReviewResult,
            guardedImplementationReviewPath,
            guardedImplementationReviewEvidenceId,
            guardedImplementationReviewArchived,
            postCutoverSmokePath,
            postCutoverSmokeEvidenceId,
            postCutoverSmokeReviewed,
            rollbackCommandReviewPath,
            rollbackCommandReviewEvidenceId,
            rollbackCommandReviewReviewed,
            rollbackRunbookExecutionPath,
            rollbackRunbookExecutionEvidenceId,
            rollbackRunbookExecutionReviewed,
            archivedWinFormsPackagePath,
            archivedWinFormsPackageEvidenceId,
            archivedWinFormsPackageReviewed,
            restoredAgtValidationPath,
            restoredAgtValidationEvidenceId,
            restoredAgtValidationReviewed,
            operatorAcceptanceRecordPath,
            operatorAcceptanceRecordEvidenceId,
            operatorAcceptanceRecordReviewed,
            productionExecutableIdentificationPath,
            productionExecutableIdentificationEvidenceId,
            productionExecutableIdentificationReviewed,
            incidentRollbackOwner,
            reviewerSignOffRecorded,
            productionWritesRemainDisabled,
            realInputRemainsDisabled,
            true,
            winFormsFallbackArtifactsRetained,
            fallbackRetentionPlanPath,
            fallbackRetentionPlanEvidenceId,
            fallbackRetentionPlanReviewed,
            reviewerName,
            reviewNote);
        // Saves the rollback readiness request to directoryPath with overwrite passed through
        // unchanged.
        var result = postCutoverRollbackReadinessService.Save(request, directoryPath, overwrite);

        // Panels come from a default manifest. The rollback result outranks the loaded release
        // result, so it decides the info bar and the operation text.
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Save post-cutover rollback readiness",
            releaseReadinessReviewResult: releaseReadinessReviewResult,
            postCutoverRollbackReadinessResult: result);
    }

    public MigrationEvidencePageState LoadPostCutoverRollbackReadiness(string directoryPath)
    {
        // Loads rollback readiness on its own; no release readiness result is attached.
        var result = postCutoverRollbackReadinessService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load post-cutover rollback readiness",
            postCutoverRollbackReadinessResult: result);
    }

    public MigrationEvidencePageState SaveFinalAudit(
        string operatorMachineEvidenceStatusDirectoryPath,
        string releaseReadinessReviewDirectoryPath,
        string postCutoverRollbackReadinessDirectoryPath,
        string directoryPath,
        bool overwrite,
        bool winFormsBaselineBuildPassed,
        bool winUiBuildPassed,
        bool coreParityHarnessPassed,
        bool reviewOnlyGuardrailsPassed,
        bool betaSmokePassed,
        string sideBySidePilotEvidencePath,
        string sideBySidePilotEvidenceId,
        bool sideBySidePilotEvidenceReviewed,
        string productionCutoverImplementationReviewPath,
        string productionCutoverImplementationReviewEvidenceId,
        bool productionCutoverImplementationReviewed,
        string rollbackArchivePath,
        string rollbackArchiveEvidenceId,
        bool rollbackArchiveVerified,
        string userAcceptancePath,
        string userAcceptanceEvidenceId,
        bool userAcceptedProductionCutover,
        bool reviewerSignOffRecorded,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        bool productionCutoverCommandRemainsDisabled,
        string reviewerName,
        string reviewNote)
    {
        // Only the Status of the operator-machine load is used in the request. That load result's
        // own folder, paths and message are not kept in the page state.
        var operatorMachineEvidenceStatusResult = operatorMachineEvidenceStatusFileService.Load(operatorMachineEvidenceStatusDirectoryPath);
        var releaseReadinessReviewResult = releaseReadinessReviewService.Load(releaseReadinessReviewDirectoryPath);
        var postCutoverRollbackReadinessResult = postCutoverRollbackReadinessService.Load(postCutoverRollbackReadinessDirectoryPath);
        // Positional request: the status and the two loaded results, five pass/fail flags, four
        // evidence triples, the reviewer sign-off, then three safety flags. Unlike the earlier
        // request builders, the production cutover command flag here comes from the caller rather
        // than from a literal.
        var request = new WinUiMigrationFinalAuditRequest(
            operatorMachineEvidenceStatusResult.Status,
            releaseReadinessReviewResult,
            postCutoverRollbackReadinessResult,
            winFormsBaselineBuildPassed,
            winUiBuildPassed,
            coreParityHarnessPassed,
            reviewOnlyGuardrailsPassed,
            betaSmokePassed,
            sideBySidePilotEvidencePath,
            sideBySidePilotEvidenceId,
            sideBySidePilotEvidenceReviewed,
            productionCutoverImplementationReviewPath,
            productionCutoverImplementationReviewEvidenceId,
            productionCutoverImplementationReviewed,
            rollbackArchivePath,
            rollbackArchiveEvidenceId,
            rollbackArchiveVerified,
            userAcceptancePath,
            userAcceptanceEvidenceId,
            userAcceptedProductionCutover,
            reviewerSignOffRecorded,
            productionWritesRemainDisabled,
            realInputRemainsDisabled,
            productionCutoverCommandRemainsDisabled,
            reviewerName,
            reviewNote);
        // Saves the final audit request to directoryPath with overwrite passed through unchanged.
        var result = finalAuditService.Save(request, directoryPath, overwrite);

        // Panels come from a default manifest. The final audit result is checked first in every
        // resolver, so it alone decides severity, title, message and operation text, while the two
        // loaded results are only stored.
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Save final migration audit",
            releaseReadinessReviewResult: releaseReadinessReviewResult,
            postCutoverRollbackReadinessResult: postCutoverRollbackReadinessResult,
            finalAuditResult: result);
    }

    public MigrationEvidencePageState LoadFinalAudit(string directoryPath)
    {
        // Loads a final audit on its own; the release and rollback result fields of the state stay
        // null.
        var result = finalAuditService.Load(directoryPath);
        var manifest = manifestService.CreateDefaultManifest();
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, MigrationCutoverSwitchPlanInput.Empty);
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            "Load final migration audit",
            finalAuditResult: result);
    }

    public MigrationEvidencePageState ImportEvidence(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled)
    {
        // Forwards an empty switch plan input, so the switch plan panel after an import reflects
        // only the imported manifest.
        return ImportEvidence(inputItems, productionWritesRemainDisabled, realInputRemainsDisabled, MigrationCutoverSwitchPlanInput.Empty);
    }

    public MigrationEvidencePageState ImportEvidence(
        IEnumerable<MigrationEvidenceInputItem> inputItems,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        MigrationCutoverSwitchPlanInput switchPlanInput)
    {
        // The import service receives the converted rows and both safety flags and returns a
        // manifest together with per-item import results.
        var result = importService.ImportLoadableEvidence(ToCoreItems(inputItems), productionWritesRemainDisabled, realInputRemainsDisabled);
        // The imported manifest is displayed and importResult is passed. A failed import gives
        // Warning and "Migration evidence import needs review", and the operation text lists each
        // item as loaded or skipped.
        return BuildState(result.Manifest, "Import", importResult: result, switchPlanInput: switchPlanInput);
    }

    /// <summary>
    /// Shared path for actions whose state depends only on a manifest plus an optional manifest,
    /// import, plan import or audit result. It evaluates the three reviews and the gap report, then
    /// delegates. Results that only artifact actions produce, such as the package or handoff
    /// results, are not parameters here.
    /// </summary>
    private MigrationEvidencePageState BuildState(
        WinUiMigrationEvidenceManifest manifest,
        string operationName,
        WinUiMigrationEvidenceManifestResult? result = null,
        WinUiMigrationEvidenceImportResult? importResult = null,
        MigrationCutoverSwitchPlanInput? switchPlanInput = null,
        WinUiMigrationFieldEvidenceCollectionPlanImportResult? fieldEvidenceCollectionPlanImportResult = null,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? fieldEvidenceCollectionPlanImportAuditFileResult = null)
    {
        // switchPlanInput may be null when called from CreateDefaultState; EvaluateReviews handles
        // that case.
        var (safetyReview, manualApprovalReview, switchPlan) = EvaluateReviews(manifest, switchPlanInput);
        // The gap report depends only on the manifest, so it does not need to wait for the
        // reviews.
        var gapReport = gapReportService.Evaluate(manifest);
        return BuildStateFromEvaluated(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            operationName,
            result,
            importResult,
            fieldEvidenceCollectionPlanImportResult: fieldEvidenceCollectionPlanImportResult,
            fieldEvidenceCollectionPlanImportAuditFileResult: fieldEvidenceCollectionPlanImportAuditFileResult);
    }

    /// <summary>
    /// The three reviews are always evaluated in this order, and winUiProductionCutoverCommandReportedEnabled
    /// is always false in every request. A null input is treated as Empty.
    /// </summary>
    private (WinUiMigrationCutoverSafetyReview SafetyReview, WinUiMigrationManualApprovalReview ManualApprovalReview, WinUiMigrationProductionCutoverSwitchPlan SwitchPlan) EvaluateReviews(
        WinUiMigrationEvidenceManifest manifest,
        MigrationCutoverSwitchPlanInput? switchPlanInput)
    {
        var input = switchPlanInput ?? MigrationCutoverSwitchPlanInput.Empty;
        // The safety review comes first because its result is an input to both later requests.
        var safetyReview = safetyReviewService.Evaluate(new WinUiMigrationCutoverSafetyReviewRequest(
            manifest,
            winUiProductionCutoverCommandReportedEnabled: false));
        // The manual approval request takes the safety review, so the safety review has to be
        // built before this call.
        var manualApprovalReview = manualApprovalReviewService.Evaluate(new WinUiMigrationManualApprovalReviewRequest(
            manifest,
            safetyReview,
            winUiProductionCutoverCommandReportedEnabled: false));
        // The six values taken from input here are the only part of the switch plan input used
        // anywhere in this class.
        var switchPlan = switchPlanService.Evaluate(new WinUiMigrationProductionCutoverSwitchPlanRequest(
            manifest,
            safetyReview,
            manualApprovalReview,
            input.CandidatePackagePath,
            input.CandidatePackageEvidenceId,
            input.RollbackBaselinePath,
            input.RollbackRunbookPath,
            input.RollbackCommandReviewed,
            input.OperatorConfirmation,
            winUiProductionCutoverCommandReportedEnabled: false));
        // The tuple order (safety, approval, switch plan) matches the destructuring at every call
        // site.
        return (safetyReview, manualApprovalReview, switchPlan);
    }

    private MigrationEvidencePageState BuildStateFromEvaluated(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationCutoverSafetyReview safetyReview,
        WinUiMigrationManualApprovalReview manualApprovalReview,
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        WinUiMigrationEvidenceGapReport gapReport,
        string operationName,
        WinUiMigrationEvidenceManifestResult? result = null,
        WinUiMigrationEvidenceImportResult? importResult = null,
        WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult? switchPlanFileResult = null,
        WinUiMigrationFieldEvidenceCollectionPlanFileResult? fieldEvidenceCollectionPlanFileResult = null,
        WinUiMigrationFieldEvidenceCollectionPlanImportResult? fieldEvidenceCollectionPlanImportResult = null,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? fieldEvidenceCollectionPlanImportAuditFileResult = null,
        WinUiMigrationFieldAcceptancePackageResult? fieldAcceptancePackageResult = null,
        WinUiMigrationCutoverMasterGateEvidenceFileResult? cutoverMasterGateEvidenceFileResult = null,
        WinUiMigrationOperatorHandoffPackageResult? operatorHandoffPackageResult = null,
        WinUiMigrationOperatorHandoffSignOffResult? operatorHandoffSignOffResult = null,
        WinUiMigrationReleaseReadinessReviewResult? releaseReadinessReviewResult = null,
        WinUiMigrationPostCutoverRollbackReadinessResult? postCutoverRollbackReadinessResult = null,
        WinUiMigrationFinalAuditResult? finalAuditResult = null)
    {
        // The collection plan is evaluated here for display on every path, even when a plan was
        // just saved or loaded.
        var fieldEvidenceCollectionPlan = fieldEvidenceCollectionPlanService.Evaluate(manifest, gapReport);
        // The gate panel uses the package and audit results when the caller provided them and null
        // otherwise, with the cutover command flag fixed false.
        var cutoverMasterGate = cutoverMasterGateService.Evaluate(new WinUiMigrationCutoverMasterGateRequest(
            manifest,
            gapReport,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            fieldAcceptancePackageResult,
            fieldEvidenceCollectionPlanImportAuditFileResult,
            winUiProductionCutoverCommandReportedEnabled: false));
        // The state stores the manifest, five evaluated panels, twelve of the thirteen optional
        // results, then severity, title, message, manifest text and operation text. importResult
        // is not stored; it reaches the state only through the info bar and the operation text.
        return new MigrationEvidencePageState(
            manifest,
            safetyReview,
            manualApprovalReview,
            switchPlan,
            gapReport,
            fieldEvidenceCollectionPlan,
            cutoverMasterGate,
            result,
            switchPlanFileResult,
            fieldEvidenceCollectionPlanFileResult,
            fieldEvidenceCollectionPlanImportResult,
            fieldEvidenceCollectionPlanImportAuditFileResult,
            fieldAcceptancePackageResult,
            cutoverMasterGateEvidenceFileResult,
            operatorHandoffPackageResult,
            operatorHandoffSignOffResult,
            releaseReadinessReviewResult,
            postCutoverRollbackReadinessResult,
            finalAuditResult,
            ResolveInfoBarSeverity(
                switchPlan,
                result,
                importResult,
                switchPlanFileResult,
                fieldEvidenceCollectionPlanFileResult,
                fieldEvidenceCollectionPlanImportResult,
                fieldEvidenceCollectionPlanImportAuditFileResult,
                fieldAcceptancePackageResult,
                cutoverMasterGateEvidenceFileResult,
                operatorHandoffPackageResult,
                operatorHandoffSignOffResult,
                releaseReadinessReviewResult,
                postCutoverRollbackReadinessResult,
                finalAuditResult),
            ResolveInfoBarTitle(
                switchPlan,
                result,
                importResult,
                switchPlanFileResult,
                fieldEvidenceCollectionPlanFileResult,
                fieldEvidenceCollectionPlanImportResult,
                fieldEvidenceCollectionPlanImportAuditFileResult,
                fieldAcceptancePackageResult,
                cutoverMasterGateEvidenceFileResult,
                operatorHandoffPackageResult,
                operatorHandoffSignOffResult,
                releaseReadinessReviewResult,
                postCutoverRollbackReadinessResult,
                finalAuditResult),
            ResolveInfoBarMessage(
                switchPlan,
                result,
                importResult,
                switchPlanFileResult,
                fieldEvidenceCollectionPlanFileResult,
                fieldEvidenceCollectionPlanImportResult,
                fieldEvidenceCollectionPlanImportAuditFileResult,
                fieldAcceptancePackageResult,
                cutoverMasterGateEvidenceFileResult,
                operatorHandoffPackageResult,
                operatorHandoffSignOffResult,
                releaseReadinessReviewResult,
                postCutoverRollbackReadinessResult,
                finalAuditResult),
            FormatManifest(manifest, safetyReview, manualApprovalReview, switchPlan, gapReport, fieldEvidenceCollectionPlan, cutoverMasterGate),
            FormatOperation(
                operationName,
                result,
                importResult,
                switchPlanFileResult,
                fieldEvidenceCollectionPlanFileResult,
                fieldEvidenceCollectionPlanImportResult,
                fieldEvidenceCollectionPlanImportAuditFileResult,
                fieldAcceptancePackageResult,
                cutoverMasterGateEvidenceFileResult,
                operatorHandoffPackageResult,
                operatorHandoffSignOffResult,
                releaseReadinessReviewResult,
                postCutoverRollbackReadinessResult,
                finalAuditResult));
    }

    /// <summary>
    /// Converts page rows to core items. A null sequence becomes empty, null rows are dropped, and
    /// six fields are copied per row, so for example [a, null, b] yields two items. ToArray
    /// materialises the list once, so later services see a fixed snapshot rather than enumerating
    /// the page's sequence again.
    /// </summary>
    private static IReadOnlyList<WinUiMigrationEvidenceManifestItem> ToCoreItems(IEnumerable<MigrationEvidenceInputItem> inputItems)
    {
        return (inputItems ?? Array.Empty<MigrationEvidenceInputItem>())
            .Where(item => item is not null)
            .Select(item => new WinUiMigrationEvidenceManifestItem(
                item.Key,
                item.Required,
                item.Satisfied,
                item.EvidencePath,
                item.EvidenceId,
                item.Note))
            .ToArray();
    }

    /// <summary>
    /// Chooses the info bar severity by checking stages from last to first: final audit, rollback
    /// readiness, release readiness, sign-off, handoff package, master gate file, import audit,
    /// acceptance package, plan import, plan file. The first stage that has a result returns
    /// Warning on failure, Success when ready, and Warning otherwise. The switch plan file, import
    /// and manifest results only add Warning on failure, and the fallback is the switch plan's
    /// readiness.
    /// </summary>
    private static InfoBarSeverity ResolveInfoBarSeverity(
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        WinUiMigrationEvidenceManifestResult? result,
        WinUiMigrationEvidenceImportResult? importResult,
        WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult? switchPlanFileResult,
        WinUiMigrationFieldEvidenceCollectionPlanFileResult? fieldEvidenceCollectionPlanFileResult,
        WinUiMigrationFieldEvidenceCollectionPlanImportResult? fieldEvidenceCollectionPlanImportResult,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? fieldEvidenceCollectionPlanImportAuditFileResult,
        WinUiMigrationFieldAcceptancePackageResult? fieldAcceptancePackageResult,
        WinUiMigrationCutoverMasterGateEvidenceFileResult? cutoverMasterGateEvidenceFileResult,
        WinUiMigrationOperatorHandoffPackageResult? operatorHandoffPackageResult,
        WinUiMigrationOperatorHandoffSignOffResult? operatorHandoffSignOffResult,
        WinUiMigrationReleaseReadinessReviewResult? releaseReadinessReviewResult,
        WinUiMigrationPostCutoverRollbackReadinessResult? postCutoverRollbackReadinessResult,
        WinUiMigrationFinalAuditResult? finalAuditResult)
    {
        // IsSuccess is tested before readiness, so a failed final audit save never shows Success
        // even when its FinalAuditReady is true.
        if (finalAuditResult is not null && !finalAuditResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (finalAuditResult is not null && finalAuditResult.FinalAuditReady)
        {
            return InfoBarSeverity.Success;
        }

        // Any final audit result that is neither failed nor ready is Warning, and once a final
        // audit result exists, nothing below it is examined.
        if (finalAuditResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        // The same three-step pattern repeats for each lower stage. When
        // SavePostCutoverRollbackReadiness also passes a release result, this rollback branch
        // always returns first.
        if (postCutoverRollbackReadinessResult is not null && !postCutoverRollbackReadinessResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (postCutoverRollbackReadinessResult is not null && postCutoverRollbackReadinessResult.PostCutoverRollbackReadinessReady)
        {
            return InfoBarSeverity.Success;
        }

        if (postCutoverRollbackReadinessResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        if (releaseReadinessReviewResult is not null && !releaseReadinessReviewResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (releaseReadinessReviewResult is not null && releaseReadinessReviewResult.ReleaseReadinessReady)
        {
            return InfoBarSeverity.Success;
        }

        if (releaseReadinessReviewResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        if (operatorHandoffSignOffResult is not null && !operatorHandoffSignOffResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (operatorHandoffSignOffResult is not null && operatorHandoffSignOffResult.SignOffReady)
        {
            return InfoBarSeverity.Success;
        }

        if (operatorHandoffSignOffResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        if (operatorHandoffPackageResult is not null && !operatorHandoffPackageResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (operatorHandoffPackageResult is not null && operatorHandoffPackageResult.HandoffReady)
        {
            return InfoBarSeverity.Success;
        }

        if (operatorHandoffPackageResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        if (cutoverMasterGateEvidenceFileResult is not null && !cutoverMasterGateEvidenceFileResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        // For the master gate file, readiness means
        // CanRequestGuardedProductionCutoverImplementationReview.
        if (cutoverMasterGateEvidenceFileResult is not null && cutoverMasterGateEvidenceFileResult.CanRequestGuardedProductionCutoverImplementationReview)
        {
            return InfoBarSeverity.Success;
        }

        if (cutoverMasterGateEvidenceFileResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        if (fieldEvidenceCollectionPlanImportAuditFileResult is not null && !fieldEvidenceCollectionPlanImportAuditFileResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        // An audit counts as Success only when the recorded import succeeded and the field
        // acceptance gate is open; either one false gives Warning.
        if (fieldEvidenceCollectionPlanImportAuditFileResult is not null && fieldEvidenceCollectionPlanImportAuditFileResult.ImportSucceeded && fieldEvidenceCollectionPlanImportAuditFileResult.CanEnterFieldAcceptance)
        {
            return InfoBarSeverity.Success;
        }

        if (fieldEvidenceCollectionPlanImportAuditFileResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        // The acceptance package ranks below the import audit, so when a master gate save passes
        // both, neither is reached because the gate file result returns first.
        if (fieldAcceptancePackageResult is not null && !fieldAcceptancePackageResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (fieldAcceptancePackageResult is not null && fieldAcceptancePackageResult.PackageReady)
        {
            return InfoBarSeverity.Success;
        }

        if (fieldAcceptancePackageResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        if (fieldEvidenceCollectionPlanImportResult is not null && !fieldEvidenceCollectionPlanImportResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (fieldEvidenceCollectionPlanImportResult is not null && fieldEvidenceCollectionPlanImportResult.CanEnterFieldAcceptance)
        {
            return InfoBarSeverity.Success;
        }

        if (fieldEvidenceCollectionPlanImportResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        if (fieldEvidenceCollectionPlanFileResult is not null && !fieldEvidenceCollectionPlanFileResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (fieldEvidenceCollectionPlanFileResult is not null && fieldEvidenceCollectionPlanFileResult.CanEnterFieldAcceptance)
        {
            return InfoBarSeverity.Success;
        }

        if (fieldEvidenceCollectionPlanFileResult is not null)
        {
            return InfoBarSeverity.Warning;
        }

        // A successful switch plan file result does not decide anything and falls through, so
        // after a successful save the plan's own design review readiness picks Success or Warning.
        if (switchPlanFileResult is not null && !switchPlanFileResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (importResult is not null && !importResult.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        if (result is not null && !result.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        // Reached only when no ranked stage has a result and none of the lower three failed, for
        // example on CreateDefaultState or Evaluate.
        return switchPlan.CanRequestProductionCutoverSwitchDesignReview ? InfoBarSeverity.Success : InfoBarSeverity.Warning;
    }

    /// <summary>
    /// Uses the same order and the same tests as ResolveInfoBarSeverity, so title and severity
    /// always describe the same result: "ready" titles pair with Success, and "needs review",
    /// "blocked" and the other not-ready titles pair with Warning.
    /// </summary>
    private static string ResolveInfoBarTitle(
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        WinUiMigrationEvidenceManifestResult? result,
        WinUiMigrationEvidenceImportResult? importResult,
        WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult? switchPlanFileResult,
        WinUiMigrationFieldEvidenceCollectionPlanFileResult? fieldEvidenceCollectionPlanFileResult,
        WinUiMigrationFieldEvidenceCollectionPlanImportResult? fieldEvidenceCollectionPlanImportResult,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? fieldEvidenceCollectionPlanImportAuditFileResult,
        WinUiMigrationFieldAcceptancePackageResult? fieldAcceptancePackageResult,
        WinUiMigrationCutoverMasterGateEvidenceFileResult? cutoverMasterGateEvidenceFileResult,
        WinUiMigrationOperatorHandoffPackageResult? operatorHandoffPackageResult,
        WinUiMigrationOperatorHandoffSignOffResult? operatorHandoffSignOffResult,
        WinUiMigrationReleaseReadinessReviewResult? releaseReadinessReviewResult,
        WinUiMigrationPostCutoverRollbackReadinessResult? postCutoverRollbackReadinessResult,
        WinUiMigrationFinalAuditResult? finalAuditResult)
    {
        if (finalAuditResult is not null && !finalAuditResult.IsSuccess)
        {
            return "Final migration audit needs review";
        }

        if (finalAuditResult is not null && finalAuditResult.FinalAuditReady)
        {
            return "Final migration audit ready";
        }

        if (finalAuditResult is not null)
        {
            return "Final migration audit blocked";
        }

        if (postCutoverRollbackReadinessResult is not null && !postCutoverRollbackReadinessResult.IsSuccess)
        {
            return "Post-cutover rollback readiness needs review";
        }

        if (postCutoverRollbackReadinessResult is not null && postCutoverRollbackReadinessResult.PostCutoverRollbackReadinessReady)
        {
            return "Post-cutover rollback readiness ready";
        }

        if (postCutoverRollbackReadinessResult is not null)
        {
            return "Post-cutover rollback readiness blocked";
        }

        if (releaseReadinessReviewResult is not null && !releaseReadinessReviewResult.IsSuccess)
        {
            return "Release readiness review needs review";
        }

        if (releaseReadinessReviewResult is not null && releaseReadinessReviewResult.ReleaseReadinessReady)
        {
            return "Release readiness review ready";
        }

        if (releaseReadinessReviewResult is not null)
        {
            return "Release readiness review blocked";
        }

        if (operatorHandoffSignOffResult is not null && !operatorHandoffSignOffResult.IsSuccess)
        {
            return "Operator handoff sign-off needs review";
        }

        if (operatorHandoffSignOffResult is not null && operatorHandoffSignOffResult.SignOffReady)
        {
            return "Operator handoff sign-off ready";
        }

        if (operatorHandoffSignOffResult is not null)
        {
            return "Operator handoff sign-off blocked";
        }

        if (operatorHandoffPackageResult is not null && !operatorHandoffPackageResult.IsSuccess)
        {
            return "Operator handoff package needs review";
        }

        if (operatorHandoffPackageResult is not null && operatorHandoffPackageResult.HandoffReady)
        {
            return "Operator handoff package ready";
        }

        if (operatorHandoffPackageResult is not null)
        {
            return "Operator handoff package blocked";
        }

        if (cutoverMasterGateEvidenceFileResult is not null && !cutoverMasterGateEvidenceFileResult.IsSuccess)
        {
            return "Cutover master gate evidence needs review";
        }

        if (cutoverMasterGateEvidenceFileResult is not null && cutoverMasterGateEvidenceFileResult.CanRequestGuardedProductionCutoverImplementationReview)
        {
            return "Cutover master gate evidence ready";
        }

        if (cutoverMasterGateEvidenceFileResult is not null)
        {
            return "Cutover master gate evidence blocked";
        }

        if (fieldEvidenceCollectionPlanImportAuditFileResult is not null && !fieldEvidenceCollectionPlanImportAuditFileResult.IsSuccess)
        {
            return "Field evidence plan import audit needs review";
        }

        if (fieldEvidenceCollectionPlanImportAuditFileResult is not null && fieldEvidenceCollectionPlanImportAuditFileResult.ImportSucceeded && fieldEvidenceCollectionPlanImportAuditFileResult.CanEnterFieldAcceptance)
        {
            return "Field evidence plan import audit ready";
        }

        // An import audit that succeeded but is not ready is titled "saved", paired with Warning,
        // on both the save and the load path.
        if (fieldEvidenceCollectionPlanImportAuditFileResult is not null)
        {
            return "Field evidence plan import audit saved";
        }

        if (fieldAcceptancePackageResult is not null && !fieldAcceptancePackageResult.IsSuccess)
        {
            return "Field acceptance package needs review";
        }

        if (fieldAcceptancePackageResult is not null && fieldAcceptancePackageResult.PackageReady)
        {
            return "Field acceptance package ready";
        }

        if (fieldAcceptancePackageResult is not null)
        {
            return "Field acceptance package blocked";
        }

        if (fieldEvidenceCollectionPlanImportResult is not null && !fieldEvidenceCollectionPlanImportResult.IsSuccess)
        {
            return "Field evidence plan import needs review";
        }

        if (fieldEvidenceCollectionPlanImportResult is not null && fieldEvidenceCollectionPlanImportResult.CanEnterFieldAcceptance)
        {
            return "Field evidence plan imported";
        }

        if (fieldEvidenceCollectionPlanImportResult is not null)
        {
            // A plan import that succeeded without opening the field acceptance gate gets
            // "partially imported", paired with Warning.
            return "Field evidence plan partially imported";
        }

        if (fieldEvidenceCollectionPlanFileResult is not null && !fieldEvidenceCollectionPlanFileResult.IsSuccess)
        {
            return "Field evidence collection plan needs review";
        }

        if (fieldEvidenceCollectionPlanFileResult is not null && fieldEvidenceCollectionPlanFileResult.CanEnterFieldAcceptance)
        {
            return "Field evidence collection plan ready";
        }

        if (fieldEvidenceCollectionPlanFileResult is not null)
        {
            return "Field evidence collection plan blocked";
        }

        if (switchPlanFileResult is not null && !switchPlanFileResult.IsSuccess)
        {
            return "Cutover switch review evidence needs review";
        }

        if (importResult is not null && !importResult.IsSuccess)
        {
            return "Migration evidence import needs review";
        }

        if (result is not null && !result.IsSuccess)
        {
            return "Migration evidence needs review";
        }

        // Same fallback condition as the severity, so "ready" here always goes with Success.
        return switchPlan.CanRequestProductionCutoverSwitchDesignReview
            ? "Cutover switch design review ready"
            : "Cutover switch design review blocked";
    }

    /// <summary>
    /// Returns the Message of the first non-null result in the same order as the title, whether
    /// that result succeeded or not. After a successful switch plan save, for example, the message
    /// comes from the file result while severity and title come from the plan's readiness.
    /// </summary>
    private static string ResolveInfoBarMessage(
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        WinUiMigrationEvidenceManifestResult? result,
        WinUiMigrationEvidenceImportResult? importResult,
        WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult? switchPlanFileResult,
        WinUiMigrationFieldEvidenceCollectionPlanFileResult? fieldEvidenceCollectionPlanFileResult,
        WinUiMigrationFieldEvidenceCollectionPlanImportResult? fieldEvidenceCollectionPlanImportResult,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? fieldEvidenceCollectionPlanImportAuditFileResult,
        WinUiMigrationFieldAcceptancePackageResult? fieldAcceptancePackageResult,
        WinUiMigrationCutoverMasterGateEvidenceFileResult? cutoverMasterGateEvidenceFileResult,
        WinUiMigrationOperatorHandoffPackageResult? operatorHandoffPackageResult,
        WinUiMigrationOperatorHandoffSignOffResult? operatorHandoffSignOffResult,
        WinUiMigrationReleaseReadinessReviewResult? releaseReadinessReviewResult,
        WinUiMigrationPostCutoverRollbackReadinessResult? postCutoverRollbackReadinessResult,
        WinUiMigrationFinalAuditResult? finalAuditResult)
    {
        if (finalAuditResult is not null)
        {
            return finalAuditResult.Message;
        }

        if (postCutoverRollbackReadinessResult is not null)
        {
            return postCutoverRollbackReadinessResult.Message;
        }

        if (releaseReadinessReviewResult is not null)
        {
            return releaseReadinessReviewResult.Message;
        }

        if (operatorHandoffSignOffResult is not null)
        {
            return operatorHandoffSignOffResult.Message;
        }

        if (operatorHandoffPackageResult is not null)
        {
            return operatorHandoffPackageResult.Message;
        }

        if (cutoverMasterGateEvidenceFileResult is not null)
        {
            return cutoverMasterGateEvidenceFileResult.Message;
        }

        if (fieldEvidenceCollectionPlanImportAuditFileResult is not null)
        {
            return fieldEvidenceCollectionPlanImportAuditFileResult.Message;
        }

        if (fieldAcceptancePackageResult is not null)
        {
            return fieldAcceptancePackageResult.Message;
        }

        if (fieldEvidenceCollectionPlanImportResult is not null)
        {
            return fieldEvidenceCollectionPlanImportResult.Message;
        }

        if (fieldEvidenceCollectionPlanFileResult is not null)
        {
            return fieldEvidenceCollectionPlanFileResult.Message;
        }

        if (switchPlanFileResult is not null)
        {
            return switchPlanFileResult.Message;
        }

        if (importResult is not null)
        {
            return importResult.Message;
        }

        if (result is not null)
        {
            return result.Message;
        }

        return switchPlan.Message;
    }

    private static string FormatManifest(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationCutoverSafetyReview safetyReview,
        WinUiMigrationManualApprovalReview manualApprovalReview,
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        WinUiMigrationEvidenceGapReport gapReport,
        WinUiMigrationFieldEvidenceCollectionPlan fieldEvidenceCollectionPlan,
        WinUiMigrationCutoverMasterGate cutoverMasterGate)
    {
        // "required" counts required items, and "satisfied" counts only items that are both
        // required and satisfied. For example, three items with two required, one of them
        // satisfied, plus a satisfied optional item print "1/2 satisfied". Both counts use
        // InvariantCulture so digits do not depend on the user's locale.
        var required = manifest.Items.Count(item => item.Required);
        var satisfied = manifest.Items.Count(item => item.Required && item.Satisfied);
        var builder = new StringBuilder();
        // FormatEmpty prints "none" for a blank evidence ID or stop reason, so every label always
        // has a value after it.
        builder.AppendLine($"Evidence ID: {FormatEmpty(manifest.EvidenceId)}");
        builder.AppendLine($"Field acceptance: {(manifest.CanEnterFieldAcceptance ? "ready" : "blocked")}");
        builder.AppendLine($"Required evidence: {satisfied.ToString(CultureInfo.InvariantCulture)}/{required.ToString(CultureInfo.InvariantCulture)} satisfied");
        builder.AppendLine($"Production writes disabled: {FormatBoolean(manifest.WinUiProductionWritesRemainDisabled)}");
        builder.AppendLine($"Real input disabled: {FormatBoolean(manifest.WinUiRealInputRemainsDisabled)}");
        builder.AppendLine($"Stop reason: {FormatEmpty(manifest.StopReason)}");
        builder.AppendLine();
        builder.AppendLine("Evidence items:");
        // Each item prints as "- key: satisfied" or "- key: pending", followed by ", ID" and ",
        // path" only when those are not blank. For example, a satisfied item with an ID and no
        // path gives "- k: satisfied, id1".
        foreach (var item in manifest.Items)
        {
            builder.Append("- ");
            builder.Append(item.Key);
            builder.Append(": ");
            builder.Append(item.Satisfied ? "satisfied" : "pending");
            if (!string.IsNullOrWhiteSpace(item.EvidenceId))
            {
                builder.Append(", ");
                builder.Append(item.EvidenceId);
            }

            if (!string.IsNullOrWhiteSpace(item.EvidencePath))
            {
                builder.Append(", ");
                builder.Append(item.EvidencePath);
            }

            builder.AppendLine();
        }

        builder.AppendLine();
        builder.AppendLine("Evidence gap report:");
        builder.AppendLine($"Gap report evidence ID: {FormatEmpty(gapReport.EvidenceId)}");
        builder.AppendLine($"Field acceptance gate: {(gapReport.CanEnterFieldAcceptance ? "ready" : "blocked")}");
        builder.AppendLine($"Open gaps: {gapReport.OpenGapCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Required evidence gaps: {gapReport.RequiredEvidenceGapCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Missing evidence paths: {gapReport.MissingEvidencePathCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Missing evidence IDs: {gapReport.MissingEvidenceIdCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Safety gaps: {gapReport.SafetyGapCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Gap report stop reason: {FormatEmpty(gapReport.StopReason)}");
        // Checklist lines from each evaluated panel are printed as given, each prefixed with "- ".
        foreach (var line in gapReport.ChecklistLines)
        {
            builder.Append("- ");
            builder.AppendLine(line);
        }

        // The "Open gap actions" header is printed only when the gap report has items. Each gap
        // line always ends with the item's stop reason, even a blank one.
        if (gapReport.Items.Count > 0)
        {
            builder.AppendLine("Open gap actions:");
            foreach (var item in gapReport.Items)
            {
                builder.Append("- ");
                builder.Append(item.Key);
                builder.Append(": ");
                builder.Append(item.Category);
                builder.Append(", ");
                builder.Append(item.Action);
                builder.Append(", ");
                builder.AppendLine(item.StopReason);
            }
        }

        builder.AppendLine();
        builder.AppendLine("Field evidence collection plan:");
        builder.AppendLine($"Collection plan evidence ID: {FormatEmpty(fieldEvidenceCollectionPlan.EvidenceId)}");
        builder.AppendLine($"Field evidence collection: {(fieldEvidenceCollectionPlan.CanCollectFieldEvidence ? "ready" : "blocked")}");
        builder.AppendLine($"Field acceptance gate: {(fieldEvidenceCollectionPlan.CanEnterFieldAcceptance ? "ready" : "blocked")}");
        builder.AppendLine($"Open collection items: {fieldEvidenceCollectionPlan.OpenItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Safety items: {fieldEvidenceCollectionPlan.BlockedSafetyItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Missing evidence paths: {fieldEvidenceCollectionPlan.MissingEvidencePathCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Missing evidence IDs: {fieldEvidenceCollectionPlan.MissingEvidenceIdCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Production cutover command enabled: {FormatBoolean(fieldEvidenceCollectionPlan.ProductionCutoverCommandEnabled)}");
        builder.AppendLine($"Collection plan stop reason: {FormatEmpty(fieldEvidenceCollectionPlan.StopReason)}");
        foreach (var line in fieldEvidenceCollectionPlan.ChecklistLines)
        {
            builder.Append("- ");
            builder.AppendLine(line);
        }

        // The "Collection actions" header is printed only when the plan has items. Each line shows
        // complete or open, category and action, and adds the stop reason only when it is not
        // blank, unlike the gap lines above.
        if (fieldEvidenceCollectionPlan.Items.Count > 0)
        {
            builder.AppendLine("Collection actions:");
            foreach (var item in fieldEvidenceCollectionPlan.Items)
            {
                builder.Append("- ");
                builder.Append(item.Key);
                builder.Append(": ");
                builder.Append(item.Completed ? "complete" : "open");
                builder.Append(", ");
                builder.Append(item.Category);
                builder.Append(", ");
                builder.Append(item.Action);
                if (!string.IsNullOrWhiteSpace(item.StopReason))
                {
                    builder.Append(", ");
                    builder.Append(item.StopReason);
                }

                builder.AppendLine();
            }
        }

        // The sections always appear in this order: manifest, gap report, collection plan, safety
        // review, manual approval, switch plan, master gate, with one blank line between sections.
        builder.AppendLine();
        builder.AppendLine("Cutover safety review:");
        builder.AppendLine($"Safety evidence ID: {FormatEmpty(safetyReview.EvidenceId)}");
        builder.AppendLine($"Cutover review: {(safetyReview.CanRequestProductionCutoverReview ? "ready" : "blocked")}");
        builder.AppendLine($"Future cutover switch required: {FormatBoolean(safetyReview.RequiresFutureProductionCutoverSwitch)}");
        builder.AppendLine($"Production cutover command enabled: {FormatBoolean(safetyReview.WinUiProductionCutoverCommandCanExecute)}");
        builder.AppendLine($"Safety stop reason: {FormatEmpty(safetyReview.StopReason)}");
        foreach (var line in safetyReview.ChecklistLines)
        {
            builder.Append("- ");
            builder.AppendLine(line);
        }

        builder.AppendLine();
        builder.AppendLine("Manual approval review:");
        builder.AppendLine($"Manual approval evidence ID: {FormatEmpty(manualApprovalReview.EvidenceId)}");
        builder.AppendLine($"Manual approval review: {(manualApprovalReview.CanRequestManualCutoverApprovalReview ? "ready" : "blocked")}");
        builder.AppendLine($"Rollback reviewed: {FormatBoolean(manualApprovalReview.RollbackPlanReviewed)}");
        builder.AppendLine($"Operator sign-off recorded: {FormatBoolean(manualApprovalReview.OperatorSignOffRecorded)}");
        builder.AppendLine($"Production cutover command enabled: {FormatBoolean(manualApprovalReview.WinUiProductionCutoverCommandCanExecute)}");
        builder.AppendLine($"Manual approval stop reason: {FormatEmpty(manualApprovalReview.StopReason)}");
        foreach (var line in manualApprovalReview.ChecklistLines)
        {
            builder.Append("- ");
            builder.AppendLine(line);
        }

        builder.AppendLine();
        builder.AppendLine("Production cutover switch design review:");
        builder.AppendLine($"Switch plan evidence ID: {FormatEmpty(switchPlan.EvidenceId)}");
        builder.AppendLine($"Switch design review: {(switchPlan.CanRequestProductionCutoverSwitchDesignReview ? "ready" : "blocked")}");
        builder.AppendLine($"Candidate package evidence ID: {FormatEmpty(switchPlan.CandidatePackageEvidenceId)}");
        builder.AppendLine($"Rollback command reviewed: {FormatBoolean(switchPlan.RollbackCommandReviewed)}");
        builder.AppendLine($"Operator confirmation accepted: {FormatBoolean(switchPlan.OperatorConfirmationAccepted)}");
        builder.AppendLine($"Production cutover command enabled: {FormatBoolean(switchPlan.WinUiProductionCutoverCommandCanExecute)}");
        builder.AppendLine($"Future guarded implementation required: {FormatBoolean(switchPlan.RequiresFutureGuardedProductionCutoverImplementation)}");
        builder.AppendLine($"Switch plan stop reason: {FormatEmpty(switchPlan.StopReason)}");
        foreach (var line in switchPlan.ChecklistLines)
        {
            builder.Append("- ");
            builder.AppendLine(line);
        }

        builder.AppendLine();
        builder.AppendLine("Cutover master gate:");
        builder.AppendLine($"Master gate evidence ID: {FormatEmpty(cutoverMasterGate.EvidenceId)}");
        builder.AppendLine($"Guarded production implementation review: {(cutoverMasterGate.CanRequestGuardedProductionCutoverImplementationReview ? "ready" : "blocked")}");
        builder.AppendLine($"Manifest ready: {FormatBoolean(cutoverMasterGate.ManifestReady)}");
        builder.AppendLine($"Gap report clear: {FormatBoolean(cutoverMasterGate.GapReportClear)}");
        builder.AppendLine($"Cutover safety review ready: {FormatBoolean(cutoverMasterGate.CutoverSafetyReviewReady)}");
        builder.AppendLine($"Manual approval review ready: {FormatBoolean(cutoverMasterGate.ManualApprovalReviewReady)}");
        builder.AppendLine($"Switch design review ready: {FormatBoolean(cutoverMasterGate.SwitchDesignReviewReady)}");
        builder.AppendLine($"Field acceptance package ready: {FormatBoolean(cutoverMasterGate.FieldAcceptancePackageReady)}");
        builder.AppendLine($"Field evidence import audit ready: {FormatBoolean(cutoverMasterGate.FieldEvidenceImportAuditReady)}");
        builder.AppendLine($"Production writes disabled: {FormatBoolean(cutoverMasterGate.ProductionWritesDisabled)}");
        builder.AppendLine($"Real input disabled: {FormatBoolean(cutoverMasterGate.RealInputDisabled)}");
        builder.AppendLine($"Production cutover command enabled: {FormatBoolean(cutoverMasterGate.WinUiProductionCutoverCommandCanExecute)}");
        builder.AppendLine($"Production cutover command must remain disabled: {FormatBoolean(cutoverMasterGate.WinUiProductionCutoverCommandMustRemainDisabled)}");
        builder.AppendLine($"Future guarded implementation required: {FormatBoolean(cutoverMasterGate.FutureGuardedProductionCutoverImplementationRequired)}");
        // The missing keys are joined with ", ". An empty list joins to an empty string, which
        // FormatEmpty prints as "none".
        builder.AppendLine($"Missing master gate keys: {FormatEmpty(string.Join(", ", cutoverMasterGate.MissingMasterGateKeys))}");
        builder.AppendLine($"Master gate stop reason: {FormatEmpty(cutoverMasterGate.StopReason)}");
        foreach (var line in cutoverMasterGate.ChecklistLines)
        {
            builder.Append("- ");
            builder.AppendLine(line);
        }

        // Every line was written with AppendLine, so TrimEnd removes the final line break and any
        // trailing whitespace of the last checklist line.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Chooses one formatter using the same order as the info bar resolvers, so the operation text
    /// always describes the result that decided the message. The manifest save or load result is
    /// formatted inline at the end.
    /// </summary>
    private static string FormatOperation(
        string operationName,
        WinUiMigrationEvidenceManifestResult? result,
        WinUiMigrationEvidenceImportResult? importResult,
        WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult? switchPlanFileResult,
        WinUiMigrationFieldEvidenceCollectionPlanFileResult? fieldEvidenceCollectionPlanFileResult,
        WinUiMigrationFieldEvidenceCollectionPlanImportResult? fieldEvidenceCollectionPlanImportResult,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? fieldEvidenceCollectionPlanImportAuditFileResult,
        WinUiMigrationFieldAcceptancePackageResult? fieldAcceptancePackageResult,
        WinUiMigrationCutoverMasterGateEvidenceFileResult? cutoverMasterGateEvidenceFileResult,
        WinUiMigrationOperatorHandoffPackageResult? operatorHandoffPackageResult,
        WinUiMigrationOperatorHandoffSignOffResult? operatorHandoffSignOffResult,
        WinUiMigrationReleaseReadinessReviewResult? releaseReadinessReviewResult,
        WinUiMigrationPostCutoverRollbackReadinessResult? postCutoverRollbackReadinessResult,
        WinUiMigrationFinalAuditResult? finalAuditResult)
    {
        if (finalAuditResult is not null)
        {
            return FormatFinalAuditOperation(operationName, finalAuditResult);
        }

        if (postCutoverRollbackReadinessResult is not null)
        {
            return FormatPostCutoverRollbackReadinessOperation(operationName, postCutoverRollbackReadinessResult);
        }

        if (releaseReadinessReviewResult is not null)
        {
            return FormatReleaseReadinessReviewOperation(operationName, releaseReadinessReviewResult);
        }

        if (operatorHandoffSignOffResult is not null)
        {
            return FormatOperatorHandoffSignOffOperation(operationName, operatorHandoffSignOffResult);
        }

        if (operatorHandoffPackageResult is not null)
        {
            return FormatOperatorHandoffPackageOperation(operationName, operatorHandoffPackageResult);
        }

        if (cutoverMasterGateEvidenceFileResult is not null)
        {
            return FormatCutoverMasterGateEvidenceOperation(operationName, cutoverMasterGateEvidenceFileResult);
        }

        if (fieldEvidenceCollectionPlanImportAuditFileResult is not null)
        {
            return FormatFieldEvidencePlanImportAuditOperation(operationName, fieldEvidenceCollectionPlanImportAuditFileResult);
        }

        if (fieldAcceptancePackageResult is not null)
        {
            return FormatFieldAcceptancePackageOperation(operationName, fieldAcceptancePackageResult);
        }

        if (fieldEvidenceCollectionPlanImportResult is not null)
        {
            return FormatFieldEvidencePlanImportOperation(operationName, fieldEvidenceCollectionPlanImportResult);
        }

        if (fieldEvidenceCollectionPlanFileResult is not null)
        {
            return FormatFieldEvidencePlanFileOperation(operationName, fieldEvidenceCollectionPlanFileResult);
        }

        if (switchPlanFileResult is not null)
        {
            return FormatSwitchPlanFileOperation(operationName, switchPlanFileResult);
        }

        if (importResult is not null)
        {
            return FormatImportOperation(operationName, importResult);
        }

        // With no result at all, the text is just the operation name, for example "Evaluate: not
        // saved or loaded.".
        if (result is null)
        {
            return operationName + ": not saved or loaded.";
        }

        var builder = new StringBuilder();
        // A manifest save or load prints "complete" or "blocked", then message, folder, summary
        // path, manifest path and byte count.
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Manifest: {FormatEmpty(result.ManifestPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        // The last line is added with Append rather than AppendLine, so the text has no trailing
        // line break; every formatter below ends the same way.
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// Plan import reports "needs review" rather than "blocked" on failure. Its folder comes from
    /// the nested plan file result, and a missing plan file result prints "none".
    /// </summary>
    private static string FormatFieldEvidencePlanImportOperation(string operationName, WinUiMigrationFieldEvidenceCollectionPlanImportResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "needs review")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.PlanFileResult?.DirectoryPath ?? string.Empty)}");
        builder.AppendLine($"Plan items: {result.PlanItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Applied: {result.AppliedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Skipped: {result.SkippedPlanItemCount.ToString(CultureInfo.InvariantCulture)}");
        // Printed as imported/attempted, for example "3/5", followed by the failed count on its
        // own line.
        builder.AppendLine($"Loadable imported: {result.LoadableImportedItemCount.ToString(CultureInfo.InvariantCulture)}/{result.LoadableAttemptedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Loadable failed: {result.LoadableFailedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Field acceptance gate: {FormatBoolean(result.CanEnterFieldAcceptance)}");
        // Applied keys are listed without reasons, and skipped keys with their stop reasons.
        // FormatPlanImportKeys caps each list at eight entries.
        builder.AppendLine($"Applied keys: {FormatPlanImportKeys(result.ItemResults.Where(item => item.Applied), includeStopReason: false)}");
        builder.AppendLine($"Skipped keys: {FormatPlanImportKeys(result.ItemResults.Where(item => !item.Applied), includeStopReason: true)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// Prints everything the plan import formatter shows, adds the audit file's folder, summary
    /// path, review path, byte count and evidence ID, and adds whether the recorded import
    /// succeeded.
    /// </summary>
    private static string FormatFieldEvidencePlanImportAuditOperation(
        string operationName,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Import succeeded: {FormatBoolean(result.ImportSucceeded)}");
        builder.AppendLine($"Field acceptance gate: {FormatBoolean(result.CanEnterFieldAcceptance)}");
        builder.AppendLine($"Plan items: {result.PlanItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Applied: {result.AppliedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Skipped: {result.SkippedPlanItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Loadable imported: {result.LoadableImportedItemCount.ToString(CultureInfo.InvariantCulture)}/{result.LoadableAttemptedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Loadable failed: {result.LoadableFailedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Applied keys: {FormatPlanImportKeys(result.ItemResults.Where(item => item.Applied), includeStopReason: false)}");
        builder.AppendLine($"Skipped keys: {FormatPlanImportKeys(result.ItemResults.Where(item => !item.Applied), includeStopReason: true)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// For a plan file, "Collection ready" and "Field acceptance gate" are printed separately,
    /// followed by the open item count and the two missing-field counts.
    /// </summary>
    private static string FormatFieldEvidencePlanFileOperation(string operationName, WinUiMigrationFieldEvidenceCollectionPlanFileResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Collection ready: {FormatBoolean(result.CanCollectFieldEvidence)}");
        builder.AppendLine($"Field acceptance gate: {FormatBoolean(result.CanEnterFieldAcceptance)}");
        builder.AppendLine($"Open items: {result.OpenItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Missing evidence paths: {result.MissingEvidencePathCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Missing evidence IDs: {result.MissingEvidenceIdCount.ToString(CultureInfo.InvariantCulture)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// For an acceptance package, prints package readiness and the open gap count after the usual
    /// file fields.
    /// </summary>
    private static string FormatFieldAcceptancePackageOperation(string operationName, WinUiMigrationFieldAcceptancePackageResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Package ready: {FormatBoolean(result.PackageReady)}");
        builder.AppendLine($"Open gaps: {result.OpenGapCount.ToString(CultureInfo.InvariantCulture)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// For a master gate file, prints the guarded implementation flag, the open gap count and the
    /// missing gate keys. An empty key list prints "none".
    /// </summary>
    private static string FormatCutoverMasterGateEvidenceOperation(string operationName, WinUiMigrationCutoverMasterGateEvidenceFileResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Guarded implementation review: {FormatBoolean(result.CanRequestGuardedProductionCutoverImplementationReview)}");
        builder.AppendLine($"Open gaps: {result.OpenGapCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Missing master gate keys: {FormatEmpty(string.Join(", ", result.MissingMasterGateKeys))}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    private static string FormatOperatorHandoffPackageOperation(string operationName, WinUiMigrationOperatorHandoffPackageResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Handoff ready: {FormatBoolean(result.HandoffReady)}");
        // Prints the number of files listed in IncludedFiles, not their names.
        builder.AppendLine($"Included files: {result.IncludedFiles.Count.ToString(CultureInfo.InvariantCulture)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// For a sign-off, prints the sign-off readiness, the handoff package evidence ID it refers to,
    /// and whether the production cutover command is disabled.
    /// </summary>
    private static string FormatOperatorHandoffSignOffOperation(string operationName, WinUiMigrationOperatorHandoffSignOffResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Sign-off ready: {FormatBoolean(result.SignOffReady)}");
        builder.AppendLine($"Handoff package: {FormatEmpty(result.HandoffPackageEvidenceId)}");
        builder.AppendLine($"Production cutover command disabled: {FormatBoolean(result.ProductionCutoverCommandDisabled)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// For release readiness, prints the referenced sign-off evidence ID, one readiness line for
    /// each of the four documents, and the two cutover command flags.
    /// </summary>
    private static string FormatReleaseReadinessReviewOperation(string operationName, WinUiMigrationReleaseReadinessReviewResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Release readiness ready: {FormatBoolean(result.ReleaseReadinessReady)}");
        builder.AppendLine($"Operator sign-off: {FormatEmpty(result.OperatorHandoffSignOffEvidenceId)}");
        builder.AppendLine($"Release notes ready: {FormatBoolean(result.ReleaseNotesReady)}");
        builder.AppendLine($"Rollback instructions ready: {FormatBoolean(result.RollbackInstructionsReady)}");
        builder.AppendLine($"Installer package decision ready: {FormatBoolean(result.InstallerPackageDecisionReady)}");
        builder.AppendLine($"Final operator instructions ready: {FormatBoolean(result.FinalOperatorInstructionsReady)}");
        builder.AppendLine($"Production cutover command disabled: {FormatBoolean(result.ProductionCutoverCommandDisabled)}");
        builder.AppendLine($"Future guarded implementation required: {FormatBoolean(result.FutureGuardedProductionCutoverImplementationRequired)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// For rollback readiness, prints the main readiness flags, whether WinForms fallback artifacts
    /// were retained, and the three cutover command lines, where "can execute" and "must remain
    /// disabled" are printed separately.
    /// </summary>
    private static string FormatPostCutoverRollbackReadinessOperation(string operationName, WinUiMigrationPostCutoverRollbackReadinessResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Rollback readiness ready: {FormatBoolean(result.PostCutoverRollbackReadinessReady)}");
        builder.AppendLine($"Release readiness review ready: {FormatBoolean(result.ReleaseReadinessReviewReady)}");
        builder.AppendLine($"Post-cutover smoke ready: {FormatBoolean(result.PostCutoverSmokeReady)}");
        builder.AppendLine($"Rollback command review ready: {FormatBoolean(result.RollbackCommandReviewReady)}");
        builder.AppendLine($"Rollback runbook execution ready: {FormatBoolean(result.RollbackRunbookExecutionReady)}");
        builder.AppendLine($"WinForms fallback retained: {FormatBoolean(result.WinFormsFallbackArtifactsRetained)}");
        builder.AppendLine($"Production cutover command disabled: {FormatBoolean(result.ProductionCutoverCommandDisabled)}");
        builder.AppendLine($"WinUI production cutover command can execute: {FormatBoolean(result.WinUiProductionCutoverCommandCanExecute)}");
        builder.AppendLine($"WinUI production cutover command must remain disabled: {FormatBoolean(result.WinUiProductionCutoverCommandMustRemainDisabled)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// For the final audit, prints one line per readiness and pass/fail flag, followed by the
    /// safety and cutover command flags. All booleans go through FormatBoolean, so they read yes or
    /// no.
    /// </summary>
    private static string FormatFinalAuditOperation(string operationName, WinUiMigrationFinalAuditResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Evidence ID: {FormatEmpty(result.EvidenceId)}");
        builder.AppendLine($"Final audit ready: {FormatBoolean(result.FinalAuditReady)}");
        builder.AppendLine($"Operator-machine evidence ready: {FormatBoolean(result.OperatorMachineEvidenceReady)}");
        builder.AppendLine($"Release readiness ready: {FormatBoolean(result.ReleaseReadinessReviewReady)}");
        builder.AppendLine($"Post-cutover rollback readiness ready: {FormatBoolean(result.PostCutoverRollbackReadinessReady)}");
        builder.AppendLine($"WinForms baseline build passed: {FormatBoolean(result.WinFormsBaselineBuildPassed)}");
        builder.AppendLine($"WinUI build passed: {FormatBoolean(result.WinUiBuildPassed)}");
        builder.AppendLine($"Core parity harness passed: {FormatBoolean(result.CoreParityHarnessPassed)}");
        builder.AppendLine($"Review-only guardrails passed: {FormatBoolean(result.ReviewOnlyGuardrailsPassed)}");
        builder.AppendLine($"Beta smoke passed: {FormatBoolean(result.BetaSmokePassed)}");
        builder.AppendLine($"Side-by-side pilot evidence ready: {FormatBoolean(result.SideBySidePilotEvidenceReady)}");
        builder.AppendLine($"Production cutover implementation review ready: {FormatBoolean(result.ProductionCutoverImplementationReviewReady)}");
        builder.AppendLine($"Rollback archive ready: {FormatBoolean(result.RollbackArchiveReady)}");
        builder.AppendLine($"User production cutover acceptance ready: {FormatBoolean(result.UserProductionCutoverAcceptanceReady)}");
        builder.AppendLine($"Reviewer sign-off: {FormatBoolean(result.ReviewerSignOffRecorded)}");
        builder.AppendLine($"Production writes disabled: {FormatBoolean(result.ProductionWritesDisabled)}");
        builder.AppendLine($"Real input disabled: {FormatBoolean(result.RealInputDisabled)}");
        builder.AppendLine($"Production cutover command disabled: {FormatBoolean(result.ProductionCutoverCommandDisabled)}");
        builder.AppendLine($"WinUI production cutover command can execute: {FormatBoolean(result.WinUiProductionCutoverCommandCanExecute)}");
        builder.AppendLine($"WinUI production cutover command must remain disabled: {FormatBoolean(result.WinUiProductionCutoverCommandMustRemainDisabled)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// A switch plan file reports only file details. Its evidence ID and readiness appear in the
    /// switch plan section of the manifest text instead.
    /// </summary>
    private static string FormatSwitchPlanFileOperation(string operationName, WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "blocked")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Folder: {FormatEmpty(result.DirectoryPath)}");
        builder.AppendLine($"Summary: {FormatEmpty(result.SummaryPath)}");
        builder.AppendLine($"Review: {FormatEmpty(result.ReviewPath)}");
        builder.AppendLine($"Bytes: {result.BytesWritten.ToString(CultureInfo.InvariantCulture)}");
        builder.Append($"Stop reason: {FormatEmpty(result.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// Each import item prints as "loaded" or "skipped" depending on Attempted, then satisfied or
    /// pending, then its evidence ID and stop reason when not blank.
    /// </summary>
    private static string FormatImportOperation(string operationName, WinUiMigrationEvidenceImportResult result)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{operationName}: {(result.IsSuccess ? "complete" : "needs review")}");
        builder.AppendLine($"Message: {FormatEmpty(result.Message)}");
        builder.AppendLine($"Imported: {result.ImportedItemCount.ToString(CultureInfo.InvariantCulture)}/{result.AttemptedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Failed: {result.FailedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Skipped: {result.SkippedItemCount.ToString(CultureInfo.InvariantCulture)}");
        builder.AppendLine($"Stop reason: {FormatEmpty(result.StopReason)}");
        builder.AppendLine("Items:");
        foreach (var item in result.ItemResults)
        {
            builder.Append("- ");
            builder.Append(item.Key);
            builder.Append(": ");
            builder.Append(item.Attempted ? "loaded" : "skipped");
            builder.Append(", ");
            builder.Append(item.Satisfied ? "satisfied" : "pending");
            if (!string.IsNullOrWhiteSpace(item.EvidenceId))
            {
                builder.Append(", ");
                builder.Append(item.EvidenceId);
            }

            if (!string.IsNullOrWhiteSpace(item.StopReason))
            {
                builder.Append(", ");
                builder.Append(item.StopReason);
            }

            builder.AppendLine();
        }

        // The item loop ends every line with AppendLine, so TrimEnd drops the final break; an
        // empty item list leaves "Items:" as the last line.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Lines are joined with "\n", not Environment.NewLine. The three safety flags map true to
    /// "Disabled", so a true flag reads as the safe state. The notice and message are appended as
    /// given, and string.Join treats a null element as an empty string.
    /// </summary>
    private static string BuildOperatorMachineEvidenceSummary(WinUiMigrationOperatorMachineEvidenceStatus evidenceStatus)
    {
        return string.Join(
            "\n",
            "Read-only evidence folder check: Enabled",
            "Evidence readiness: " +
                FormatState(
                    evidenceStatus.AllRequiredEvidenceReady,
                    "Ready for field acceptance review",
                    "Waiting for real operator-machine evidence"),
            "Production writes: " +
                FormatState(
                    evidenceStatus.ProductionWritesRemainDisabled,
                    "Disabled",
                    "Enabled"),
            "Real input: " +
                FormatState(
                    evidenceStatus.WinUiRealInputRemainsDisabled,
                    "Disabled",
                    "Enabled"),
            "Production cutover command: " +
                FormatState(
                    evidenceStatus.ProductionCutoverCommandDisabled,
                    "Disabled",
                    "Enabled"),
            "Runtime/library files create Ready evidence: " +
                FormatState(
                    evidenceStatus.RuntimeLibraryFilesCreateReadyEvidence,
                    "Yes",
                    "No"),
            evidenceStatus.RuntimeLibraryEvidenceNotice,
            evidenceStatus.Message);
    }

    private static string FormatOperatorMachineEvidenceItem(WinUiMigrationOperatorMachineEvidenceStatusItem item)
    {
        // Ready takes precedence over Loaded. For example, an item that is loaded but not ready,
        // with a blank evidence ID and stop reason "x", gives "Label: loaded; review needed;
        // folder=…; evidence=no evidence ID; reason=x; " followed by its detail. The folder and
        // detail are not passed through FormatEmpty, so blank values print as nothing.
        var state = item.Ready ? "ready" : item.Loaded ? "loaded; review needed" : "missing or blocked";
        var evidence = string.IsNullOrWhiteSpace(item.EvidenceId) ? "no evidence ID" : item.EvidenceId;
        var reason = string.IsNullOrWhiteSpace(item.StopReason) ? "none" : item.StopReason;
        return item.Label + ": " + state + "; folder=" + item.DirectoryPath + "; evidence=" + evidence + "; reason=" + reason + "; " + item.Detail;
    }

    /// <summary>
    /// Fixed guidance text with the two folder paths taken from the status.
    /// </summary>
    private static string BuildOperatorMachineEvidenceChecklist(WinUiMigrationOperatorMachineEvidenceStatus evidenceStatus)
    {
        var builder = new StringBuilder();
        builder.AppendLine("Gate 2 required files and command");
        builder.Append("EnvironmentSmokeMatrixEvidence folder: ");
        builder.AppendLine(FormatEmpty(evidenceStatus.EnvironmentSmokeMatrix.DirectoryPath));
        builder.Append("Required files: ");
        builder.Append(EnvironmentSmokeMatrixFileName);
        builder.Append("; ");
        builder.AppendLine(EnvironmentSmokeMatrixSummaryFileName);
        builder.Append("LineCaptureEvidence folder: ");
        builder.AppendLine(FormatEmpty(evidenceStatus.LineCaptureBundle.DirectoryPath));
        builder.Append("Required files: ");
        builder.Append(LineFriendsFileName);
        builder.Append("; ");
        builder.Append(LineFriendsCaptureStatusFileName);
        builder.Append("; ");
        builder.AppendLine(LineCaptureParityGateFileName);
        // Each folder is inserted between double quotes in the command line, and a blank folder
        // appears as "none" inside the quotes.
        builder.Append("Strict validation command: .\\Test-WinUIOperatorEvidence.ps1 -EnvironmentEvidenceDir \"");
        builder.Append(FormatEmpty(evidenceStatus.EnvironmentSmokeMatrix.DirectoryPath));
        builder.Append("\" -LineCaptureEvidenceDir \"");
        builder.Append(FormatEmpty(evidenceStatus.LineCaptureBundle.DirectoryPath));
        builder.AppendLine("\"");
        builder.AppendLine("Required result: Ready=True without -AllowBlocked");
        builder.AppendLine("Environment matrix next action: use Screen Settings > Detect Machine, then Save Environment Evidence, on each real DPI, monitor, and permission condition.");
        builder.AppendLine("Environment matrix safety: do not manually mark unobserved DPI, monitor, or administrator conditions as passed; blocked cases keep Gate 2 Ready=False.");
        builder.AppendLine("Return packet checker: .\\CHECK_GATE2_RETURN_PACKET_READY.cmd");
        builder.AppendLine("Return packet required result: ReturnPacketReady=True with Gate2StrictValidationReceiptReady=True");
        // This placement line repeats the five file names as literal text and does not read the
        // constants above.
        builder.AppendLine("Return packet placements: package root=gate2_strict_validation_receipt_prepared.tsv; EnvironmentSmokeMatrixEvidence=environment_smoke_matrix.tsv, environment_smoke_matrix_summary.txt; LineCaptureEvidence=line_friends.txt, line_friends_capture_status.txt, line_capture_parity_gate.txt");
        builder.AppendLine("Missing returned files keep ReturnPacketReady=False and do not enable Start, Stop, real input, production writes, production cutover, release tags, or formal handoff.");
        builder.AppendLine("Status bundle and preparation package are review aids only; they are not Ready=True evidence.");
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// The text is the same on every call and does not depend on the status; it lists gates 1 to 7
    /// and the no-go line.
    /// </summary>
    private static string BuildOperatorMachineEvidenceGateSequence()
    {
        return string.Join(
            Environment.NewLine,
            "Master gate sequence",
            "Gate 1 Local Beta Integrity: review-only validation available.",
            "Gate 2 Operator Evidence Strict Readiness: current blocker; require Ready=True without -AllowBlocked.",
            "Gate 3 Field Review Evidence: blocked until Gate 2 passes.",
            "Gate 4 Field Acceptance Package: blocked until field review evidence is archived.",
            "Gate 5 Cutover Master Gate: WinForms AGT.exe remains production baseline and rollback target.",
            "Gate 6 Guarded Production Implementation Review: separate review required before real input or production writes.",
            "Gate 7 Post-cutover Rollback Readiness: blocked until production cutover smoke and rollback proof are archived.",
            "No-go: Start, Stop, real input, production writes, installer replacement, and production cutover stay disabled.");
    }

    private static MigrationOperatorMachineEvidencePageStatus BuildOperatorMachineEvidencePageStatus(
        WinUiMigrationOperatorMachineEvidenceStatus status,
        string operationSummary)
    {
        // Combines the status with its summary, checklist, gate sequence and one formatted line
        // per item. ToArray formats all items at construction, so the page receives a fixed list.
        return new MigrationOperatorMachineEvidencePageStatus(
            status,
            BuildOperatorMachineEvidenceSummary(status),
            BuildOperatorMachineEvidenceChecklist(status),
            BuildOperatorMachineEvidenceGateSequence(),
            status.Items.Select(FormatOperatorMachineEvidenceItem).ToArray(),
            operationSummary);
    }

    /// <summary>
    /// Key=Value lines in the same True/False style as CheckOperatorMachineEvidence. The result's
    /// Message is appended last without a label, and TrimEnd removes trailing whitespace when the
    /// message is empty.
    /// </summary>
    private static string FormatOperatorMachineEvidenceStatusOperation(
        string operationName,
        WinUiMigrationOperatorMachineEvidenceStatusFileResult result)
    {
        var builder = new StringBuilder();
        builder.Append(operationName);
        builder.Append(": ");
        builder.Append(result.IsSuccess ? "complete" : "needs review");
        builder.AppendLine();
        builder.Append("Ready=");
        builder.Append(result.AllRequiredEvidenceReady ? "True" : "False");
        builder.Append("; RequiresRealOperatorMachineEvidence=");
        builder.Append(result.RequiresRealOperatorMachineEvidence ? "True" : "False");
        builder.Append("; RuntimeLibraryFilesCreateReadyEvidence=");
        builder.Append(result.RuntimeLibraryFilesCreateReadyEvidence ? "True" : "False");
        builder.AppendLine();
        builder.Append("RuntimeLibraryEvidenceNotice=");
        builder.AppendLine(FormatEmpty(result.RuntimeLibraryEvidenceNotice));
        builder.Append("EvidenceId=");
        builder.AppendLine(FormatEmpty(result.EvidenceId));
        builder.Append("Folder=");
        builder.AppendLine(FormatEmpty(result.DirectoryPath));
        builder.Append("Summary=");
        builder.AppendLine(FormatEmpty(result.SummaryPath));
        builder.Append("Review=");
        builder.AppendLine(FormatEmpty(result.ReviewPath));
        builder.Append("Bytes=");
        builder.AppendLine(result.BytesWritten.ToString(CultureInfo.InvariantCulture));
        builder.Append("StopReason=");
        builder.AppendLine(FormatEmpty(result.StopReason));
        builder.Append(result.Message);
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Returns passedText for true and failedText for false. The summary uses it to give each flag
    /// its own wording, such as Disabled/Enabled or Yes/No.
    /// </summary>
    private static string FormatState(bool passed, string passedText, string failedText)
    {
        return passed ? passedText : failedText;
    }

    /// <summary>
    /// Lower-case yes/no for the manifest and operation texts, whereas the operator-machine texts
    /// write True/False directly.
    /// </summary>
    private static string FormatBoolean(bool value) => value ? "yes" : "no";

    private static string FormatPlanImportKeys(IEnumerable<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult> items, bool includeStopReason)
    {
        // A null sequence is treated as empty and the sequence is read once into an array, so the
        // count and the first entries come from the same snapshot.
        var values = (items ?? Array.Empty<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult>()).ToArray();
        if (values.Length == 0)
        {
            return "none";
        }

        // At most eight entries are shown. With includeStopReason each entry reads "key (reason)",
        // and a blank reason reads "key (none)".
        var visible = values
            .Take(8)
            .Select(item => includeStopReason ? (item.Key + " (" + FormatEmpty(item.StopReason) + ")") : item.Key)
            .ToArray();
        // With eleven entries, for example, the first eight are listed and ", +3 more" is
        // appended; with eight or fewer there is no suffix.
        var suffix = values.Length > 8 ? ", +" + (values.Length - 8).ToString(CultureInfo.InvariantCulture) + " more" : string.Empty;
        return string.Join(", ", visible) + suffix;
    }

    /// <summary>
    /// Null, empty or whitespace-only text becomes "none"; any other value is returned unchanged,
    /// including its surrounding spaces.
    /// </summary>
    private static string FormatEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? "none" : value;
}
