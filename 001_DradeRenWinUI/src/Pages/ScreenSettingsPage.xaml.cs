/*
 * Gathers the eight environment smoke-matrix cases from paired pass/skip checkboxes and note
 * boxes, hands them to the view model, and shows the ScreenSettingsPageState it returns. Each
 * button handler follows the same path: read the controls, call one view-model method, then let
 * ApplyState copy every state string and InfoBar setting onto its control. Load and Detect Machine
 * then copy the view model's current evidence cases back into the checkboxes and notes, so the
 * form shows what was read or detected. The constructor runs one bounds detection at once, and
 * RunSmokeSurfaceCheck checks the freshly built page against that default content.
 */
using DradeRen.Core.EnvironmentChecks;
using DradeRen.WinUI.Localization;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace DradeRen.WinUI.Pages;

/// <summary>
///     Screen Settings page.
/// </summary>
public sealed partial class ScreenSettingsPage : Page
{
    /// <summary>
    /// Holds evidence between calls: CurrentEnvironmentSmokeMatrixEvidence is read after load and
    /// detect, and again by the smoke check.
    /// </summary>
    private readonly ScreenSettingsPageViewModel viewModel = new();
    /// <summary>
    /// Null until the first ApplyState; RequireStateLoaded in the smoke check fails while it is
    /// still null.
    /// </summary>
    private ScreenSettingsPageState? currentState;

    /// <summary>
    ///     Initializes the Screen Settings page.
    /// </summary>
    public ScreenSettingsPage()
    {
        InitializeComponent();
        // Runs after InitializeComponent so that the named controls already exist when
        // localization is applied to the page.
        LocalizationService.Apply(this);
        // The first detection fills every text and, because the folder box is still blank here,
        // also sets the box to the state's evidence directory. The smoke check expects this
        // starting content.
        RefreshBounds();
    }

    /// <summary>
    /// Repeats the detection run at construction, this time passing whatever the user has set in
    /// the case controls.
    /// </summary>
    private void DetectBoundsButton_Click(object sender, RoutedEventArgs e)
    {
        RefreshBounds();
    }

    private void RefreshBounds()
    {
        ApplyState(viewModel.DetectBounds(GetEnvironmentSmokeMatrixCases()));
    }

    /// <summary>
    /// Passes the current case values and the folder text as typed; the returned state reports the
    /// outcome through the InfoBars and EnvironmentEvidenceFileText.
    /// </summary>
    private void SaveEnvironmentEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(
            viewModel.SaveEnvironmentSmokeMatrixEvidence(
                GetEnvironmentSmokeMatrixCases(),
                EnvironmentEvidenceFolderTextBox.Text));
    }

    /// <summary>
    /// Loading reads only the folder text, and the form's case controls are not sent to the view
    /// model.
    /// </summary>
    private void LoadEnvironmentEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyState(viewModel.LoadEnvironmentSmokeMatrixEvidence(EnvironmentEvidenceFolderTextBox.Text));
        // When the view model holds no evidence, the null-conditional yields null,
        // ApplyEnvironmentSmokeMatrixCases returns at once and the controls keep their values.
        ApplyEnvironmentSmokeMatrixCases(viewModel.CurrentEnvironmentSmokeMatrixEvidence?.Cases);
    }

    private void DetectCurrentMachineButton_Click(object sender, RoutedEventArgs e)
    {
        // Detection receives the user's current case values as well as the folder, and the
        // detected cases are then copied back over the controls.
        ApplyState(
            viewModel.DetectCurrentMachineEnvironment(
                GetEnvironmentSmokeMatrixCases(),
                EnvironmentEvidenceFolderTextBox.Text));
        ApplyEnvironmentSmokeMatrixCases(viewModel.CurrentEnvironmentSmokeMatrixEvidence?.Cases);
    }

    /// <summary>
    /// Stores the state for the smoke check, then copies each field onto its control, so a field
    /// left empty in the state clears the text that was there before.
    /// </summary>
    private void ApplyState(ScreenSettingsPageState state)
    {
        currentState = state;
        BoundsInfoBar.Severity = state.BoundsInfoBarSeverity;
        BoundsInfoBar.Title = state.BoundsInfoBarTitle;
        BoundsInfoBar.Message = state.BoundsInfoBarMessage;
        EnvironmentMatrixInfoBar.Severity = state.EnvironmentMatrixInfoBarSeverity;
        EnvironmentMatrixInfoBar.Title = state.EnvironmentMatrixInfoBarTitle;
        EnvironmentMatrixInfoBar.Message = state.EnvironmentMatrixInfoBarMessage;
        DesktopBoundsText.Text = state.DesktopBoundsText;
        MouseSafetyText.Text = state.MouseSafetyText;
        ScreenReadinessText.Text = state.ScreenReadinessText;
        EnvironmentSmokeMatrixText.Text = state.EnvironmentSmokeMatrixText;
        OperatorEvidenceStatusText.Text = state.OperatorEvidenceStatusText;
        OperatorEvidenceMissingText.Text = state.OperatorEvidenceMissingText;
        OperatorEvidenceRemainingChecklistText.Text = state.OperatorEvidenceRemainingChecklistText;

        // Fills the folder box only when it is blank or whitespace, so a path the user typed is
        // never replaced by the state's directory.
        if (string.IsNullOrWhiteSpace(EnvironmentEvidenceFolderTextBox.Text))
        {
            EnvironmentEvidenceFolderTextBox.Text = state.EnvironmentEvidenceDirectory;
        }

        EnvironmentEvidenceFileText.Text = state.EnvironmentEvidenceFileText;
        // Load and Save are enabled only while the folder box holds non-blank text after the fill
        // above; if both the box and the state's directory are blank, both stay disabled. Detect
        // Machine is always enabled.
        LoadEnvironmentEvidenceButton.IsEnabled = !string.IsNullOrWhiteSpace(EnvironmentEvidenceFolderTextBox.Text);
        DetectCurrentMachineButton.IsEnabled = true;
        SaveEnvironmentEvidenceButton.IsEnabled = !string.IsNullOrWhiteSpace(EnvironmentEvidenceFolderTextBox.Text);
    }

    /// <summary>
    /// Copies evidence cases onto the form by key. A null list leaves every control as it is.
    /// </summary>
    private void ApplyEnvironmentSmokeMatrixCases(IReadOnlyList<EnvironmentSmokeMatrixCase>? cases)
    {
        if (cases is null)
        {
            return;
        }

        // Null entries are dropped and keys match without regard to case. For duplicates the first
        // one in list order wins, so with "DPI-100" first and "dpi-100" later, the first entry
        // fills the DPI 100% controls.
        var casesByKey = cases
            .Where(item => item is not null)
            .GroupBy(item => item.Key, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        // Each key and control trio here must match the one in GetEnvironmentSmokeMatrixCases, so
        // that a saved case returns to the controls it was read from.
        ApplyEnvironmentSmokeMatrixCase(casesByKey, "dpi-100", Dpi100PassedCheckBox, Dpi100SkippedCheckBox, Dpi100NoteTextBox);
        ApplyEnvironmentSmokeMatrixCase(casesByKey, "dpi-125", Dpi125PassedCheckBox, Dpi125SkippedCheckBox, Dpi125NoteTextBox);
        ApplyEnvironmentSmokeMatrixCase(casesByKey, "dpi-150", Dpi150PassedCheckBox, Dpi150SkippedCheckBox, Dpi150NoteTextBox);
        ApplyEnvironmentSmokeMatrixCase(
            casesByKey,
            "single-monitor",
            SingleMonitorPassedCheckBox,
            SingleMonitorSkippedCheckBox,
            SingleMonitorNoteTextBox);
        ApplyEnvironmentSmokeMatrixCase(
            casesByKey,
            "multi-monitor",
            MultiMonitorPassedCheckBox,
            MultiMonitorSkippedCheckBox,
            MultiMonitorNoteTextBox);
        ApplyEnvironmentSmokeMatrixCase(
            casesByKey,
            "standard-user",
            StandardUserPassedCheckBox,
            StandardUserSkippedCheckBox,
            StandardUserNoteTextBox);
        ApplyEnvironmentSmokeMatrixCase(
            casesByKey,
            "administrator",
            AdministratorPassedCheckBox,
            AdministratorSkippedCheckBox,
            AdministratorNoteTextBox);
        ApplyEnvironmentSmokeMatrixCase(
            casesByKey,
            "winui-route-smoke",
            WinUiRouteSmokePassedCheckBox,
            WinUiRouteSmokeSkippedCheckBox,
            WinUiRouteSmokeNoteTextBox);
    }

    /// <summary>
    /// A key that is not in the evidence returns early and leaves those three controls untouched,
    /// keeping the values the user already entered.
    /// </summary>
    private static void ApplyEnvironmentSmokeMatrixCase(
        IReadOnlyDictionary<string, EnvironmentSmokeMatrixCase> casesByKey,
        string key,
        CheckBox passedCheckBox,
        CheckBox skippedCheckBox,
        TextBox noteTextBox)
    {
        if (!casesByKey.TryGetValue(key, out var item))
        {
            return;
        }

        passedCheckBox.IsChecked = item.Passed;
        skippedCheckBox.IsChecked = item.Skipped;
        noteTextBox.Text = item.Note;
    }

    /// <summary>
    /// Builds the eight cases in a fixed order from the controls' current values, read at call
    /// time. The categories are DPI three times, Monitor twice, Permission twice and WinUI once.
    /// </summary>
    private IReadOnlyList<EnvironmentSmokeMatrixCase> GetEnvironmentSmokeMatrixCases()
    {
        return
        [
            CreateEnvironmentSmokeMatrixCase(
                "dpi-100",
                "DPI 100%",
                "DPI",
                Dpi100PassedCheckBox,
                Dpi100SkippedCheckBox,
                Dpi100NoteTextBox),
            CreateEnvironmentSmokeMatrixCase(
                "dpi-125",
                "DPI 125%",
                "DPI",
                Dpi125PassedCheckBox,
                Dpi125SkippedCheckBox,
                Dpi125NoteTextBox),
            CreateEnvironmentSmokeMatrixCase(
                "dpi-150",
                "DPI 150%",
                "DPI",
                Dpi150PassedCheckBox,
                Dpi150SkippedCheckBox,
                Dpi150NoteTextBox),
            CreateEnvironmentSmokeMatrixCase(
                "single-monitor",
                "Single monitor",
                "Monitor",
                SingleMonitorPassedCheckBox,
                SingleMonitorSkippedCheckBox,
                SingleMonitorNoteTextBox),
            CreateEnvironmentSmokeMatrixCase(
                "multi-monitor",
                "Multi monitor",
                "Monitor",
                MultiMonitorPassedCheckBox,
                MultiMonitorSkippedCheckBox,
                MultiMonitorNoteTextBox),
            CreateEnvironmentSmokeMatrixCase(
                "standard-user",
                "Standard user",
                "Permission",
                StandardUserPassedCheckBox,
                StandardUserSkippedCheckBox,
                StandardUserNoteTextBox),
            CreateEnvironmentSmokeMatrixCase(
                "administrator",
                "Administrator",
                "Permission",
                AdministratorPassedCheckBox,
                AdministratorSkippedCheckBox,
                AdministratorNoteTextBox),
            CreateEnvironmentSmokeMatrixCase(
                "winui-route-smoke",
                "WinUI route smoke",
                "WinUI",
                WinUiRouteSmokePassedCheckBox,
                WinUiRouteSmokeSkippedCheckBox,
                WinUiRouteSmokeNoteTextBox)
        ];
    }

    private static EnvironmentSmokeMatrixCase CreateEnvironmentSmokeMatrixCase(
        string key,
        string displayName,
        string category,
        CheckBox passedCheckBox,
        CheckBox skippedCheckBox,
        TextBox noteTextBox)
    {
        // The literal true is passed as the fourth argument for every case built here. A checkbox
        // maps to true only when IsChecked is exactly true, so unchecked and indeterminate both
        // become false. The note text is passed as it stands.
        return new EnvironmentSmokeMatrixCase(
            key,
            displayName,
            category,
            true,
            passedCheckBox.IsChecked == true,
            skippedCheckBox.IsChecked == true,
            noteTextBox.Text);
    }

    /// <summary>
    /// Runs a fixed list of checks against the page's controls and view model. Each check adds one
    /// to checks and records a message when it fails. The expectations describe the default page
    /// right after construction: unchecked boxes, empty notes, "0/8 passed" and "Save result: not
    /// saved". After the user changes cases or saves, several checks will fail.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        // Both are captured and updated by the local functions below, which only work when called
        // from within this method.
        var failures = new List<string>();
        var checks = 0;

        // Compares IsEnabled exactly, so CaptureButton must be disabled while the four action
        // buttons must be enabled.
        Require("CaptureButton", CaptureButton, false);
        Require("DetectBoundsButton", DetectBoundsButton, true);
        Require("LoadEnvironmentEvidenceButton", LoadEnvironmentEvidenceButton, true);
        Require("DetectCurrentMachineButton", DetectCurrentMachineButton, true);
        Require("SaveEnvironmentEvidenceButton", SaveEnvironmentEvidenceButton, true);
        // Title checks ignore case, while the text checks further down are ordinal and
        // case-sensitive.
        RequireInfoBarTitle("BoundsInfoBar", BoundsInfoBar, "Core screen bounds");
        RequireInfoBarMessage("BoundsInfoBar", BoundsInfoBar);
        RequireInfoBarTitle("EnvironmentMatrixInfoBar", EnvironmentMatrixInfoBar, "Environment smoke matrix");
        RequireInfoBarMessage("EnvironmentMatrixInfoBar", EnvironmentMatrixInfoBar);
        RequireTextBlockText("DesktopBoundsText", DesktopBoundsText);
        RequireTextBlockText("MouseSafetyText", MouseSafetyText);
        // Each fragment is a separate check, so a text missing three fragments adds three failures
        // and counts three checks.
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "Evidence:");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "Desktop bounds:");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "Mouse safety:");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "DPI matrix:");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "Multi-monitor matrix:");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "Administrator matrix:");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "Capture gate:");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "Input gate:");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "closed");
        RequireTextContains("ScreenReadinessText", ScreenReadinessText, "Stop reason:");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "Evidence:");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "Required cases:");
        // Ties the text to the default unchecked form: it holds only while the required cases
        // report zero of eight passed.
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "0/8 passed");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "DPI:");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "Monitor:");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "Permission:");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "WinUI route smoke:");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "Capture/input gates:");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "closed");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "Missing required cases:");
        RequireTextContains("EnvironmentSmokeMatrixText", EnvironmentSmokeMatrixText, "Stop reason:");
        RequireTextContains("OperatorEvidenceStatusText", OperatorEvidenceStatusText, "operator-machine");
        RequireTextContains(
            "OperatorEvidenceRemainingChecklistText",
            OperatorEvidenceRemainingChecklistText,
            "Remaining required captures:");
        RequireTextContains("OperatorEvidenceRemainingChecklistText", OperatorEvidenceRemainingChecklistText, "DPI 100%");
        RequireTextContains("OperatorEvidenceRemainingChecklistText", OperatorEvidenceRemainingChecklistText, "Detect Machine");
        RequireTextContains("OperatorEvidenceRemainingChecklistText", OperatorEvidenceRemainingChecklistText, "strict checker");
        RequireTextContains("OperatorEvidenceMissingText", OperatorEvidenceMissingText, "Failed:");
        RequireTextContains("OperatorEvidenceMissingText", OperatorEvidenceMissingText, "DPI 100%");
        RequireTextContains("OperatorEvidenceMissingText", OperatorEvidenceMissingText, "Next operator actions:");
        RequireTextContains(
            "OperatorEvidenceMissingText",
            OperatorEvidenceMissingText,
            "Set Windows display scaling to 100%");
        RequireTextContains("OperatorEvidenceMissingText", OperatorEvidenceMissingText, "Save Environment Evidence");
        RequireTextContains(
            "OperatorEvidenceMissingText",
            OperatorEvidenceMissingText,
            "Do not manually mark unobserved conditions as passed.");
        // Passes after construction because ApplyState filled the blank box from the state's
        // evidence directory.
        RequireTextBoxText("EnvironmentEvidenceFolderTextBox", EnvironmentEvidenceFolderTextBox);
        RequireTextBoxContains(
            "EnvironmentEvidenceFolderTextBox",
            EnvironmentEvidenceFolderTextBox,
            "EnvironmentSmokeMatrixEvidence");
        RequireTextContains("EnvironmentEvidenceFileText", EnvironmentEvidenceFileText, "Current evidence:");
        RequireTextContains("EnvironmentEvidenceFileText", EnvironmentEvidenceFileText, "Matrix gate: blocked");
        RequireTextContains("EnvironmentEvidenceFileText", EnvironmentEvidenceFileText, "Save result: not saved");
        // Only a box that is exactly checked fails, so an indeterminate box still counts as
        // default.
        RequireCheckBoxDefault("Dpi100PassedCheckBox", Dpi100PassedCheckBox);
        RequireCheckBoxDefault("Dpi100SkippedCheckBox", Dpi100SkippedCheckBox);
        // Uses IsNullOrEmpty, so even a whitespace-only note fails, unlike the non-empty checks,
        // which treat whitespace as empty.
        RequireTextBoxEmpty("Dpi100NoteTextBox", Dpi100NoteTextBox);
        RequireCheckBoxDefault("Dpi125PassedCheckBox", Dpi125PassedCheckBox);
        RequireCheckBoxDefault("Dpi125SkippedCheckBox", Dpi125SkippedCheckBox);
        RequireTextBoxEmpty("Dpi125NoteTextBox", Dpi125NoteTextBox);
        RequireCheckBoxDefault("Dpi150PassedCheckBox", Dpi150PassedCheckBox);
        RequireCheckBoxDefault("Dpi150SkippedCheckBox", Dpi150SkippedCheckBox);
        RequireTextBoxEmpty("Dpi150NoteTextBox", Dpi150NoteTextBox);
        RequireCheckBoxDefault("SingleMonitorPassedCheckBox", SingleMonitorPassedCheckBox);
        RequireCheckBoxDefault("SingleMonitorSkippedCheckBox", SingleMonitorSkippedCheckBox);
        RequireTextBoxEmpty("SingleMonitorNoteTextBox", SingleMonitorNoteTextBox);
        RequireCheckBoxDefault("MultiMonitorPassedCheckBox", MultiMonitorPassedCheckBox);
        RequireCheckBoxDefault("MultiMonitorSkippedCheckBox", MultiMonitorSkippedCheckBox);
        RequireTextBoxEmpty("MultiMonitorNoteTextBox", MultiMonitorNoteTextBox);
        RequireCheckBoxDefault("StandardUserPassedCheckBox", StandardUserPassedCheckBox);
        RequireCheckBoxDefault("StandardUserSkippedCheckBox", StandardUserSkippedCheckBox);
        RequireTextBoxEmpty("StandardUserNoteTextBox", StandardUserNoteTextBox);
        RequireCheckBoxDefault("AdministratorPassedCheckBox", AdministratorPassedCheckBox);
        RequireCheckBoxDefault("AdministratorSkippedCheckBox", AdministratorSkippedCheckBox);
        RequireTextBoxEmpty("AdministratorNoteTextBox", AdministratorNoteTextBox);
        RequireCheckBoxDefault("WinUiRouteSmokePassedCheckBox", WinUiRouteSmokePassedCheckBox);
        RequireCheckBoxDefault("WinUiRouteSmokeSkippedCheckBox", WinUiRouteSmokeSkippedCheckBox);
        RequireTextBoxEmpty("WinUiRouteSmokeNoteTextBox", WinUiRouteSmokeNoteTextBox);
        // The remaining checks look at page and view-model state rather than at control content.
        RequireStateLoaded();
        RequireEnvironmentMatrixLoaded();
        RequireEnvironmentMatrixGateStaysClosed();
        RequireEnvironmentMatrixIncomplete();
        // Eight matches the number of cases GetEnvironmentSmokeMatrixCases builds.
        RequireRequiredCaseCount(8);

        // Success carries no message. On failure the messages are joined in check order, for
        // example "A must contain 'x'.; B must not be empty.", and checks still counts every check
        // that ran.
        return failures.Count == 0
            ? new WinUISmokeSurfaceResult(true, checks, null)
            : new WinUISmokeSurfaceResult(false, checks, string.Join("; ", failures));

        void Require(string name, Button button, bool expected)
        {
            checks++;
            if (button.IsEnabled != expected)
            {
                failures.Add($"{name} must remain {(expected ? "enabled" : "disabled")}.");
            }
        }

        void RequireInfoBarTitle(string name, InfoBar infoBar, string expected)
        {
            checks++;
            // A null title is treated as empty, so the containment check fails rather than
            // throwing.
            var actual = infoBar.Title ?? string.Empty;
            if (actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0)
            {
                failures.Add($"{name} title must contain '{expected}'.");
            }
        }

        void RequireInfoBarMessage(string name, InfoBar infoBar)
        {
            checks++;
            if (string.IsNullOrWhiteSpace(infoBar.Message))
            {
                failures.Add($"{name} message must not be empty.");
            }
        }

        void RequireTextContains(string name, TextBlock textBlock, string expected)
        {
            checks++;
            var actual = textBlock.Text ?? string.Empty;
            // Ordinal matching makes "closed" and "Closed" different, so a change in the wording's
            // case fails the check.
            if (actual.IndexOf(expected, StringComparison.Ordinal) < 0)
            {
                failures.Add($"{name} must contain '{expected}'.");
            }
        }

        void RequireTextBlockText(string name, TextBlock textBlock)
        {
            checks++;
            if (string.IsNullOrWhiteSpace(textBlock.Text))
            {
                failures.Add($"{name} must not be empty.");
            }
        }

        void RequireTextBoxContains(string name, TextBox textBox, string expected)
        {
            checks++;
            var actual = textBox.Text ?? string.Empty;
            if (actual.IndexOf(expected, StringComparison.Ordinal) < 0)
            {
                failures.Add($"{name} must contain '{expected}'.");
            }
        }

        void RequireTextBoxText(string name, TextBox textBox)
        {
            checks++;
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                failures.Add($"{name} must not be empty.");
            }
        }

        void RequireTextBoxEmpty(string name, TextBox textBox)
        {
            checks++;
            // Applies to note boxes, which must hold no characters at all by default.
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                failures.Add($"{name} must be empty by default.");
            }
        }

        void RequireCheckBoxDefault(string name, CheckBox checkBox)
        {
            checks++;
            // IsChecked is a nullable bool, so only true fails here and null passes.
            if (checkBox.IsChecked == true)
            {
                failures.Add($"{name} must remain unchecked by default.");
            }
        }

        void RequireStateLoaded()
        {
            checks++;
            if (currentState is null)
            {
                failures.Add("ScreenSettingsPage state must be loaded.");
            }
        }

        void RequireEnvironmentMatrixLoaded()
        {
            checks++;
            if (viewModel.CurrentEnvironmentSmokeMatrixEvidence is null)
            {
                failures.Add("ScreenSettingsPage environment matrix evidence must be loaded.");
            }
        }

        void RequireEnvironmentMatrixGateStaysClosed()
        {
            checks++;
            // Missing evidence makes the null-conditional yield null, which is not true, so this
            // check fails both with no evidence and with an open gate.
            if (viewModel.CurrentEnvironmentSmokeMatrixEvidence?.CaptureInputGateMustRemainClosed != true)
            {
                failures.Add("ScreenSettingsPage capture/input gate must remain closed.");
            }
        }

        void RequireEnvironmentMatrixIncomplete()
        {
            checks++;
            // Only an explicit IsReady of true fails. With no evidence this check passes, and
            // RequireEnvironmentMatrixLoaded reports that case instead.
            if (viewModel.CurrentEnvironmentSmokeMatrixEvidence?.IsReady == true)
            {
                failures.Add("ScreenSettingsPage environment matrix must remain blocked by default.");
            }
        }

        void RequireRequiredCaseCount(int expected)
        {
            checks++;
            // Missing evidence counts as zero required cases, so it fails against the expected
            // eight.
            var actual = viewModel.CurrentEnvironmentSmokeMatrixEvidence?.RequiredCaseCount ?? 0;
            if (actual != expected)
            {
                failures.Add($"ScreenSettingsPage environment matrix must include {expected} required cases.");
            }
        }
    }
}
