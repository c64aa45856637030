/*
 * Tests DREditPageViewModel.LoadSampleEvidence with the same real services the page builds,
 * changing only the settings file path. With a sample written beside a settings file, it checks
 * that the sample is loaded, the comparison succeeds, the save preview finds no changes, and the
 * proposed bytes equal the file. With a settings path whose folder does not exist, every stage
 * fails and the summaries fall back to their "unavailable" texts.
 */
using DradeRen.Core.DREdit;
using DradeRen.Core.Settings;
using DradeRen.Core.Tests.DREdit;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.DREdit;

public sealed class DREditPageViewModelTests
{
    [Fact]
    public void LoadSampleEvidence_FromTheLegacySettingsRoot_LoadsComparesAndPreviewsTheSample()
    {
        // Uses the DREdit sample helpers shared from the Core tests, so both test projects write
        // the same sample file.
        var root = DREditSampleFiles.CreateRoot();
        var samplePath = DREditSampleFiles.WriteSample(root, DREditSampleFiles.Build());
        var settingsPath = Path.Combine(root, "LegacySettings.ini");
        // The settings file sits in the same root as the sample, and SourcePath below shows the
        // sample is found there.
        File.WriteAllText(settingsPath, "Automation.WorkModeCode=1\n");
        var viewModel = CreateViewModel(settingsPath);

        var result = viewModel.LoadSampleEvidence(1);

        Assert.True(result.Evidence.IsSuccess, result.Evidence.Message);
        Assert.Equal(samplePath, result.Evidence.SourcePath);
        Assert.True(result.Comparison.IsSuccess, result.Comparison.Message);
        // Nothing was edited, so the preview reports no changes and the proposed bytes are the
        // file's own bytes.
        Assert.Equal("dredit-save-preview-no-changes", result.SavePreview.StopReason);
        Assert.NotNull(result.RepresentativeSampleReport);
        Assert.Equal(File.ReadAllBytes(samplePath), result.ProposedBytes);
        // The built sample is 2x2 pixels at 3 RGB bytes each, 2*2*3 = 12 bytes.
        Assert.Contains("2x2, RGB 12 byte(s)", result.SampleSlotsSummary);
        Directory.Delete(root, recursive: true);
    }

    [Fact]
    public void LoadSampleEvidence_WithoutSettingsOrSample_ReportsTheSampleUnavailable()
    {
        // Neither this folder nor the settings file exists, so no sample can be located.
        var missingSettings = Path.Combine(Path.GetTempPath(), "dredit-vm-" + Guid.NewGuid().ToString("N"), "settings");
        var viewModel = CreateViewModel(missingSettings);

        var result = viewModel.LoadSampleEvidence(1);

        Assert.False(result.Evidence.IsSuccess);
        Assert.Equal("dredit-sample-file-not-found", result.Evidence.StopReason);
        Assert.False(result.Comparison.IsSuccess);
        Assert.False(result.SavePreview.IsSuccess);
        Assert.Null(result.RepresentativeSampleReport);
        Assert.Empty(result.ProposedBytes);
        // A missing sample is shown as informational, not as an error.
        Assert.Equal(InfoBarSeverity.Informational, result.InfoBarSeverity);
        Assert.Equal("DREdit sample evidence unavailable", result.InfoBarTitle);
        Assert.Equal("No sample slot records are available yet.", result.SampleSlotsSummary);
        Assert.Contains("Stop reason: dredit-sample-file-not-found", result.SampleEvidenceSummary);
    }

    /// <summary>The view-model with the services the page's parameterless constructor creates.</summary>
    private static DREditPageViewModel CreateViewModel(string settingsPath)
    {
        // One evidence service instance is shared by every service, and the one save preview
        // service serves both the page and the parity service.
        IDREditSampleEvidenceService evidenceService = new DREditSampleEvidenceService();
        IDREditSavePreviewService savePreviewService = new DREditSavePreviewService(evidenceService);
        var viewModel = new DREditPageViewModel(
            new LegacySettingsStore(settingsPath),
            evidenceService,
            new DREditLegacyOpenSampleComparisonService(evidenceService),
            savePreviewService,
            new DREditRepresentativeSampleParityService(
                evidenceService,
                new DREditSlotMutationService(evidenceService),
                savePreviewService,
                new DREditMutationParityEvidenceService(evidenceService)));
        return viewModel;
    }
}
