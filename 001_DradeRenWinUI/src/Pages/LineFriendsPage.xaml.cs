/*
 * Runs a LINE friends dry run through the view model and copies the resulting state onto this
 * page's text blocks, info bar and buttons. The constructor fills in the default evidence
 * directories, sets the button states and runs one dry run. The button handlers copy the screen
 * evidence image to the clipboard, save it, and save or load the capture evidence bundle. Every
 * handler reports its outcome through the same dry-run info bar. The view model holds all evidence
 * state, and the page keeps only the stream behind the last clipboard copy. RunSmokeSurfaceCheck
 * inspects the controls and the view model's evidence and reports each failed expectation.
 */
using DradeRen.Core.Screen;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;

namespace DradeRen.WinUI.Pages;

public sealed partial class LineFriendsPage : Page
{
    /// <summary>
    /// One view model lives as long as the page. Every handler and every smoke check reads its
    /// evidence flags and current evidence objects.
    /// </summary>
    private readonly LineFriendsPageViewModel viewModel = new();
    /// <summary>
    /// Holds the stream behind the bitmap last placed on the clipboard. A
    /// RandomAccessStreamReference points at the stream instead of copying its bytes, so the stream
    /// stays open here until a later copy succeeds and replaces it.
    /// </summary>
    private InMemoryRandomAccessStream? clipboardImageStream;

    public LineFriendsPage()
    {
        InitializeComponent();
        // The directory boxes are filled before the command states are set.
        // CanLoadCaptureEvidenceBundle reads the capture directory text, and blank text would
        // leave Load disabled.
        CaptureEvidenceDirectoryTextBox.Text = viewModel.DefaultCaptureEvidenceDirectory;
        ScreenEvidenceDirectoryTextBox.Text = viewModel.DefaultScreenEvidenceDirectory;
        // These state updates reflect the view model before any dry run. RunDryRun then applies
        // them again after its new state.
        UpdateCaptureEvidenceCommandState();
        UpdateScreenEvidenceCommandState();
        // The dry run runs during construction, so the page opens with every summary filled in,
        // which the smoke check expects.
        RunDryRun();
    }

    private void DryRunScanButton_Click(object sender, RoutedEventArgs e)
    {
        RunDryRun();
    }

    /// <summary>
    /// This async void handler catches everything after its guards in its own try block, so a
    /// failure shows as a warning instead of escaping the event.
    /// </summary>
    private async void CopyScreenEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        // There are two guards: the view model's image flag, then a pattern match. The pattern
        // match also rejects a null or differently typed CurrentLineEvidence. Either guard can
        // block the copy on its own.
        if (!HasScreenEvidenceImage())
        {
            ShowScreenEvidenceCommandResult("Copy blocked", "No screen evidence image is available.", InfoBarSeverity.Warning);
            return;
        }

        if (viewModel.CurrentLineEvidence is not ScreenCaptureResult evidence)
        {
            ShowScreenEvidenceCommandResult("Copy blocked", "No screen evidence is available.", InfoBarSeverity.Warning);
            return;
        }

        // The stream is created outside the try block so the catch can dispose it if any later
        // step throws.
        var stream = new InMemoryRandomAccessStream();
        try
        {
            // The writer starts at offset 0. StoreAsync commits the bytes, and DetachStream runs
            // before the writer is disposed so that disposing the writer does not close the stream
            // it wrote to.
            using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(evidence.ImageBytes);
                await writer.StoreAsync();
                writer.DetachStream();
            }

            // The stream is rewound so the bitmap is read from its first byte instead of from the
            // end of the written data.
            stream.Seek(0);
            var package = new DataPackage();
            package.SetBitmap(RandomAccessStreamReference.CreateFromStream(stream));
            // The clipboard is set before the field is swapped. If SetContent throws, the catch
            // disposes only the new stream, and the stream from the previous copy stays alive.
            Clipboard.SetContent(package);

            // For example, evidence "E1" with 2048 image bytes shows "E1 (2048 byte(s))".
            clipboardImageStream?.Dispose();
            clipboardImageStream = stream;
            ShowScreenEvidenceCommandResult(
                "Copied",
                $"{evidence.EvidenceId} ({evidence.ImageBytes.Length} byte(s))",
                InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            // On failure the new stream is dropped, and the exception text becomes the warning
            // message.
            stream.Dispose();
            ShowScreenEvidenceCommandResult("Copy blocked", ex.Message, InfoBarSeverity.Warning);
        }
    }

    /// <summary>
    /// The directory text is passed through unchanged, and the view model decides the outcome. Only
    /// the screen evidence summary is refreshed afterward, not the whole page state.
    /// </summary>
    private void SaveScreenEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        if (!HasScreenEvidenceImage())
        {
            ShowScreenEvidenceCommandResult("Save blocked", "No screen evidence image is available.", InfoBarSeverity.Warning);
            return;
        }

        var result = viewModel.SaveScreenEvidence(ScreenEvidenceDirectoryTextBox.Text);
        ShowScreenEvidenceCommandResult(result.Title, result.Message, result.Severity);
        ScreenEvidenceSummaryText.Text = result.ScreenEvidenceSummary;
    }

    /// <summary>
    /// Saving is blocked unless the view model reports a ready bundle. The result's summary
    /// replaces the capture parity gate text.
    /// </summary>
    private void SaveCaptureEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        if (!viewModel.HasCaptureEvidenceBundle)
        {
            ShowScreenEvidenceCommandResult(
                "Save blocked",
                "LINE capture evidence bundle is not ready.",
                InfoBarSeverity.Warning);
            return;
        }

        var result = viewModel.SaveCaptureEvidenceBundle(CaptureEvidenceDirectoryTextBox.Text);
        ShowScreenEvidenceCommandResult(result.Title, result.Message, result.Severity);
        CaptureParityGateSummaryText.Text = result.CaptureEvidenceSummary;
    }

    /// <summary>
    /// Loading has no guard beyond the button's enabled state. After a load, the friend-list and
    /// scan-status summaries are rebuilt from the view model, because a loaded bundle can replace
    /// that evidence.
    /// </summary>
    private void LoadCaptureEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        var result = viewModel.LoadCaptureEvidenceBundle(CaptureEvidenceDirectoryTextBox.Text);
        ShowScreenEvidenceCommandResult(result.Title, result.Message, result.Severity);
        CaptureParityGateSummaryText.Text = result.CaptureEvidenceSummary;
        FriendListEvidenceSummaryText.Text = viewModel.FormatCurrentFriendListEvidence();
        ScanStatusEvidenceSummaryText.Text = viewModel.FormatCurrentScanStatusEvidence();
        // Save and Load are re-evaluated, because the load may have created or cleared the bundle
        // that Save depends on.
        UpdateCaptureEvidenceCommandState();
    }

    /// <summary>
    /// ApplyState runs first, and then the command updates overwrite the button states it set. This
    /// leaves Save tied to HasCaptureEvidenceBundle rather than to the state's flag.
    /// </summary>
    private void RunDryRun()
    {
        ApplyState(viewModel.RunDryRun());
        UpdateCaptureEvidenceCommandState();
        UpdateScreenEvidenceCommandState();
    }

    /// <summary>
    /// Every display field of the state record is copied onto its control. Load ignores the state
    /// and is enabled only while the capture directory box holds non-blank text.
    /// </summary>
    private void ApplyState(LineFriendsPageState state)
    {
        DryRunInfoBar.Severity = state.InfoBarSeverity;
        DryRunInfoBar.Title = state.InfoBarTitle;
        DryRunInfoBar.Message = state.InfoBarMessage;
        CategorySummaryText.Text = state.CategorySummary;
        DryRunSummaryText.Text = state.DryRunSummary;
        LineWindowSummaryText.Text = state.LineWindowSummary;
        LineWindowCandidatesText.Text = state.LineWindowCandidates;
        ScreenEvidenceSummaryText.Text = state.ScreenEvidenceSummary;
        FriendListEvidenceSummaryText.Text = state.FriendListEvidenceSummary;
        ScanStatusEvidenceSummaryText.Text = state.ScanStatusEvidenceSummary;
        CaptureParityGateSummaryText.Text = state.CaptureParityGateSummary;
        DryRunStepsText.Text = state.DryRunSteps;
        DryRunLogText.Text = state.DryRunLog;
        ActionLogExportSummaryText.Text = state.ActionLogExportSummary;
        ActionLogExportTextBox.Text = state.ActionLogExportText;
        SaveCaptureEvidenceButton.IsEnabled = state.CanSaveCaptureEvidenceBundle;
        LoadCaptureEvidenceButton.IsEnabled = CanLoadCaptureEvidenceBundle();
    }

    private bool HasScreenEvidenceImage()
    {
        return viewModel.HasScreenEvidenceImage;
    }

    /// <summary>
    /// Copy and Save share one flag, so they are always enabled or disabled together.
    /// </summary>
    private void UpdateScreenEvidenceCommandState()
    {
        var enabled = HasScreenEvidenceImage();
        CopyScreenEvidenceButton.IsEnabled = enabled;
        SaveScreenEvidenceButton.IsEnabled = enabled;
    }

    private void UpdateCaptureEvidenceCommandState()
    {
        SaveCaptureEvidenceButton.IsEnabled = viewModel.HasCaptureEvidenceBundle;
        LoadCaptureEvidenceButton.IsEnabled = CanLoadCaptureEvidenceBundle();
    }

    /// <summary>
    /// An empty or whitespace-only directory disables Load. A path such as "C:\\evidence" enables
    /// it.
    /// </summary>
    private bool CanLoadCaptureEvidenceBundle()
    {
        return !string.IsNullOrWhiteSpace(CaptureEvidenceDirectoryTextBox.Text);
    }

    /// <summary>
    /// All command results share the dry-run info bar and overwrite its title, message and
    /// severity. The next dry run replaces them again.
    /// </summary>
    private void ShowScreenEvidenceCommandResult(string title, string message, InfoBarSeverity severity)
    {
        DryRunInfoBar.Title = title;
        DryRunInfoBar.Message = message;
        DryRunInfoBar.Severity = severity;
    }

    /// <summary>
    /// Each Ensure call adds exactly one to the check count and adds at most one failure message.
    /// With 48 calls, checks always ends at 48. The result passes with a null message only when no
    /// failures were recorded. Otherwise the messages are joined with "; ", for example "A must
    /// remain open.; B must not be empty.".
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        var failures = new List<string>();
        var checks = 0;

        EnsureEnabled("DryRunScanButton", DryRunScanButton, ref checks, failures);
        // ReviewNamesButton is expected to be disabled, and no code here ever enables it.
        EnsureDisabled("ReviewNamesButton", ReviewNamesButton, ref checks, failures);
        EnsureOpen("DryRunInfoBar", DryRunInfoBar, ref checks, failures);
        // The title check ignores case, so "Line dry run" satisfies "LINE". The text-block checks
        // below compare case-sensitively.
        EnsureTitleContains("DryRunInfoBar", DryRunInfoBar, "LINE", ref checks, failures);
        EnsureMessageContent("DryRunInfoBar", DryRunInfoBar, ref checks, failures);
        EnsureTextContent("CategorySummaryText", CategorySummaryText, ref checks, failures);
        EnsureTextContains("DryRunSummaryText", DryRunSummaryText, "Steps:", ref checks, failures);
        EnsureTextContains("DryRunSummaryText", DryRunSummaryText, "Window evidence:", ref checks, failures);
        EnsureTextContains("DryRunSummaryText", DryRunSummaryText, "Screenshot evidence:", ref checks, failures);
        EnsureTextContains("DryRunSummaryText", DryRunSummaryText, "Friend list evidence:", ref checks, failures);
        EnsureTextContains("DryRunSummaryText", DryRunSummaryText, "Scan status evidence:", ref checks, failures);
        EnsureTextContains("DryRunSummaryText", DryRunSummaryText, "Capture parity gate:", ref checks, failures);
        EnsureTextContent("LineWindowSummaryText", LineWindowSummaryText, ref checks, failures);
        EnsureTextContent("LineWindowCandidatesText", LineWindowCandidatesText, ref checks, failures);
        EnsureTextContains("ScreenEvidenceSummaryText", ScreenEvidenceSummaryText, "Status:", ref checks, failures);
        EnsureTextContains("ScreenEvidenceSummaryText", ScreenEvidenceSummaryText, "Evidence ID:", ref checks, failures);
        EnsureTextContains("ScreenEvidenceSummaryText", ScreenEvidenceSummaryText, "Window evidence:", ref checks, failures);
        EnsureTextContains("ScreenEvidenceSummaryText", ScreenEvidenceSummaryText, "Image:", ref checks, failures);
        EnsureTextContains("ScreenEvidenceSummaryText", ScreenEvidenceSummaryText, "Stop reason:", ref checks, failures);
        EnsureTextBoxContent("ScreenEvidenceDirectoryTextBox", ScreenEvidenceDirectoryTextBox, ref checks, failures);
        // The expected state comes from the view model's flag rather than a fixed value. An
        // enabled or disabled button passes as long as it matches the current evidence.
        EnsureCommandEnabled("CopyScreenEvidenceButton", CopyScreenEvidenceButton, viewModel.HasScreenEvidenceImage, ref checks, failures);
        EnsureCommandEnabled("SaveScreenEvidenceButton", SaveScreenEvidenceButton, viewModel.HasScreenEvidenceImage, ref checks, failures);
        EnsureTextContains("FriendListEvidenceSummaryText", FriendListEvidenceSummaryText, "Status:", ref checks, failures);
        EnsureTextContains("FriendListEvidenceSummaryText", FriendListEvidenceSummaryText, "Evidence ID:", ref checks, failures);
        EnsureTextContains("FriendListEvidenceSummaryText", FriendListEvidenceSummaryText, "Source:", ref checks, failures);
        EnsureTextContains("FriendListEvidenceSummaryText", FriendListEvidenceSummaryText, "Stop reason:", ref checks, failures);
        EnsureTextContains("ScanStatusEvidenceSummaryText", ScanStatusEvidenceSummaryText, "Status:", ref checks, failures);
        EnsureTextContains("ScanStatusEvidenceSummaryText", ScanStatusEvidenceSummaryText, "Evidence ID:", ref checks, failures);
        EnsureTextContains("ScanStatusEvidenceSummaryText", ScanStatusEvidenceSummaryText, "Friend list evidence:", ref checks, failures);
        EnsureTextContains("ScanStatusEvidenceSummaryText", ScanStatusEvidenceSummaryText, "fallback:", ref checks, failures);
        EnsureTextContains("ScanStatusEvidenceSummaryText", ScanStatusEvidenceSummaryText, "Stop reason:", ref checks, failures);
        EnsureTextContains("CaptureParityGateSummaryText", CaptureParityGateSummaryText, "Status:", ref checks, failures);
        EnsureTextContains("CaptureParityGateSummaryText", CaptureParityGateSummaryText, "Evidence ID:", ref checks, failures);
        // The parity gate summary must state literally that WinUI real input is disabled.
        // EnsureWinUIDisabledForCurrentLineCaptureEvidence separately checks the evidence object
        // behind that text.
        EnsureTextContains("CaptureParityGateSummaryText", CaptureParityGateSummaryText, "WinUI real input: Disabled", ref checks, failures);
        EnsureTextContains("CaptureParityGateSummaryText", CaptureParityGateSummaryText, "Stop reason:", ref checks, failures);
        EnsureTextBoxContent("CaptureEvidenceDirectoryTextBox", CaptureEvidenceDirectoryTextBox, ref checks, failures);
        EnsureCommandEnabled("SaveCaptureEvidenceButton", SaveCaptureEvidenceButton, viewModel.HasCaptureEvidenceBundle, ref checks, failures);
        // This check passes only when the capture directory box is non-blank, since that is what
        // enables Load.
        EnsureEnabled("LoadCaptureEvidenceButton", LoadCaptureEvidenceButton, ref checks, failures);
        EnsureTextContent("DryRunStepsText", DryRunStepsText, ref checks, failures);
        EnsureTextContent("DryRunLogText", DryRunLogText, ref checks, failures);
        EnsureTextContains("ActionLogExportSummaryText", ActionLogExportSummaryText, "Suggested file:", ref checks, failures);
        EnsureTextBoxContent("ActionLogExportTextBox", ActionLogExportTextBox, ref checks, failures);
        EnsureReadOnly("ActionLogExportTextBox", ActionLogExportTextBox, ref checks, failures);
        // These last checks inspect the view model's evidence objects directly, not the text
        // rendered from them.
        EnsureCurrentLineEvidenceLoaded(ref checks, failures);
        EnsureCurrentFriendListEvidenceLoaded(ref checks, failures);
        EnsureCurrentScanStatusEvidenceLoaded(ref checks, failures);
        EnsureCurrentLineCaptureParityGateEvidenceLoaded(ref checks, failures);
        EnsureWinUIDisabledForCurrentLineCaptureEvidence(ref checks, failures);

        return failures.Count == 0
            ? new WinUISmokeSurfaceResult(true, checks, null)
            : new WinUISmokeSurfaceResult(false, checks, string.Join("; ", failures));
    }

    /// <summary>
    /// Like every helper below, this one takes the shared counter by ref so all checks add to the
    /// single total returned by RunSmokeSurfaceCheck.
    /// </summary>
    private void EnsureEnabled(string name, Button button, ref int checks, List<string> failures)
    {
        checks++;
        if (!button.IsEnabled)
        {
            failures.Add($"{name} must remain enabled.");
        }
    }

    private void EnsureDisabled(string name, Button button, ref int checks, List<string> failures)
    {
        checks++;
        if (button.IsEnabled)
        {
            failures.Add($"{name} must remain disabled.");
        }
    }

    /// <summary>
    /// This helper only checks that the button's state equals the expected value, and it reports
    /// the same message whichever way they differ.
    /// </summary>
    private void EnsureCommandEnabled(
        string name,
        Button button,
        bool expected,
        ref int checks,
        List<string> failures)
    {
        checks++;
        if (button.IsEnabled != expected)
        {
            failures.Add($"{name} enabled state must match the current evidence state.");
        }
    }

    private void EnsureOpen(string name, InfoBar infoBar, ref int checks, List<string> failures)
    {
        checks++;
        if (!infoBar.IsOpen)
        {
            failures.Add($"{name} must remain open.");
        }
    }

    private void EnsureTitleContains(
        string name,
        InfoBar infoBar,
        string expected,
        ref int checks,
        List<string> failures)
    {
        checks++;
        // A null title is treated as empty, so it fails any non-empty expected text.
        var title = infoBar.Title ?? string.Empty;
        if (title.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0)
        {
            failures.Add($"{name} title must contain '{expected}'.");
        }
    }

    private void EnsureMessageContent(string name, InfoBar infoBar, ref int checks, List<string> failures)
    {
        checks++;
        // A message made only of whitespace counts as empty and fails.
        if (string.IsNullOrWhiteSpace(infoBar.Message))
        {
            failures.Add($"{name} message must not be empty.");
        }
    }

    private void EnsureTextContains(
        string name,
        TextBlock textBlock,
        string expected,
        ref int checks,
        List<string> failures)
    {
        checks++;
        // A null Text becomes empty. IndexOf then returns -1 for any non-empty expected text,
        // which records a failure.
        var text = textBlock.Text ?? string.Empty;
        if (text.IndexOf(expected, StringComparison.Ordinal) < 0)
        {
            failures.Add($"{name} must contain '{expected}'.");
        }
    }

    private void EnsureTextContent(string name, TextBlock textBlock, ref int checks, List<string> failures)
    {
        checks++;
        if (string.IsNullOrWhiteSpace(textBlock.Text))
        {
            failures.Add($"{name} must not be empty.");
        }
    }

    private void EnsureTextBoxContent(
        string name,
        TextBox textBox,
        ref int checks,
        List<string> failures)
    {
        checks++;
        // TextBox content uses the same whitespace rule as TextBlock content.
        if (string.IsNullOrWhiteSpace(textBox.Text))
        {
            failures.Add($"{name} must not be empty.");
        }
    }

    private void EnsureReadOnly(string name, TextBox textBox, ref int checks, List<string> failures)
    {
        checks++;
        // The export box must stay read-only. A box that allows editing fails even if its text is
        // correct.
        if (!textBox.IsReadOnly)
        {
            failures.Add($"{name} must remain read-only.");
        }
    }

    /// <summary>
    /// These evidence checks fail only when the object is null. Its contents are not inspected.
    /// </summary>
    private void EnsureCurrentLineEvidenceLoaded(ref int checks, List<string> failures)
    {
        checks++;
        if (viewModel.CurrentLineEvidence is null)
        {
            failures.Add("LINE screen evidence must be loaded.");
        }
    }

    private void EnsureCurrentFriendListEvidenceLoaded(ref int checks, List<string> failures)
    {
        checks++;
        if (viewModel.CurrentFriendListEvidence is null)
        {
            failures.Add("LINE friend-list evidence must be loaded.");
        }
    }

    private void EnsureCurrentScanStatusEvidenceLoaded(ref int checks, List<string> failures)
    {
        checks++;
        if (viewModel.CurrentScanStatusEvidence is null)
        {
            failures.Add("LINE scan-status evidence must be loaded.");
        }
    }

    private void EnsureCurrentLineCaptureParityGateEvidenceLoaded(ref int checks, List<string> failures)
    {
        checks++;
        if (viewModel.CurrentCaptureParityGateEvidence is null)
        {
            failures.Add("LINE capture parity gate evidence must be loaded.");
        }
    }

    private void EnsureWinUIDisabledForCurrentLineCaptureEvidence(ref int checks, List<string> failures)
    {
        checks++;
        // Comparing against true makes both a missing gate (null) and a false flag fail. Only an
        // explicit true passes.
        if (viewModel.CurrentCaptureParityGateEvidence?.WinUiRealInputMustRemainDisabled != true)
        {
            failures.Add("WinUI real input must remain disabled for LINE capture.");
        }
    }
}
