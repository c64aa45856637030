/*
 * Tests the diagnostics view-model from running a probe to saving its action log export. A fake
 * desktop probe decides whether the mouse move is allowed, while the export, file and evidence
 * status services are real. RunProbe logs the result, fills the export preview in the chosen
 * format and stores it as the current export, and SaveExport writes that stored content to a
 * folder. Save is checked before any probe, with a blank folder and with a folder path under a
 * file.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Migration;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.Diagnostics;

public class DiagnosticsPageViewModelTests
{
    [Fact]
    public void ProbeExportsTheLogAsTsvAndSavesIt()
    {
        // Not created here; it must exist after the save for the file to be read back.
        string directory = CreateTempPath();
        try
        {
            DiagnosticsPageViewModel viewModel = CreateViewModel(isAllowed: true);

            DiagnosticsPageState state = viewModel.RunProbe(ActionLogExportFormat.Tsv);

            Assert.Equal("Core call succeeded", state.ProbeSummary);
            Assert.Equal(InfoBarSeverity.Success, state.ProbeInfoBarSeverity);
            Assert.Equal("(640, 360)", state.TargetPoint);
            Assert.Contains("Real input: ", state.Gate2DiagnosticsSummary);
            // The TSV preview begins with its header row, starting with the Timestamp and Level
            // columns.
            Assert.StartsWith("Timestamp\tLevel\t", state.ExportState.PreviewText);
            // The probe row carries the level, category, action name and the fake's message,
            // followed by an ID starting with diagnostics-probe-.
            Assert.Contains("\tInformation\tDiagnostics\tMouseMove\tFake desktop probe.\tdiagnostics-probe-", state.ExportState.PreviewText);
            Assert.Contains("Action log export is ready", state.ExportState.ExportSummary);
            Assert.True(state.ExportState.CanSave);
            Assert.EndsWith(".tsv", viewModel.CurrentExportResult.FileName);

            DiagnosticsExportCommandResult saved = viewModel.SaveExport(directory);

            Assert.True(saved.IsSuccess);
            string filePath = Path.Combine(directory, viewModel.CurrentExportResult.FileName);
            Assert.Contains("Saved file: " + filePath, saved.ExportSummary);
            // The saved file holds exactly the preview text.
            Assert.Equal(state.ExportState.PreviewText, File.ReadAllText(filePath));
        }
        finally
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, recursive: true);
            }
        }
    }

    [Fact]
    public void BlockedProbeIsLoggedAsAWarningWithItsStopReason()
    {
        DiagnosticsPageViewModel viewModel = CreateViewModel(isAllowed: false);

        DiagnosticsPageState state = viewModel.RunProbe(ActionLogExportFormat.Csv);

        Assert.Equal("Core call blocked", state.ProbeSummary);
        Assert.Equal(InfoBarSeverity.Warning, state.ProbeInfoBarSeverity);
        // A blocked probe is logged at Warning level in the CSV preview.
        Assert.Contains(",Warning,Diagnostics,MouseMove,", state.ExportState.PreviewText);
        // The CSV row ends with the stop reason and a CRLF line ending.
        Assert.EndsWith(",diagnostics-probe-blocked\r\n", state.ExportState.PreviewText);
    }

    [Fact]
    public void SaveIsBlockedWithoutAProbeOrAUsableFolder()
    {
        // A file placed where a folder would go, so a folder beneath it cannot be created.
        string blockingFile = CreateTempPath();
        File.WriteAllText(blockingFile, "not a folder");
        try
        {
            DiagnosticsPageViewModel viewModel = CreateViewModel(isAllowed: true);
            // With no probe run there is nothing to save, even with a usable folder.
            DiagnosticsExportCommandResult beforeProbe = viewModel.SaveExport(Path.GetTempPath());
            Assert.False(beforeProbe.IsSuccess);
            Assert.Equal("No export content is available.", beforeProbe.Message);

            viewModel.RunProbe(ActionLogExportFormat.Tsv);
            // A whitespace-only folder is treated as missing.
            DiagnosticsExportCommandResult emptyFolder = viewModel.SaveExport("  ");
            // A path under a file fails at save time with a different stop reason, and no saved
            // file is reported.
            DiagnosticsExportCommandResult fileAsFolder = viewModel.SaveExport(Path.Combine(blockingFile, "logs"));

            Assert.False(emptyFolder.IsSuccess);
            Assert.Equal("Save blocked", emptyFolder.Title);
            Assert.EndsWith("[action-log-export-directory-missing]", emptyFolder.Message);
            Assert.False(fileAsFolder.IsSuccess);
            Assert.EndsWith("[action-log-export-save-failed]", fileAsFolder.Message);
            Assert.DoesNotContain("Saved file:", fileAsFolder.ExportSummary);
        }
        finally
        {
            File.Delete(blockingFile);
        }
    }

    /// <summary>
    /// Only the desktop probe is faked; the export, file and evidence status services are the real
    /// ones.
    /// </summary>
    private static DiagnosticsPageViewModel CreateViewModel(bool isAllowed)
    {
        return new DiagnosticsPageViewModel(
            new FakeDesktopProbe(isAllowed),
            new ActionLogExportService(),
            new ActionLogExportFileService(),
            new WinUiMigrationOperatorMachineEvidenceStatusService());
    }

    private static string CreateTempPath()
    {
        return Path.Combine(Path.GetTempPath(), "agt-diagnostics-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>
    /// Stands in for the Windows desktop, which the real probe reads through user32.
    /// </summary>
    private sealed class FakeDesktopProbe : IAutomationProbe
    {
        private readonly bool isAllowed;

        public FakeDesktopProbe(bool isAllowed)
        {
            this.isAllowed = isAllowed;
        }

        /// <summary>
        /// Echoes the target point, uses a 1920x1080 desktop unless bounds are given, and returns
        /// the allowed flag set at construction.
        /// </summary>
        public AutomationProbeResult CheckMouseMove(AutomationPoint targetPoint, AutomationBounds? desktopBounds = null)
        {
            return new AutomationProbeResult(
                isAllowed,
                "MouseMove",
                targetPoint,
                desktopBounds ?? new AutomationBounds(0, 0, 1920, 1080),
                null,
                "Fake desktop probe.");
        }
    }
}
