/*
 * Operator Run page that shows a RunPageState built by its view model. The constructor fills the
 * five evidence folder boxes with the view model's defaults, then applies the state from Load. Dry
 * run replaces that state with the one from RunDryRun. Each Load button passes the folder typed in
 * its box and shows one bundle result. ApplyState copies every summary into its text block and
 * keeps the state, which RunSmokeSurfaceCheck reads back together with the controls.
 */
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.Pages;

public sealed partial class RunPage : Page
{
    /// <summary>
    /// The page owns its view model for its whole lifetime; the dry run and every bundle load go
    /// through this one instance.
    /// </summary>
    private readonly RunPageViewModel viewModel = new();

    /// <summary>
    /// Last state applied, whose Start flag RunSmokeSurfaceCheck reads. It is null only until the
    /// constructor's ApplyState runs.
    /// </summary>
    private RunPageState? currentState;

    public RunPage()
    {
        InitializeComponent();
        // The folder boxes get their defaults before the first ApplyState, and ApplyState never
        // touches them, so a folder the operator types stays across dry runs.
        PilotReadinessEvidenceDirectoryTextBox.Text = viewModel.DefaultPilotReadinessEvidenceDirectory;
        PilotComparisonEvidenceDirectoryTextBox.Text = viewModel.DefaultPilotComparisonEvidenceDirectory;
        ProductionCutoverReadinessEvidenceDirectoryTextBox.Text = viewModel.DefaultProductionCutoverReadinessEvidenceDirectory;
        WindowBoundsEvidenceDirectoryTextBox.Text = viewModel.DefaultWindowBoundsEvidenceDirectory;
        LineCaptureEvidenceDirectoryTextBox.Text = viewModel.DefaultLineCaptureEvidenceDirectory;
        // The review-only state is applied at construction, so the smoke check finds every summary
        // as soon as the page exists.
        ApplyState(viewModel.Load());
    }

    private void DryRunButton_Click(object sender, RoutedEventArgs e)
    {
        // A dry run rebuilds the whole state, so every summary is replaced, including all five
        // bundle summaries.
        ApplyState(viewModel.RunDryRun());
    }

    private void LoadPilotReadinessEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        // The folder text is passed exactly as typed; whether it loads is decided by the view
        // model's file service.
        PilotReadinessEvidenceBundleText.Text = ShowBundleLoadResult(
            viewModel.LoadPilotReadinessEvidenceBundle(PilotReadinessEvidenceDirectoryTextBox.Text));
    }

    private void LoadPilotComparisonEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        PilotComparisonEvidenceBundleText.Text = ShowBundleLoadResult(
            viewModel.LoadPilotComparisonEvidenceBundle(PilotComparisonEvidenceDirectoryTextBox.Text));
    }

    private void LoadProductionCutoverReadinessEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        ProductionCutoverReadinessEvidenceBundleText.Text = ShowBundleLoadResult(
            viewModel.LoadProductionCutoverReadinessEvidenceBundle(ProductionCutoverReadinessEvidenceDirectoryTextBox.Text));
    }

    private void LoadWindowBoundsEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        WindowBoundsEvidenceBundleText.Text = ShowBundleLoadResult(
            viewModel.LoadWindowBoundsEvidenceBundle(WindowBoundsEvidenceDirectoryTextBox.Text));
    }

    private void LoadLineCaptureEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        LineCaptureEvidenceBundleText.Text = ShowBundleLoadResult(
            viewModel.LoadLineCaptureEvidenceBundle(LineCaptureEvidenceDirectoryTextBox.Text));
    }

    /// <summary>
    /// A load result reuses the InfoBar until the next dry run; the returned summary goes to the
    /// bundle's own text block.
    /// </summary>
    private string ShowBundleLoadResult(RunEvidenceBundleLoadResult result)
    {
        // Only the InfoBar and one bundle text change here; currentState and the other summaries
        // keep the last applied values.
        RunInfoBar.Severity = result.InfoBarSeverity;
        RunInfoBar.Title = result.InfoBarTitle;
        RunInfoBar.Message = result.InfoBarMessage;
        return result.EvidenceBundleSummary;
    }

    private void ApplyState(RunPageState state)
    {
        currentState = state;
        RunInfoBar.Severity = state.InfoBarSeverity;
        RunInfoBar.Title = state.InfoBarTitle;
        RunInfoBar.Message = state.InfoBarMessage;
        OperatorPilotInputPathText.Text = state.OperatorPilotInputPathSummary;
        Gate2StrictEvidenceLockText.Text = state.Gate2StrictEvidenceLockSummary;
        Gate8FormalCutoverStatusText.Text = state.Gate8FormalCutoverStatusSummary;
        MainlineReadinessStatusText.Text = state.MainlineReadinessStatusSummary;
        RunReadinessText.Text = state.RunReadinessSummary;
        InputCutoverApprovalText.Text = state.InputCutoverApprovalSummary;
        PilotReadinessText.Text = state.PilotReadinessSummary;
        // Bundle text blocks also take the state's summary, which the view model builds from the
        // default folders. A bundle loaded from another folder loses its summary at this point.
        PilotReadinessEvidenceBundleText.Text = state.PilotReadinessEvidenceBundleSummary;
        PilotComparisonText.Text = state.PilotComparisonSummary;
        PilotComparisonEvidenceBundleText.Text = state.PilotComparisonEvidenceBundleSummary;
        ProductionCutoverReadinessText.Text = state.ProductionCutoverReadinessSummary;
        ProductionCutoverReadinessEvidenceBundleText.Text = state.ProductionCutoverReadinessEvidenceBundleSummary;
        GuardedWin32AdapterPreflightText.Text = state.GuardedWin32AdapterPreflightSummary;
        GuardedWin32AdapterPilotContractText.Text = state.GuardedWin32AdapterPilotContractSummary;
        GuardedWin32AdapterPilotFinalSwitchText.Text = state.GuardedWin32AdapterPilotFinalSwitchSummary;
        GuardedWin32AdapterPilotEnablementReviewText.Text = state.GuardedWin32AdapterPilotEnablementReviewSummary;
        WindowBoundsEvidenceText.Text = state.WindowBoundsEvidenceSummary;
        WindowBoundsEvidenceBundleText.Text = state.WindowBoundsEvidenceBundleSummary;
        RealExecutionSwitchText.Text = state.RealExecutionSwitchSummary;
        RealExecutionExecutorText.Text = state.RealExecutionExecutorSummary;
        DryRunActionMapText.Text = state.DryRunActionMapSummary;
        DryRunSummaryText.Text = state.DryRunSummary;
        CaptureGateText.Text = state.CaptureGateSummary;
        LineCaptureEvidenceBundleText.Text = state.LineCaptureEvidenceBundleSummary;
        EnvironmentMatrixText.Text = state.EnvironmentMatrixSummary;
        DryRunStepsText.Text = state.DryRunSteps;
        DryRunLogText.Text = state.DryRunLog;
        ActionLogExportSummaryText.Text = state.ActionLogExportSummary;
        ActionLogExportTextBox.Text = state.ActionLogExportText;
        // Start and Stop follow the state's own flag, which the production lock keeps false.
        StartButton.IsEnabled = state.CanStartRealExecution;
        StopButton.IsEnabled = state.CanStartRealExecution;
    }

    /// <summary>
    /// Checks the operator entry as the shell self-check reports it: Dry run enabled, Start and
    /// Stop disabled, the InfoBar open, and the guarded-pilot and production boundaries shown. Each
    /// check adds one to the count; a passed boundary adds its evidence tag.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        // Failure messages and passed tags are collected separately, and every check adds to the
        // count whether it passes or fails.
        var failures = new List<string>();
        var tags = new List<string>();
        var checks = 0;

        // Thirteen checks, ten of them tagged. With everything in place the result is true, 13, an
        // empty message and ten tags. If Start were enabled, StartDisabled and StartStopLocked
        // would fail, the message would join their two texts with "; ", and the other eight tags
        // would still be returned.
        Check("DryRunEnabled", DryRunButton.IsEnabled, "DryRunButton must remain enabled.");
        Check("StartDisabled", !StartButton.IsEnabled, "StartButton must remain disabled.");
        Check("StopDisabled", !StopButton.IsEnabled, "StopButton must remain disabled.");
        Check("InfoBarOpen", RunInfoBar.IsOpen, "RunInfoBar must remain open.");
        // The searched texts are the exact labels RunPageViewModel writes, such as "Start command:
        // Disabled", so changing a label there makes the matching check fail here.
        Check("RuntimeSwitchRequired", Contains(OperatorPilotInputPathText, "Guarded pilot runtime switch:"), "OperatorPilotInputPathText must show the guarded pilot runtime switch.");
        // The flag must be false rather than missing: with a null currentState the comparison
        // yields false and the check fails.
        Check("StartDisabledByDefault", currentState?.CanStartRealExecution == false && Contains(OperatorPilotInputPathText, "Start command: Disabled"), "Start must stay disabled by default.");
        Check("ProductionCutoverDisabled", Contains(Gate8FormalCutoverStatusText, "Production cutover: Disabled"), "Gate8FormalCutoverStatusText must show production cutover disabled.");
        Check("StartStopLocked", !StartButton.IsEnabled && !StopButton.IsEnabled, "Start and Stop must stay locked.");
        Check("RealInputDisabled", Contains(RealExecutionExecutorText, "Real input: Disabled") && Contains(RealExecutionExecutorText, "Real input sent: No"), "RealExecutionExecutorText must show real input disabled and not sent.");
        Check("ProductionWritesDisabled", Contains(Gate8FormalCutoverStatusText, "Production writes: Disabled"), "Gate8FormalCutoverStatusText must show production writes disabled.");
        // Untagged checks still count and can fail, but they add nothing to the tags.
        Check(null, Contains(RunReadinessText, "Run readiness:"), "RunReadinessText must show run readiness.");
        Check(null, !string.IsNullOrWhiteSpace(DryRunStepsText.Text) && !string.IsNullOrWhiteSpace(DryRunLogText.Text), "Dry-run steps and log must not be empty.");
        Check(null, ActionLogExportTextBox.IsReadOnly, "ActionLogExportTextBox must remain read-only.");

        return failures.Count == 0
            ? new WinUISmokeSurfaceResult(true, checks, string.Empty, tags)
            : new WinUISmokeSurfaceResult(false, checks, string.Join("; ", failures), tags);

        // A local function over the three variables above. A failed check records its message and
        // never its tag.
        void Check(string? tag, bool passed, string failure)
        {
            checks++;
            if (!passed)
            {
                failures.Add(failure);
            }
            else if (tag is not null)
            {
                tags.Add(tag);
            }
        }
    }

    private static bool Contains(TextBlock textBlock, string expected)
    {
        // Ordinal, case-sensitive match. A null Text is searched as an empty string, so the check
        // simply fails.
        return (textBlock.Text ?? string.Empty).Contains(expected, StringComparison.Ordinal);
    }
}
