/*
 * Exercises the Screen settings view-model with the real readiness and environment smoke-matrix
 * services, faking only the desktop bounds, the mouse probe and the machine reading. The main test
 * detects bounds, saves one passed case, and detects the current machine into the same evidence
 * folder. It then saves the resulting matrix and loads it into a new view-model, checking the pass
 * counts, the remaining checklist and that the capture and input gates stay closed. The second
 * test shows that empty desktop bounds block readiness.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Screen;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.Screen;

/// <summary>
/// The Screen settings job as the page drives its view-model, with the program's own services;
/// only the Windows host (desktop bounds, mouse probe, machine reading) is faked.
/// </summary>
public sealed class ScreenSettingsPageViewModelTests : IDisposable
{
    private readonly string directory = Directory.CreateTempSubdirectory("screen-settings-").FullName;

    public void Dispose() => Directory.Delete(directory, recursive: true);

    private static ScreenSettingsPageViewModel CreateViewModel(AutomationBounds desktop)
    {
        // FakeDesktop reports the given bounds and FakeMachine returns one fixed observation, so
        // matrix results do not depend on the machine that runs the tests.
        return new ScreenSettingsPageViewModel(
            new FakeDesktop(desktop),
            new FakeMouseProbe(),
            new ScreenSettingsReadinessEvidenceService(),
            new EnvironmentSmokeMatrixEvidenceService(),
            new EnvironmentSmokeMatrixEvidenceFileService(),
            new FakeMachine(new CurrentMachineEnvironmentObservation(DateTimeOffset.Now, 125, 120, 2, false, "test", true)),
            new EnvironmentSmokeMatrixCurrentMachinePrefillService());
    }

    [Fact]
    public void DetectMachineKeepsSavedPassesAndTheSavedMatrixLoadsBack()
    {
        ScreenSettingsPageViewModel viewModel = CreateViewModel(new AutomationBounds(0, 0, 1920, 1080));
        ScreenSettingsPageState opened = viewModel.DetectBounds();
        Assert.Equal("Core screen bounds detected", opened.BoundsInfoBarTitle);
        // Right after bounds detection, none of the eight matrix cases has passed and nothing is
        // saved yet.
        Assert.Contains("0/8 passed", opened.EnvironmentSmokeMatrixText);
        Assert.Contains("Save result: not saved", opened.EnvironmentEvidenceFileText);
        // Its returned state is ignored. The call only puts a passed dpi-100 case in the folder
        // before machine detection runs.
        viewModel.SaveEnvironmentSmokeMatrixEvidence(
            new[] { new EnvironmentSmokeMatrixCase("dpi-100", "DPI 100%", "DPI", true, true, false, "seen at 100%") },
            directory);

        // The page sends its rows, all unchecked, with the evidence folder.
        ScreenSettingsPageState detected = viewModel.DetectCurrentMachineEnvironment(null, directory);
        // Saves the view-model's current cases, which are the result of detection, so that a new
        // view-model can load them.
        ScreenSettingsPageState saved = viewModel.SaveEnvironmentSmokeMatrixEvidence(viewModel.CurrentEnvironmentSmokeMatrixEvidence.Cases, directory);
        // A fresh view-model reads the folder, so its counts can come only from the saved file.
        ScreenSettingsPageState loaded = CreateViewModel(new AutomationBounds(0, 0, 1920, 1080)).LoadEnvironmentSmokeMatrixEvidence(directory);

        // Detection yields 5 of 8 passed cases, and the saved DPI 100% pass survives the unchecked
        // rows the page sent.
        Assert.Contains("5/8 passed", detected.EnvironmentSmokeMatrixText);
        Assert.Contains("Save result: saved", saved.EnvironmentEvidenceFileText);
        Assert.Contains("Load result: loaded", loaded.EnvironmentEvidenceFileText);
        Assert.Contains("5/8 passed", loaded.EnvironmentSmokeMatrixText);
        // DPI 100% and Standard user no longer appear in the remaining checklist, which now begins
        // at DPI 150%.
        Assert.DoesNotContain("DPI 100%", loaded.OperatorEvidenceRemainingChecklistText);
        Assert.DoesNotContain("Standard user", loaded.OperatorEvidenceRemainingChecklistText);
        Assert.Contains("1. DPI 150%", loaded.OperatorEvidenceRemainingChecklistText);
        Assert.Equal(InfoBarSeverity.Warning, loaded.EnvironmentMatrixInfoBarSeverity);
        // Screen readiness passes read-only while the matrix is incomplete; both gates stay closed.
        Assert.Equal(InfoBarSeverity.Success, loaded.BoundsInfoBarSeverity);
        Assert.Contains("Capture gate: closed", loaded.ScreenReadinessText);
        Assert.Contains("Input gate: closed", loaded.ScreenReadinessText);
    }

    [Fact]
    public void UnavailableDesktopBoundsBlockScreenReadiness()
    {
        ScreenSettingsPageState state = CreateViewModel(AutomationBounds.Empty).DetectBounds();

        Assert.Equal(InfoBarSeverity.Warning, state.BoundsInfoBarSeverity);
        Assert.Equal("Core screen bounds unavailable", state.BoundsInfoBarTitle);
        Assert.Contains("screen-settings-bounds-unavailable", state.ScreenReadinessText);
    }

    private sealed class FakeMouseProbe : IAutomationProbe
    {
        public AutomationProbeResult CheckMouseMove(AutomationPoint targetPoint, AutomationBounds? desktopBounds = null)
        {
            // The move is allowed only when desktop bounds are given and contain the point, so
            // null bounds always refuse.
            bool allowed = desktopBounds is not null && desktopBounds.Contains(targetPoint);
            return new AutomationProbeResult(allowed, "MouseMove", targetPoint, desktopBounds, null, allowed ? "allowed" : "outside the desktop");
        }
    }

    private sealed class FakeMachine(CurrentMachineEnvironmentObservation observation) : ICurrentMachineEnvironmentProbe
    {
        /// <summary>
        /// Returns the same observation on every call.
        /// </summary>
        public CurrentMachineEnvironmentObservation Observe() => observation;
    }
}
