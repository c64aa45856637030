/*
 * Drives a diagnostics page: it runs a probe through the view model, shows the probe results, and
 * previews, copies or saves an action-log export in the chosen format. Every view-model call
 * returns a state or result object, and the page copies its fields onto named controls. The
 * constructor fills the export directory, selects the default format, and then runs the first
 * probe. The copy, save and refresh paths all write to the same export info bar, so whichever runs
 * last decides what it shows. An internal self-check reads the controls back and reports
 * mismatches.
 */
using DradeRen.Core.Diagnostics;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.DataTransfer;

namespace DradeRen.WinUI.Pages;

public sealed partial class DiagnosticsPage : Page
{
    /// <summary>
    /// Owns the probe and export state for the page's whole lifetime; the handlers below only read
    /// from it or forward calls to it.
    /// </summary>
    private readonly DiagnosticsPageViewModel viewModel = new();

    public DiagnosticsPage()
    {
        InitializeComponent();
        ExportDirectoryTextBox.Text = viewModel.DefaultExportDirectory;
        // If this changes the selection, SelectionChanged fires and refreshes the preview before
        // the first probe runs; RunProbe then overwrites the whole export state. The self-check
        // expects index 1 here and a TSV export, so the item at index 1 must map to Tsv.
        ExportFormatComboBox.SelectedIndex = 1;
        RunProbe();
    }

    private void RunProbeButton_Click(object sender, RoutedEventArgs e)
    {
        RunProbe();
    }

    private void ExportFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RefreshExportPreview();
    }

    private void CopyExportButton_Click(object sender, RoutedEventArgs e)
    {
        // Uses the view model's readiness flag, so a button that is somehow left enabled still
        // cannot copy empty content.
        if (!HasExportContent())
        {
            ShowExportBlocked("Copy blocked", "No export content is available.");
            return;
        }

        // Clipboard access can throw; the exception text goes to the info bar as a warning instead
        // of escaping the handler.
        try
        {
            DataPackage dataPackage = new();
            // The null-forgiving operator rests on the readiness check above having passed.
            dataPackage.SetText(viewModel.CurrentExportResult!.Content);
            Clipboard.SetContent(dataPackage);
            ExportInfoBar.Severity = InfoBarSeverity.Success;
            ExportInfoBar.Title = "Copied";
            ExportInfoBar.Message = viewModel.CurrentExportResult.FileName;
        }
        catch (Exception exception)
        {
            ExportInfoBar.Severity = InfoBarSeverity.Warning;
            ExportInfoBar.Title = "Copy blocked";
            ExportInfoBar.Message = exception.Message;
        }
    }

    private void SaveExportButton_Click(object sender, RoutedEventArgs e)
    {
        if (!HasExportContent())
        {
            ShowExportBlocked("Save blocked", "No export content is available.");
            return;
        }

        // The directory is passed exactly as typed; the view model produces the severity, title,
        // message and summary shown for success or failure.
        DiagnosticsExportCommandResult result = viewModel.SaveExport(
            ExportDirectoryTextBox.Text);
        ExportInfoBar.Severity = result.Severity;
        ExportInfoBar.Title = result.Title;
        ExportInfoBar.Message = result.Message;
        ExportSummaryText.Text = result.ExportSummary;
    }

    private void RunProbe()
    {
        // Applies a full page state: probe fields first, then export fields.
        ApplyState(viewModel.RunProbe(GetSelectedExportFormat()));
    }

    /// <summary>
    /// Runs 27 checks against the live controls and the view model and gathers every failure rather
    /// than stopping at the first one. The result is successful only when no failure was recorded,
    /// and then its message is null.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        List<string> failures = new();
        int checks = 0;

        AssertEnabled("RunProbeButton", RunProbeButton);
        AssertContainsText("ProbeSummaryText", ProbeSummaryText, "Core call");
        AssertVisible("ProbeInfoBar", ProbeInfoBar);
        AssertHasValue("ProbeInfoBar.Title", ProbeInfoBar.Title);
        AssertHasValue("ProbeInfoBar.Message", ProbeInfoBar.Message);
        AssertHasText("TargetPointText", TargetPointText);
        AssertHasText("DesktopBoundsText", DesktopBoundsText);
        AssertContainsText(
            "Gate2DiagnosticsText.Heading",
            Gate2DiagnosticsText,
            "Gate 2 diagnostics evidence lock");
        AssertContainsText(
            "Gate2DiagnosticsText.Validator",
            Gate2DiagnosticsText,
            ".\\Test-WinUIOperatorEvidence.ps1");
        AssertContainsText(
            "Gate2DiagnosticsText.StrictResult",
            Gate2DiagnosticsText,
            "Ready=True without -AllowBlocked");
        AssertContainsText(
            "Gate2DiagnosticsText.ExportMode",
            Gate2DiagnosticsText,
            "Diagnostics export: Review-only");
        AssertContainsText(
            "Gate2DiagnosticsText.ProductionWrites",
            Gate2DiagnosticsText,
            "Production writes: Disabled");
        AssertContainsText(
            "Gate2DiagnosticsText.RealInput",
            Gate2DiagnosticsText,
            "Real input: Disabled");
        AssertContainsText(
            "Gate2DiagnosticsText.Cutover",
            Gate2DiagnosticsText,
            "Production cutover: Disabled");
        AssertContainsText(
            "Gate2DiagnosticsText.ReviewAidWarning",
            Gate2DiagnosticsText,
            "not Ready=True evidence");
        AssertSelectedIndex("ExportFormatComboBox", ExportFormatComboBox, 1);
        AssertHasValue("ExportDirectoryTextBox", ExportDirectoryTextBox.Text);
        AssertContainsText(
            "ExportSummaryText",
            ExportSummaryText,
            "Action log export is ready");
        AssertReadOnly("ExportPreviewTextBox", ExportPreviewTextBox);
        AssertTextBoxContainsText(
            "ExportPreviewTextBox",
            ExportPreviewTextBox,
            "Timestamp\tLevel");
        AssertTextBoxContainsText(
            "ExportPreviewTextBox",
            ExportPreviewTextBox,
            "Diagnostics");
        AssertTextBoxContainsText(
            "ExportPreviewTextBox",
            ExportPreviewTextBox,
            "MouseMove");
        AssertVisible("ExportInfoBar", ExportInfoBar);
        AssertValueContainsText(
            "ExportInfoBar.Title",
            ExportInfoBar.Title,
            "Export ready");
        AssertEnabledMatchesReadiness("CopyExportButton", CopyExportButton);
        AssertEnabledMatchesReadiness("SaveExportButton", SaveExportButton);
        // This counts as one check but can add up to three failures, so the failure count can
        // exceed the number of failed checks.
        AssertCurrentExport();

        // Failures are joined with "; ", for example "RunProbeButton is disabled.; ExportInfoBar
        // is not open."
        return new WinUISmokeSurfaceResult(
            failures.Count == 0,
            checks,
            failures.Count == 0 ? null : string.Join("; ", failures));

        void AssertEnabled(string name, Control control)
        {
            // Each helper increments the count before testing, so checks counts attempts, not
            // passes.
            checks++;
            if (!control.IsEnabled)
                failures.Add(name + " is disabled.");
        }

        void AssertReadOnly(string name, TextBox textBox)
        {
            checks++;
            if (!textBox.IsReadOnly)
                failures.Add(name + " is not read-only.");
        }

        void AssertHasText(string name, TextBlock textBlock)
        {
            checks++;
            if (string.IsNullOrWhiteSpace(textBlock.Text))
                failures.Add(name + " is empty.");
        }

        void AssertContainsText(string name, TextBlock textBlock, string expected)
        {
            checks++;
            // The match is an ordinal, case-insensitive substring search, so "core CALL" would
            // also satisfy "Core call".
            if (textBlock.Text.IndexOf(
                    expected,
                    StringComparison.OrdinalIgnoreCase) < 0)
                failures.Add(name + " does not contain: " + expected);
        }

        void AssertHasValue(string name, string? value)
        {
            checks++;
            if (string.IsNullOrWhiteSpace(value))
                failures.Add(name + " is empty.");
        }

        void AssertTextBoxContainsText(string name, TextBox textBox, string expected)
        {
            checks++;
            if (textBox.Text.IndexOf(
                    expected,
                    StringComparison.OrdinalIgnoreCase) < 0)
                failures.Add(name + " does not contain: " + expected);
        }

        void AssertVisible(string name, InfoBar infoBar)
        {
            checks++;
            if (!infoBar.IsOpen)
                failures.Add(name + " is not open.");
        }

        void AssertValueContainsText(string name, string text, string expected)
        {
            checks++;
            if (text.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0)
                failures.Add(name + " does not contain: " + expected);
        }

        void AssertSelectedIndex(
            string name,
            ComboBox comboBox,
            int expectedIndex)
        {
            checks++;
            if (comboBox.SelectedIndex != expectedIndex)
                failures.Add(name + " is not using the expected default selection.");
        }

        void AssertEnabledMatchesReadiness(string name, Button button)
        {
            checks++;
            // Compares against the view model's readiness flag, not the CanCopy or CanSave values
            // that set the enablement, so the check also catches disagreement between them.
            if (button.IsEnabled != viewModel.HasExportContent)
                failures.Add(name + " enablement does not match export readiness.");
        }

        void AssertCurrentExport()
        {
            checks++;
            ActionLogExportResult? result = viewModel.CurrentExportResult;
            if (result == null)
            {
                failures.Add("CurrentExportResult is missing.");
                return;
            }

            // A result that reports success but has zero entries still counts as a failure.
            if (!result.IsSuccess || result.EntryCount <= 0)
                failures.Add("CurrentExportResult is not successful.");

            if (result.Format != ActionLogExportFormat.Tsv)
                failures.Add("CurrentExportResult is not using the default TSV format.");

            // The file name must end with ".tsv" in any letter case, for example "log.TSV".
            if (!result.FileName.EndsWith(
                    ".tsv",
                    StringComparison.OrdinalIgnoreCase))
                failures.Add("CurrentExportResult did not suggest a TSV file.");
        }
    }

    private void RefreshExportPreview()
    {
        // The selection handler can run while the page is still being built; returning early
        // avoids touching controls that are not assigned yet.
        if (ExportFormatComboBox == null || ExportPreviewTextBox == null)
            return;

        // Recomputes only the export part of the state; the probe fields stay as they are.
        ApplyExportState(viewModel.RefreshExportPreview(
            GetSelectedExportFormat()));
    }

    private void ApplyState(DiagnosticsPageState state)
    {
        ProbeSummaryText.Text = state.ProbeSummary;
        ProbeInfoBar.Severity = state.ProbeInfoBarSeverity;
        ProbeInfoBar.Title = state.ProbeInfoBarTitle;
        ProbeInfoBar.Message = state.ProbeInfoBarMessage;
        TargetPointText.Text = state.TargetPoint;
        DesktopBoundsText.Text = state.DesktopBounds;
        Gate2DiagnosticsText.Text = state.Gate2DiagnosticsSummary;
        // Applying the export state last means a probe run also replaces any message left by an
        // earlier copy or save.
        ApplyExportState(state.ExportState);
    }

    private void ApplyExportState(DiagnosticsExportState state)
    {
        ExportPreviewTextBox.Text = state.PreviewText;
        ExportSummaryText.Text = state.ExportSummary;
        // Copy and save enablement come from separate flags in the state, so each button can be
        // enabled or disabled on its own.
        CopyExportButton.IsEnabled = state.CanCopy;
        SaveExportButton.IsEnabled = state.CanSave;
        ExportInfoBar.Severity = state.ExportInfoBarSeverity;
        ExportInfoBar.Title = state.ExportInfoBarTitle;
        ExportInfoBar.Message = state.ExportInfoBarMessage;
    }

    private ActionLogExportFormat GetSelectedExportFormat()
    {
        ComboBoxItem? selectedItem = ExportFormatComboBox.SelectedItem
            as ComboBoxItem;

        // The selected item's Tag must be a string that parses as an enum name, for example "Tsv".
        // A missing item, a non-string tag, or an unknown name all fall back to Tsv.
        if (selectedItem?.Tag is string formatText &&
            Enum.TryParse(formatText, out ActionLogExportFormat format))
        {
            return format;
        }

        return ActionLogExportFormat.Tsv;
    }

    private bool HasExportContent()
    {
        // The single readiness source used both by the copy and save guards and by the self-check.
        return viewModel.HasExportContent;
    }

    private void ShowExportBlocked(string title, string message)
    {
        // Blocked actions are always shown as warnings, the same severity the copy handler uses
        // when the clipboard call throws.
        ExportInfoBar.Severity = InfoBarSeverity.Warning;
        ExportInfoBar.Title = title;
        ExportInfoBar.Message = message;
    }
}
