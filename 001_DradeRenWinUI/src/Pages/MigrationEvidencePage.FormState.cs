/*
 * Keeps the migration evidence page's save, load, import and check buttons enabled only while the
 * directory text boxes they depend on hold non-blank text, and moves data between the form
 * controls and the evidence models. The Can… predicates form a chain in which most later stages
 * need an earlier stage's directory as well as their own, so each TextChanged handler refreshes
 * its own buttons plus every downstream button that reads its box. GetManifestItems reads the ten
 * evidence rows into input items, and ApplyManifest writes a loaded manifest back into the same
 * rows by the same keys. ApplyState and ApplyOperatorMachineEvidenceStatus push computed page
 * state into the display and then recompute button states from the current text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using DradeRen.WinUI.ViewModels;
namespace DradeRen.WinUI.Pages;
public sealed partial class MigrationEvidencePage : Page
{
    /// <summary>
    /// Save and load need only this one box. Whitespace counts as empty, so a box holding "   "
    /// disables both buttons.
    /// </summary>
    private void EvidenceDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveManifestButton.IsEnabled = !string.IsNullOrWhiteSpace(EvidenceDirectoryTextBox.Text);
        LoadManifestButton.IsEnabled = !string.IsNullOrWhiteSpace(EvidenceDirectoryTextBox.Text);
    }
    private void SwitchPlanEvidenceDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveSwitchPlanButton.IsEnabled = !string.IsNullOrWhiteSpace(SwitchPlanEvidenceDirectoryTextBox.Text);
        LoadSwitchPlanButton.IsEnabled = !string.IsNullOrWhiteSpace(SwitchPlanEvidenceDirectoryTextBox.Text);
    }
    /// <summary>
    /// CanSaveFieldEvidencePlanImportAudit and CanSaveOperatorHandoffPackage read this box, so
    /// their buttons are recomputed here. The master gate and sign-off buttons are refreshed along
    /// with them.
    /// </summary>
    private void FieldEvidencePlanDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveFieldEvidencePlanButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldEvidencePlanDirectoryTextBox.Text);
        LoadFieldEvidencePlanButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldEvidencePlanDirectoryTextBox.Text);
        ImportFieldEvidencePlanButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldEvidencePlanDirectoryTextBox.Text);
        SaveFieldEvidencePlanImportAuditButton.IsEnabled = CanSaveFieldEvidencePlanImportAudit();
        SaveCutoverMasterGateEvidenceButton.IsEnabled = CanSaveCutoverMasterGateEvidence();
        SaveOperatorHandoffPackageButton.IsEnabled = CanSaveOperatorHandoffPackage();
        SaveOperatorHandoffSignOffButton.IsEnabled = CanSaveOperatorHandoffSignOff();
    }
    /// <summary>
    /// The import audit directory feeds the import audit save, the master gate save and the handoff
    /// package save. Its load button needs only this box to be non-blank.
    /// </summary>
    private void FieldEvidencePlanImportAuditDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveFieldEvidencePlanImportAuditButton.IsEnabled = CanSaveFieldEvidencePlanImportAudit();
        LoadFieldEvidencePlanImportAuditButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldEvidencePlanImportAuditDirectoryTextBox.Text);
        SaveCutoverMasterGateEvidenceButton.IsEnabled = CanSaveCutoverMasterGateEvidence();
        SaveOperatorHandoffPackageButton.IsEnabled = CanSaveOperatorHandoffPackage();
        SaveOperatorHandoffSignOffButton.IsEnabled = CanSaveOperatorHandoffSignOff();
    }
    /// <summary>
    /// The acceptance package's own save and load have no prerequisite. Its directory is an input
    /// to the master gate and handoff package predicates, so those buttons follow it.
    /// </summary>
    private void FieldAcceptancePackageDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveFieldAcceptancePackageButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldAcceptancePackageDirectoryTextBox.Text);
        LoadFieldAcceptancePackageButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldAcceptancePackageDirectoryTextBox.Text);
        SaveCutoverMasterGateEvidenceButton.IsEnabled = CanSaveCutoverMasterGateEvidence();
        SaveOperatorHandoffPackageButton.IsEnabled = CanSaveOperatorHandoffPackage();
        SaveOperatorHandoffSignOffButton.IsEnabled = CanSaveOperatorHandoffSignOff();
    }
    /// <summary>
    /// A change here can enable or disable the handoff package save, which needs the master gate
    /// directory among its five boxes.
    /// </summary>
    private void CutoverMasterGateEvidenceDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveCutoverMasterGateEvidenceButton.IsEnabled = CanSaveCutoverMasterGateEvidence();
        LoadCutoverMasterGateEvidenceButton.IsEnabled = !string.IsNullOrWhiteSpace(CutoverMasterGateEvidenceDirectoryTextBox.Text);
        SaveOperatorHandoffPackageButton.IsEnabled = CanSaveOperatorHandoffPackage();
        SaveOperatorHandoffSignOffButton.IsEnabled = CanSaveOperatorHandoffSignOff();
    }
    /// <summary>
    /// The handoff sign-off save needs this directory, so the sign-off button is refreshed whenever
    /// it changes.
    /// </summary>
    private void OperatorHandoffPackageDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveOperatorHandoffPackageButton.IsEnabled = CanSaveOperatorHandoffPackage();
        LoadOperatorHandoffPackageButton.IsEnabled = !string.IsNullOrWhiteSpace(OperatorHandoffPackageDirectoryTextBox.Text);
        SaveOperatorHandoffSignOffButton.IsEnabled = CanSaveOperatorHandoffSignOff();
    }
    /// <summary>
    /// The release readiness save requires the sign-off directory, which carries the chain one
    /// stage further.
    /// </summary>
    private void OperatorHandoffSignOffDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveOperatorHandoffSignOffButton.IsEnabled = CanSaveOperatorHandoffSignOff();
        LoadOperatorHandoffSignOffButton.IsEnabled = !string.IsNullOrWhiteSpace(OperatorHandoffSignOffDirectoryTextBox.Text);
        SaveReleaseReadinessReviewButton.IsEnabled = CanSaveReleaseReadinessReview();
    }
    /// <summary>
    /// The release readiness directory is read both by the post-cutover rollback readiness save and
    /// by the final audit save.
    /// </summary>
    private void ReleaseReadinessReviewDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveReleaseReadinessReviewButton.IsEnabled = CanSaveReleaseReadinessReview();
        LoadReleaseReadinessReviewButton.IsEnabled = !string.IsNullOrWhiteSpace(ReleaseReadinessReviewDirectoryTextBox.Text);
        SavePostCutoverRollbackReadinessButton.IsEnabled = CanSavePostCutoverRollbackReadiness();
        SaveFinalAuditButton.IsEnabled = CanSaveFinalAudit();
    }
    /// <summary>
    /// Rollback readiness is one of the four directories the final audit save requires.
    /// </summary>
    private void PostCutoverRollbackReadinessDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SavePostCutoverRollbackReadinessButton.IsEnabled = CanSavePostCutoverRollbackReadiness();
        LoadPostCutoverRollbackReadinessButton.IsEnabled = !string.IsNullOrWhiteSpace(PostCutoverRollbackReadinessDirectoryTextBox.Text);
        SaveFinalAuditButton.IsEnabled = CanSaveFinalAudit();
    }
    /// <summary>
    /// Both buttons are recomputed from the environment and line evidence directory boxes. The
    /// status save additionally needs the status directory.
    /// </summary>
    private void OperatorMachineEvidenceDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        CheckOperatorMachineEvidenceButton.IsEnabled = CanCheckOperatorMachineEvidence();
        SaveOperatorMachineEvidenceStatusButton.IsEnabled = CanSaveOperatorMachineEvidenceStatus();
    }
    /// <summary>
    /// Unlike the other loads, this load goes through a predicate. The status directory also feeds
    /// the final audit save.
    /// </summary>
    private void OperatorMachineEvidenceStatusDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveOperatorMachineEvidenceStatusButton.IsEnabled = CanSaveOperatorMachineEvidenceStatus();
        LoadOperatorMachineEvidenceStatusButton.IsEnabled = CanLoadOperatorMachineEvidenceStatus();
        SaveFinalAuditButton.IsEnabled = CanSaveFinalAudit();
    }
    /// <summary>
    /// The final audit load needs only its own directory. The save needs three other directories as
    /// well (see CanSaveFinalAudit).
    /// </summary>
    private void FinalAuditDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SaveFinalAuditButton.IsEnabled = CanSaveFinalAudit();
        LoadFinalAuditButton.IsEnabled = !string.IsNullOrWhiteSpace(FinalAuditDirectoryTextBox.Text);
    }
    /// <summary>
    /// Returns the ten evidence rows in a fixed order. The keys and control groupings must match
    /// those in ApplyManifest, or a saved row would reload into the wrong controls or be cleared.
    /// </summary>
    private IReadOnlyList<MigrationEvidenceInputItem> GetManifestItems()
    {
        return new[]
        {
            CreateInputItem("environment-smoke-matrix", EnvironmentSmokeMatrixSatisfiedCheckBox, EnvironmentSmokeMatrixPathTextBox, EnvironmentSmokeMatrixEvidenceIdTextBox, EnvironmentSmokeMatrixNoteTextBox),
            CreateInputItem("line-capture-evidence-bundle", LineCaptureSatisfiedCheckBox, LineCapturePathTextBox, LineCaptureEvidenceIdTextBox, LineCaptureNoteTextBox),
            CreateInputItem("run-pilot-readiness-bundle", RunPilotReadinessSatisfiedCheckBox, RunPilotReadinessPathTextBox, RunPilotReadinessEvidenceIdTextBox, RunPilotReadinessNoteTextBox),
            CreateInputItem("run-pilot-comparison-bundle", RunPilotComparisonSatisfiedCheckBox, RunPilotComparisonPathTextBox, RunPilotComparisonEvidenceIdTextBox, RunPilotComparisonNoteTextBox),
            CreateInputItem("run-production-cutover-readiness-bundle", RunProductionCutoverSatisfiedCheckBox, RunProductionCutoverPathTextBox, RunProductionCutoverEvidenceIdTextBox, RunProductionCutoverNoteTextBox),
            CreateInputItem("dredit-save-cutover-approval", DREditSaveApprovalSatisfiedCheckBox, DREditSaveApprovalPathTextBox, DREditSaveApprovalEvidenceIdTextBox, DREditSaveApprovalNoteTextBox),
            CreateInputItem("robot-settings-save-cutover-approval", RobotSettingsApprovalSatisfiedCheckBox, RobotSettingsApprovalPathTextBox, RobotSettingsApprovalEvidenceIdTextBox, RobotSettingsApprovalNoteTextBox),
            CreateInputItem("screen-settings-readiness", ScreenSettingsReadinessSatisfiedCheckBox, ScreenSettingsReadinessPathTextBox, ScreenSettingsReadinessEvidenceIdTextBox, ScreenSettingsReadinessNoteTextBox),
            CreateInputItem("rollback-plan-review", RollbackPlanReviewSatisfiedCheckBox, RollbackPlanReviewPathTextBox, RollbackPlanReviewEvidenceIdTextBox, RollbackPlanReviewNoteTextBox),
            CreateInputItem("operator-signoff", OperatorSignoffSatisfiedCheckBox, OperatorSignoffPathTextBox, OperatorSignoffEvidenceIdTextBox, OperatorSignoffNoteTextBox)
        };
    }
    /// <summary>
    /// Every item built here is marked Required. IsChecked is a nullable bool, so an unchecked or
    /// indeterminate (null) box both give Satisfied = false. Text values are passed as they stand,
    /// without trimming.
    /// </summary>
    private static MigrationEvidenceInputItem CreateInputItem(string key, CheckBox satisfiedCheckBox, TextBox evidencePathTextBox, TextBox evidenceIdTextBox, TextBox noteTextBox)
    {
        return new MigrationEvidenceInputItem(key, Required: true, satisfiedCheckBox.IsChecked == true, evidencePathTextBox.Text, evidenceIdTextBox.Text, noteTextBox.Text);
    }
    /// <summary>
    /// Arguments are positional and must follow the record's parameter order. An indeterminate
    /// reviewed check box counts as not reviewed.
    /// </summary>
    private MigrationCutoverSwitchPlanInput GetSwitchPlanInput()
    {
        return new MigrationCutoverSwitchPlanInput(
            CandidatePackagePathTextBox.Text,
            CandidatePackageEvidenceIdTextBox.Text,
            RollbackBaselinePathTextBox.Text,
            RollbackRunbookPathTextBox.Text,
            RollbackCommandReviewedCheckBox.IsChecked == true,
            OperatorSwitchPlanConfirmationTextBox.Text);
    }
    /// <summary>
    /// The two disable flags are applied before the items. ToDictionary throws on duplicate keys,
    /// so a manifest with two items sharing a key fails after the flags are set but before any row
    /// changes.
    /// </summary>
    private void ApplyManifest(DradeRen.Core.Migration.WinUiMigrationEvidenceManifest manifest)
    {
        ProductionWritesDisabledCheckBox.IsChecked = manifest.WinUiProductionWritesRemainDisabled;
        RealInputDisabledCheckBox.IsChecked = manifest.WinUiRealInputRemainsDisabled;
        // Ordinal comparison makes key matching case-sensitive, so an item keyed
        // "Operator-Signoff" would not match "operator-signoff". That row would then be cleared.
        // Items whose keys are not listed below are ignored.
        var items = manifest.Items.ToDictionary(item => item.Key, StringComparer.Ordinal);
        ApplyManifestItem(items, "environment-smoke-matrix", EnvironmentSmokeMatrixSatisfiedCheckBox, EnvironmentSmokeMatrixPathTextBox, EnvironmentSmokeMatrixEvidenceIdTextBox, EnvironmentSmokeMatrixNoteTextBox);
        ApplyManifestItem(items, "line-capture-evidence-bundle", LineCaptureSatisfiedCheckBox, LineCapturePathTextBox, LineCaptureEvidenceIdTextBox, LineCaptureNoteTextBox);
        ApplyManifestItem(items, "run-pilot-readiness-bundle", RunPilotReadinessSatisfiedCheckBox, RunPilotReadinessPathTextBox, RunPilotReadinessEvidenceIdTextBox, RunPilotReadinessNoteTextBox);
        ApplyManifestItem(items, "run-pilot-comparison-bundle", RunPilotComparisonSatisfiedCheckBox, RunPilotComparisonPathTextBox, RunPilotComparisonEvidenceIdTextBox, RunPilotComparisonNoteTextBox);
        ApplyManifestItem(items, "run-production-cutover-readiness-bundle", RunProductionCutoverSatisfiedCheckBox, RunProductionCutoverPathTextBox, RunProductionCutoverEvidenceIdTextBox, RunProductionCutoverNoteTextBox);
        ApplyManifestItem(items, "dredit-save-cutover-approval", DREditSaveApprovalSatisfiedCheckBox, DREditSaveApprovalPathTextBox, DREditSaveApprovalEvidenceIdTextBox, DREditSaveApprovalNoteTextBox);
        ApplyManifestItem(items, "robot-settings-save-cutover-approval", RobotSettingsApprovalSatisfiedCheckBox, RobotSettingsApprovalPathTextBox, RobotSettingsApprovalEvidenceIdTextBox, RobotSettingsApprovalNoteTextBox);
        ApplyManifestItem(items, "screen-settings-readiness", ScreenSettingsReadinessSatisfiedCheckBox, ScreenSettingsReadinessPathTextBox, ScreenSettingsReadinessEvidenceIdTextBox, ScreenSettingsReadinessNoteTextBox);
        ApplyManifestItem(items, "rollback-plan-review", RollbackPlanReviewSatisfiedCheckBox, RollbackPlanReviewPathTextBox, RollbackPlanReviewEvidenceIdTextBox, RollbackPlanReviewNoteTextBox);
        ApplyManifestItem(items, "operator-signoff", OperatorSignoffSatisfiedCheckBox, OperatorSignoffPathTextBox, OperatorSignoffEvidenceIdTextBox, OperatorSignoffNoteTextBox);
    }
    /// <summary>
    /// A key the manifest lacks resets its row to unchecked and empty. This means that after a
    /// load, the values left from an earlier load or earlier typing never remain beside the new
    /// data.
    /// </summary>
    private static void ApplyManifestItem(IReadOnlyDictionary<string, DradeRen.Core.Migration.WinUiMigrationEvidenceManifestItem> items, string key, CheckBox satisfiedCheckBox, TextBox evidencePathTextBox, TextBox evidenceIdTextBox, TextBox noteTextBox)
    {
        if (!items.TryGetValue(key, out var item))
        {
            satisfiedCheckBox.IsChecked = false;
            evidencePathTextBox.Text = string.Empty;
            evidenceIdTextBox.Text = string.Empty;
            noteTextBox.Text = string.Empty;
            return;
        }
        // A found item overwrites all four controls, including setting the check box to false when
        // the item is not satisfied.
        satisfiedCheckBox.IsChecked = item.Satisfied;
        evidencePathTextBox.Text = item.EvidencePath;
        evidenceIdTextBox.Text = item.EvidenceId;
        noteTextBox.Text = item.Note;
    }
    /// <summary>
    /// Text and severity come from the state object. Button enablement is instead derived again
    /// from the current directory boxes, so it reflects what the user has typed rather than
    /// anything stored in the state.
    /// </summary>
    private void ApplyState(MigrationEvidencePageState state)
    {
        ManifestInfoBar.Severity = state.InfoBarSeverity;
        ManifestInfoBar.Title = state.InfoBarTitle;
        ManifestInfoBar.Message = state.InfoBarMessage;
        ManifestSummaryText.Text = state.ManifestSummary;
        OperationSummaryText.Text = state.OperationSummary;
        // These lines repeat the logic of the TextChanged handlers for every stage so that all
        // buttons are consistent after any operation. The three operator machine evidence buttons
        // are left to ApplyOperatorMachineEvidenceStatus.
        SaveManifestButton.IsEnabled = !string.IsNullOrWhiteSpace(EvidenceDirectoryTextBox.Text);
        LoadManifestButton.IsEnabled = !string.IsNullOrWhiteSpace(EvidenceDirectoryTextBox.Text);
        SaveSwitchPlanButton.IsEnabled = !string.IsNullOrWhiteSpace(SwitchPlanEvidenceDirectoryTextBox.Text);
        LoadSwitchPlanButton.IsEnabled = !string.IsNullOrWhiteSpace(SwitchPlanEvidenceDirectoryTextBox.Text);
        SaveFieldEvidencePlanButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldEvidencePlanDirectoryTextBox.Text);
        LoadFieldEvidencePlanButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldEvidencePlanDirectoryTextBox.Text);
        ImportFieldEvidencePlanButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldEvidencePlanDirectoryTextBox.Text);
        SaveFieldEvidencePlanImportAuditButton.IsEnabled = CanSaveFieldEvidencePlanImportAudit();
        LoadFieldEvidencePlanImportAuditButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldEvidencePlanImportAuditDirectoryTextBox.Text);
        SaveFieldAcceptancePackageButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldAcceptancePackageDirectoryTextBox.Text);
        LoadFieldAcceptancePackageButton.IsEnabled = !string.IsNullOrWhiteSpace(FieldAcceptancePackageDirectoryTextBox.Text);
        SaveCutoverMasterGateEvidenceButton.IsEnabled = CanSaveCutoverMasterGateEvidence();
        LoadCutoverMasterGateEvidenceButton.IsEnabled = !string.IsNullOrWhiteSpace(CutoverMasterGateEvidenceDirectoryTextBox.Text);
        SaveOperatorHandoffPackageButton.IsEnabled = CanSaveOperatorHandoffPackage();
        LoadOperatorHandoffPackageButton.IsEnabled = !string.IsNullOrWhiteSpace(OperatorHandoffPackageDirectoryTextBox.Text);
        SaveOperatorHandoffSignOffButton.IsEnabled = CanSaveOperatorHandoffSignOff();
        LoadOperatorHandoffSignOffButton.IsEnabled = !string.IsNullOrWhiteSpace(OperatorHandoffSignOffDirectoryTextBox.Text);
        SaveReleaseReadinessReviewButton.IsEnabled = CanSaveReleaseReadinessReview();
        LoadReleaseReadinessReviewButton.IsEnabled = !string.IsNullOrWhiteSpace(ReleaseReadinessReviewDirectoryTextBox.Text);
        SavePostCutoverRollbackReadinessButton.IsEnabled = CanSavePostCutoverRollbackReadiness();
        LoadPostCutoverRollbackReadinessButton.IsEnabled = !string.IsNullOrWhiteSpace(PostCutoverRollbackReadinessDirectoryTextBox.Text);
        SaveFinalAuditButton.IsEnabled = CanSaveFinalAudit();
        LoadFinalAuditButton.IsEnabled = !string.IsNullOrWhiteSpace(FinalAuditDirectoryTextBox.Text);
    }
    /// <summary>
    /// Directory boxes are filled from the status only when they are blank, so a path the operator
    /// has already typed is kept. For example, if the line box holds a path and the environment box
    /// is empty, only the environment box takes the status's directory.
    /// </summary>
    private void ApplyOperatorMachineEvidenceStatus(MigrationOperatorMachineEvidencePageStatus pageStatus)
    {
        if (string.IsNullOrWhiteSpace(OperatorEnvironmentEvidenceDirectoryTextBox.Text))
        {
            OperatorEnvironmentEvidenceDirectoryTextBox.Text = pageStatus.Status.EnvironmentSmokeMatrix.DirectoryPath;
        }
        if (string.IsNullOrWhiteSpace(OperatorLineEvidenceDirectoryTextBox.Text))
        {
            OperatorLineEvidenceDirectoryTextBox.Text = pageStatus.Status.LineCaptureBundle.DirectoryPath;
        }
        OperatorMachineEvidenceSummaryText.Text = pageStatus.Summary;
        OperatorMachineEvidenceChecklistText.Text = pageStatus.Checklist;
        OperatorMachineEvidenceGateSequenceText.Text = pageStatus.GateSequence;
        OperatorMachineEvidenceStatusOperationText.Text = pageStatus.OperationSummary;
        // Binding Items as the ItemsSource replaces any rows shown for an earlier status.
        OperatorMachineEvidenceItemsControl.ItemsSource = pageStatus.Items;
        // Recomputed after the boxes may have been filled, so a status that supplied both
        // directories enables the check button immediately.
        CheckOperatorMachineEvidenceButton.IsEnabled = CanCheckOperatorMachineEvidence();
        SaveOperatorMachineEvidenceStatusButton.IsEnabled = CanSaveOperatorMachineEvidenceStatus();
        LoadOperatorMachineEvidenceStatusButton.IsEnabled = CanLoadOperatorMachineEvidenceStatus();
    }
    /// <summary>
    /// The import audit save requires both the field evidence plan directory and the audit's own
    /// directory.
    /// </summary>
    private bool CanSaveFieldEvidencePlanImportAudit()
    {
        return !string.IsNullOrWhiteSpace(FieldEvidencePlanDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(FieldEvidencePlanImportAuditDirectoryTextBox.Text);
    }
    /// <summary>
    /// The master gate save requires the import audit, acceptance package and master gate
    /// directories. It does not read the field evidence plan directory.
    /// </summary>
    private bool CanSaveCutoverMasterGateEvidence()
    {
        return !string.IsNullOrWhiteSpace(FieldEvidencePlanImportAuditDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(FieldAcceptancePackageDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(CutoverMasterGateEvidenceDirectoryTextBox.Text);
    }
    /// <summary>
    /// All five boxes must be non-blank. Clearing any one of them, such as the field evidence plan
    /// directory, disables the handoff package save.
    /// </summary>
    private bool CanSaveOperatorHandoffPackage()
    {
        return !string.IsNullOrWhiteSpace(FieldEvidencePlanDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(FieldEvidencePlanImportAuditDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(FieldAcceptancePackageDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(CutoverMasterGateEvidenceDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(OperatorHandoffPackageDirectoryTextBox.Text);
    }
    /// <summary>
    /// The sign-off save requires the handoff package directory and its own directory.
    /// </summary>
    private bool CanSaveOperatorHandoffSignOff()
    {
        return !string.IsNullOrWhiteSpace(OperatorHandoffPackageDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(OperatorHandoffSignOffDirectoryTextBox.Text);
    }
    /// <summary>
    /// The release readiness review save requires the sign-off directory and its own directory.
    /// </summary>
    private bool CanSaveReleaseReadinessReview()
    {
        return !string.IsNullOrWhiteSpace(OperatorHandoffSignOffDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(ReleaseReadinessReviewDirectoryTextBox.Text);
    }
    /// <summary>
    /// The rollback readiness save requires the release readiness directory and its own directory.
    /// </summary>
    private bool CanSavePostCutoverRollbackReadiness()
    {
        return !string.IsNullOrWhiteSpace(ReleaseReadinessReviewDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(PostCutoverRollbackReadinessDirectoryTextBox.Text);
    }
    /// <summary>
    /// The final audit save requires the machine evidence status, release readiness, rollback
    /// readiness and final audit directories. It does not check the sign-off or earlier directories
    /// directly.
    /// </summary>
    private bool CanSaveFinalAudit()
    {
        return !string.IsNullOrWhiteSpace(OperatorMachineEvidenceStatusDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(ReleaseReadinessReviewDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(PostCutoverRollbackReadinessDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(FinalAuditDirectoryTextBox.Text);
    }
    /// <summary>
    /// Checking requires both the environment directory and the line evidence directory.
    /// </summary>
    private bool CanCheckOperatorMachineEvidence()
    {
        return !string.IsNullOrWhiteSpace(OperatorEnvironmentEvidenceDirectoryTextBox.Text)
            && !string.IsNullOrWhiteSpace(OperatorLineEvidenceDirectoryTextBox.Text);
    }
    /// <summary>
    /// Built on the check predicate, so saving a status needs the two source directories as well as
    /// the status directory.
    /// </summary>
    private bool CanSaveOperatorMachineEvidenceStatus()
    {
        return CanCheckOperatorMachineEvidence()
            && !string.IsNullOrWhiteSpace(OperatorMachineEvidenceStatusDirectoryTextBox.Text);
    }
    /// <summary>
    /// Loading a saved status needs only the status directory, not the source directories.
    /// </summary>
    private bool CanLoadOperatorMachineEvidenceStatus()
    {
        return !string.IsNullOrWhiteSpace(OperatorMachineEvidenceStatusDirectoryTextBox.Text);
    }
}
