/*
 * Builds the Run console's page state by reading legacy settings, LINE friend-list and scan
 * evidence, environment matrix evidence, a window snapshot and, on request, a dry-run plan, then
 * passing each Core service's evidence into the next service's request. Saved evidence bundles are
 * read from default folders fixed at construction, and their results either feed later services or
 * are only shown as text. Load and RunDryRun both go through BuildState, which re-reads everything
 * on each call and keeps nothing between calls except the service instances. The
 * Load...EvidenceBundle methods read one bundle from a folder the caller chooses and turn it into
 * an InfoBar result, without changing what BuildState reads. Every result is turned into text by
 * FormatEvidence or FormatBundle, so all gates share one layout.
 */
using System.Globalization;
using System.Text;
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Line;
using DradeRen.Core.Migration;
using DradeRen.Core.Run;
using DradeRen.Core.Settings;
using DradeRen.Core.Windows;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// Page model for the Run operator console. Every summary is built from the Core Run service it is
/// named after, chained as the services expect (readiness, approval, switch, rehearsal, pilot,
/// production cutover, guarded adapter). No operator review is recorded here, so every gate stays
/// review-only, and the executor only ever holds the disabled input adapter.
/// </summary>
internal sealed class RunPageViewModel
{
    /// <summary>
    /// Each service field is assigned once in the internal constructor and is never replaced, so
    /// every rebuild of the page state reuses the same instances.
    /// </summary>
    private readonly ISettingsStore settingsStore;
    private readonly ILineDryRunService dryRunService;
    private readonly ILineFriendListEvidenceService friendListEvidenceService;
    private readonly ILineFriendScanStatusEvidenceService scanStatusEvidenceService;
    private readonly ILineFriendCaptureParityGateEvidenceService captureParityGateEvidenceService;
    /// <summary>
    /// This service is used twice: BuildState loads the capture bundle from the default folder, and
    /// LoadLineCaptureEvidenceBundle loads it from a folder the caller chooses.
    /// </summary>
    private readonly ILineFriendCaptureEvidenceFileService captureEvidenceFileService;
    /// <summary>
    /// Queried by the window title "LINE" on every BuildState call, so the snapshot reflects the
    /// windows open at that moment.
    /// </summary>
    private readonly IWindowTargetService windowTargetService;
    private readonly IEnvironmentSmokeMatrixEvidenceService environmentEvidenceService;
    private readonly IEnvironmentSmokeMatrixEvidenceFileService environmentEvidenceFileService;
    private readonly IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService;
    private readonly IWinUiMigrationGate8FormalCutoverStatusService gate8FormalCutoverStatusService;
    private readonly IWinUiMigrationMainlineReadinessStatusService mainlineReadinessStatusService;
    private readonly IRunReadinessEvidenceService readinessEvidenceService;
    private readonly IRunInputCutoverApprovalService inputCutoverApprovalService;
    private readonly IRunRealExecutionSwitchService realExecutionSwitchService;
    private readonly IRunRealExecutionService realExecutionService;
    private readonly IRunDryRunActionMapService dryRunActionMapService;
    private readonly IRunDryRunActionRehearsalService dryRunActionRehearsalService;
    private readonly IRunWindowBoundsEvidenceService windowBoundsEvidenceService;
    private readonly IRunWindowBoundsEvidenceFileService windowBoundsEvidenceFileService;
    private readonly IRunPilotReadinessService pilotReadinessService;
    private readonly IRunPilotReadinessEvidenceFileService pilotReadinessEvidenceFileService;
    private readonly IRunPilotComparisonService pilotComparisonService;
    private readonly IRunPilotComparisonEvidenceFileService pilotComparisonEvidenceFileService;
    private readonly IRunProductionCutoverReadinessService productionCutoverReadinessService;
    private readonly IRunProductionCutoverReadinessEvidenceFileService productionCutoverReadinessEvidenceFileService;
    private readonly IRunGuardedWin32AdapterPreflightService preflightService;
    private readonly IRunGuardedWin32AdapterPilotContractStatusService pilotContractStatusService;
    private readonly IRunGuardedWin32AdapterPilotContractService pilotContractService;
    private readonly IRunGuardedWin32AdapterPilotFinalSwitchStatusService pilotFinalSwitchStatusService;
    private readonly IRunGuardedWin32AdapterPilotFinalSwitchService pilotFinalSwitchService;
    private readonly IRunGuardedWin32AdapterPilotEnablementReviewStatusService pilotEnablementReviewStatusService;
    private readonly IRunGuardedWin32AdapterPilotEnablementReviewService pilotEnablementReviewService;
    private readonly IRunGuardedWin32AdapterPilotRuntimeSwitchService pilotRuntimeSwitchService;
    /// <summary>
    /// Exports the dry-run and rehearsal log entries as CSV text, which the page shows together
    /// with a suggested file name.
    /// </summary>
    private readonly ActionLogExportService actionLogExportService;

    /// <summary>
    /// The parameterless constructor wires the concrete services, with the Windows window finder
    /// and desktop bounds; the internal one takes those two host services so they can be replaced.
    /// </summary>
    public RunPageViewModel()
        : this(new Win32WindowTargetService(), new Win32DesktopBoundsProvider())
    {
    }

    /// <summary>
    /// The order of steps matters: the file services must exist before the Default...Directory
    /// properties are read from them at the end.
    /// </summary>
    internal RunPageViewModel(IWindowTargetService windowTargetService, IDesktopBoundsProvider desktopBoundsProvider)
    {
        this.windowTargetService = windowTargetService;
        // The desktop bounds provider is not kept in a field of its own; it is reached only
        // through this evidence service.
        this.windowBoundsEvidenceService = new RunWindowBoundsEvidenceService(desktopBoundsProvider);
        this.settingsStore = new LegacySettingsStore();
        this.dryRunService = new LineDryRunService();
        this.friendListEvidenceService = new LineFriendListEvidenceService();
        this.scanStatusEvidenceService = new LineFriendScanStatusEvidenceService();
        this.captureParityGateEvidenceService = new LineFriendCaptureParityGateEvidenceService();
        this.captureEvidenceFileService = new LineFriendCaptureEvidenceFileService();
        this.environmentEvidenceService = new EnvironmentSmokeMatrixEvidenceService();
        this.environmentEvidenceFileService = new EnvironmentSmokeMatrixEvidenceFileService();
        this.operatorMachineEvidenceStatusService = new WinUiMigrationOperatorMachineEvidenceStatusService();
        this.gate8FormalCutoverStatusService = new WinUiMigrationGate8FormalCutoverStatusService();
        this.mainlineReadinessStatusService = new WinUiMigrationMainlineReadinessStatusService();
        this.readinessEvidenceService = new RunReadinessEvidenceService();
        this.inputCutoverApprovalService = new RunInputCutoverApprovalService();
        this.realExecutionSwitchService = new RunRealExecutionSwitchService();
        // The executor holds only the disabled adapter: even a fully approved request sends no
        // mouse or keyboard input from this page.
        this.realExecutionService = new RunRealExecutionService(new DisabledRunRealInputAdapter());
        this.dryRunActionMapService = new RunDryRunActionMapService();
        this.dryRunActionRehearsalService = new RunDryRunActionRehearsalService();
        this.windowBoundsEvidenceFileService = new RunWindowBoundsEvidenceFileService();
        this.pilotReadinessService = new RunPilotReadinessService();
        this.pilotReadinessEvidenceFileService = new RunPilotReadinessEvidenceFileService();
        this.pilotComparisonService = new RunPilotComparisonService();
        this.pilotComparisonEvidenceFileService = new RunPilotComparisonEvidenceFileService();
        this.productionCutoverReadinessService = new RunProductionCutoverReadinessService();
        this.productionCutoverReadinessEvidenceFileService = new RunProductionCutoverReadinessEvidenceFileService();
        this.preflightService = new RunGuardedWin32AdapterPreflightService();
        this.pilotContractStatusService = new RunGuardedWin32AdapterPilotContractStatusService();
        this.pilotContractService = new RunGuardedWin32AdapterPilotContractService();
        this.pilotFinalSwitchStatusService = new RunGuardedWin32AdapterPilotFinalSwitchStatusService();
        this.pilotFinalSwitchService = new RunGuardedWin32AdapterPilotFinalSwitchService();
        this.pilotEnablementReviewStatusService = new RunGuardedWin32AdapterPilotEnablementReviewStatusService();
        this.pilotEnablementReviewService = new RunGuardedWin32AdapterPilotEnablementReviewService();
        this.pilotRuntimeSwitchService = new RunGuardedWin32AdapterPilotRuntimeSwitchService();
        this.actionLogExportService = new ActionLogExportService();
        // These five reads must stay after the service creation above; moving them earlier would
        // dereference a null field and throw. The environment matrix folder is not cached this way
        // and is asked for again on every BuildState call.
        DefaultPilotReadinessEvidenceDirectory = pilotReadinessEvidenceFileService.GetDefaultEvidenceDirectory();
        DefaultPilotComparisonEvidenceDirectory = pilotComparisonEvidenceFileService.GetDefaultEvidenceDirectory();
        DefaultProductionCutoverReadinessEvidenceDirectory = productionCutoverReadinessEvidenceFileService.GetDefaultEvidenceDirectory();
        DefaultWindowBoundsEvidenceDirectory = windowBoundsEvidenceFileService.GetDefaultEvidenceDirectory();
        DefaultLineCaptureEvidenceDirectory = captureEvidenceFileService.GetDefaultEvidenceDirectory();
    }

    /// <summary>
    /// A get-only property set once in the constructor, so BuildState reads the pilot readiness
    /// bundle from the same folder for the life of this view model.
    /// </summary>
    public string DefaultPilotReadinessEvidenceDirectory { get; }

    public string DefaultPilotComparisonEvidenceDirectory { get; }

    public string DefaultProductionCutoverReadinessEvidenceDirectory { get; }

    /// <summary>
    /// The bundle saved here is only displayed; BuildState passes it to no service.
    /// </summary>
    public string DefaultWindowBoundsEvidenceDirectory { get; }

    /// <summary>
    /// BuildState loads the capture bundle from this folder, and whether that load succeeds is one
    /// of the inputs to the real execution switch.
    /// </summary>
    public string DefaultLineCaptureEvidenceDirectory { get; }

    /// <summary>
    /// The state the page opens with: every gate is evaluated without a dry-run plan, so the
    /// readiness, action map and executor report the plan as missing.
    /// </summary>
    public RunPageState Load() => BuildState(runDryRun: false);

    /// <summary>
    /// Builds the LINE dry-run plan (a read-only window scan; nothing is activated or sent) and
    /// evaluates every gate again with it.
    /// </summary>
    public RunPageState RunDryRun() => BuildState(runDryRun: true);

    /// <summary>
    /// Loads from the folder the caller passes, not from the default folder, and the result goes
    /// only to the caller. The next Load or RunDryRun still evaluates the bundle in
    /// DefaultPilotReadinessEvidenceDirectory.
    /// </summary>
    public RunEvidenceBundleLoadResult LoadPilotReadinessEvidenceBundle(string directoryPath)
    {
        RunPilotReadinessEvidenceFileResult result = pilotReadinessEvidenceFileService.Load(directoryPath);
        // The label supplies the InfoBar title and the first line of the bundle text, for example
        // "Pilot readiness evidence bundle loaded" when the load succeeds.
        return CreateBundleLoadResult("Pilot readiness", result.IsSuccess, result.DirectoryPath, result.EvidenceId, result.StopReason, result.Message);
    }

    public RunEvidenceBundleLoadResult LoadPilotComparisonEvidenceBundle(string directoryPath)
    {
        RunPilotComparisonEvidenceFileResult result = pilotComparisonEvidenceFileService.Load(directoryPath);
        return CreateBundleLoadResult("Pilot comparison", result.IsSuccess, result.DirectoryPath, result.EvidenceId, result.StopReason, result.Message);
    }

    public RunEvidenceBundleLoadResult LoadProductionCutoverReadinessEvidenceBundle(string directoryPath)
    {
        RunProductionCutoverReadinessEvidenceFileResult result = productionCutoverReadinessEvidenceFileService.Load(directoryPath);
        return CreateBundleLoadResult("Production cutover readiness", result.IsSuccess, result.DirectoryPath, result.EvidenceId, result.StopReason, result.Message);
    }

    public RunEvidenceBundleLoadResult LoadWindowBoundsEvidenceBundle(string directoryPath)
    {
        RunWindowBoundsEvidenceFileResult result = windowBoundsEvidenceFileService.Load(directoryPath);
        return CreateBundleLoadResult("Window bounds", result.IsSuccess, result.DirectoryPath, result.EvidenceId, result.StopReason, result.Message);
    }

    /// <summary>
    /// Works like the other bundle loaders, but it reads through the same capture file service that
    /// BuildState uses for its default capture bundle.
    /// </summary>
    public RunEvidenceBundleLoadResult LoadLineCaptureEvidenceBundle(string directoryPath)
    {
        LineFriendCaptureEvidenceFileResult result = captureEvidenceFileService.Load(directoryPath);
        return CreateBundleLoadResult("LINE capture", result.IsSuccess, result.DirectoryPath, result.EvidenceId, result.StopReason, result.Message);
    }

    /// <summary>
    /// Nothing is cached between calls: settings, evidence files, bundles and the window snapshot
    /// are read again each time, so the state matches what is on disk and on screen when the call
    /// runs.
    /// </summary>
    private RunPageState BuildState(bool runDryRun)
    {
        SettingsLoadResult settings = settingsStore.Load("legacy");
        // A missing "Settings.RootPath" value becomes an empty string rather than null before it
        // reaches the LINE evidence services.
        string rootPath = settings.Values.TryGetValue("Settings.RootPath", out string? root) ? root : string.Empty;
        LineFriendListEvidence friendListEvidence = friendListEvidenceService.LoadDefaultEvidence(rootPath);
        // Scan status evidence is loaded with the friend-list evidence, so the friend list has to
        // be loaded first.
        LineFriendScanStatusEvidence scanStatusEvidence = scanStatusEvidenceService.LoadDefaultEvidence(rootPath, friendListEvidence);
        // This one capture gate is used again by run readiness, pilot readiness and pilot
        // comparison, so all three judge the same LINE evidence.
        LineFriendCaptureParityGateEvidence captureGate = captureParityGateEvidenceService.Evaluate(friendListEvidence, scanStatusEvidence);
        // Only two things come from this bundle: its IsSuccess flag goes into the real execution
        // switch request, and its fields are shown as bundle text.
        LineFriendCaptureEvidenceFileResult captureBundle = captureEvidenceFileService.Load(DefaultLineCaptureEvidenceDirectory);
        // Saved matrix evidence is used when it loads; otherwise an empty matrix is evaluated, which
        // reports every required case as missing.
        EnvironmentSmokeMatrixEvidenceFileResult environmentFile = environmentEvidenceFileService.Load(
            environmentEvidenceFileService.GetDefaultEvidenceDirectory());
        EnvironmentSmokeMatrixEvidence environmentEvidence = environmentFile.Evidence
            ?? environmentEvidenceService.Evaluate(Array.Empty<EnvironmentSmokeMatrixCase>());
        // A single snapshot is shared by the dry-run request and the window bounds evidence, so
        // both judge the same window state.
        WindowTargetSnapshot windowSnapshot = windowTargetService.SnapshotByTitle("LINE");
        // On Load this stays null, so every "dry run not started" text further down comes from
        // this branch.
        LineDryRunResult? dryRun = runDryRun
            ? dryRunService.BuildPlan(
                LineDryRunRequest.FromSettings(settings)
                    .WithLineWindowSnapshot(windowSnapshot)
                    .WithFriendListEvidence(friendListEvidence)
                    .WithScanStatusEvidence(scanStatusEvidence))
            : null;

        // Before the dry run the services receive no plan; each reports that as its stop reason.
        RunReadinessEvidence readiness = readinessEvidenceService.Evaluate(settings, dryRun!, captureGate, environmentEvidence);
        // Only the readiness evidence carries live state into this request; every other argument
        // is a fixed false or an empty string.
        RunInputCutoverApprovalEvidence approval = inputCutoverApprovalService.Evaluate(
            new RunInputCutoverApprovalRequest(readiness, false, false, false, false, string.Empty, false));
        // Besides the approval, the live inputs are whether the default LINE capture bundle loaded
        // and whether the environment matrix file loaded. A matrix that was evaluated empty
        // because no file loaded still gives false here.
        RunRealExecutionSwitchEvidence realExecutionSwitch = realExecutionSwitchService.Evaluate(
            new RunRealExecutionSwitchRequest(approval, false, captureBundle.IsSuccess, environmentFile.IsSuccess, false, string.Empty));
        // Uses the same window snapshot as the dry run, together with the desktop bounds given to
        // the constructor.
        RunWindowBoundsEvidence windowBounds = windowBoundsEvidenceService.Evaluate(new RunWindowBoundsEvidenceRequest(windowSnapshot));
        // The saved window bounds bundle feeds no service in this method; it only reaches the page
        // as bundle text.
        RunWindowBoundsEvidenceFileResult windowBoundsBundle = windowBoundsEvidenceFileService.Load(DefaultWindowBoundsEvidenceDirectory);
        // Receives the dry-run plan, which is null on Load; this service reports the plan as
        // missing in that case.
        RunDryRunActionMapEvidence actionMap = dryRunActionMapService.Evaluate(new RunDryRunActionMapRequest(dryRun!));
        // Pairs the action map with the live window bounds, and the resulting rehearsal evidence
        // is used by the executor, the preflight and the runtime switch.
        RunDryRunActionRehearsalEvidence actionRehearsal = dryRunActionRehearsalService.Evaluate(
            new RunDryRunActionRehearsalRequest(actionMap, windowBounds));
        // Rehearsal only: real input is never requested from this page.
        RunRealExecutionResult rehearsal = realExecutionService.Evaluate(
            new RunRealExecutionRequest(realExecutionSwitch, dryRun!, false, string.Empty, actionMap, actionRehearsal));

        // Apart from approval, capture gate, environment evidence and the executor rehearsal, all
        // six trailing flags are fixed false.
        RunPilotReadinessEvidence pilotReadiness = pilotReadinessService.Evaluate(new RunPilotReadinessRequest(
            approval, captureGate, environmentEvidence, rehearsal, false, false, false, false, false, false));
        // Both the loaded Evidence and the IsSuccess flag of this bundle go into the production
        // cutover request below.
        RunPilotReadinessEvidenceFileResult pilotReadinessBundle = pilotReadinessEvidenceFileService.Load(DefaultPilotReadinessEvidenceDirectory);
        // Compares the fresh pilot readiness against run readiness, using the same capture gate,
        // environment evidence and rehearsal; the seven trailing flags are fixed false.
        RunPilotComparisonEvidence pilotComparison = pilotComparisonService.Evaluate(new RunPilotComparisonRequest(
            pilotReadiness, readiness, captureGate, environmentEvidence, rehearsal, false, false, false, false, false, false, false));
        RunPilotComparisonEvidenceFileResult pilotComparisonBundle = pilotComparisonEvidenceFileService.Load(DefaultPilotComparisonEvidenceDirectory);
        // This is the first stage that mixes freshly evaluated evidence with saved bundles: each
        // fresh result is passed next to the bundle's evidence and its load success flag, followed
        // by four fixed false flags.
        RunProductionCutoverReadinessEvidence productionCutover = productionCutoverReadinessService.Evaluate(new RunProductionCutoverReadinessRequest(
            pilotReadiness,
            pilotReadinessBundle.Evidence,
            pilotComparison,
            pilotComparisonBundle.Evidence,
            pilotReadinessBundle.IsSuccess,
            pilotComparisonBundle.IsSuccess,
            false,
            false,
            false,
            false));
        // Loaded only for display; no service in this method reads this bundle.
        RunProductionCutoverReadinessEvidenceFileResult productionCutoverBundle =
            productionCutoverReadinessEvidenceFileService.Load(DefaultProductionCutoverReadinessEvidenceDirectory);

        // Takes production cutover and the rehearsal, six fixed false flags, then the action map,
        // action rehearsal and window bounds, so a blocked earlier stage can show up here as well.
        RunGuardedWin32AdapterPreflightEvidence preflight = preflightService.Evaluate(new RunGuardedWin32AdapterPreflightRequest(
            productionCutover, rehearsal, false, false, false, false, false, false, actionMap, actionRehearsal, windowBounds));
        // These three statuses are built without any input from this method; the Gate 8 status is
        // shared by the contract status and the final switch status below.
        WinUiMigrationOperatorMachineEvidenceStatus operatorMachineStatus = operatorMachineEvidenceStatusService.BuildStatus();
        WinUiMigrationGate8FormalCutoverStatus gate8Status = gate8FormalCutoverStatusService.BuildDefaultStatus();
        WinUiMigrationMainlineReadinessStatus mainlineStatus = mainlineReadinessStatusService.BuildDefaultStatus();
        // Combines the operator machine evidence status with the Gate 8 status; the three trailing
        // flags are fixed false.
        RunGuardedWin32AdapterPilotContractStatus contractStatus = pilotContractStatusService.BuildStatus(
            operatorMachineStatus, gate8Status, false, false, false);
        // Apart from the preflight, every flag in this request is copied from the contract status,
        // so changing what the contract status reports changes this gate directly.
        RunGuardedWin32AdapterPilotContractEvidence pilotContract = pilotContractService.Evaluate(new RunGuardedWin32AdapterPilotContractRequest(
            preflight,
            contractStatus.Gate2OperatorEvidenceReady,
            contractStatus.Gate8FormalCutoverReady,
            contractStatus.Gate8ApprovalReady,
            contractStatus.Gate8FinalReviewerSignoffArchived,
            contractStatus.PilotImplementationReviewed,
            contractStatus.RollbackPlanReviewed,
            contractStatus.OperatorConfirmationRecorded));
        // Built from the Gate 8 status alone, and its four flags are copied into the final switch
        // request.
        RunGuardedWin32AdapterPilotFinalSwitchStatus finalSwitchStatus = pilotFinalSwitchStatusService.BuildStatus(gate8Status);
        RunGuardedWin32AdapterPilotFinalSwitchEvidence finalSwitch = pilotFinalSwitchService.Evaluate(new RunGuardedWin32AdapterPilotFinalSwitchRequest(
            pilotContract,
            finalSwitchStatus.FinalSwitchImplementationReviewed,
            finalSwitchStatus.FinalSwitchApprovalRecorded,
            finalSwitchStatus.RollbackPlanArchived,
            finalSwitchStatus.OperatorConfirmationArchived));
        // Reads the contract, final switch, real execution switch and rehearsal evidence, and its
        // seven flags, including the three disabled locks, are copied into the review request one
        // to one.
        RunGuardedWin32AdapterPilotEnablementReviewStatus enablementStatus = pilotEnablementReviewStatusService.BuildStatus(
            pilotContract, finalSwitch, realExecutionSwitch, rehearsal);
        RunGuardedWin32AdapterPilotEnablementReviewEvidence enablementReview = pilotEnablementReviewService.Evaluate(
            new RunGuardedWin32AdapterPilotEnablementReviewRequest(
                pilotContract,
                enablementStatus.FinalEnablementSwitchImplemented,
                enablementStatus.FinalEnablementSwitchApproved,
                enablementStatus.RollbackPlanArchived,
                enablementStatus.OperatorConfirmationArchived,
                enablementStatus.RealInputDisabled,
                enablementStatus.GuardedWin32AdapterDisabled,
                enablementStatus.ProductionCutoverDisabled));
        // The runtime switch does not read the contract, final switch or enablement review, so
        // those three stages change only the displayed text and never canStartRealExecution.
        RunGuardedWin32AdapterPilotRuntimeSwitchEvidence runtimeSwitch = pilotRuntimeSwitchService.Evaluate(
            new RunGuardedWin32AdapterPilotRuntimeSwitchRequest(realExecutionSwitch, productionCutover, preflight, rehearsal, actionRehearsal));

        // Start needs the readiness evidence and the guarded pilot runtime switch together; the
        // readiness service keeps its flag false, so the production lock holds whatever the runtime
        // switch says.
        bool canStartRealExecution = readiness.CanStartRealExecution && runtimeSwitch.WinUiStartCommandCanExecute;
        // Before a dry run there are no dry-run entries, so the export holds only rehearsal
        // entries. Otherwise dry-run entries come first and rehearsal entries follow, in that
        // order.
        IReadOnlyList<ActionLogEntry> dryRunLog = dryRun?.LogEntries ?? Array.Empty<ActionLogEntry>();
        ActionLogExportResult logExport = actionLogExportService.Export(
            dryRunLog.Concat(rehearsal.LogEntries).ToArray(),
            ActionLogExportFormat.Csv,
            "Run");

        // The arguments are positional, so their order must match the RunPageState constructor;
        // swapping two string arguments still compiles and puts text in the wrong panel. For
        // example, before a dry run the InfoBar is Informational, titled "Run console is
        // review-only", and shows "Start a dry run to build the LINE plan." followed by the lock
        // sentence; a failed dry run gives Warning, "Run dry run blocked" and the dry-run message
        // instead. The last argument is the start flag computed above.
        return new RunPageState(
            dryRun is null ? InfoBarSeverity.Informational : dryRun.IsSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            dryRun is null ? "Run console is review-only" : dryRun.IsSuccess ? "Run dry run ready" : "Run dry run blocked",
            (dryRun is null ? "Start a dry run to build the LINE plan." : dryRun.Message) +
                " Start and Stop stay locked; real input and production writes stay disabled.",
            FormatEvidence("Guarded pilot runtime switch", runtimeSwitch.PilotRuntimeReady, runtimeSwitch.EvidenceId, runtimeSwitch.StopReason, runtimeSwitch.Message,
                new[] { "Input adapter: " + rehearsal.InputAdapterName, "Start command: " + FormatEnabled(canStartRealExecution) }.Concat(runtimeSwitch.ChecklistLines)),
            FormatGate2StrictEvidenceLock(operatorMachineStatus),
            FormatEvidence("Gate 8 formal cutover", gate8Status.CanRequestFormalCutover, null, gate8Status.StopReason, gate8Status.Message,
                new[] { "Summary: " + FormatUnknown(gate8Status.SummaryPath) }.Concat(FormatLocks(gate8Status.ProductionWritesRemainDisabled, gate8Status.WinUiRealInputRemainsDisabled, gate8Status.ProductionCutoverCommandDisabled)).Concat(gate8Status.ChecklistLines)),
            FormatEvidence("Mainline readiness", mainlineStatus.CanRequestFormalHandoff, null, mainlineStatus.StopReason, mainlineStatus.Message,
                new[] { "Summary: " + FormatUnknown(mainlineStatus.SummaryPath) }.Concat(FormatLocks(mainlineStatus.ProductionWritesRemainDisabled, mainlineStatus.WinUiRealInputRemainsDisabled, mainlineStatus.ProductionCutoverCommandDisabled)).Concat(mainlineStatus.ChecklistLines)),
            FormatEvidence("Run readiness", readiness.IsReadyForPilotReview, readiness.EvidenceId, readiness.StopReason, readiness.Message, readiness.SummaryLines),
            FormatEvidence("Input cutover approval", approval.CanApproveInputCutover, approval.EvidenceId, approval.StopReason, approval.Message,
                new[] { "Manual confirmation phrase: " + RunInputCutoverApprovalService.ManualConfirmationPhrase, "WinUI Start command: " + FormatEnabled(approval.WinUiStartCommandCanExecute) }),
            FormatEvidence("Pilot readiness", pilotReadiness.CanEnterPilotReview, pilotReadiness.EvidenceId, pilotReadiness.StopReason, pilotReadiness.Message),
            FormatBundle("Pilot readiness", pilotReadinessBundle.IsSuccess, pilotReadinessBundle.DirectoryPath, pilotReadinessBundle.EvidenceId, pilotReadinessBundle.StopReason, pilotReadinessBundle.Message),
            FormatEvidence("Pilot comparison", pilotComparison.CanCompletePilotComparison, pilotComparison.EvidenceId, pilotComparison.StopReason, pilotComparison.Message,
                pilotComparison.SummaryLines.Concat(pilotComparison.DifferenceLines)),
            FormatBundle("Pilot comparison", pilotComparisonBundle.IsSuccess, pilotComparisonBundle.DirectoryPath, pilotComparisonBundle.EvidenceId, pilotComparisonBundle.StopReason, pilotComparisonBundle.Message),
            FormatEvidence("Production cutover readiness", productionCutover.CanRequestProductionCutoverReview, productionCutover.EvidenceId, productionCutover.StopReason, productionCutover.Message,
                productionCutover.ChecklistLines),
            FormatBundle("Production cutover readiness", productionCutoverBundle.IsSuccess, productionCutoverBundle.DirectoryPath, productionCutoverBundle.EvidenceId, productionCutoverBundle.StopReason, productionCutoverBundle.Message),
            FormatEvidence("Guarded Win32 adapter preflight", preflight.CanRequestGuardedAdapterPilot, preflight.EvidenceId, preflight.StopReason, preflight.Message, preflight.ChecklistLines),
            FormatEvidence("Guarded Win32 adapter pilot contract", pilotContract.CanRequestPilotContractReview, pilotContract.EvidenceId, pilotContract.StopReason, pilotContract.Message,
                new[] { "Inputs: " + contractStatus.Message }.Concat(pilotContract.ChecklistLines)),
            FormatEvidence("Guarded Win32 adapter pilot final switch", finalSwitch.CanRequestPilotFinalSwitchReview, finalSwitch.EvidenceId, finalSwitch.StopReason, finalSwitch.Message,
                new[] { "Inputs: " + finalSwitchStatus.Message }.Concat(finalSwitch.ChecklistLines)),
            FormatEvidence("Guarded Win32 adapter pilot enablement review", enablementReview.CanRequestPilotEnablementReview, enablementReview.EvidenceId, enablementReview.StopReason, enablementReview.Message,
                new[] { "Inputs: " + enablementStatus.Message }.Concat(enablementReview.ChecklistLines)),
            FormatEvidence("Window bounds", windowBounds.CanReviewWindowBounds, windowBounds.EvidenceId, windowBounds.StopReason, windowBounds.Message, windowBounds.SummaryLines),
            FormatBundle("Window bounds", windowBoundsBundle.IsSuccess, windowBoundsBundle.DirectoryPath, windowBoundsBundle.EvidenceId, windowBoundsBundle.StopReason, windowBoundsBundle.Message),
            FormatEvidence("Real execution switch", realExecutionSwitch.CanEnableRealExecution, realExecutionSwitch.EvidenceId, realExecutionSwitch.StopReason, realExecutionSwitch.Message,
                new[] { "Manual confirmation phrase: " + RunRealExecutionSwitchService.ManualConfirmationPhrase, "WinUI Start command: " + FormatEnabled(realExecutionSwitch.WinUiStartCommandCanExecute) }),
            FormatEvidence("Real execution executor", rehearsal.CanInvokeCoreExecution, rehearsal.EvidenceId, rehearsal.StopReason, rehearsal.Message,
                new[]
                {
                    "Input adapter: " + rehearsal.InputAdapterName,
                    "Real input: " + FormatEnabled(rehearsal.CanSendRealInput),
                    "Real input sent: " + FormatYesNo(rehearsal.RealInputSent),
                    "Rehearsal: " + FormatYesNo(rehearsal.IsRehearsal),
                }),
            FormatEvidence("Dry-run action map", actionMap.CanReviewActionMap, actionMap.EvidenceId, actionMap.StopReason, actionMap.Message, actionMap.SummaryLines),
            dryRun is null
                ? "Dry run not started. Steps: 0, log entries: 0"
                : $"{dryRun.Message}{Environment.NewLine}Steps: {dryRun.Steps.Count}, log entries: {dryRun.LogEntries.Count}{Environment.NewLine}Window evidence: {FormatUnknown(windowSnapshot.EvidenceId)}",
            FormatEvidence("LINE capture gate", captureGate.IsReady, captureGate.EvidenceId, captureGate.StopReason, captureGate.Message,
                new[] { "WinUI real input: " + (captureGate.WinUiRealInputMustRemainDisabled ? "Disabled" : "Enabled") }),
            FormatBundle("LINE capture", captureBundle.IsSuccess, captureBundle.DirectoryPath, captureBundle.EvidenceId, captureBundle.StopReason, captureBundle.Message),
            FormatEvidence("Environment matrix", environmentEvidence.IsReady && environmentEvidence.MatrixComplete, environmentEvidence.EvidenceId, environmentEvidence.StopReason, environmentEvidence.Message,
                new[]
                {
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Required cases: {0}/{1} passed, missing {2}",
                        environmentEvidence.PassedRequiredCaseCount,
                        environmentEvidence.RequiredCaseCount,
                        environmentEvidence.MissingRequiredCaseCount),
                }),
            dryRun is null ? "No dry-run steps yet." : FormatSteps(dryRun.Steps),
            dryRun is null ? "No dry-run log entries yet." : FormatLogEntries(dryRun.LogEntries),
            logExport.Message + Environment.NewLine + "Suggested file: " + logExport.FileName,
            logExport.Content,
            canStartRealExecution);
    }

    /// <summary>
    /// For example, a failed window bounds load with message "M" and stop reason "S" gives a
    /// Warning titled "Window bounds evidence bundle load blocked" with the message "M [S]". On
    /// success the message is shown unchanged and the stop reason is left out.
    /// </summary>
    private static RunEvidenceBundleLoadResult CreateBundleLoadResult(
        string label,
        bool isSuccess,
        string directoryPath,
        string evidenceId,
        string stopReason,
        string message)
    {
        // The fourth value is the same bundle text that BuildState shows, so a bundle loaded from
        // a chosen folder looks the same as a default one.
        return new RunEvidenceBundleLoadResult(
            isSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            isSuccess ? label + " evidence bundle loaded" : label + " evidence bundle load blocked",
            isSuccess ? message : message + " [" + stopReason + "]",
            FormatBundle(label, isSuccess, directoryPath, evidenceId, stopReason, message));
    }

    /// <summary>
    /// Unlike FormatEvidence, all five parts are always present: a blank folder or evidence ID
    /// shows "(unknown)", a blank stop reason shows "(none)", and the message comes last with no
    /// trailing newline.
    /// </summary>
    private static string FormatBundle(
        string label,
        bool isSuccess,
        string directoryPath,
        string evidenceId,
        string stopReason,
        string message)
    {
        return
            $"{label} evidence bundle: {(isSuccess ? "Loaded" : "Not loaded")}{Environment.NewLine}" +
            $"Folder: {FormatUnknown(directoryPath)}{Environment.NewLine}" +
            $"Evidence ID: {FormatUnknown(evidenceId)}{Environment.NewLine}" +
            $"Stop reason: {FormatNone(stopReason)}{Environment.NewLine}" +
            message;
    }

    /// <summary>
    /// One layout for every gate: status, evidence ID, stop reason, the service's own lines, then
    /// its message. A null evidence ID or stop reason means the source has none, and its line is
    /// left out.
    /// </summary>
    private static string FormatEvidence(
        string label,
        bool ready,
        string? evidenceId,
        string? stopReason,
        string message,
        IEnumerable<string>? lines = null)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{label}: {(ready ? "Ready" : "Blocked")}");
        // Null leaves the line out, but an empty or whitespace ID still prints "Evidence ID:
        // (unknown)"; that is the difference between a gate that has no evidence ID and one whose
        // ID is blank.
        if (evidenceId is not null)
        {
            builder.AppendLine("Evidence ID: " + FormatUnknown(evidenceId));
        }

        if (stopReason is not null)
        {
            builder.AppendLine("Stop reason: " + FormatNone(stopReason));
        }

        // Sequences built with Concat at the call site are enumerated here, once, in the order
        // given; a null sequence adds no lines.
        foreach (string line in lines ?? Array.Empty<string>())
        {
            builder.AppendLine(line);
        }

        // Append rather than AppendLine keeps the result free of a trailing newline. For example,
        // ("Window bounds", false, "", null, "m") gives "Window bounds: Blocked", "Evidence ID:
        // (unknown)" and "m" on three lines.
        builder.Append(message);
        return builder.ToString();
    }

    /// <summary>
    /// Passing null for both the evidence ID and the stop reason leaves those two lines out, so the
    /// block starts with the status line and goes straight to the fixed lines.
    /// </summary>
    private static string FormatGate2StrictEvidenceLock(WinUiMigrationOperatorMachineEvidenceStatus status)
    {
        return FormatEvidence(
            "Gate 2 strict evidence lock",
            status.AllRequiredEvidenceReady,
            null,
            null,
            status.Message,
            new[]
            {
                "Required result: Ready=True without -AllowBlocked",
                "Environment evidence: " + (status.EnvironmentSmokeMatrix.Ready ? "Ready" : "Blocked") + "; " + FormatUnknown(status.EnvironmentSmokeMatrix.EvidenceId),
                "LINE capture evidence: " + (status.LineCaptureBundle.Ready ? "Ready" : "Blocked") + "; " + FormatUnknown(status.LineCaptureBundle.EvidenceId),
            }.Concat(FormatLocks(status.ProductionWritesRemainDisabled, status.WinUiRealInputRemainsDisabled, status.ProductionCutoverCommandDisabled)));
    }

    /// <summary>
    /// The flags arrive as "disabled" values and are inverted for display, so
    /// productionWritesDisabled true prints "Production writes: Disabled".
    /// </summary>
    private static IEnumerable<string> FormatLocks(bool productionWritesDisabled, bool realInputDisabled, bool productionCutoverDisabled)
    {
        return new[]
        {
            "Production writes: " + FormatEnabled(!productionWritesDisabled),
            "Real input: " + FormatEnabled(!realInputDisabled),
            "Production cutover: " + FormatEnabled(!productionCutoverDisabled),
        };
    }

    /// <summary>
    /// Steps are separated by a blank line and printed in the order given, not sorted by Order;
    /// each looks like "1. [Status] ActionName" with its message on the next line.
    /// </summary>
    private static string FormatSteps(IReadOnlyList<LineDryRunStep> steps)
    {
        if (steps.Count == 0)
        {
            return "No dry-run steps were produced.";
        }

        return string.Join(
            Environment.NewLine + Environment.NewLine,
            steps.Select(step => $"{step.Order}. [{step.Status}] {step.ActionName}{Environment.NewLine}{step.Message}"));
    }

    /// <summary>
    /// Only the time of day is printed, so entries from different days cannot be told apart here; a
    /// blank or whitespace stop reason adds no " | stop=" suffix.
    /// </summary>
    private static string FormatLogEntries(IReadOnlyList<ActionLogEntry> logEntries)
    {
        if (logEntries.Count == 0)
        {
            return "No action log entries were produced.";
        }

        return string.Join(
            Environment.NewLine,
            logEntries.Select(entry =>
                $"{entry.Timestamp:HH:mm:ss} [{entry.Level}] {entry.Source}/{entry.ActionName}: {entry.Message}" +
                (string.IsNullOrWhiteSpace(entry.StopReason) ? string.Empty : " | stop=" + entry.StopReason)));
    }

    /// <summary>
    /// Used both for commands and for flags that the callers have already inverted, so true always
    /// reads "Enabled".
    /// </summary>
    private static string FormatEnabled(bool enabled) => enabled ? "Enabled" : "Disabled";

    private static string FormatYesNo(bool value) => value ? "Yes" : "No";

    /// <summary>
    /// Whitespace-only text is treated the same as null or empty and shows "(unknown)".
    /// </summary>
    private static string FormatUnknown(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;

    /// <summary>
    /// Used for stop reasons, so a blank or whitespace-only reason reads "(none)" instead of
    /// leaving an empty field.
    /// </summary>
    private static string FormatNone(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "(none)" : value;
}
