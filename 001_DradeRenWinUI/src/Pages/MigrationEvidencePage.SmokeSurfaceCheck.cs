/*
 * Runs a smoke check over the migration evidence page's named elements and returns a pass flag, a
 * check count and one combined failure message. Local helper functions share two variables of the
 * enclosing method, a failure list and a counter. Each helper call raises the counter once and
 * appends at most one message. The checks confirm that toggles, buttons and text boxes exist, that
 * text boxes are not blank, that guidance text blocks contain fixed phrases by ordinal substring
 * match, and that one items control has enough rows and the expected string items. Every check
 * runs even after earlier ones fail, so the result lists all problems in call order.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.Pages;

public sealed partial class MigrationEvidencePage : Page
{
    /// <summary>
    /// Reads properties straight from the page's element fields, so call it on the thread that owns
    /// the page. If it runs before those fields hold their elements, each check reports its element
    /// as missing. A missing or mismatched element does not throw here; it only adds a string to
    /// the failure list, and the outcome is reported through the returned result.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        // Shared by every local helper below. Its order follows the order of the helper calls, and
        // it is joined into the result message at the end, so the first entry names the first
        // check that failed.
        var failures = new List<string>();
        // Counts checks attempted, not checks passed. Each helper raises it exactly once on entry,
        // before the outcome is known, so it equals the number of helper calls made. A complete
        // page and an empty page therefore report the same count.
        var checks = 0;

        // Accepts any FrameworkElement and tests only for null; it does not look at visibility,
        // enabled state or content. Buttons and most of the checkboxes go through here, so a
        // missing one is reported with this helper's wording and not with CheckToggle's checklist
        // toggle wording.
        void CheckControl<T>(string name, T? control) where T : FrameworkElement
        {
            // Raised before the null test, so a missing element still counts as one attempted
            // check.
            checks++;
            if (control is null)
            {
                // The given name gets the Named_ prefix. For example, nameof(SaveManifestButton)
                // produces "Missing IDL member Named_SaveManifestButton".
                failures.Add($"Missing IDL member Named_{name}");
            }
        }

        // Runs the same null-only test as CheckControl but is typed to CheckBox and uses its own
        // message. The checked state is never read, so a toggle that exists but is unchecked still
        // passes.
        void CheckToggle(string name, CheckBox? control)
        {
            // One count per call, matching the other helpers, so the total stays equal to the
            // number of calls.
            checks++;
            if (control is null)
            {
                failures.Add($"Missing checklist toggle {name}");
            }
        }

        // Tests in two stages. A null box records a missing-box failure and stops. An existing box
        // must then hold non-blank text. Either way a call records at most one failure, so a
        // missing box is never also reported for having empty text.
        void CheckTextBox(string name, TextBox? textBox)
        {
            checks++;
            if (textBox is null)
            {
                failures.Add($"Missing review text box {name}");
                // Returning here keeps the Text read below from running on a null reference, and
                // it prevents a second message for the same box.
                return;
            }

            // Text that is empty or only whitespace fails, so each directory box checked below
            // must already show a non-blank value when the check runs. The value is not compared
            // with any expected folder; any non-blank text passes.
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                failures.Add($"Unexpected local review folder default for {name}");
            }
        }

        // Unlike the other helpers, this one takes the text value and not the control. The
        // caller's ?. turns a missing element into null text. The field name is used only in the
        // message, for example "Missing readiness summary text FinalAuditSafetyText: review-only".
        void ContainsText(string field, string? text, string expected)
        {
            checks++;
            // text?.Contains yields null when text is null, and null != true is true, so missing
            // text fails the same way as text without the phrase. The comparison is ordinal and
            // case-sensitive, and any substring counts. "Stop" matches "Stop," or "Stopped" but
            // not "stop", and "Start" is also satisfied by "does not enable Start".
            if (text?.Contains(expected, StringComparison.Ordinal) != true)
            {
                failures.Add($"Missing readiness summary text {field}: {expected}");
            }
        }

        // Checks that the control exists and that its Items collection has at least minimumItems
        // entries. Item contents are not examined here. With minimumItems 2 and a single item, the
        // message ends in ": 1", which reports the actual count found.
        void CheckItemsControl(string name, ItemsControl? control, int minimumItems)
        {
            checks++;
            if (control is null)
            {
                failures.Add($"Missing readiness items control {name}");
                // Stopping after the null failure keeps control.Items from being read through a
                // null reference.
                return;
            }

            // The comparison is strictly less-than, so a count equal to minimumItems passes. A
            // minimum of 0 can never fail for a non-null control.
            if (control.Items.Count < minimumItems)
            {
                failures.Add($"Unexpected readiness row count for {name}: {control.Items.Count}");
            }
        }

        // Searches the control's Items for one string that contains expected, using the same
        // ordinal substring rule as ContainsText. It repeats its own null check. A missing control
        // is therefore reported once for each lookup, in addition to the failure recorded by
        // CheckItemsControl.
        void ContainsItemsText(string listName, ItemsControl? control, string expected)
        {
            checks++;
            if (control is null)
            {
                failures.Add($"Missing readiness items control for text lookup {listName}");
                return;
            }

            // Stays false unless a matching string item is seen. An empty Items collection leaves
            // it false, so the call records a failure.
            var found = false;
            foreach (var item in control.Items)
            {
                // Only string items take part. If the control were filled with objects whose
                // displayed text comes from a template or ToString, they are skipped, and the
                // lookup fails even when the screen shows the phrase.
                if (item is not string text)
                {
                    continue;
                }

                // The first match ends the loop, so extra matching rows make no difference. For
                // example, items "Environment smoke matrix: Missing" and "Other" satisfy the
                // expected "Environment smoke matrix" on the first item, and the second is never
                // read.
                if (text.Contains(expected, StringComparison.Ordinal))
                {
                    found = true;
                    break;
                }
            }

            // Reached only when no string item matched, including when the collection had no items
            // at all.
            if (!found)
            {
                failures.Add($"Missing readiness item {expected} in {listName}");
            }
        }

        // Requires only non-blank text. The ?. makes a null block behave like empty text, so a
        // missing block and an empty one give the same message. Unlike ContainsText, that message
        // has no ": expected" suffix, so it says nothing about which wording was wanted.
        void CheckTextBlock(string name, TextBlock? textBlock)
        {
            checks++;
            if (string.IsNullOrWhiteSpace(textBlock?.Text))
            {
                failures.Add($"Missing readiness summary text {name}");
            }
        }

        // The two safety toggles are checked for presence only. Their checked state is not part of
        // this smoke check, so a page that shows them unchecked still passes.
        CheckToggle(nameof(ProductionWritesDisabledCheckBox), ProductionWritesDisabledCheckBox);
        CheckToggle(nameof(RealInputDisabledCheckBox), RealInputDisabledCheckBox);
        // Each of these fourteen directory boxes must exist and show a non-blank value at check
        // time. A box that is present but cleared is reported with the folder-default message and
        // not as missing.
        CheckTextBox(nameof(EvidenceDirectoryTextBox), EvidenceDirectoryTextBox);
        CheckTextBox(nameof(SwitchPlanEvidenceDirectoryTextBox), SwitchPlanEvidenceDirectoryTextBox);
        CheckTextBox(nameof(FieldEvidencePlanDirectoryTextBox), FieldEvidencePlanDirectoryTextBox);
        CheckTextBox(nameof(FieldEvidencePlanImportAuditDirectoryTextBox), FieldEvidencePlanImportAuditDirectoryTextBox);
        CheckTextBox(nameof(FieldAcceptancePackageDirectoryTextBox), FieldAcceptancePackageDirectoryTextBox);
        CheckTextBox(nameof(CutoverMasterGateEvidenceDirectoryTextBox), CutoverMasterGateEvidenceDirectoryTextBox);
        CheckTextBox(nameof(OperatorHandoffPackageDirectoryTextBox), OperatorHandoffPackageDirectoryTextBox);
        CheckTextBox(nameof(OperatorHandoffSignOffDirectoryTextBox), OperatorHandoffSignOffDirectoryTextBox);
        CheckTextBox(nameof(ReleaseReadinessReviewDirectoryTextBox), ReleaseReadinessReviewDirectoryTextBox);
        CheckTextBox(nameof(PostCutoverRollbackReadinessDirectoryTextBox), PostCutoverRollbackReadinessDirectoryTextBox);
        CheckTextBox(nameof(FinalAuditDirectoryTextBox), FinalAuditDirectoryTextBox);
        CheckTextBox(nameof(OperatorEnvironmentEvidenceDirectoryTextBox), OperatorEnvironmentEvidenceDirectoryTextBox);
        CheckTextBox(nameof(OperatorLineEvidenceDirectoryTextBox), OperatorLineEvidenceDirectoryTextBox);
        CheckTextBox(nameof(OperatorMachineEvidenceStatusDirectoryTextBox), OperatorMachineEvidenceStatusDirectoryTextBox);
        // Each Save and Load button is checked by its own call, so a section that lacks both
        // buttons adds two failures. Only existence is tested; nothing here verifies that a click
        // handler is attached or that the button is enabled.
        CheckControl(nameof(EvaluateManifestButton), EvaluateManifestButton);
        CheckControl(nameof(SaveManifestButton), SaveManifestButton);
        CheckControl(nameof(LoadManifestButton), LoadManifestButton);
        CheckControl(nameof(ImportEvidenceButton), ImportEvidenceButton);
        CheckControl(nameof(CheckOperatorMachineEvidenceButton), CheckOperatorMachineEvidenceButton);
        CheckControl(nameof(SaveOperatorMachineEvidenceStatusButton), SaveOperatorMachineEvidenceStatusButton);
        CheckControl(nameof(LoadOperatorMachineEvidenceStatusButton), LoadOperatorMachineEvidenceStatusButton);
        CheckControl(nameof(SaveSwitchPlanButton), SaveSwitchPlanButton);
        CheckControl(nameof(LoadSwitchPlanButton), LoadSwitchPlanButton);
        CheckControl(nameof(SaveFieldEvidencePlanButton), SaveFieldEvidencePlanButton);
        CheckControl(nameof(LoadFieldEvidencePlanButton), LoadFieldEvidencePlanButton);
        CheckControl(nameof(ImportFieldEvidencePlanButton), ImportFieldEvidencePlanButton);
        CheckControl(nameof(SaveFieldEvidencePlanImportAuditButton), SaveFieldEvidencePlanImportAuditButton);
        CheckControl(nameof(LoadFieldEvidencePlanImportAuditButton), LoadFieldEvidencePlanImportAuditButton);
        CheckControl(nameof(SaveFieldAcceptancePackageButton), SaveFieldAcceptancePackageButton);
        CheckControl(nameof(LoadFieldAcceptancePackageButton), LoadFieldAcceptancePackageButton);
        CheckControl(nameof(SaveCutoverMasterGateEvidenceButton), SaveCutoverMasterGateEvidenceButton);
        CheckControl(nameof(LoadCutoverMasterGateEvidenceButton), LoadCutoverMasterGateEvidenceButton);
        CheckControl(nameof(SaveOperatorHandoffPackageButton), SaveOperatorHandoffPackageButton);
        CheckControl(nameof(LoadOperatorHandoffPackageButton), LoadOperatorHandoffPackageButton);
        // These checkboxes go through CheckControl and not CheckToggle, so a missing one is
        // reported with the Named_ wording. Searching the failure message for the checklist toggle
        // wording finds only the two toggles checked at the top.
        CheckControl(nameof(HandoffPackageArchivedCheckBox), HandoffPackageArchivedCheckBox);
        CheckControl(nameof(CutoverMasterGateReviewedCheckBox), CutoverMasterGateReviewedCheckBox);
        CheckControl(nameof(ManualReviewerSignOffRecordedCheckBox), ManualReviewerSignOffRecordedCheckBox);
        CheckControl(nameof(SaveOperatorHandoffSignOffButton), SaveOperatorHandoffSignOffButton);
        CheckControl(nameof(LoadOperatorHandoffSignOffButton), LoadOperatorHandoffSignOffButton);
        CheckControl(nameof(ReleaseNotesReviewedCheckBox), ReleaseNotesReviewedCheckBox);
        CheckControl(nameof(RollbackInstructionsReviewedCheckBox), RollbackInstructionsReviewedCheckBox);
        CheckControl(nameof(InstallerPackageDecisionReviewedCheckBox), InstallerPackageDecisionReviewedCheckBox);
        CheckControl(nameof(FinalOperatorInstructionsReviewedCheckBox), FinalOperatorInstructionsReviewedCheckBox);
        CheckControl(nameof(ReleaseReadinessReviewerSignOffRecordedCheckBox), ReleaseReadinessReviewerSignOffRecordedCheckBox);
        CheckControl(nameof(SaveReleaseReadinessReviewButton), SaveReleaseReadinessReviewButton);
        CheckControl(nameof(LoadReleaseReadinessReviewButton), LoadReleaseReadinessReviewButton);
        // Post-cutover rollback controls: two buttons followed by the review checkboxes, each
        // tested only for existence and never for its checked state.
        CheckControl(nameof(SavePostCutoverRollbackReadinessButton), SavePostCutoverRollbackReadinessButton);
        CheckControl(nameof(LoadPostCutoverRollbackReadinessButton), LoadPostCutoverRollbackReadinessButton);
        CheckControl(nameof(GuardedImplementationReviewArchivedCheckBox), GuardedImplementationReviewArchivedCheckBox);
        CheckControl(nameof(PostCutoverSmokeReviewedCheckBox), PostCutoverSmokeReviewedCheckBox);
        CheckControl(nameof(RollbackCommandReviewPostCutoverReviewedCheckBox), RollbackCommandReviewPostCutoverReviewedCheckBox);
        CheckControl(nameof(RollbackRunbookExecutionReviewedCheckBox), RollbackRunbookExecutionReviewedCheckBox);
        CheckControl(nameof(ArchivedWinFormsPackageReviewedCheckBox), ArchivedWinFormsPackageReviewedCheckBox);
        CheckControl(nameof(RestoredAgtValidationReviewedCheckBox), RestoredAgtValidationReviewedCheckBox);
        CheckControl(nameof(OperatorAcceptanceRecordReviewedCheckBox), OperatorAcceptanceRecordReviewedCheckBox);
        CheckControl(nameof(ProductionExecutableIdentificationReviewedCheckBox), ProductionExecutableIdentificationReviewedCheckBox);
        CheckControl(nameof(PostCutoverRollbackReviewerSignOffRecordedCheckBox), PostCutoverRollbackReviewerSignOffRecordedCheckBox);
        CheckControl(nameof(WinFormsFallbackArtifactsRetainedCheckBox), WinFormsFallbackArtifactsRetainedCheckBox);
        CheckControl(nameof(FallbackRetentionPlanReviewedCheckBox), FallbackRetentionPlanReviewedCheckBox);
        // Final audit controls: two buttons and the final audit checkboxes, each tested only for
        // existence. The boxes a reviewer ticks are not read, so the result does not depend on how
        // far a review has progressed.
        CheckControl(nameof(SaveFinalAuditButton), SaveFinalAuditButton);
        CheckControl(nameof(LoadFinalAuditButton), LoadFinalAuditButton);
        CheckControl(nameof(FinalAuditWinFormsBaselineBuildPassedCheckBox), FinalAuditWinFormsBaselineBuildPassedCheckBox);
        CheckControl(nameof(FinalAuditWinUiBuildPassedCheckBox), FinalAuditWinUiBuildPassedCheckBox);
        CheckControl(nameof(FinalAuditCoreParityHarnessPassedCheckBox), FinalAuditCoreParityHarnessPassedCheckBox);
        CheckControl(nameof(FinalAuditReviewOnlyGuardrailsPassedCheckBox), FinalAuditReviewOnlyGuardrailsPassedCheckBox);
        CheckControl(nameof(FinalAuditBetaSmokePassedCheckBox), FinalAuditBetaSmokePassedCheckBox);
        CheckControl(nameof(FinalAuditProductionCutoverCommandDisabledCheckBox), FinalAuditProductionCutoverCommandDisabledCheckBox);
        CheckControl(nameof(SideBySidePilotEvidenceReviewedCheckBox), SideBySidePilotEvidenceReviewedCheckBox);
        CheckControl(nameof(ProductionCutoverImplementationReviewedCheckBox), ProductionCutoverImplementationReviewedCheckBox);
        CheckControl(nameof(RollbackArchiveVerifiedCheckBox), RollbackArchiveVerifiedCheckBox);
        CheckControl(nameof(UserAcceptedProductionCutoverCheckBox), UserAcceptedProductionCutoverCheckBox);
        CheckControl(nameof(FinalAuditReviewerSignOffRecordedCheckBox), FinalAuditReviewerSignOffRecordedCheckBox);
        // From here on, each call checks one phrase against one text block. The text is read again
        // for every phrase, so a missing FinalAuditSafetyText gives one failure per phrase in this
        // group, eight in all, and not a single missing-element entry.
        ContainsText(nameof(FinalAuditSafetyText), FinalAuditSafetyText?.Text, "review-only");
        ContainsText(nameof(FinalAuditSafetyText), FinalAuditSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(FinalAuditSafetyText), FinalAuditSafetyText?.Text, "real input");
        ContainsText(nameof(FinalAuditSafetyText), FinalAuditSafetyText?.Text, "production writes");
        ContainsText(nameof(FinalAuditSafetyText), FinalAuditSafetyText?.Text, "installer replacement");
        // "production cutover" is also a substring of the longer sentence checked two lines below.
        // One occurrence of that sentence therefore satisfies both calls, even if the short phrase
        // appears nowhere else in the text.
        ContainsText(nameof(FinalAuditSafetyText), FinalAuditSafetyText?.Text, "production cutover");
        ContainsText(nameof(FinalAuditSafetyText), FinalAuditSafetyText?.Text, "WinUI production cutover command remains disabled");
        ContainsText(nameof(FinalAuditSafetyText), FinalAuditSafetyText?.Text, "separate and guarded");
        // The switch plan summary must contain its safety phrases word for word, including the
        // uppercase identifier token. Because matching is ordinal, rewording a phrase or changing
        // its case in the page text makes the matching call fail.
        ContainsText(nameof(SwitchPlanSafetySummaryText), SwitchPlanSafetySummaryText?.Text, "review-only");
        ContainsText(nameof(SwitchPlanSafetySummaryText), SwitchPlanSafetySummaryText?.Text, "WinUI production cutover command remains disabled");
        ContainsText(nameof(SwitchPlanSafetySummaryText), SwitchPlanSafetySummaryText?.Text, "Future guarded production cutover implementation is required");
        ContainsText(nameof(SwitchPlanSafetySummaryText), SwitchPlanSafetySummaryText?.Text, "WinForms AGT.exe remains the rollback baseline");
        ContainsText(nameof(SwitchPlanSafetySummaryText), SwitchPlanSafetySummaryText?.Text, "REVIEW_WINUI3_CUTOVER_SWITCH_DESIGN");
        ContainsText(nameof(SwitchPlanSafetySummaryText), SwitchPlanSafetySummaryText?.Text, "does not enable cutover");
        // "candidate package path" and "candidate package evidence ID" are checked separately even
        // though they share the words "candidate package", so each must appear in full. The three
        // rollback phrases work the same way: "rollback baseline" is not satisfied by "rollback
        // runbook".
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "field acceptance manifest");
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "cutover safety review");
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "manual approval review");
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "candidate package path");
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "candidate package evidence ID");
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "rollback baseline");
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "rollback runbook");
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "rollback command review");
        ContainsText(nameof(SwitchPlanEvidenceRequirementText), SwitchPlanEvidenceRequirementText?.Text, "operator confirmation");
        // The validator text must name the script file and the exact token Ready=True. A text that
        // reads "Ready = True", with spaces, would fail because the match is a plain substring.
        ContainsText(nameof(OperatorMachineEvidenceValidatorText), OperatorMachineEvidenceValidatorText?.Text, "Test-WinUIOperatorEvidence.ps1");
        ContainsText(nameof(OperatorMachineEvidenceValidatorText), OperatorMachineEvidenceValidatorText?.Text, "Ready=True");
        ContainsText(nameof(OperatorMachineEvidenceValidatorText), OperatorMachineEvidenceValidatorText?.Text, "field acceptance review");
        ContainsText(nameof(OperatorMachineEvidenceValidatorText), OperatorMachineEvidenceValidatorText?.Text, "real input");
        ContainsText(nameof(OperatorMachineEvidenceValidatorText), OperatorMachineEvidenceValidatorText?.Text, "production cutover");
        // The prep-package text must mention two folder names and two text file names as literal
        // substrings. If a file name in the displayed guidance changes, the expected string here
        // has to change with it, or the check records a failure.
        ContainsText(nameof(OperatorMachineEvidencePrepPackageText), OperatorMachineEvidencePrepPackageText?.Text, "Prepare-WinUIOperatorEvidence.ps1");
        ContainsText(nameof(OperatorMachineEvidencePrepPackageText), OperatorMachineEvidencePrepPackageText?.Text, "does not write ready evidence");
        ContainsText(nameof(OperatorMachineEvidencePrepPackageText), OperatorMachineEvidencePrepPackageText?.Text, "EnvironmentSmokeMatrixEvidence");
        ContainsText(nameof(OperatorMachineEvidencePrepPackageText), OperatorMachineEvidencePrepPackageText?.Text, "LineCaptureEvidence");
        ContainsText(nameof(OperatorMachineEvidencePrepPackageText), OperatorMachineEvidencePrepPackageText?.Text, "gate2_operator_action_plan.txt");
        ContainsText(nameof(OperatorMachineEvidencePrepPackageText), OperatorMachineEvidencePrepPackageText?.Text, "operator_evidence_handoff_summary.txt");
        // Short tokens such as "Length" and "SHA256" pass on any occurrence, for instance inside a
        // column list, because no word boundaries are enforced.
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegrityText), Gate2OperatorEvidencePrepPackageIntegrityText?.Text, "operator_evidence_prep_package_integrity_manifest.tsv");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegrityText), Gate2OperatorEvidencePrepPackageIntegrityText?.Text, "protected package file");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegrityText), Gate2OperatorEvidencePrepPackageIntegrityText?.Text, "Length");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegrityText), Gate2OperatorEvidencePrepPackageIntegrityText?.Text, "SHA256");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegrityText), Gate2OperatorEvidencePrepPackageIntegrityText?.Text, "before handoff");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegrityText), Gate2OperatorEvidencePrepPackageIntegrityText?.Text, "prep package contents stayed intact");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegrityText), Gate2OperatorEvidencePrepPackageIntegrityText?.Text, "real operator-machine collection");
        // Safety wording for the integrity section. The -AllowBlocked phrase includes its leading
        // hyphen, so text that drops the hyphen or uses a different dash character fails under
        // ordinal comparison.
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "not evidence");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "does not create Ready=True");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "does not replace Test-WinUIOperatorEvidence.ps1 without -AllowBlocked");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "Stop");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "real input");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "production writes");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageIntegritySafetyText), Gate2OperatorEvidencePrepPackageIntegritySafetyText?.Text, "production cutover");
        // Transfer receipt guidance must name both the template file and the validator script.
        // Each file name is checked whole, extension included.
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptText), Gate2OperatorEvidencePrepPackageTransferReceiptText?.Text, "operator_evidence_prep_package_transfer_receipt_template.tsv");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptText), Gate2OperatorEvidencePrepPackageTransferReceiptText?.Text, "Test-WinUIOperatorEvidencePrepPackageTransferReceipt.ps1");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptText), Gate2OperatorEvidencePrepPackageTransferReceiptText?.Text, "package was transferred");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptText), Gate2OperatorEvidencePrepPackageTransferReceiptText?.Text, "integrity manifest");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptText), Gate2OperatorEvidencePrepPackageTransferReceiptText?.Text, "protected file");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptText), Gate2OperatorEvidencePrepPackageTransferReceiptText?.Text, "SHA256");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptText), Gate2OperatorEvidencePrepPackageTransferReceiptText?.Text, "receiver acceptance");
        // In this group "Start" and "Stop" are checked as bare words, while some other groups
        // require "does not enable Start", so any sentence that mentions them passes here. The
        // final phrase is a long clause whose words must appear in exactly this order.
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "not evidence");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "TransferReceiptReady=True");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "does not create or replace Gate 2 Ready=True");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "Test-WinUIOperatorEvidence.ps1 without -AllowBlocked");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "Start");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "real input");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText), Gate2OperatorEvidencePrepPackageTransferReceiptSafetyText?.Text, "guarded Win32 adapter, and production cutover remain disabled");
        // The intake text must state the evidence folder locations and the required files. A
        // missing Gate2OperatorMachineEvidenceIntakeText adds twelve failures in this group.
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "Gate 2 real operator-machine evidence intake");
        // The doubled backslashes are C# escapes, so the displayed text must contain single
        // backslashes between the environment-variable token and the folder names. Forward slashes
        // in the page text would not match.
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "legacy %LOCALAPPDATA%\\DradeRen compatibility evidence folders");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "%LOCALAPPDATA%\\DradeRen\\EnvironmentSmokeMatrixEvidence");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "environment_smoke_matrix.tsv");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "environment_smoke_matrix_summary.txt");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "%LOCALAPPDATA%\\DradeRen\\LineCaptureEvidence");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "line_friends.txt");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "line_friends_capture_status.txt");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "line_capture_parity_gate.txt");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "Test-WinUIOperatorEvidence.ps1");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "without -AllowBlocked");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeText), Gate2OperatorMachineEvidenceIntakeText?.Text, "Ready=True before field acceptance review");
        // These intake safety phrases match the integrity safety group above, except that the
        // "does not replace" script sentence is not required here.
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "not evidence");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "does not create Ready=True");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "real input");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate2OperatorMachineEvidenceIntakeSafetyText), Gate2OperatorMachineEvidenceIntakeSafetyText?.Text, "production cutover");
        // The returned-package intake text must list each returned file and folder, the check
        // command file and the combined ready-flag sentence. That sentence is matched whole, so
        // both flags must appear joined by " with ".
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "Gate 2 returned package intake");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "gate2_strict_validation_receipt_prepared.tsv");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "package root");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "environment_smoke_matrix.tsv");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "environment_smoke_matrix_summary.txt");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "EnvironmentSmokeMatrixEvidence");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "line_friends.txt");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "line_friends_capture_status.txt");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "line_capture_parity_gate.txt");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "LineCaptureEvidence");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "CHECK_GATE2_RETURN_PACKET_READY.cmd");
        ContainsText(nameof(Gate2ReturnPacketIntakeText), Gate2ReturnPacketIntakeText?.Text, "ReturnPacketReady=True with Gate2StrictValidationReceiptReady=True");
        // Requires the literal ReturnPacketReady=False and "Gate 2 remains blocked" to be present.
        // If the page stops stating the not-ready value, these calls fail.
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "not evidence by itself");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "ReturnPacketReady=False");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "Gate 2 remains blocked");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "Start");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "real input");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "release tags");
        ContainsText(nameof(Gate2ReturnPacketIntakeSafetyText), Gate2ReturnPacketIntakeSafetyText?.Text, "formal handoff remain disabled");
        // The checklist text repeats the intake file names and adds a screen navigation path with
        // a " > " separator. The spaces around the separator must match exactly.
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "Gate 2 required files and command");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "EnvironmentSmokeMatrixEvidence");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "environment_smoke_matrix.tsv");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "environment_smoke_matrix_summary.txt");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "LineCaptureEvidence");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "line_friends.txt");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "line_friends_capture_status.txt");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "line_capture_parity_gate.txt");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "Test-WinUIOperatorEvidence.ps1");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "Ready=True without -AllowBlocked");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "Screen Settings > Detect Machine");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "do not manually mark unobserved");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "CHECK_GATE2_RETURN_PACKET_READY.cmd");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "ReturnPacketReady=True with Gate2StrictValidationReceiptReady=True");
        // The equals sign has no spaces around it, so the text must join the package root and the
        // receipt file name exactly as written.
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "package root=gate2_strict_validation_receipt_prepared.tsv");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "Missing returned files keep ReturnPacketReady=False");
        ContainsText(nameof(OperatorMachineEvidenceChecklistText), OperatorMachineEvidenceChecklistText?.Text, "not Ready=True evidence");
        // The gate sequence text must list Gates 1 through 7 by number and title; a Gate 8 entry
        // is not required here. Each title is matched whole, so renumbering or renaming a gate in
        // the page text makes the matching call fail.
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "Master gate sequence");
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "Gate 1 Local Beta Integrity");
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "Gate 2 Operator Evidence Strict Readiness");
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "Gate 3 Field Review Evidence");
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "Gate 4 Field Acceptance Package");
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "Gate 5 Cutover Master Gate");
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "Gate 6 Guarded Production Implementation Review");
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "Gate 7 Post-cutover Rollback Readiness");
        // A complete sentence matched word for word, including its commas, the "and" and the final
        // period.
        ContainsText(nameof(OperatorMachineEvidenceGateSequenceText), OperatorMachineEvidenceGateSequenceText?.Text, "No-go: Start, Stop, real input, production writes, installer replacement, and production cutover stay disabled.");
        // The Gate 3 checklist must name the reviewed screens and the record fields, and its last
        // phrase requires the text to state that Gate 4 is blocked.
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "Gate 3 field review evidence checklist");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "DREdit");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "Robot Settings");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "Screen Settings");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "LINE Friends");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "Run pilot readiness");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "Run pilot comparison");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "evidence ID");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "review path");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "stop reason");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "rollback or correction path");
        ContainsText(nameof(Gate3FieldReviewEvidenceChecklistText), Gate3FieldReviewEvidenceChecklistText?.Text, "Gate 4 remains blocked");
        // "Ready=True without -AllowBlocked" is also required in other sections, but each call
        // reads only its own element. The phrase therefore has to be repeated in every block that
        // is checked for it; one block cannot cover for another.
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "review-only");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "real input");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "Gate 2 remains blocked");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "Ready=True without -AllowBlocked");
        ContainsText(nameof(Gate3FieldReviewEvidenceSafetyText), Gate3FieldReviewEvidenceSafetyText?.Text, "real operator-machine evidence");
        // The archive map must list seven record file names, five ending in .tsv and two in .txt,
        // plus the per-row fields and the sign-off and ordering phrases. Extensions are part of
        // the match.
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "Gate 3 field review archive map");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "dredit_save_approval_review.tsv");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "robot_settings_save_approval_review.tsv");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "screen_settings_readiness_review.tsv");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "line_capture_parity_gate.txt");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "line_friends_capture_status.txt");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "run_pilot_readiness_review.tsv");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "run_pilot_comparison_review.tsv");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "evidence ID");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "review path");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "stop reason");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "rollback or correction path");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "manual reviewer sign-off");
        ContainsText(nameof(Gate3FieldReviewArchiveMapText), Gate3FieldReviewArchiveMapText?.Text, "after Gate 2 strict evidence passes");
        // Archive safety wording. Its last phrase links a missing archive row to Gate 4 staying
        // blocked, and the check accepts only that exact wording.
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "handoff target only");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "does not create evidence");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "does not satisfy Gate 2");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "real input");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate3FieldReviewArchiveSafetyText), Gate3FieldReviewArchiveSafetyText?.Text, "missing archive row keeps Gate 4 blocked");
        // The Gate 4 entry text must name each prerequisite artifact in lowercase where written
        // that way. Because matching is case-sensitive, a capitalised heading such as "Field
        // acceptance manifest" would not satisfy the call.
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "Gate 4 field acceptance entry gate");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "Gate 2 strict operator-machine evidence");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "Ready=True without -AllowBlocked");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "Gate 3 field review archive rows");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "field acceptance manifest");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "evidence gap report");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "field evidence collection plan");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "import audit");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "field acceptance package");
        ContainsText(nameof(Gate4FieldAcceptanceEntryText), Gate4FieldAcceptanceEntryText?.Text, "Cutover Master Gate review");
        // "Rollback plan" is required with a capital R here, while the Gate 5 entry group below
        // requires lowercase "rollback plan". Each block therefore needs the capitalisation its
        // own call expects.
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "acceptance review boundary only");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "real input");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "Rollback plan");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "operator sign-off");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "release readiness review");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "Cutover Master Gate evidence");
        ContainsText(nameof(Gate4FieldAcceptanceSafetyText), Gate4FieldAcceptanceSafetyText?.Text, "missing Gate 4 entry item keeps Gate 5 blocked");
        // The Gate 5 entry text has sixteen required phrases, so a missing
        // Gate5CutoverMasterEntryText adds sixteen failures to the message.
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "Gate 5 Cutover Master Gate entry gate");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "Gate 4 field acceptance package");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "field acceptance manifest");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "evidence gap report");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "field evidence collection plan");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "import audit");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "rollback plan");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "operator sign-off");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "release readiness review");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "candidate package review");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "candidate package path");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "candidate package evidence ID");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "rollback baseline");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "rollback runbook");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "Cutover Master Gate evidence");
        ContainsText(nameof(Gate5CutoverMasterEntryText), Gate5CutoverMasterEntryText?.Text, "Gate 6 guarded production implementation review");
        // "review boundary only" is a substring of longer wordings, so text reading "acceptance
        // review boundary only" would also satisfy it.
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "review boundary only");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "real input");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "Gate 6 guarded production implementation review remains blocked");
        ContainsText(nameof(Gate5CutoverMasterSafetyText), Gate5CutoverMasterSafetyText?.Text, "missing Gate 5 entry item keeps Gate 6 blocked");
        // The Gate 6 entry text must name each input to the guarded implementation review. Phrases
        // such as "reviewer sign-off" also match inside longer ones like "manual reviewer
        // sign-off".
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "Gate 6 guarded production implementation review entry gate");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "Gate 5 Cutover Master Gate evidence");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "release readiness review");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "operator handoff sign-off");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "candidate package review");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "rollback baseline");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "rollback runbook");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "production cutover switch design review");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "production command disabled proof");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "future guarded implementation proposal");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "reviewer sign-off");
        ContainsText(nameof(Gate6GuardedImplementationEntryText), Gate6GuardedImplementationEntryText?.Text, "post-cutover rollback readiness plan");
        // The Gate 6 safety text must contain the prohibition sentence with a capital N and the
        // sentence linking a missing entry item to production cutover staying blocked.
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "guarded implementation review boundary");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "real input");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "No production cutover command may execute");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "Gate 7 post-cutover rollback readiness");
        ContainsText(nameof(Gate6GuardedImplementationSafetyText), Gate6GuardedImplementationSafetyText?.Text, "missing Gate 6 entry item keeps production cutover blocked");
        // The Gate 7 entry text lists the readiness items. The executable file name in one phrase
        // is matched literally, with its extension and case.
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "Gate 7 post-cutover rollback readiness entry gate");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "Gate 6 guarded production implementation review evidence");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "post-cutover smoke result");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "rollback command review");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "rollback runbook execution rehearsal");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "archived WinForms package");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "restored AGT.exe validation");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "operator acceptance record");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "production executable identification");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "incident rollback owner");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "reviewer sign-off");
        ContainsText(nameof(Gate7PostCutoverRollbackEntryText), Gate7PostCutoverRollbackEntryText?.Text, "fallback retention plan");
        // Gate 7 safety wording. "Gate 7 passes" is a bare fragment, so any sentence containing
        // those three words satisfies it.
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "post-cutover rollback readiness review boundary");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "real input");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "WinForms fallback artifacts must remain retained");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "Gate 7 passes");
        ContainsText(nameof(Gate7PostCutoverRollbackSafetyText), Gate7PostCutoverRollbackSafetyText?.Text, "missing Gate 7 readiness item keeps fallback retirement blocked");
        // The Gate 8 quickstart must mention the archive folder name, the index template file and
        // the readiness script. The bare "-AllowBlocked" token passes on any occurrence, including
        // inside the script's usage line.
        ContainsText(nameof(Gate8FormalCutoverReadinessQuickstartText), Gate8FormalCutoverReadinessQuickstartText?.Text, "Gate 8 formal cutover readiness quickstart");
        ContainsText(nameof(Gate8FormalCutoverReadinessQuickstartText), Gate8FormalCutoverReadinessQuickstartText?.Text, "gate8_formal_cutover_evidence_archive");
        ContainsText(nameof(Gate8FormalCutoverReadinessQuickstartText), Gate8FormalCutoverReadinessQuickstartText?.Text, "gate8_formal_cutover_evidence_index_template.tsv");
        ContainsText(nameof(Gate8FormalCutoverReadinessQuickstartText), Gate8FormalCutoverReadinessQuickstartText?.Text, "Test-WinUIGate8FormalCutoverReadiness.ps1");
        ContainsText(nameof(Gate8FormalCutoverReadinessQuickstartText), Gate8FormalCutoverReadinessQuickstartText?.Text, "-AllowBlocked");
        ContainsText(nameof(Gate8FormalCutoverReadinessQuickstartText), Gate8FormalCutoverReadinessQuickstartText?.Text, "blocked-state inspection");
        // Nine hyphenated lowercase archive category names must appear, followed by a closing
        // phrase. Each name is matched as a substring, so "rollback-archive" would also be
        // satisfied by a longer hyphenated name that contains it.
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "Gate 8 archive categories");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "real-operator-machine-evidence");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "side-by-side-pilot-evidence");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "production-cutover-implementation-review");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "rollback-archive");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "winforms-baseline-package-review");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "winforms-fallback-retention");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "user-acceptance");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "final-reviewer-signoff");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "production-cutover-command-disabled");
        ContainsText(nameof(Gate8FormalCutoverReadinessArchiveText), Gate8FormalCutoverReadinessArchiveText?.Text, "real non-README evidence artifacts");
        // The blocker ledger text must show several Key=Value tokens with their exact values.
        // Gate8FormalCutoverBlockerLedgerCreatesReadyEvidence=False contains
        // LedgerCreatesReadyEvidence=False, so the last call in this group passes whenever the
        // longer token is present.
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerText), Gate8FormalCutoverBlockerLedgerText?.Text, "gate8_formal_cutover_blocker_ledger.tsv");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerText), Gate8FormalCutoverBlockerLedgerText?.Text, "Test-WinUIGate8FormalCutoverBlockerLedger.ps1");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerText), Gate8FormalCutoverBlockerLedgerText?.Text, "Gate8FormalCutoverBlockerLedgerCreatesReadyEvidence=False");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerText), Gate8FormalCutoverBlockerLedgerText?.Text, "Gate8FormalCutoverBlockerLedgerRequiresStrictIndexValidation=True");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerText), Gate8FormalCutoverBlockerLedgerText?.Text, "Gate8FormalCutoverBlockerLedgerRequiresStrictArchiveAndIndex=True");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerText), Gate8FormalCutoverBlockerLedgerText?.Text, "Gate8FormalCutoverBlockerLedgerReady=False");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerText), Gate8FormalCutoverBlockerLedgerText?.Text, "LedgerCreatesReadyEvidence=False");
        // Blocker ledger safety wording. The two validation phrases differ in case ("Strict
        // archive" against "strict evidence index"), and each must appear in exactly that case.
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "not evidence");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "cannot create Gate8FormalCutoverReady=True");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "real input");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "Strict archive validation");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "strict evidence index validation");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "aggregate readiness");
        ContainsText(nameof(Gate8FormalCutoverBlockerLedgerSafetyText), Gate8FormalCutoverBlockerLedgerSafetyText?.Text, "explicit approval");
        // The readiness safety text must mention the ready token Gate8FormalCutoverReady=True
        // together with "separate explicit approval" and "not evidence".
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "review guidance only");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "not evidence");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "Ready=True evidence index rows");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "does not enable Start");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "Stop");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "real input");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "screen capture cutover");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "installer replacement");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "guarded Win32 adapter");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "production cutover");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "Gate8FormalCutoverReady=True");
        ContainsText(nameof(Gate8FormalCutoverReadinessSafetyText), Gate8FormalCutoverReadinessSafetyText?.Text, "separate explicit approval");
        // The status text must report Blocked and Gate8FormalCutoverReady=False. These calls fix
        // the displayed state, so if the page ever shows another readiness state here, the smoke
        // check records failures.
        ContainsText(nameof(Gate8FormalCutoverReadinessStatusText), Gate8FormalCutoverReadinessStatusText?.Text, "Gate 8 current readiness state: Blocked");
        ContainsText(nameof(Gate8FormalCutoverReadinessStatusText), Gate8FormalCutoverReadinessStatusText?.Text, "Strict archive validation");
        ContainsText(nameof(Gate8FormalCutoverReadinessStatusText), Gate8FormalCutoverReadinessStatusText?.Text, "strict evidence index validation");
        ContainsText(nameof(Gate8FormalCutoverReadinessStatusText), Gate8FormalCutoverReadinessStatusText?.Text, "Gate8FormalCutoverReady=False");
        // Each .\\ in these literals is one backslash after a dot in the displayed text. Both
        // command lines are matched together with their "strict validation" and "diagnostic"
        // labels, not just the script name.
        ContainsText(nameof(Gate8FormalCutoverReadinessCommandText), Gate8FormalCutoverReadinessCommandText?.Text, "strict validation command .\\Test-WinUIGate8FormalCutoverReadiness.ps1");
        ContainsText(nameof(Gate8FormalCutoverReadinessCommandText), Gate8FormalCutoverReadinessCommandText?.Text, "diagnostic command .\\Test-WinUIGate8FormalCutoverReadiness.ps1 -AllowBlocked");
        ContainsText(nameof(Gate8FormalCutoverReadinessCommandText), Gate8FormalCutoverReadinessCommandText?.Text, "-AllowBlocked is diagnostics only");
        ContainsText(nameof(Gate8FormalCutoverReadinessCommandText), Gate8FormalCutoverReadinessCommandText?.Text, "cannot approve cutover");
        // The approval text must give the required release result, the approval requirement and
        // the statement that production cutover remains disabled, with a capital P.
        ContainsText(nameof(Gate8FormalCutoverReadinessApprovalText), Gate8FormalCutoverReadinessApprovalText?.Text, "required release result is Gate8FormalCutoverReady=True");
        ContainsText(nameof(Gate8FormalCutoverReadinessApprovalText), Gate8FormalCutoverReadinessApprovalText?.Text, "separate explicit approval");
        ContainsText(nameof(Gate8FormalCutoverReadinessApprovalText), Gate8FormalCutoverReadinessApprovalText?.Text, "does not create evidence");
        ContainsText(nameof(Gate8FormalCutoverReadinessApprovalText), Gate8FormalCutoverReadinessApprovalText?.Text, "Production cutover remains disabled");
        // The approval receipt guidance must name the template file, the validator script and the
        // ExplicitApproval=True and ReviewerSignOff tokens.
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptText), Gate8FormalCutoverApprovalReceiptText?.Text, "gate8_formal_cutover_approval_receipt_template.tsv");
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptText), Gate8FormalCutoverApprovalReceiptText?.Text, "Test-WinUIGate8FormalCutoverApprovalReceipt.ps1");
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptText), Gate8FormalCutoverApprovalReceiptText?.Text, "Gate8FormalCutoverReady=True without -AllowBlocked");
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptText), Gate8FormalCutoverApprovalReceiptText?.Text, "ExplicitApproval=True");
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptText), Gate8FormalCutoverApprovalReceiptText?.Text, "ReviewerSignOff");
        // The approval receipt safety text must deny creating the ready token and running a
        // cutover command, and must mention that WinUI real input stays disabled.
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptSafetyText), Gate8FormalCutoverApprovalReceiptSafetyText?.Text, "not evidence");
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptSafetyText), Gate8FormalCutoverApprovalReceiptSafetyText?.Text, "does not create Gate8FormalCutoverReady=True");
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptSafetyText), Gate8FormalCutoverApprovalReceiptSafetyText?.Text, "does not run a cutover command");
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptSafetyText), Gate8FormalCutoverApprovalReceiptSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate8FormalCutoverApprovalReceiptSafetyText), Gate8FormalCutoverApprovalReceiptSafetyText?.Text, "WinUI real input disabled");
        // The archive record path uses a forward slash between the category folder and the file
        // name, and it must appear exactly that way.
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveText), Gate8FinalReviewerSignoffArchiveText?.Text, "final-reviewer-signoff/final_reviewer_signoff_record.tsv");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveText), Gate8FinalReviewerSignoffArchiveText?.Text, "Test-WinUIGate8FinalReviewerSignoffArchive.ps1");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveText), Gate8FinalReviewerSignoffArchiveText?.Text, "Gate8FormalCutoverApprovalReady=True");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveText), Gate8FinalReviewerSignoffArchiveText?.Text, "ApprovalReceiptValidated=True");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveText), Gate8FinalReviewerSignoffArchiveText?.Text, "FinalReviewerSignoffArchived=True");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveText), Gate8FinalReviewerSignoffArchiveText?.Text, "SignedApprovalEvidenceAttached=True");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveText), Gate8FinalReviewerSignoffArchiveText?.Text, "ReviewerSignOff");
        // The sign-off archive safety text must contain the approval-ready token while denying
        // creation of the formal ready token. These are two distinct substrings, and both must be
        // present.
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveSafetyText), Gate8FinalReviewerSignoffArchiveSafetyText?.Text, "review-only");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveSafetyText), Gate8FinalReviewerSignoffArchiveSafetyText?.Text, "does not create Gate8FormalCutoverReady=True");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveSafetyText), Gate8FinalReviewerSignoffArchiveSafetyText?.Text, "Gate8FormalCutoverApprovalReady=True");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveSafetyText), Gate8FinalReviewerSignoffArchiveSafetyText?.Text, "does not run a cutover command");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveSafetyText), Gate8FinalReviewerSignoffArchiveSafetyText?.Text, "production writes");
        ContainsText(nameof(Gate8FinalReviewerSignoffArchiveSafetyText), Gate8FinalReviewerSignoffArchiveSafetyText?.Text, "WinUI real input");
        // Summary lines use "Label: Value" with one space after the colon. The values Enabled and
        // Disabled are fixed, so a summary that reports a different state fails.
        ContainsText(nameof(OperatorMachineEvidenceSummaryText), OperatorMachineEvidenceSummaryText?.Text, "Read-only evidence folder check: Enabled");
        ContainsText(nameof(OperatorMachineEvidenceSummaryText), OperatorMachineEvidenceSummaryText?.Text, "Production writes: Disabled");
        ContainsText(nameof(OperatorMachineEvidenceSummaryText), OperatorMachineEvidenceSummaryText?.Text, "Real input: Disabled");
        ContainsText(nameof(OperatorMachineEvidenceSummaryText), OperatorMachineEvidenceSummaryText?.Text, "Production cutover command: Disabled");
        // The status operation text must contain the operation title and the
        // RequiresRealOperatorMachineEvidence token as written.
        ContainsText(nameof(OperatorMachineEvidenceStatusOperationText), OperatorMachineEvidenceStatusOperationText?.Text, "Check operator-machine evidence status");
        ContainsText(nameof(OperatorMachineEvidenceStatusOperationText), OperatorMachineEvidenceStatusOperationText?.Text, "RequiresRealOperatorMachineEvidence");
        // The items control is checked three times, once for its row count and twice for string
        // items. When it is null, the message therefore holds three separate entries for it.
        CheckItemsControl(nameof(OperatorMachineEvidenceItemsControl), OperatorMachineEvidenceItemsControl, 2);
        // Both phrases are searched only among string items, as prefixes or any other substring of
        // a row.
        ContainsItemsText(nameof(OperatorMachineEvidenceItemsControl), OperatorMachineEvidenceItemsControl, "Environment smoke matrix");
        ContainsItemsText(nameof(OperatorMachineEvidenceItemsControl), OperatorMachineEvidenceItemsControl, "WinForms LINE capture bundle");
        // The manifest and operation summaries need only non-blank text; their wording is not
        // checked.
        CheckTextBlock(nameof(ManifestSummaryText), ManifestSummaryText);
        CheckTextBlock(nameof(OperationSummaryText), OperationSummaryText);
        // Passed is true only with zero failures. The message is null on success and otherwise
        // joins the failures with " | " in call order, so failures A and B give "A | B". The check
        // count is returned in both cases.
        return new WinUISmokeSurfaceResult(
            failures.Count == 0,
            checks,
            failures.Count == 0 ? null : string.Join(" | ", failures));
    }
}
