/*
 * Holds a WinUI page's controls as private fields and connects their events to handler methods of
 * this partial class. Each field is built by a parameterless constructor in its initializer, so
 * every control exists before any constructor body runs. AttachEvidenceLayoutHandlers is where
 * events get subscribed: all twenty-eight buttons get a Click handler and all fourteen directory
 * text boxes get a TextChanged handler. No check box, other text box, text block, info bar or
 * items control gets one. Run it once per page instance, because += on a C# event appends rather
 * than replaces.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.Pages;

public sealed partial class MigrationEvidencePage : Page
{
    /// <summary>
    /// Every field is created eagerly like this one, so code reading a control never meets null.
    /// AttachEvidenceLayoutHandlers subscribes to no event on the info bar, and nothing here sets
    /// its title, message or severity.
    /// </summary>
    private InfoBar ManifestInfoBar = new();
    private TextBlock OperationSummaryText = new();
    private TextBlock ManifestSummaryText = new();
    private TextBlock SwitchPlanSafetySummaryText = new();
    private TextBlock SwitchPlanEvidenceRequirementText = new();
    /// <summary>
    /// Candidate package and rollback inputs are plain text boxes with no TextChanged subscription,
    /// so editing them starts no handler from this file. Their Text is only seen when other code
    /// reads it.
    /// </summary>
    private TextBox CandidatePackagePathTextBox = new();
    private TextBox CandidatePackageEvidenceIdTextBox = new();
    private TextBox RollbackBaselinePathTextBox = new();
    private TextBox RollbackRunbookPathTextBox = new();
    private CheckBox RollbackCommandReviewedCheckBox = new();
    private TextBox OperatorSwitchPlanConfirmationTextBox = new();
    /// <summary>
    /// Directory text boxes and overwrite check boxes come in pairs by name for each evidence kind.
    /// The kinds are switch plan, field evidence plan, its import audit, field acceptance package,
    /// cutover master gate, operator handoff package, handoff sign-off, release readiness review,
    /// post-cutover rollback readiness and final audit. Only the text box of each pair is
    /// subscribed, so toggling an overwrite box calls no handler here.
    /// </summary>
    private TextBox SwitchPlanEvidenceDirectoryTextBox = new();
    private CheckBox OverwriteSwitchPlanEvidenceCheckBox = new();
    private TextBox FieldEvidencePlanDirectoryTextBox = new();
    private CheckBox OverwriteFieldEvidencePlanCheckBox = new();
    private TextBox FieldEvidencePlanImportAuditDirectoryTextBox = new();
    private CheckBox OverwriteFieldEvidencePlanImportAuditCheckBox = new();
    private TextBox FieldAcceptancePackageDirectoryTextBox = new();
    private CheckBox OverwriteFieldAcceptancePackageCheckBox = new();
    private TextBox CutoverMasterGateEvidenceDirectoryTextBox = new();
    private CheckBox OverwriteCutoverMasterGateEvidenceCheckBox = new();
    private TextBox OperatorHandoffPackageDirectoryTextBox = new();
    private CheckBox OverwriteOperatorHandoffPackageCheckBox = new();
    private TextBox OperatorHandoffSignOffDirectoryTextBox = new();
    private CheckBox OverwriteOperatorHandoffSignOffCheckBox = new();
    private CheckBox HandoffPackageArchivedCheckBox = new();
    private CheckBox CutoverMasterGateReviewedCheckBox = new();
    private CheckBox ManualReviewerSignOffRecordedCheckBox = new();
    private TextBox ReviewerNameTextBox = new();
    private TextBox OperatorHandoffSignOffNoteTextBox = new();
    private TextBox ReleaseReadinessReviewDirectoryTextBox = new();
    private CheckBox OverwriteReleaseReadinessReviewCheckBox = new();
    /// <summary>
    /// Each release readiness item is a triple: path, evidence id and reviewed flag. The triple
    /// repeats for release notes, rollback instructions, installer package decision and final
    /// operator instructions. Keeping the three names aligned per item is what lets a reader match
    /// them; none of the three is wired to an event.
    /// </summary>
    private TextBox ReleaseNotesPathTextBox = new();
    private TextBox ReleaseNotesEvidenceIdTextBox = new();
    private CheckBox ReleaseNotesReviewedCheckBox = new();
    private TextBox RollbackInstructionsPathTextBox = new();
    private TextBox RollbackInstructionsEvidenceIdTextBox = new();
    private CheckBox RollbackInstructionsReviewedCheckBox = new();
    private TextBox InstallerPackageDecisionPathTextBox = new();
    private TextBox InstallerPackageDecisionEvidenceIdTextBox = new();
    private CheckBox InstallerPackageDecisionReviewedCheckBox = new();
    private TextBox FinalOperatorInstructionsPathTextBox = new();
    private TextBox FinalOperatorInstructionsEvidenceIdTextBox = new();
    private CheckBox FinalOperatorInstructionsReviewedCheckBox = new();
    private CheckBox ReleaseReadinessReviewerSignOffRecordedCheckBox = new();
    private TextBox ReleaseReadinessReviewerNameTextBox = new();
    private TextBox ReleaseReadinessReviewNoteTextBox = new();
    private TextBox PostCutoverRollbackReadinessDirectoryTextBox = new();
    private CheckBox OverwritePostCutoverRollbackReadinessCheckBox = new();
    /// <summary>
    /// Eight post-cutover items follow the same path, evidence id and check box pattern, from
    /// guarded implementation review through production executable identification. The guarded
    /// implementation one uses an Archived flag rather than a Reviewed flag.
    /// </summary>
    private TextBox GuardedImplementationReviewPathTextBox = new();
    private TextBox GuardedImplementationReviewEvidenceIdTextBox = new();
    private CheckBox GuardedImplementationReviewArchivedCheckBox = new();
    private TextBox PostCutoverSmokePathTextBox = new();
    private TextBox PostCutoverSmokeEvidenceIdTextBox = new();
    private CheckBox PostCutoverSmokeReviewedCheckBox = new();
    private TextBox RollbackCommandReviewPostCutoverPathTextBox = new();
    private TextBox RollbackCommandReviewPostCutoverEvidenceIdTextBox = new();
    private CheckBox RollbackCommandReviewPostCutoverReviewedCheckBox = new();
    private TextBox RollbackRunbookExecutionPathTextBox = new();
    private TextBox RollbackRunbookExecutionEvidenceIdTextBox = new();
    private CheckBox RollbackRunbookExecutionReviewedCheckBox = new();
    private TextBox ArchivedWinFormsPackagePathTextBox = new();
    private TextBox ArchivedWinFormsPackageEvidenceIdTextBox = new();
    private CheckBox ArchivedWinFormsPackageReviewedCheckBox = new();
    private TextBox RestoredAgtValidationPathTextBox = new();
    private TextBox RestoredAgtValidationEvidenceIdTextBox = new();
    private CheckBox RestoredAgtValidationReviewedCheckBox = new();
    private TextBox OperatorAcceptanceRecordPathTextBox = new();
    private TextBox OperatorAcceptanceRecordEvidenceIdTextBox = new();
    private CheckBox OperatorAcceptanceRecordReviewedCheckBox = new();
    private TextBox ProductionExecutableIdentificationPathTextBox = new();
    private TextBox ProductionExecutableIdentificationEvidenceIdTextBox = new();
    private CheckBox ProductionExecutableIdentificationReviewedCheckBox = new();
    private TextBox IncidentRollbackOwnerTextBox = new();
    /// <summary>
    /// The fallback retention plan's path and evidence id are declared apart from
    /// FallbackRetentionPlanReviewedCheckBox further down. Anyone regrouping these fields by item
    /// should keep all three together in mind.
    /// </summary>
    private TextBox FallbackRetentionPlanPathTextBox = new();
    private TextBox FallbackRetentionPlanEvidenceIdTextBox = new();
    private TextBox PostCutoverRollbackReviewerNameTextBox = new();
    private CheckBox PostCutoverRollbackReviewerSignOffRecordedCheckBox = new();
    private CheckBox WinFormsFallbackArtifactsRetainedCheckBox = new();
    private CheckBox FallbackRetentionPlanReviewedCheckBox = new();
    private TextBox PostCutoverRollbackReviewNoteTextBox = new();
    private TextBox FinalAuditDirectoryTextBox = new();
    private CheckBox OverwriteFinalAuditCheckBox = new();
    /// <summary>
    /// Six final-audit pass flags, one per check named in the field. After them come path, evidence
    /// id and check box triples for side-by-side pilot evidence, cutover implementation review,
    /// rollback archive and user acceptance. None of these has a handler.
    /// </summary>
    private CheckBox FinalAuditWinFormsBaselineBuildPassedCheckBox = new();
    private CheckBox FinalAuditWinUiBuildPassedCheckBox = new();
    private CheckBox FinalAuditCoreParityHarnessPassedCheckBox = new();
    private CheckBox FinalAuditReviewOnlyGuardrailsPassedCheckBox = new();
    private CheckBox FinalAuditBetaSmokePassedCheckBox = new();
    private CheckBox FinalAuditProductionCutoverCommandDisabledCheckBox = new();
    private TextBox SideBySidePilotEvidencePathTextBox = new();
    private TextBox SideBySidePilotEvidenceIdTextBox = new();
    private CheckBox SideBySidePilotEvidenceReviewedCheckBox = new();
    private TextBox ProductionCutoverImplementationReviewPathTextBox = new();
    private TextBox ProductionCutoverImplementationReviewEvidenceIdTextBox = new();
    private CheckBox ProductionCutoverImplementationReviewedCheckBox = new();
    private TextBox RollbackArchivePathTextBox = new();
    private TextBox RollbackArchiveEvidenceIdTextBox = new();
    private CheckBox RollbackArchiveVerifiedCheckBox = new();
    private TextBox UserAcceptancePathTextBox = new();
    private TextBox UserAcceptanceEvidenceIdTextBox = new();
    private CheckBox UserAcceptedProductionCutoverCheckBox = new();
    private TextBox FinalAuditReviewerNameTextBox = new();
    private CheckBox FinalAuditReviewerSignOffRecordedCheckBox = new();
    private TextBox FinalAuditReviewNoteTextBox = new();
    /// <summary>
    /// Display-only text block; as a TextBlock it takes no user input and is not subscribed to
    /// anything here.
    /// </summary>
    private TextBlock FinalAuditSafetyText = new();
    /// <summary>
    /// Save and Load buttons are declared in pairs per evidence kind. Every button from here
    /// through LoadSwitchPlanButton, including the single import button among them, gets one Click
    /// subscription per call of AttachEvidenceLayoutHandlers.
    /// </summary>
    private Button SaveFinalAuditButton = new();
    private Button LoadFinalAuditButton = new();
    private Button SavePostCutoverRollbackReadinessButton = new();
    private Button LoadPostCutoverRollbackReadinessButton = new();
    private Button SaveReleaseReadinessReviewButton = new();
    private Button LoadReleaseReadinessReviewButton = new();
    private Button SaveOperatorHandoffSignOffButton = new();
    private Button LoadOperatorHandoffSignOffButton = new();
    private Button SaveOperatorHandoffPackageButton = new();
    private Button LoadOperatorHandoffPackageButton = new();
    private Button SaveCutoverMasterGateEvidenceButton = new();
    private Button LoadCutoverMasterGateEvidenceButton = new();
    private Button SaveFieldAcceptancePackageButton = new();
    private Button LoadFieldAcceptancePackageButton = new();
    private Button SaveFieldEvidencePlanImportAuditButton = new();
    private Button LoadFieldEvidencePlanImportAuditButton = new();
    private Button SaveFieldEvidencePlanButton = new();
    private Button LoadFieldEvidencePlanButton = new();
    private Button ImportFieldEvidencePlanButton = new();
    private Button SaveSwitchPlanButton = new();
    private Button LoadSwitchPlanButton = new();
    /// <summary>
    /// Ten evidence rows of four controls each: satisfied check box, path, evidence id and note.
    /// They cover environment smoke matrix, line capture, pilot readiness, pilot comparison,
    /// production cutover, DREdit save approval, robot settings approval, screen settings
    /// readiness, rollback plan review and operator sign-off. That makes forty controls, none wired
    /// to an event here.
    /// </summary>
    private CheckBox EnvironmentSmokeMatrixSatisfiedCheckBox = new();
    private TextBox EnvironmentSmokeMatrixPathTextBox = new();
    private TextBox EnvironmentSmokeMatrixEvidenceIdTextBox = new();
    private TextBox EnvironmentSmokeMatrixNoteTextBox = new();
    private CheckBox LineCaptureSatisfiedCheckBox = new();
    private TextBox LineCapturePathTextBox = new();
    private TextBox LineCaptureEvidenceIdTextBox = new();
    private TextBox LineCaptureNoteTextBox = new();
    private CheckBox RunPilotReadinessSatisfiedCheckBox = new();
    private TextBox RunPilotReadinessPathTextBox = new();
    private TextBox RunPilotReadinessEvidenceIdTextBox = new();
    private TextBox RunPilotReadinessNoteTextBox = new();
    private CheckBox RunPilotComparisonSatisfiedCheckBox = new();
    private TextBox RunPilotComparisonPathTextBox = new();
    private TextBox RunPilotComparisonEvidenceIdTextBox = new();
    private TextBox RunPilotComparisonNoteTextBox = new();
    private CheckBox RunProductionCutoverSatisfiedCheckBox = new();
    private TextBox RunProductionCutoverPathTextBox = new();
    private TextBox RunProductionCutoverEvidenceIdTextBox = new();
    private TextBox RunProductionCutoverNoteTextBox = new();
    private CheckBox DREditSaveApprovalSatisfiedCheckBox = new();
    private TextBox DREditSaveApprovalPathTextBox = new();
    private TextBox DREditSaveApprovalEvidenceIdTextBox = new();
    private TextBox DREditSaveApprovalNoteTextBox = new();
    private CheckBox RobotSettingsApprovalSatisfiedCheckBox = new();
    private TextBox RobotSettingsApprovalPathTextBox = new();
    private TextBox RobotSettingsApprovalEvidenceIdTextBox = new();
    private TextBox RobotSettingsApprovalNoteTextBox = new();
    private CheckBox ScreenSettingsReadinessSatisfiedCheckBox = new();
    private TextBox ScreenSettingsReadinessPathTextBox = new();
    private TextBox ScreenSettingsReadinessEvidenceIdTextBox = new();
    private TextBox ScreenSettingsReadinessNoteTextBox = new();
    private CheckBox RollbackPlanReviewSatisfiedCheckBox = new();
    private TextBox RollbackPlanReviewPathTextBox = new();
    private TextBox RollbackPlanReviewEvidenceIdTextBox = new();
    private TextBox RollbackPlanReviewNoteTextBox = new();
    private CheckBox OperatorSignoffSatisfiedCheckBox = new();
    private TextBox OperatorSignoffPathTextBox = new();
    private TextBox OperatorSignoffEvidenceIdTextBox = new();
    private TextBox OperatorSignoffNoteTextBox = new();
    /// <summary>
    /// Display text blocks; many gate entries come as a content block with a matching Safety block,
    /// such as Gate4FieldAcceptanceEntryText with Gate4FieldAcceptanceSafetyText. Adding a gate
    /// means declaring both if it follows that pattern.
    /// </summary>
    private TextBlock OperatorMachineEvidenceValidatorText = new();
    private TextBlock OperatorMachineEvidencePrepPackageText = new();
    private TextBlock Gate2OperatorEvidencePrepPackageIntegrityText = new();
    private TextBlock Gate2OperatorEvidencePrepPackageIntegritySafetyText = new();
    private TextBlock Gate2OperatorEvidencePrepPackageTransferReceiptText = new();
    private TextBlock Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText = new();
    private TextBlock Gate2OperatorMachineEvidenceIntakeText = new();
    private TextBlock Gate2OperatorMachineEvidenceIntakeSafetyText = new();
    private TextBlock Gate2ReturnPacketIntakeText = new();
    private TextBlock Gate2ReturnPacketIntakeSafetyText = new();
    private TextBlock OperatorMachineEvidenceChecklistText = new();
    private TextBlock OperatorMachineEvidenceGateSequenceText = new();
    private TextBlock Gate3FieldReviewEvidenceChecklistText = new();
    private TextBlock Gate3FieldReviewEvidenceSafetyText = new();
    private TextBlock Gate3FieldReviewArchiveMapText = new();
    private TextBlock Gate3FieldReviewArchiveSafetyText = new();
    private TextBlock Gate4FieldAcceptanceEntryText = new();
    private TextBlock Gate4FieldAcceptanceSafetyText = new();
    private TextBlock Gate5CutoverMasterEntryText = new();
    private TextBlock Gate5CutoverMasterSafetyText = new();
    private TextBlock Gate6GuardedImplementationEntryText = new();
    private TextBlock Gate6GuardedImplementationSafetyText = new();
    private TextBlock Gate7PostCutoverRollbackEntryText = new();
    private TextBlock Gate7PostCutoverRollbackSafetyText = new();
    private TextBlock Gate8FormalCutoverReadinessQuickstartText = new();
    private TextBlock Gate8FormalCutoverReadinessArchiveText = new();
    private TextBlock Gate8FormalCutoverBlockerLedgerText = new();
    private TextBlock Gate8FormalCutoverBlockerLedgerSafetyText = new();
    private TextBlock Gate8FormalCutoverReadinessSafetyText = new();
    private TextBlock Gate8FormalCutoverReadinessStatusText = new();
    private TextBlock Gate8FormalCutoverReadinessCommandText = new();
    private TextBlock Gate8FormalCutoverReadinessApprovalText = new();
    private TextBlock Gate8FormalCutoverApprovalReceiptText = new();
    private TextBlock Gate8FormalCutoverApprovalReceiptSafetyText = new();
    private TextBlock Gate8FinalReviewerSignoffArchiveText = new();
    private TextBlock Gate8FinalReviewerSignoffArchiveSafetyText = new();
    private TextBlock OperatorMachineEvidenceSummaryText = new();
    private TextBlock OperatorMachineEvidenceStatusOperationText = new();
    /// <summary>
    /// An ItemsControl shows a collection through Items or ItemsSource. This one is created empty
    /// and nothing here fills it.
    /// </summary>
    private ItemsControl OperatorMachineEvidenceItemsControl = new();
    private TextBox OperatorEnvironmentEvidenceDirectoryTextBox = new();
    private TextBox OperatorLineEvidenceDirectoryTextBox = new();
    /// <summary>
    /// Unlike the environment and line directory boxes above it, this status directory box has a
    /// TextChanged handler of its own.
    /// </summary>
    private TextBox OperatorMachineEvidenceStatusDirectoryTextBox = new();
    private Button SaveOperatorMachineEvidenceStatusButton = new();
    private Button LoadOperatorMachineEvidenceStatusButton = new();
    private Button CheckOperatorMachineEvidenceButton = new();
    /// <summary>
    /// The manifest buttons are each subscribed once, alongside the evidence import button and the
    /// manifest-related text box below.
    /// </summary>
    private Button EvaluateManifestButton = new();
    private Button SaveManifestButton = new();
    private Button LoadManifestButton = new();
    private Button ImportEvidenceButton = new();
    private TextBox EvidenceDirectoryTextBox = new();
    /// <summary>
    /// These guard flags are ordinary check boxes. Nothing here sets their starting state or stops
    /// the user from toggling them.
    /// </summary>
    private CheckBox ProductionWritesDisabledCheckBox = new();
    private CheckBox RealInputDisabledCheckBox = new();
    private CheckBox OverwriteExistingCheckBox = new();

    /// <summary>
    /// Subscribes with += only and has no matching -=, so each extra call adds one more
    /// subscription on the same control instances. Subscriptions bind to the object held in each
    /// field at call time. Because the fields are not readonly, assigning a new control to one
    /// afterwards would leave that new control with no handler until this runs again, and running
    /// it again would double every other subscription.
    /// </summary>
    private void AttachEvidenceLayoutHandlers()
    {
        // Ten per-kind directory boxes, each routed to its own handler named after the box, so a
        // change in one box never reaches another box's handler.
        SwitchPlanEvidenceDirectoryTextBox.TextChanged += SwitchPlanEvidenceDirectoryTextBox_TextChanged;
        FieldEvidencePlanDirectoryTextBox.TextChanged += FieldEvidencePlanDirectoryTextBox_TextChanged;
        FieldEvidencePlanImportAuditDirectoryTextBox.TextChanged += FieldEvidencePlanImportAuditDirectoryTextBox_TextChanged;
        FieldAcceptancePackageDirectoryTextBox.TextChanged += FieldAcceptancePackageDirectoryTextBox_TextChanged;
        CutoverMasterGateEvidenceDirectoryTextBox.TextChanged += CutoverMasterGateEvidenceDirectoryTextBox_TextChanged;
        OperatorHandoffPackageDirectoryTextBox.TextChanged += OperatorHandoffPackageDirectoryTextBox_TextChanged;
        OperatorHandoffSignOffDirectoryTextBox.TextChanged += OperatorHandoffSignOffDirectoryTextBox_TextChanged;
        ReleaseReadinessReviewDirectoryTextBox.TextChanged += ReleaseReadinessReviewDirectoryTextBox_TextChanged;
        PostCutoverRollbackReadinessDirectoryTextBox.TextChanged += PostCutoverRollbackReadinessDirectoryTextBox_TextChanged;
        FinalAuditDirectoryTextBox.TextChanged += FinalAuditDirectoryTextBox_TextChanged;

        // Twenty-one Save, Load and Import buttons, each wired to exactly one Click handler whose
        // name matches the button.
        SaveFinalAuditButton.Click += SaveFinalAuditButton_Click;
        LoadFinalAuditButton.Click += LoadFinalAuditButton_Click;
        SavePostCutoverRollbackReadinessButton.Click += SavePostCutoverRollbackReadinessButton_Click;
        LoadPostCutoverRollbackReadinessButton.Click += LoadPostCutoverRollbackReadinessButton_Click;
        SaveReleaseReadinessReviewButton.Click += SaveReleaseReadinessReviewButton_Click;
        LoadReleaseReadinessReviewButton.Click += LoadReleaseReadinessReviewButton_Click;
        SaveOperatorHandoffSignOffButton.Click += SaveOperatorHandoffSignOffButton_Click;
        LoadOperatorHandoffSignOffButton.Click += LoadOperatorHandoffSignOffButton_Click;
        SaveOperatorHandoffPackageButton.Click += SaveOperatorHandoffPackageButton_Click;
        LoadOperatorHandoffPackageButton.Click += LoadOperatorHandoffPackageButton_Click;
        SaveCutoverMasterGateEvidenceButton.Click += SaveCutoverMasterGateEvidenceButton_Click;
        LoadCutoverMasterGateEvidenceButton.Click += LoadCutoverMasterGateEvidenceButton_Click;
        SaveFieldAcceptancePackageButton.Click += SaveFieldAcceptancePackageButton_Click;
        LoadFieldAcceptancePackageButton.Click += LoadFieldAcceptancePackageButton_Click;
        SaveFieldEvidencePlanImportAuditButton.Click += SaveFieldEvidencePlanImportAuditButton_Click;
        LoadFieldEvidencePlanImportAuditButton.Click += LoadFieldEvidencePlanImportAuditButton_Click;
        SaveFieldEvidencePlanButton.Click += SaveFieldEvidencePlanButton_Click;
        LoadFieldEvidencePlanButton.Click += LoadFieldEvidencePlanButton_Click;
        // ImportFieldEvidencePlanButton is the only button in this block without a Save or Load
        // partner.
        ImportFieldEvidencePlanButton.Click += ImportFieldEvidencePlanButton_Click;
        SaveSwitchPlanButton.Click += SaveSwitchPlanButton_Click;
        LoadSwitchPlanButton.Click += LoadSwitchPlanButton_Click;

        // The environment and line directory boxes share one handler. That handler gets either box
        // as sender and cannot tell which changed unless it inspects the sender.
        OperatorEnvironmentEvidenceDirectoryTextBox.TextChanged += OperatorMachineEvidenceDirectoryTextBox_TextChanged;
        OperatorLineEvidenceDirectoryTextBox.TextChanged += OperatorMachineEvidenceDirectoryTextBox_TextChanged;
        OperatorMachineEvidenceStatusDirectoryTextBox.TextChanged += OperatorMachineEvidenceStatusDirectoryTextBox_TextChanged;
        SaveOperatorMachineEvidenceStatusButton.Click += SaveOperatorMachineEvidenceStatusButton_Click;
        LoadOperatorMachineEvidenceStatusButton.Click += LoadOperatorMachineEvidenceStatusButton_Click;
        // The check button has no Save or Load partner; its handler is subscribed like the others.
        CheckOperatorMachineEvidenceButton.Click += CheckOperatorMachineEvidenceButton_Click;
        EvaluateManifestButton.Click += EvaluateManifestButton_Click;
        SaveManifestButton.Click += SaveManifestButton_Click;
        LoadManifestButton.Click += LoadManifestButton_Click;
        ImportEvidenceButton.Click += ImportEvidenceButton_Click;
        // EvidenceDirectoryTextBox is subscribed last, but the order of += across different
        // controls does not matter. Each control's event keeps its own invocation list.
        EvidenceDirectoryTextBox.TextChanged += EvidenceDirectoryTextBox_TextChanged;
    }
}
