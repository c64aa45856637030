/*
 * Adapts the migration-evidence page's XAML controls to its view-model. Each button handler reads
 * the current text boxes and check boxes, passes them by position to one view-model method, and
 * hands the returned state to ApplyState, ApplyManifest or ApplyOperatorMachineEvidenceStatus for
 * display. The artefacts form a chain: later save calls take the directories of earlier ones as
 * inputs, so one text box can be both an output location and an upstream source. The constructor
 * fills the directory boxes with the view-model's defaults and renders a default state once. The
 * single view-model instance is the only object the handlers share.
 */
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.Pages;

/// <summary>
/// Page that lets the operator evaluate, save and load the local
/// migration-evidence manifest and the cutover review artefacts built on it.
/// The work is done by <see cref="MigrationEvidencePageViewModel"/>; this
/// code-behind only adapts XAML controls to it.
/// </summary>
public sealed partial class MigrationEvidencePage : Page
{
    /// <summary>
    /// One view-model instance lives as long as the page and serves every handler below. It is
    /// created by the field initializer, so it already exists when the constructor reads its
    /// default directories.
    /// </summary>
    private readonly MigrationEvidencePageViewModel viewModel = new();

    public MigrationEvidencePage()
    {
        // Must run first because it creates the named controls from XAML, and every later line in
        // the constructor uses them.
        InitializeComponent();
        JoinEvidenceLayout();
        AttachEvidenceLayoutHandlers();
        // Each artefact directory box starts at the view-model's default. The operator environment
        // and line evidence directory boxes get no default here.
        EvidenceDirectoryTextBox.Text = viewModel.DefaultEvidenceDirectory;
        SwitchPlanEvidenceDirectoryTextBox.Text = viewModel.DefaultSwitchPlanEvidenceDirectory;
        FieldEvidencePlanDirectoryTextBox.Text = viewModel.DefaultFieldEvidencePlanDirectory;
        FieldEvidencePlanImportAuditDirectoryTextBox.Text = viewModel.DefaultFieldEvidencePlanImportAuditDirectory;
        FieldAcceptancePackageDirectoryTextBox.Text = viewModel.DefaultFieldAcceptancePackageDirectory;
        CutoverMasterGateEvidenceDirectoryTextBox.Text = viewModel.DefaultCutoverMasterGateEvidenceDirectory;
        OperatorHandoffPackageDirectoryTextBox.Text = viewModel.DefaultOperatorHandoffPackageDirectory;
        OperatorHandoffSignOffDirectoryTextBox.Text = viewModel.DefaultOperatorHandoffSignOffDirectory;
        ReleaseReadinessReviewDirectoryTextBox.Text = viewModel.DefaultReleaseReadinessReviewDirectory;
        PostCutoverRollbackReadinessDirectoryTextBox.Text = viewModel.DefaultPostCutoverRollbackReadinessDirectory;
        FinalAuditDirectoryTextBox.Text = viewModel.DefaultFinalAuditDirectory;
        OperatorMachineEvidenceStatusDirectoryTextBox.Text = viewModel.DefaultOperatorMachineEvidenceStatusDirectory;

        // Runs the operator-machine evidence check once with both directories empty, so the status
        // area shows a result before the operator enters anything. The check button later repeats
        // it with the boxes' text.
        ApplyOperatorMachineEvidenceStatus(viewModel.CheckOperatorMachineEvidence(string.Empty, string.Empty));

        // Apply the default state once on construction so the page shows
        // the manifest and state the view-model produces by default.
        var state = viewModel.CreateDefaultState();
        // The manifest is applied before the state, the same order the load and import handlers
        // use.
        ApplyManifest(state.Manifest);
        ApplyState(state);
    }

    /// <summary>
    /// Only ApplyState is called, so the manifest controls are not redrawn and keep the operator's
    /// edits.
    /// </summary>
    private void EvaluateManifestButton_Click(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so comparing with true turns both unchecked (false) and
        // indeterminate (null) into false; only a ticked box sends true. Every check box on the
        // page is read this way.
        ApplyState(viewModel.Evaluate(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            GetSwitchPlanInput()));
    }

    private void SaveManifestButton_Click(object sender, RoutedEventArgs e)
    {
        // Saves to the directory in EvidenceDirectoryTextBox. Its overwrite flag comes from
        // OverwriteExistingCheckBox, the same box the operator-machine status save reads further
        // down.
        ApplyState(viewModel.Save(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            EvidenceDirectoryTextBox.Text,
            OverwriteExistingCheckBox.IsChecked == true,
            GetSwitchPlanInput()));
    }

    private void LoadManifestButton_Click(object sender, RoutedEventArgs e)
    {
        var state = viewModel.Load(EvidenceDirectoryTextBox.Text, GetSwitchPlanInput());

        // The manifest controls are redrawn only when the result carries a manifest. If Result is
        // null or Result.Manifest is null, the controls keep the operator's edits and ApplyState
        // alone reports the outcome.
        if (state.Result?.Manifest is not null)
        {
            ApplyManifest(state.Manifest);
        }

        ApplyState(state);
    }

    private void ImportEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        var state = viewModel.ImportEvidence(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            GetSwitchPlanInput());

        // Unlike the load handler, import pushes the returned manifest into the controls
        // unconditionally, before the state is shown.
        ApplyManifest(state.Manifest);
        ApplyState(state);
    }

    private void SaveSwitchPlanButton_Click(object sender, RoutedEventArgs e)
    {
        // Switch-plan evidence has its own directory box and overwrite box, but the manifest items
        // and the two safety check boxes are still sent with it.
        ApplyState(viewModel.SaveSwitchPlan(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            SwitchPlanEvidenceDirectoryTextBox.Text,
            OverwriteSwitchPlanEvidenceCheckBox.IsChecked == true,
            GetSwitchPlanInput()));
    }

    private void LoadSwitchPlanButton_Click(object sender, RoutedEventArgs e)
    {
        // Loading takes only the directory; the manifest controls and switch-plan input are
        // neither read nor redrawn.
        ApplyState(viewModel.LoadSwitchPlan(SwitchPlanEvidenceDirectoryTextBox.Text));
    }

    private void SaveFieldEvidencePlanButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.SaveFieldEvidencePlan(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            FieldEvidencePlanDirectoryTextBox.Text,
            OverwriteFieldEvidencePlanCheckBox.IsChecked == true,
            GetSwitchPlanInput()));
    }

    private void LoadFieldEvidencePlanButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadFieldEvidencePlan(FieldEvidencePlanDirectoryTextBox.Text));
    }

    private void ImportFieldEvidencePlanButton_Click(object sender, RoutedEventArgs e)
    {
        // Reads the field-evidence plan from the same directory box that the plan save writes to,
        // then pushes the returned manifest into the controls.
        var state = viewModel.ImportFieldEvidencePlan(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            FieldEvidencePlanDirectoryTextBox.Text,
            GetSwitchPlanInput());
        ApplyManifest(state.Manifest);
        ApplyState(state);
    }

    private void SaveFieldEvidencePlanImportAuditButton_Click(object sender, RoutedEventArgs e)
    {
        // Takes two directories: the plan directory as its input and the audit directory as its
        // output location. The returned manifest is applied in the same way as an import.
        var state = viewModel.SaveFieldEvidencePlanImportAudit(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            FieldEvidencePlanDirectoryTextBox.Text,
            FieldEvidencePlanImportAuditDirectoryTextBox.Text,
            OverwriteFieldEvidencePlanImportAuditCheckBox.IsChecked == true,
            GetSwitchPlanInput());
        ApplyManifest(state.Manifest);
        ApplyState(state);
    }

    private void LoadFieldEvidencePlanImportAuditButton_Click(object sender, RoutedEventArgs e)
    {
        // Each artefact load passes only its own directory box and shows the result through
        // ApplyState.
        ApplyState(viewModel.LoadFieldEvidencePlanImportAudit(FieldEvidencePlanImportAuditDirectoryTextBox.Text));
    }

    private void SaveFieldAcceptancePackageButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.SaveFieldAcceptancePackage(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            FieldAcceptancePackageDirectoryTextBox.Text,
            OverwriteFieldAcceptancePackageCheckBox.IsChecked == true,
            GetSwitchPlanInput()));
    }

    private void LoadFieldAcceptancePackageButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadFieldAcceptancePackage(FieldAcceptancePackageDirectoryTextBox.Text));
    }

    private void SaveCutoverMasterGateEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        // Builds gate evidence from two earlier artefacts, read from the import-audit and
        // acceptance-package directory boxes, and writes it to its own directory. Editing either
        // upstream box changes both what this save reads and where that artefact is saved.
        ApplyState(viewModel.SaveCutoverMasterGateEvidence(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            FieldEvidencePlanImportAuditDirectoryTextBox.Text,
            FieldAcceptancePackageDirectoryTextBox.Text,
            CutoverMasterGateEvidenceDirectoryTextBox.Text,
            OverwriteCutoverMasterGateEvidenceCheckBox.IsChecked == true,
            GetSwitchPlanInput()));
    }

    private void LoadCutoverMasterGateEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadCutoverMasterGateEvidence(CutoverMasterGateEvidenceDirectoryTextBox.Text));
    }

    private void SaveOperatorHandoffPackageButton_Click(object sender, RoutedEventArgs e)
    {
        // Passes four upstream directories in a fixed order (plan, acceptance package, import
        // audit, master gate) before its own output directory. All of them are strings, so a
        // swapped argument still compiles.
        ApplyState(viewModel.SaveOperatorHandoffPackage(
            GetManifestItems(),
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            FieldEvidencePlanDirectoryTextBox.Text,
            FieldAcceptancePackageDirectoryTextBox.Text,
            FieldEvidencePlanImportAuditDirectoryTextBox.Text,
            CutoverMasterGateEvidenceDirectoryTextBox.Text,
            OperatorHandoffPackageDirectoryTextBox.Text,
            OverwriteOperatorHandoffPackageCheckBox.IsChecked == true,
            GetSwitchPlanInput()));
    }

    private void LoadOperatorHandoffPackageButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadOperatorHandoffPackage(OperatorHandoffPackageDirectoryTextBox.Text));
    }

    private void SaveOperatorHandoffSignOffButton_Click(object sender, RoutedEventArgs e)
    {
        // Sign-off sends no manifest items or switch-plan input. It works from the handoff package
        // directory plus three review check boxes, the reviewer name and a note.
        ApplyState(viewModel.SaveOperatorHandoffSignOff(
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            OperatorHandoffPackageDirectoryTextBox.Text,
            OperatorHandoffSignOffDirectoryTextBox.Text,
            OverwriteOperatorHandoffSignOffCheckBox.IsChecked == true,
            HandoffPackageArchivedCheckBox.IsChecked == true,
            CutoverMasterGateReviewedCheckBox.IsChecked == true,
            ManualReviewerSignOffRecordedCheckBox.IsChecked == true,
            ReviewerNameTextBox.Text,
            OperatorHandoffSignOffNoteTextBox.Text));
    }

    private void LoadOperatorHandoffSignOffButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadOperatorHandoffSignOff(OperatorHandoffSignOffDirectoryTextBox.Text));
    }

    private void SaveReleaseReadinessReviewButton_Click(object sender, RoutedEventArgs e)
    {
        // Reads the sign-off directory as its input. Each of the four documents is sent as a path,
        // an evidence id and a reviewed flag, in the order release notes, rollback instructions,
        // installer decision, final operator instructions, and this order must match the
        // view-model's parameters.
        ApplyState(viewModel.SaveReleaseReadinessReview(
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            OperatorHandoffSignOffDirectoryTextBox.Text,
            ReleaseReadinessReviewDirectoryTextBox.Text,
            OverwriteReleaseReadinessReviewCheckBox.IsChecked == true,
            ReleaseNotesPathTextBox.Text,
            ReleaseNotesEvidenceIdTextBox.Text,
            ReleaseNotesReviewedCheckBox.IsChecked == true,
            RollbackInstructionsPathTextBox.Text,
            RollbackInstructionsEvidenceIdTextBox.Text,
            RollbackInstructionsReviewedCheckBox.IsChecked == true,
            InstallerPackageDecisionPathTextBox.Text,
            InstallerPackageDecisionEvidenceIdTextBox.Text,
            InstallerPackageDecisionReviewedCheckBox.IsChecked == true,
            FinalOperatorInstructionsPathTextBox.Text,
            FinalOperatorInstructionsEvidenceIdTextBox.Text,
            FinalOperatorInstructionsReviewedCheckBox.IsChecked == true,
            ReleaseReadinessReviewerSignOffRecordedCheckBox.IsChecked == true,
            ReleaseReadinessReviewerNameTextBox.Text,
            ReleaseReadinessReviewNoteTextBox.Text));
    }

    private void LoadReleaseReadinessReviewButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadReleaseReadinessReview(ReleaseReadinessReviewDirectoryTextBox.Text));
    }

    private void SavePostCutoverRollbackReadinessButton_Click(object sender, RoutedEventArgs e)
    {
        // Takes the release-readiness review directory as its input. Eight documents follow, each
        // as a path, an evidence id and an archived-or-reviewed flag. After them come the rollback
        // owner, the reviewer sign-off, the fallback-retained flag, a ninth triple for the
        // retention plan, and the reviewer name and note. With this many positional strings and
        // bools, only argument order ties each box to its parameter.
        ApplyState(viewModel.SavePostCutoverRollbackReadiness(
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            ReleaseReadinessReviewDirectoryTextBox.Text,
            PostCutoverRollbackReadinessDirectoryTextBox.Text,
            OverwritePostCutoverRollbackReadinessCheckBox.IsChecked == true,
            GuardedImplementationReviewPathTextBox.Text,
            GuardedImplementationReviewEvidenceIdTextBox.Text,
            GuardedImplementationReviewArchivedCheckBox.IsChecked == true,
            PostCutoverSmokePathTextBox.Text,
            PostCutoverSmokeEvidenceIdTextBox.Text,
            PostCutoverSmokeReviewedCheckBox.IsChecked == true,
            RollbackCommandReviewPostCutoverPathTextBox.Text,
            RollbackCommandReviewPostCutoverEvidenceIdTextBox.Text,
            RollbackCommandReviewPostCutoverReviewedCheckBox.IsChecked == true,
            RollbackRunbookExecutionPathTextBox.Text,
            RollbackRunbookExecutionEvidenceIdTextBox.Text,
            RollbackRunbookExecutionReviewedCheckBox.IsChecked == true,
            ArchivedWinFormsPackagePathTextBox.Text,
            ArchivedWinFormsPackageEvidenceIdTextBox.Text,
            ArchivedWinFormsPackageReviewedCheckBox.IsChecked == true,
            RestoredAgtValidationPathTextBox.Text,
            RestoredAgtValidationEvidenceIdTextBox.Text,
            RestoredAgtValidationReviewedCheckBox.IsChecked == true,
            OperatorAcceptanceRecordPathTextBox.Text,
            OperatorAcceptanceRecordEvidenceIdTextBox.Text,
            OperatorAcceptanceRecordReviewedCheckBox.IsChecked == true,
            ProductionExecutableIdentificationPathTextBox.Text,
            ProductionExecutableIdentificationEvidenceIdTextBox.Text,
            ProductionExecutableIdentificationReviewedCheckBox.IsChecked == true,
            IncidentRollbackOwnerTextBox.Text,
            PostCutoverRollbackReviewerSignOffRecordedCheckBox.IsChecked == true,
            WinFormsFallbackArtifactsRetainedCheckBox.IsChecked == true,
            FallbackRetentionPlanPathTextBox.Text,
            FallbackRetentionPlanEvidenceIdTextBox.Text,
            FallbackRetentionPlanReviewedCheckBox.IsChecked == true,
            PostCutoverRollbackReviewerNameTextBox.Text,
            PostCutoverRollbackReviewNoteTextBox.Text));
    }

    private void LoadPostCutoverRollbackReadinessButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadPostCutoverRollbackReadiness(PostCutoverRollbackReadinessDirectoryTextBox.Text));
    }

    private void SaveFinalAuditButton_Click(object sender, RoutedEventArgs e)
    {
        // Combines three upstream directories (operator-machine status, release-readiness review,
        // post-cutover rollback readiness) with five build and test check boxes and four evidence
        // triples. Here the production-writes and real-input flags come after the reviewer
        // sign-off, not near the front as in the other save calls.
        ApplyState(viewModel.SaveFinalAudit(
            OperatorMachineEvidenceStatusDirectoryTextBox.Text,
            ReleaseReadinessReviewDirectoryTextBox.Text,
            PostCutoverRollbackReadinessDirectoryTextBox.Text,
            FinalAuditDirectoryTextBox.Text,
            OverwriteFinalAuditCheckBox.IsChecked == true,
            FinalAuditWinFormsBaselineBuildPassedCheckBox.IsChecked == true,
            FinalAuditWinUiBuildPassedCheckBox.IsChecked == true,
            FinalAuditCoreParityHarnessPassedCheckBox.IsChecked == true,
            FinalAuditReviewOnlyGuardrailsPassedCheckBox.IsChecked == true,
            FinalAuditBetaSmokePassedCheckBox.IsChecked == true,
            SideBySidePilotEvidencePathTextBox.Text,
            SideBySidePilotEvidenceIdTextBox.Text,
            SideBySidePilotEvidenceReviewedCheckBox.IsChecked == true,
            ProductionCutoverImplementationReviewPathTextBox.Text,
            ProductionCutoverImplementationReviewEvidenceIdTextBox.Text,
            ProductionCutoverImplementationReviewedCheckBox.IsChecked == true,
            RollbackArchivePathTextBox.Text,
            RollbackArchiveEvidenceIdTextBox.Text,
            RollbackArchiveVerifiedCheckBox.IsChecked == true,
            UserAcceptancePathTextBox.Text,
            UserAcceptanceEvidenceIdTextBox.Text,
            UserAcceptedProductionCutoverCheckBox.IsChecked == true,
            FinalAuditReviewerSignOffRecordedCheckBox.IsChecked == true,
            ProductionWritesDisabledCheckBox.IsChecked == true,
            RealInputDisabledCheckBox.IsChecked == true,
            FinalAuditProductionCutoverCommandDisabledCheckBox.IsChecked == true,
            FinalAuditReviewerNameTextBox.Text,
            FinalAuditReviewNoteTextBox.Text));
    }

    private void LoadFinalAuditButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadFinalAudit(FinalAuditDirectoryTextBox.Text));
    }

    private void CheckOperatorMachineEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        // Operator-machine results go to ApplyOperatorMachineEvidenceStatus, not to ApplyState,
        // which the artefact handlers use.
        ApplyOperatorMachineEvidenceStatus(viewModel.CheckOperatorMachineEvidence(
            OperatorEnvironmentEvidenceDirectoryTextBox.Text,
            OperatorLineEvidenceDirectoryTextBox.Text));
    }

    private void SaveOperatorMachineEvidenceStatusButton_Click(object sender, RoutedEventArgs e)
    {
        // Saves the status to its own directory but takes its overwrite flag from
        // OverwriteExistingCheckBox. Ticking that box for a manifest save therefore also sets the
        // flag passed here.
        ApplyOperatorMachineEvidenceStatus(viewModel.SaveOperatorMachineEvidenceStatus(
            OperatorEnvironmentEvidenceDirectoryTextBox.Text,
            OperatorLineEvidenceDirectoryTextBox.Text,
            OperatorMachineEvidenceStatusDirectoryTextBox.Text,
            OverwriteExistingCheckBox.IsChecked == true));
    }

    private void LoadOperatorMachineEvidenceStatusButton_Click(object sender, RoutedEventArgs e)
    {
        // Loading needs only the status directory; the environment and line directory boxes are
        // not read.
        ApplyOperatorMachineEvidenceStatus(viewModel.LoadOperatorMachineEvidenceStatus(
            OperatorMachineEvidenceStatusDirectoryTextBox.Text));
    }
}
