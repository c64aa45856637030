/*
 * Tests that a RunPageViewModel built over fake window and desktop objects starts blocked and
 * review-only, fills dry-run steps and logs after a dry run while keeping real execution locked,
 * and returns a warning result when any evidence bundle loader reads an empty folder. Each test
 * builds its own view model, and the class owns one temporary folder that Dispose removes.
 */
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.Run;

public sealed class RunPageViewModelTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own empty folder,
    /// which the bundle-load test relies on.
    /// </summary>
    private readonly string directory = Directory.CreateTempSubdirectory("run-page-").FullName;

    /// <summary>
    /// The delete is recursive so cleanup still succeeds if the folder is not empty.
    /// </summary>
    public void Dispose() => Directory.Delete(directory, recursive: true);

    [Fact]
    public void FirstStateIsReviewOnlyWithEverySummaryFromItsService()
    {
        var viewModel = CreateViewModel();

        RunPageState state = viewModel.Load();

        Assert.False(state.CanStartRealExecution);
        Assert.Equal(InfoBarSeverity.Informational, state.InfoBarSeverity);
        // Every public string property of the state is checked, so a newly added summary left
        // null, empty or whitespace fails here, with the property name as the message.
        foreach (var property in typeof(RunPageState).GetProperties().Where(property => property.PropertyType == typeof(string)))
        {
            Assert.False(string.IsNullOrWhiteSpace((string?)property.GetValue(state)), property.Name);
        }

        Assert.StartsWith("Run readiness: Blocked", state.RunReadinessSummary);
        // The dry-run test asserts that this same missing-dry-run marker is gone after RunDryRun.
        Assert.Contains("run-readiness-line-dry-run-missing", state.RunReadinessSummary);
        Assert.Contains("run-dry-run-action-map-dry-run-missing", state.DryRunActionMapSummary);
        Assert.StartsWith("Window bounds: Ready", state.WindowBoundsEvidenceSummary);
        Assert.Contains("Input adapter: DisabledRunRealInputAdapter", state.RealExecutionExecutorSummary);
        Assert.Contains("Real input sent: No", state.RealExecutionExecutorSummary);
        Assert.Contains("Start command: Disabled", state.OperatorPilotInputPathSummary);
        Assert.Contains("Production writes: Disabled", state.Gate8FormalCutoverStatusSummary);
        Assert.Contains("Production cutover: Disabled", state.Gate8FormalCutoverStatusSummary);
        Assert.Equal("No dry-run steps yet.", state.DryRunSteps);
    }

    [Fact]
    public void DryRunFillsStepsAndLogAndKeepsStartLocked()
    {
        var viewModel = CreateViewModel();

        RunPageState state = viewModel.RunDryRun();

        Assert.Contains("Stop before input", state.DryRunSteps);
        Assert.Contains("Find LINE desktop window", state.DryRunSteps);
        Assert.Contains("LineDryRun/", state.DryRunLog);
        Assert.DoesNotContain("run-readiness-line-dry-run-missing", state.RunReadinessSummary);
        Assert.StartsWith("Dry-run action map: Ready", state.DryRunActionMapSummary);
        Assert.Contains("Stop reason: (none)", state.DryRunActionMapSummary);
        Assert.Contains("Dry-run action rehearsal: Ready", state.GuardedWin32AdapterPreflightSummary);
        Assert.Contains("LineDryRun", state.ActionLogExportText);
        Assert.Contains("RunRealExecution", state.ActionLogExportText);
        // Even after a successful dry run, real execution stays locked and no real input is
        // reported as sent.
        Assert.False(state.CanStartRealExecution);
        Assert.Contains("Real input sent: No", state.RealExecutionExecutorSummary);
    }

    [Fact]
    public void LoadingAnyEvidenceBundleFromAnEmptyFolderGivesTheWarningResult()
    {
        var viewModel = CreateViewModel();
        // All five loaders share the signature string to RunEvidenceBundleLoadResult, so one loop
        // checks each against the same empty folder.
        var loads = new Func<string, RunEvidenceBundleLoadResult>[]
        {
            viewModel.LoadPilotReadinessEvidenceBundle,
            viewModel.LoadPilotComparisonEvidenceBundle,
            viewModel.LoadProductionCutoverReadinessEvidenceBundle,
            viewModel.LoadWindowBoundsEvidenceBundle,
            viewModel.LoadLineCaptureEvidenceBundle,
        };

        foreach (var load in loads)
        {
            RunEvidenceBundleLoadResult result = load(directory);

            Assert.Equal(InfoBarSeverity.Warning, result.InfoBarSeverity);
            // EndsWith lets each loader put its own bundle name before the shared title text.
            Assert.EndsWith("evidence bundle load blocked", result.InfoBarTitle);
            Assert.Contains("evidence bundle: Not loaded", result.EvidenceBundleSummary);
        }
    }

    private static RunPageViewModel CreateViewModel() =>
        new(new FakeLineWindow(lineWindowFound: true), new FakeDesktop());
}
