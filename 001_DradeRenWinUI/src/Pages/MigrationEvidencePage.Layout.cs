/*
 * Fills the migration evidence page's section panels at run time, appending each panel's controls
 * in display order after any children that panel already has. The small helpers change a control
 * in place and hand it back, so they can nest inside a single Add call. Label sets a text box's
 * Header or a content control's Content. Wrap turns on wrapping and selection, and Guidance also
 * fills the text from page resources. Row, EvidenceRow and ReviewRow group controls into
 * horizontal StackPanels whose fixed-width parts line up as columns.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.Pages;

public sealed partial class MigrationEvidencePage : Page
{
    /// <summary>
    /// Places the controls created in MigrationEvidencePage.cs into the section panels of the page
    /// XAML, with their labels. The fixed guidance texts are read from the page resources, keyed by
    /// the name of their TextBlock. Call once, after InitializeComponent.
    /// </summary>
    private void JoinEvidenceLayout()
    {
        // The InfoBar is forced open and given no close button, so the operator cannot dismiss the
        // status area.
        ManifestInfoBar.IsOpen = true;
        ManifestInfoBar.IsClosable = false;
        // A XAML element can have only one parent, so each control named in this method must be
        // placed exactly once across all panels.
        Add(StatusPanel, ManifestInfoBar, Wrap(OperationSummaryText), Wrap(ManifestSummaryText));

        // Giving the check boxes Content here replaces any content the XAML set for them.
        Add(SafetyPanel,
            Label(ProductionWritesDisabledCheckBox, "Production writes disabled"),
            Label(RealInputDisabledCheckBox, "Real input disabled"));

        // Ten manifest rows, one per evidence item, all built by EvidenceRow so their columns line
        // up. The folder box, the overwrite flag and the row of four action buttons follow beneath
        // them.
        Add(ManifestPanel,
            EvidenceRow("Environment smoke matrix", EnvironmentSmokeMatrixSatisfiedCheckBox, EnvironmentSmokeMatrixPathTextBox, EnvironmentSmokeMatrixEvidenceIdTextBox, EnvironmentSmokeMatrixNoteTextBox),
            EvidenceRow("LINE capture", LineCaptureSatisfiedCheckBox, LineCapturePathTextBox, LineCaptureEvidenceIdTextBox, LineCaptureNoteTextBox),
            EvidenceRow("Run pilot readiness", RunPilotReadinessSatisfiedCheckBox, RunPilotReadinessPathTextBox, RunPilotReadinessEvidenceIdTextBox, RunPilotReadinessNoteTextBox),
            EvidenceRow("Run pilot comparison", RunPilotComparisonSatisfiedCheckBox, RunPilotComparisonPathTextBox, RunPilotComparisonEvidenceIdTextBox, RunPilotComparisonNoteTextBox),
            EvidenceRow("Run production cutover", RunProductionCutoverSatisfiedCheckBox, RunProductionCutoverPathTextBox, RunProductionCutoverEvidenceIdTextBox, RunProductionCutoverNoteTextBox),
            EvidenceRow("DR Edit save approval", DREditSaveApprovalSatisfiedCheckBox, DREditSaveApprovalPathTextBox, DREditSaveApprovalEvidenceIdTextBox, DREditSaveApprovalNoteTextBox),
            EvidenceRow("Robot settings approval", RobotSettingsApprovalSatisfiedCheckBox, RobotSettingsApprovalPathTextBox, RobotSettingsApprovalEvidenceIdTextBox, RobotSettingsApprovalNoteTextBox),
            EvidenceRow("Screen settings readiness", ScreenSettingsReadinessSatisfiedCheckBox, ScreenSettingsReadinessPathTextBox, ScreenSettingsReadinessEvidenceIdTextBox, ScreenSettingsReadinessNoteTextBox),
            EvidenceRow("Rollback plan review", RollbackPlanReviewSatisfiedCheckBox, RollbackPlanReviewPathTextBox, RollbackPlanReviewEvidenceIdTextBox, RollbackPlanReviewNoteTextBox),
            EvidenceRow("Operator sign-off", OperatorSignoffSatisfiedCheckBox, OperatorSignoffPathTextBox, OperatorSignoffEvidenceIdTextBox, OperatorSignoffNoteTextBox),
            Label(EvidenceDirectoryTextBox, "Evidence folder"),
            Label(OverwriteExistingCheckBox, "Overwrite existing files"),
            Row(Label(EvaluateManifestButton, "Evaluate"), Label(SaveManifestButton, "Save"), Label(LoadManifestButton, "Load"), Label(ImportEvidenceButton, "Import evidence")));

        // Guidance keys are the TextBlock's own name through nameof. Renaming the control in XAML
        // renames the resource key it needs, so both must change together.
        Add(SwitchPlanPanel,
            Guidance(SwitchPlanSafetySummaryText, nameof(SwitchPlanSafetySummaryText)),
            Guidance(SwitchPlanEvidenceRequirementText, nameof(SwitchPlanEvidenceRequirementText)),
            Label(CandidatePackagePathTextBox, "Candidate package path"),
            Label(CandidatePackageEvidenceIdTextBox, "Candidate package evidence ID"),
            Label(RollbackBaselinePathTextBox, "Rollback baseline path"),
            Label(RollbackRunbookPathTextBox, "Rollback runbook path"),
            Label(RollbackCommandReviewedCheckBox, "Rollback command reviewed"),
            Label(OperatorSwitchPlanConfirmationTextBox, "Operator confirmation"),
            Label(SwitchPlanEvidenceDirectoryTextBox, "Switch plan evidence folder"),
            Label(OverwriteSwitchPlanEvidenceCheckBox, "Overwrite existing files"),
            Row(Label(SaveSwitchPlanButton, "Save"), Label(LoadSwitchPlanButton, "Load")));

        // This panel has two separate Overwrite existing files check boxes, one for the plan
        // folder and one for the import audit folder. Each sits under the folder box it belongs
        // to.
        Add(FieldEvidencePlanPanel,
            Label(FieldEvidencePlanDirectoryTextBox, "Field evidence plan folder"),
            Label(OverwriteFieldEvidencePlanCheckBox, "Overwrite existing files"),
            Row(Label(SaveFieldEvidencePlanButton, "Save"), Label(LoadFieldEvidencePlanButton, "Load"), Label(ImportFieldEvidencePlanButton, "Import plan")),
            Label(FieldEvidencePlanImportAuditDirectoryTextBox, "Import audit folder"),
            Label(OverwriteFieldEvidencePlanImportAuditCheckBox, "Overwrite existing files"),
            Row(Label(SaveFieldEvidencePlanImportAuditButton, "Save import audit"), Label(LoadFieldEvidencePlanImportAuditButton, "Load import audit")));

        // This follows the same pattern as the cutover gate and handoff package sections below: a
        // folder box, an overwrite flag, then a row with Save and Load.
        Add(FieldAcceptancePackagePanel,
            Label(FieldAcceptancePackageDirectoryTextBox, "Field acceptance package folder"),
            Label(OverwriteFieldAcceptancePackageCheckBox, "Overwrite existing files"),
            Row(Label(SaveFieldAcceptancePackageButton, "Save"), Label(LoadFieldAcceptancePackageButton, "Load")));

        Add(CutoverMasterGatePanel,
            Label(CutoverMasterGateEvidenceDirectoryTextBox, "Cutover master gate folder"),
            Label(OverwriteCutoverMasterGateEvidenceCheckBox, "Overwrite existing files"),
            Row(Label(SaveCutoverMasterGateEvidenceButton, "Save"), Label(LoadCutoverMasterGateEvidenceButton, "Load")));

        Add(OperatorHandoffPackagePanel,
            Label(OperatorHandoffPackageDirectoryTextBox, "Operator handoff package folder"),
            Label(OverwriteOperatorHandoffPackageCheckBox, "Overwrite existing files"),
            Row(Label(SaveOperatorHandoffPackageButton, "Save"), Label(LoadOperatorHandoffPackageButton, "Load")));

        // The three check boxes between the overwrite flag and the reviewer name are the sign-off
        // conditions. Reviewer name and note are text boxes labelled through their Header.
        Add(OperatorHandoffSignOffPanel,
            Label(OperatorHandoffSignOffDirectoryTextBox, "Operator handoff sign-off folder"),
            Label(OverwriteOperatorHandoffSignOffCheckBox, "Overwrite existing files"),
            Label(HandoffPackageArchivedCheckBox, "Handoff package archived"),
            Label(CutoverMasterGateReviewedCheckBox, "Cutover master gate reviewed"),
            Label(ManualReviewerSignOffRecordedCheckBox, "Manual reviewer sign-off recorded"),
            Label(ReviewerNameTextBox, "Reviewer name"),
            Label(OperatorHandoffSignOffNoteTextBox, "Note"),
            Row(Label(SaveOperatorHandoffSignOffButton, "Save"), Label(LoadOperatorHandoffSignOffButton, "Load")));

        // Every ReviewRow here ends in a check box labelled Reviewed. Because that box is last,
        // its label could differ without moving the path and evidence ID columns.
        Add(ReleaseReadinessReviewPanel,
            Label(ReleaseReadinessReviewDirectoryTextBox, "Release readiness review folder"),
            Label(OverwriteReleaseReadinessReviewCheckBox, "Overwrite existing files"),
            ReviewRow("Release notes", ReleaseNotesPathTextBox, ReleaseNotesEvidenceIdTextBox, ReleaseNotesReviewedCheckBox, "Reviewed"),
            ReviewRow("Rollback instructions", RollbackInstructionsPathTextBox, RollbackInstructionsEvidenceIdTextBox, RollbackInstructionsReviewedCheckBox, "Reviewed"),
            ReviewRow("Installer package decision", InstallerPackageDecisionPathTextBox, InstallerPackageDecisionEvidenceIdTextBox, InstallerPackageDecisionReviewedCheckBox, "Reviewed"),
            ReviewRow("Final operator instructions", FinalOperatorInstructionsPathTextBox, FinalOperatorInstructionsEvidenceIdTextBox, FinalOperatorInstructionsReviewedCheckBox, "Reviewed"),
            Label(ReleaseReadinessReviewerSignOffRecordedCheckBox, "Reviewer sign-off recorded"),
            Label(ReleaseReadinessReviewerNameTextBox, "Reviewer name"),
            Label(ReleaseReadinessReviewNoteTextBox, "Note"),
            Row(Label(SaveReleaseReadinessReviewButton, "Save"), Label(LoadReleaseReadinessReviewButton, "Load")));

        // Nine artefact rows, where the first ends in an Archived box rather than Reviewed. The
        // owner, retention and sign-off controls below are labelled one by one and stack under the
        // rows.
        Add(PostCutoverRollbackReadinessPanel,
            Label(PostCutoverRollbackReadinessDirectoryTextBox, "Post-cutover rollback readiness folder"),
            Label(OverwritePostCutoverRollbackReadinessCheckBox, "Overwrite existing files"),
            ReviewRow("Guarded implementation review", GuardedImplementationReviewPathTextBox, GuardedImplementationReviewEvidenceIdTextBox, GuardedImplementationReviewArchivedCheckBox, "Archived"),
            ReviewRow("Post-cutover smoke", PostCutoverSmokePathTextBox, PostCutoverSmokeEvidenceIdTextBox, PostCutoverSmokeReviewedCheckBox, "Reviewed"),
            ReviewRow("Rollback command review", RollbackCommandReviewPostCutoverPathTextBox, RollbackCommandReviewPostCutoverEvidenceIdTextBox, RollbackCommandReviewPostCutoverReviewedCheckBox, "Reviewed"),
            ReviewRow("Rollback runbook execution", RollbackRunbookExecutionPathTextBox, RollbackRunbookExecutionEvidenceIdTextBox, RollbackRunbookExecutionReviewedCheckBox, "Reviewed"),
            ReviewRow("Archived WinForms package", ArchivedWinFormsPackagePathTextBox, ArchivedWinFormsPackageEvidenceIdTextBox, ArchivedWinFormsPackageReviewedCheckBox, "Reviewed"),
            ReviewRow("Restored AGT validation", RestoredAgtValidationPathTextBox, RestoredAgtValidationEvidenceIdTextBox, RestoredAgtValidationReviewedCheckBox, "Reviewed"),
            ReviewRow("Operator acceptance record", OperatorAcceptanceRecordPathTextBox, OperatorAcceptanceRecordEvidenceIdTextBox, OperatorAcceptanceRecordReviewedCheckBox, "Reviewed"),
            ReviewRow("Production executable identification", ProductionExecutableIdentificationPathTextBox, ProductionExecutableIdentificationEvidenceIdTextBox, ProductionExecutableIdentificationReviewedCheckBox, "Reviewed"),
            ReviewRow("Fallback retention plan", FallbackRetentionPlanPathTextBox, FallbackRetentionPlanEvidenceIdTextBox, FallbackRetentionPlanReviewedCheckBox, "Reviewed"),
            Label(IncidentRollbackOwnerTextBox, "Incident rollback owner"),
            Label(WinFormsFallbackArtifactsRetainedCheckBox, "WinForms fallback artifacts retained"),
            Label(PostCutoverRollbackReviewerSignOffRecordedCheckBox, "Reviewer sign-off recorded"),
            Label(PostCutoverRollbackReviewerNameTextBox, "Reviewer name"),
            Label(PostCutoverRollbackReviewNoteTextBox, "Note"),
            Row(Label(SavePostCutoverRollbackReadinessButton, "Save"), Label(LoadPostCutoverRollbackReadinessButton, "Load")));

        // Six build and guardrail check boxes come before the four artefact rows, whose last boxes
        // read Reviewed, Reviewed, Verified and Accepted.
        Add(FinalAuditPanel,
            Guidance(FinalAuditSafetyText, nameof(FinalAuditSafetyText)),
            Label(FinalAuditDirectoryTextBox, "Final audit folder"),
            Label(OverwriteFinalAuditCheckBox, "Overwrite existing files"),
            Label(FinalAuditWinFormsBaselineBuildPassedCheckBox, "WinForms baseline build passed"),
            Label(FinalAuditWinUiBuildPassedCheckBox, "WinUI build passed"),
            Label(FinalAuditCoreParityHarnessPassedCheckBox, "Core parity harness passed"),
            Label(FinalAuditReviewOnlyGuardrailsPassedCheckBox, "Review-only guardrails passed"),
            Label(FinalAuditBetaSmokePassedCheckBox, "Beta smoke passed"),
            Label(FinalAuditProductionCutoverCommandDisabledCheckBox, "Production cutover command disabled"),
            ReviewRow("Side-by-side pilot evidence", SideBySidePilotEvidencePathTextBox, SideBySidePilotEvidenceIdTextBox, SideBySidePilotEvidenceReviewedCheckBox, "Reviewed"),
            ReviewRow("Production cutover implementation review", ProductionCutoverImplementationReviewPathTextBox, ProductionCutoverImplementationReviewEvidenceIdTextBox, ProductionCutoverImplementationReviewedCheckBox, "Reviewed"),
            ReviewRow("Rollback archive", RollbackArchivePathTextBox, RollbackArchiveEvidenceIdTextBox, RollbackArchiveVerifiedCheckBox, "Verified"),
            ReviewRow("User acceptance", UserAcceptancePathTextBox, UserAcceptanceEvidenceIdTextBox, UserAcceptedProductionCutoverCheckBox, "Accepted"),
            Label(FinalAuditReviewerSignOffRecordedCheckBox, "Reviewer sign-off recorded"),
            Label(FinalAuditReviewerNameTextBox, "Reviewer name"),
            Label(FinalAuditReviewNoteTextBox, "Note"),
            Row(Label(SaveFinalAuditButton, "Save"), Label(LoadFinalAuditButton, "Load")));

        // This panel mixes plain TextBlocks, which are only wrapped here and get no text from this
        // method, the items control placed as it is, and two guidance blocks filled from
        // resources.
        Add(OperatorMachineEvidencePanel,
            Wrap(OperatorMachineEvidenceSummaryText),
            Label(OperatorEnvironmentEvidenceDirectoryTextBox, "Environment evidence folder"),
            Label(OperatorLineEvidenceDirectoryTextBox, "LINE capture evidence folder"),
            Label(OperatorMachineEvidenceStatusDirectoryTextBox, "Status folder"),
            Row(Label(CheckOperatorMachineEvidenceButton, "Check"), Label(SaveOperatorMachineEvidenceStatusButton, "Save status"), Label(LoadOperatorMachineEvidenceStatusButton, "Load status")),
            Wrap(OperatorMachineEvidenceStatusOperationText),
            OperatorMachineEvidenceItemsControl,
            Wrap(OperatorMachineEvidenceChecklistText),
            Wrap(OperatorMachineEvidenceGateSequenceText),
            Guidance(OperatorMachineEvidenceValidatorText, nameof(OperatorMachineEvidenceValidatorText)),
            Guidance(OperatorMachineEvidencePrepPackageText, nameof(OperatorMachineEvidencePrepPackageText)));

        // Gate panels hold only guidance text, mostly an entry text paired with its safety text.
        // Every key used must exist in the page resources and hold a string.
        Add(Gate2Panel,
            Guidance(Gate2OperatorEvidencePrepPackageIntegrityText, nameof(Gate2OperatorEvidencePrepPackageIntegrityText)),
            Guidance(Gate2OperatorEvidencePrepPackageIntegritySafetyText, nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText)),
            Guidance(Gate2OperatorEvidencePrepPackageTransferReceiptText, nameof(Gate2OperatorEvidencePrepPackageTransferReceiptText)),
            Guidance(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText, nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText)),
            Guidance(Gate2OperatorMachineEvidenceIntakeText, nameof(Gate2OperatorMachineEvidenceIntakeText)),
            Guidance(Gate2OperatorMachineEvidenceIntakeSafetyText, nameof(Gate2OperatorMachineEvidenceIntakeSafetyText)),
            Guidance(Gate2ReturnPacketIntakeText, nameof(Gate2ReturnPacketIntakeText)),
            Guidance(Gate2ReturnPacketIntakeSafetyText, nameof(Gate2ReturnPacketIntakeSafetyText)));

        Add(Gate3Panel,
            Guidance(Gate3FieldReviewEvidenceChecklistText, nameof(Gate3FieldReviewEvidenceChecklistText)),
            Guidance(Gate3FieldReviewEvidenceSafetyText, nameof(Gate3FieldReviewEvidenceSafetyText)),
            Guidance(Gate3FieldReviewArchiveMapText, nameof(Gate3FieldReviewArchiveMapText)),
            Guidance(Gate3FieldReviewArchiveSafetyText, nameof(Gate3FieldReviewArchiveSafetyText)));

        Add(Gate4To7Panel,
            Guidance(Gate4FieldAcceptanceEntryText, nameof(Gate4FieldAcceptanceEntryText)),
            Guidance(Gate4FieldAcceptanceSafetyText, nameof(Gate4FieldAcceptanceSafetyText)),
            Guidance(Gate5CutoverMasterEntryText, nameof(Gate5CutoverMasterEntryText)),
            Guidance(Gate5CutoverMasterSafetyText, nameof(Gate5CutoverMasterSafetyText)),
            Guidance(Gate6GuardedImplementationEntryText, nameof(Gate6GuardedImplementationEntryText)),
            Guidance(Gate6GuardedImplementationSafetyText, nameof(Gate6GuardedImplementationSafetyText)),
            Guidance(Gate7PostCutoverRollbackEntryText, nameof(Gate7PostCutoverRollbackEntryText)),
            Guidance(Gate7PostCutoverRollbackSafetyText, nameof(Gate7PostCutoverRollbackSafetyText)));

        // Twelve Gate 8 texts; the argument order is the order they appear in the panel.
        Add(Gate8Panel,
            Guidance(Gate8FormalCutoverReadinessQuickstartText, nameof(Gate8FormalCutoverReadinessQuickstartText)),
            Guidance(Gate8FormalCutoverReadinessArchiveText, nameof(Gate8FormalCutoverReadinessArchiveText)),
            Guidance(Gate8FormalCutoverBlockerLedgerText, nameof(Gate8FormalCutoverBlockerLedgerText)),
            Guidance(Gate8FormalCutoverBlockerLedgerSafetyText, nameof(Gate8FormalCutoverBlockerLedgerSafetyText)),
            Guidance(Gate8FormalCutoverReadinessSafetyText, nameof(Gate8FormalCutoverReadinessSafetyText)),
            Guidance(Gate8FormalCutoverReadinessStatusText, nameof(Gate8FormalCutoverReadinessStatusText)),
            Guidance(Gate8FormalCutoverReadinessCommandText, nameof(Gate8FormalCutoverReadinessCommandText)),
            Guidance(Gate8FormalCutoverReadinessApprovalText, nameof(Gate8FormalCutoverReadinessApprovalText)),
            Guidance(Gate8FormalCutoverApprovalReceiptText, nameof(Gate8FormalCutoverApprovalReceiptText)),
            Guidance(Gate8FormalCutoverApprovalReceiptSafetyText, nameof(Gate8FormalCutoverApprovalReceiptSafetyText)),
            Guidance(Gate8FinalReviewerSignoffArchiveText, nameof(Gate8FinalReviewerSignoffArchiveText)),
            Guidance(Gate8FinalReviewerSignoffArchiveSafetyText, nameof(Gate8FinalReviewerSignoffArchiveSafetyText)));
    }

    /// <summary>
    /// Children.Add appends, so the argument order becomes the order of children. Adding a control
    /// that already has a parent elsewhere throws.
    /// </summary>
    private static void Add(Panel panel, params UIElement[] elements)
    {
        foreach (var element in elements)
        {
            panel.Children.Add(element);
        }
    }

    /// <summary>
    /// A horizontal StackPanel with 8 units between children. It does not wrap, so a long row runs
    /// past the panel's width instead of breaking onto a new line.
    /// </summary>
    private static StackPanel Row(params UIElement[] elements)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        Add(row, elements);
        return row;
    }

    /// <summary>
    /// TextBox is not a ContentControl, so its label goes into Header, which shows above the box.
    /// Text boxes pick this overload, while check boxes and buttons pick the generic one.
    /// </summary>
    private static TextBox Label(TextBox textBox, string header)
    {
        textBox.Header = header;
        return textBox;
    }

    /// <summary>
    /// For check boxes and buttons the string becomes Content, replacing whatever content the XAML
    /// gave them.
    /// </summary>
    private static T Label<T>(T control, string content) where T : ContentControl
    {
        control.Content = content;
        return control;
    }

    /// <summary>
    /// Wrapping keeps long summaries inside the panel width, and selection lets the operator select
    /// and copy the text.
    /// </summary>
    private static TextBlock Wrap(TextBlock textBlock)
    {
        textBlock.TextWrapping = TextWrapping.Wrap;
        textBlock.IsTextSelectionEnabled = true;
        return textBlock;
    }

    /// <summary>
    /// This helper is not static because it reads the page's own Resources. The cast needs the
    /// entry to be a string; an entry of any other type throws InvalidCastException.
    /// </summary>
    private TextBlock Guidance(TextBlock textBlock, string resourceKey)
    {
        textBlock.Text = (string)Resources[resourceKey];
        return Wrap(textBlock);
    }

    /// <summary>
    /// One manifest item: a label, its satisfied box, then path, evidence ID and note boxes.
    /// </summary>
    private static StackPanel EvidenceRow(string label, CheckBox satisfied, TextBox path, TextBox evidenceId, TextBox note)
    {
        // The label and the three text boxes are each 240 wide, and the check box between them
        // always reads Satisfied. Every manifest row therefore has the same column positions.
        return Row(RowLabel(label), Label(satisfied, "Satisfied"), Placeholder(path, "Evidence path"), Placeholder(evidenceId, "Evidence ID"), Placeholder(note, "Note"));
    }

    /// <summary>
    /// One reviewed artefact: a label, its path and evidence ID boxes, then its review box.
    /// </summary>
    private static StackPanel ReviewRow(string label, TextBox path, TextBox evidenceId, CheckBox reviewed, string reviewedLabel)
    {
        // The reviewed box comes last, so rows that label it differently (Reviewed, Archived,
        // Verified, Accepted) still share the same path and evidence ID columns.
        return Row(RowLabel(label), Placeholder(path, "Path"), Placeholder(evidenceId, "Evidence ID"), Label(reviewed, reviewedLabel));
    }

    private static TextBlock RowLabel(string label)
    {
        // Its width of 240 matches Placeholder, so row labels form one column. A long label wraps
        // inside that width instead of pushing the boxes to the right.
        return new TextBlock { Text = label, Width = 240, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
    }

    private static TextBox Placeholder(TextBox textBox, string placeholder)
    {
        // Sets only the hint shown while the box is empty; Text is left unchanged. The fixed width
        // keeps columns level from row to row.
        textBox.PlaceholderText = placeholder;
        textBox.Width = 240;
        return textBox;
    }
}
