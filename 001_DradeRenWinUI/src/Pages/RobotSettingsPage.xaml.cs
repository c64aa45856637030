/*
 * Loads robot settings through the view model, shows them as text on the page, and gates a
 * settings save cutover behind a typed confirmation phrase and five checkboxes. The constructor
 * and the refresh button both call Load, and ApplyState copies the returned state into the
 * controls. ApplyState then resets the cutover inputs with their change handlers silenced and
 * evaluates approval evidence once. Each later edit to those inputs evaluates the evidence again,
 * which rewrites the approval summary and sets whether the Save button is enabled; the approval
 * button also reports the outcome in the info bar. RunSmokeSurfaceCheck inspects the freshly
 * loaded page and returns a pass/fail result with a count of checks.
 */
using DradeRen.Core.Settings;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.Pages;

public sealed partial class RobotSettingsPage : Page
{
    /// <summary>
    /// One view model per page, used both to load state and to evaluate or format cutover evidence.
    /// </summary>
    private readonly RobotSettingsPageViewModel viewModel =
        new RobotSettingsPageViewModel();

    /// <summary>
    /// Null until ApplyState first runs; while it is null, UpdateSaveCutoverApprovalEvidence
    /// returns null and the approval button does nothing.
    /// </summary>
    private RobotSettingsPageState? currentState;
    /// <summary>
    /// True only while ApplyState resets the cutover inputs, so the handlers skip evaluating
    /// against partly reset controls.
    /// </summary>
    private bool suppressCutoverControlChanged;

    public RobotSettingsPage()
    {
        // Must run before RefreshSettings, because ApplyState writes to named controls that only
        // exist after the XAML is loaded.
        InitializeComponent();
        RefreshSettings();
    }

    private void RefreshSettingsButton_Click(
        object sender,
        RoutedEventArgs e)
    {
        RefreshSettings();
    }

    private void RefreshSettings()
    {
        // Every refresh replaces the state and, through ApplyState, discards any confirmation text
        // and checkbox ticks the operator had entered.
        ApplyState(viewModel.Load());
    }

    private void ApplyState(RobotSettingsPageState state)
    {
        // Stored first so that the evaluation at the end of this method reads the new state rather
        // than the previous one.
        currentState = state;

        SettingsInfoBar.Severity = state.InfoBarSeverity;
        SettingsInfoBar.Title = state.InfoBarTitle;
        SettingsInfoBar.Message = state.InfoBarMessage;

        ProfileText.Text = state.ProfileText;
        SettingsPathText.Text = state.SettingsPathText;
        SettingsStatusText.Text = state.SettingsStatusText;

        WorkModeText.Text = state.WorkModeText;
        AutomationTimingText.Text = state.AutomationTimingText;

        MouseActionText.Text = state.MouseActionText;
        MouseWheelText.Text = state.MouseWheelText;

        LineModeText.Text = state.LineModeText;
        LineTimingText.Text = state.LineTimingText;

        ScreenProfilesText.Text = state.ScreenProfilesText;
        RobotSettingsReadinessEvidenceText.Text = state.ReadinessEvidenceText;
        RobotSettingsCutoverProposalText.Text = state.SaveCutoverProposalText;

        // Any change handlers raised by the assignments below return early while this flag is set;
        // the single evaluation after the block replaces them.
        suppressCutoverControlChanged = true;
        try
        {
            RobotSettingsCutoverConfirmationTextBox.PlaceholderText =
                "APPROVE ROBOT SETTINGS SAVE CUTOVER";
            RobotSettingsCutoverConfirmationTextBox.Text = string.Empty;
            RobotSettingsDiffVisibleCheckBox.IsChecked = false;
            RobotSettingsEvidenceIdsCheckBox.IsChecked = false;
            RobotSettingsBackupPreviewCheckBox.IsChecked = false;
            RobotSettingsRollbackPreviewCheckBox.IsChecked = false;
            RobotSettingsOperatorConfirmCheckBox.IsChecked = false;
        }
        finally
        {
            // Cleared in finally so that an exception during the reset cannot leave every later
            // change handler silenced.
            suppressCutoverControlChanged = false;
        }

        // Evaluates the freshly cleared inputs once, refreshing the approval text and setting the
        // Save button from this result; the returned evidence is not needed here.
        _ = UpdateSaveCutoverApprovalEvidence();
    }

    private void RobotSettingsCutoverConfirmationTextBox_TextChanged(
        object sender,
        TextChangedEventArgs e)
    {
        // Skips programmatic resets made by ApplyState; operator edits fall through to a fresh
        // evaluation.
        if (suppressCutoverControlChanged)
            return;

        _ = UpdateSaveCutoverApprovalEvidence();
    }

    /// <summary>
    /// Handler that takes RoutedEventArgs, matching the checkbox Checked/Unchecked events, and
    /// follows the same suppression rule as the text box handler.
    /// </summary>
    private void RobotSettingsCutoverControl_Changed(
        object sender,
        RoutedEventArgs e)
    {
        if (suppressCutoverControlChanged)
            return;

        _ = UpdateSaveCutoverApprovalEvidence();
    }

    private void RobotSettingsApprovalButton_Click(
        object sender,
        RoutedEventArgs e)
    {
        // Re-evaluated on click rather than cached, so the info bar reflects the controls as they
        // are now; with no loaded state it returns null and the info bar keeps its text.
        var evidence = UpdateSaveCutoverApprovalEvidence();
        if (evidence is null)
            return;

        // Replaces the severity, title and message that ApplyState set from the loaded state until
        // the next refresh.
        SettingsInfoBar.Severity =
            evidence.CanApproveCutover
                ? InfoBarSeverity.Success
                : InfoBarSeverity.Warning;
        SettingsInfoBar.Title =
            evidence.CanApproveCutover
                ? "Robot settings cutover evidence complete"
                : "Robot settings cutover blocked";
        SettingsInfoBar.Message = evidence.Message;
    }

    /// <summary>
    /// Reads the stored state and the live controls. Each nullable IsChecked is compared with true,
    /// so an indeterminate (null) checkbox counts as unticked.
    /// </summary>
    private RobotSettingsSaveCutoverApprovalEvidence? UpdateSaveCutoverApprovalEvidence()
    {
        if (currentState is null)
            return null;

        var evidence =
            viewModel.EvaluateSaveCutoverApproval(
                currentState.LoadResult,
                currentState.ReadinessEvidence,
                currentState.ProposedValues,
                RobotSettingsCutoverConfirmationTextBox.Text,
                RobotSettingsDiffVisibleCheckBox.IsChecked == true,
                RobotSettingsEvidenceIdsCheckBox.IsChecked == true,
                RobotSettingsBackupPreviewCheckBox.IsChecked == true,
                RobotSettingsRollbackPreviewCheckBox.IsChecked == true,
                RobotSettingsOperatorConfirmCheckBox.IsChecked == true);

        RobotSettingsCutoverApprovalText.Text =
            viewModel.FormatSaveCutoverApprovalEvidence(evidence);
        // Save enablement comes only from WinUiSaveCommandCanExecute, not from CanApproveCutover,
        // so complete evidence does not by itself enable Save.
        RobotSettingsSaveButton.IsEnabled =
            evidence.WinUiSaveCommandCanExecute;

        return evidence;
    }

    /// <summary>
    /// Every assertion increments checks and appends to failures instead of stopping, so one run
    /// reports all problems. It expects default cutover inputs, so it is meaningful right after a
    /// load and before any operator edit.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        var failures = new List<string>();
        var checks = 0;

        // This title check ignores case, unlike the ordinal, case-sensitive text checks below.
        AssertInfoBarTitleContains(
            "SettingsInfoBar",
            SettingsInfoBar,
            "Legacy settings");
        AssertTextContains("ProfileText", ProfileText, "Profile:");
        AssertTextNotEmpty("SettingsPathText", SettingsPathText);
        AssertTextContains(
            "SettingsStatusText",
            SettingsStatusText,
            "Status:");
        AssertTextContains(
            "SettingsStatusText",
            SettingsStatusText,
            "exists:");

        AssertTextContains(
            "WorkModeText",
            WorkModeText,
            "Mode:");
        AssertTextContains(
            "AutomationTimingText",
            AutomationTimingText,
            "Search delay:");
        AssertTextContains(
            "AutomationTimingText",
            AutomationTimingText,
            "Run target count:");

        AssertTextContains(
            "MouseActionText",
            MouseActionText,
            "Action:");
        AssertTextContains(
            "MouseWheelText",
            MouseWheelText,
            "Wheel:");

        AssertTextContains(
            "LineModeText",
            LineModeText,
            "Categories:");
        AssertTextContains(
            "LineModeText",
            LineModeText,
            "Auto launch:");
        AssertTextNotEmpty("LineTimingText", LineTimingText);
        AssertTextNotEmpty("ScreenProfilesText", ScreenProfilesText);
        AssertTextContains(
            "RobotSettingsReadinessEvidenceText",
            RobotSettingsReadinessEvidenceText,
            "Status:");
        AssertTextContains(
            "RobotSettingsReadinessEvidenceText",
            RobotSettingsReadinessEvidenceText,
            "Read-only Save blocked:");
        AssertTextContains(
            "RobotSettingsReadinessEvidenceText",
            RobotSettingsReadinessEvidenceText,
            "Evidence ID:");
        AssertTextContains(
            "RobotSettingsReadinessEvidenceText",
            RobotSettingsReadinessEvidenceText,
            "Stop reason:");
        AssertTextContains(
            "RobotSettingsReadinessEvidenceText",
            RobotSettingsReadinessEvidenceText,
            "Save block message:");
        AssertTextContains(
            "RobotSettingsCutoverProposalText",
            RobotSettingsCutoverProposalText,
            "Preview proposal only; WinUI does not write these values.");
        AssertTextContains(
            "RobotSettingsCutoverProposalText",
            RobotSettingsCutoverProposalText,
            "Manual confirmation phrase:");
        AssertTextContains(
            "RobotSettingsCutoverProposalText",
            RobotSettingsCutoverProposalText,
            "Proposed diff:");
        AssertTextContains(
            "RobotSettingsCutoverProposalText",
            RobotSettingsCutoverProposalText,
            "Automation.SearchDelaySeconds");
        AssertTextContains(
            "RobotSettingsCutoverProposalText",
            RobotSettingsCutoverProposalText,
            "Line.CategoryList");
        // Must match the placeholder literal assigned in ApplyState; changing one without the
        // other fails this check.
        AssertPlaceholderContains(
            "RobotSettingsCutoverConfirmationTextBox",
            RobotSettingsCutoverConfirmationTextBox,
            "APPROVE ROBOT SETTINGS SAVE CUTOVER");
        AssertTextBoxEmpty(
            "RobotSettingsCutoverConfirmationTextBox",
            RobotSettingsCutoverConfirmationTextBox);
        AssertCheckBoxUnchecked(
            "RobotSettingsDiffVisibleCheckBox",
            RobotSettingsDiffVisibleCheckBox);
        AssertCheckBoxUnchecked(
            "RobotSettingsEvidenceIdsCheckBox",
            RobotSettingsEvidenceIdsCheckBox);
        AssertCheckBoxUnchecked(
            "RobotSettingsBackupPreviewCheckBox",
            RobotSettingsBackupPreviewCheckBox);
        AssertCheckBoxUnchecked(
            "RobotSettingsRollbackPreviewCheckBox",
            RobotSettingsRollbackPreviewCheckBox);
        AssertCheckBoxUnchecked(
            "RobotSettingsOperatorConfirmCheckBox",
            RobotSettingsOperatorConfirmCheckBox);
        AssertButtonEnabled(
            "RobotSettingsApprovalButton",
            RobotSettingsApprovalButton);
        // Expects the evidence computed from cleared inputs to leave Save disabled.
        AssertButtonDisabled(
            "RobotSettingsSaveButton",
            RobotSettingsSaveButton);
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "WinUI Save command:");
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "disabled");
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "Future production-write switch required:");
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "Diff reviewed:");
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "Manual confirmation matched:");
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "Operator confirmed:");
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "Readiness evidence ID:");
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "Cutover evidence ID:");
        AssertTextContains(
            "RobotSettingsCutoverApprovalText",
            RobotSettingsCutoverApprovalText,
            "Stop reason:");
        // These checks inspect the loaded view model data directly instead of rendered text, so
        // they catch a missing value even when the text still contains its label.
        AssertStateLoaded();
        AssertReadinessEvidenceLoaded();
        AssertProposedValueExists("Automation.SearchDelaySeconds");
        AssertProposedValueExists("Line.CategoryList");

        // Messages are joined with "; ", so two failures give "A must contain 'x'.; B must not be
        // empty." together with the full check count.
        return failures.Count == 0
            ? new WinUISmokeSurfaceResult(
                passed: true,
                checkCount: checks,
                failure: null)
            : new WinUISmokeSurfaceResult(
                passed: false,
                checkCount: checks,
                failure: string.Join("; ", failures));

        void AssertInfoBarTitleContains(
            string name,
            InfoBar infoBar,
            string expected)
        {
            checks++;
            // A null title is treated as empty, so it counts as a failure rather than throwing.
            var actual = infoBar.Title ?? string.Empty;

            if (actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0)
            {
                failures.Add(
                    $"{name} title must contain '{expected}'.");
            }
        }

        void AssertTextContains(
            string name,
            TextBlock textBlock,
            string expected)
        {
            checks++;
            var actual = textBlock.Text ?? string.Empty;

            // Ordinal comparison: "mode:" would not satisfy an expected "Mode:".
            if (actual.IndexOf(expected, StringComparison.Ordinal) < 0)
            {
                failures.Add(
                    $"{name} must contain '{expected}'.");
            }
        }

        void AssertTextNotEmpty(
            string name,
            TextBlock textBlock)
        {
            checks++;

            // Whitespace-only text counts as empty here.
            if (string.IsNullOrWhiteSpace(textBlock.Text))
            {
                failures.Add($"{name} must not be empty.");
            }
        }

        void AssertPlaceholderContains(
            string name,
            TextBox textBox,
            string expected)
        {
            checks++;
            var actual = textBox.PlaceholderText ?? string.Empty;

            if (actual.IndexOf(expected, StringComparison.Ordinal) < 0)
            {
                failures.Add(
                    $"{name} placeholder must contain '{expected}'.");
            }
        }

        void AssertTextBoxEmpty(
            string name,
            TextBox textBox)
        {
            checks++;

            // Uses IsNullOrEmpty rather than the whitespace test, so a single typed space already
            // fails this default-state check.
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                failures.Add(
                    $"{name} must be empty by default.");
            }
        }

        void AssertCheckBoxUnchecked(
            string name,
            CheckBox checkBox)
        {
            checks++;

            // Written as "!= false" so that an indeterminate (null) checkbox also fails.
            if (checkBox.IsChecked != false)
            {
                failures.Add(
                    $"{name} must remain unchecked by default.");
            }
        }

        void AssertButtonEnabled(
            string name,
            Button button)
        {
            checks++;

            if (!button.IsEnabled)
            {
                failures.Add(
                    $"{name} must remain enabled.");
            }
        }

        void AssertButtonDisabled(
            string name,
            Button button)
        {
            checks++;

            if (button.IsEnabled)
            {
                failures.Add(
                    $"{name} must remain disabled.");
            }
        }

        void AssertStateLoaded()
        {
            checks++;

            if (currentState is null)
            {
                failures.Add(
                    "RobotSettingsPage state must be loaded.");
            }
        }

        void AssertReadinessEvidenceLoaded()
        {
            checks++;

            // If currentState is null, the null-conditional yields null and this check fails as
            // well, alongside AssertStateLoaded; ReadinessEvidence itself is dereferenced without
            // a null check.
            if (string.IsNullOrWhiteSpace(
                currentState?.ReadinessEvidence.EvidenceId))
            {
                failures.Add(
                    "RobotSettingsPage readiness evidence ID must be loaded.");
            }
        }

        void AssertProposedValueExists(string key)
        {
            checks++;

            // Comparing with true makes both a missing key and a null currentState count as a
            // failure.
            if (currentState?.ProposedValues.ContainsKey(key) != true)
            {
                failures.Add(
                    $"RobotSettingsPage proposed values must contain '{key}'.");
            }
        }
    }
}
