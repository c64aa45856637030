using DradeRen.Core.Automation;
using DradeRen.Core.Windows;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.Run;

public sealed class RunPageViewModelTests : IDisposable
{
    private readonly string directory = Directory.CreateTempSubdirectory("run-page-").FullName;

    public void Dispose() => Directory.Delete(directory, recursive: true);

    [Fact]
    public void FirstStateIsReviewOnlyWithEverySummaryFromItsService()
    {
        var viewModel = CreateViewModel();

        RunPageState state = viewModel.Load();

        Assert.False(state.CanStartRealExecution);
        Assert.Equal(InfoBarSeverity.Informational, state.InfoBarSeverity);
        foreach (var property in typeof(RunPageState).GetProperties().Where(property => property.PropertyType == typeof(string)))
        {
            Assert.False(string.IsNullOrWhiteSpace((string?)property.GetValue(state)), property.Name);
        }

        Assert.StartsWith("Run readiness: Blocked", state.RunReadinessSummary);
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
        Assert.DoesNotContain("run-dry-run-action-map-dry-run-missing", state.DryRunActionMapSummary);
        Assert.Contains("LineDryRun", state.ActionLogExportText);
        Assert.Contains("RunRealExecution", state.ActionLogExportText);
        Assert.False(state.CanStartRealExecution);
        Assert.Contains("Real input sent: No", state.RealExecutionExecutorSummary);
    }

    [Fact]
    public void LoadingAnyEvidenceBundleFromAnEmptyFolderGivesTheWarningResult()
    {
        var viewModel = CreateViewModel();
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
            Assert.EndsWith("evidence bundle load blocked", result.InfoBarTitle);
            Assert.Contains("evidence bundle: Not loaded", result.EvidenceBundleSummary);
        }
    }

    private static RunPageViewModel CreateViewModel() =>
        new(new FakeLineWindow(), new FakeDesktop());

    /// <summary>
    /// Stands in for the Windows desktop: one visible LINE window inside a 1920x1080 desktop.
    /// </summary>
    private sealed class FakeLineWindow : IWindowTargetService
    {
        private static readonly WindowTarget Line =
            new(1, "LINE", "LINE", "Qt5QWindowIcon", new AutomationBounds(100, 100, 800, 600), true, false);

        public WindowTarget? FindByTitle(string title) => Line;

        public WindowTargetSnapshot SnapshotByTitle(string title) =>
            new(true, title, Line, new[] { Line }, "LINE window found.", "window-target-test");

        public WindowTargetResult BringToFront(WindowTarget target, bool dryRun) =>
            throw new InvalidOperationException("The Run page must not bring windows to the front.");
    }

    private sealed class FakeDesktop : IDesktopBoundsProvider
    {
        public AutomationBounds GetVirtualDesktopBounds() => new(0, 0, 1920, 1080);
    }
}
