using DradeRen.Core.DREdit;
using DradeRen.Core.Settings;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.DREdit;

public sealed class DREditPageViewModelTests
{
    [Fact]
    public void LoadSampleEvidence_WithoutSettingsOrSample_ReportsTheSampleUnavailable()
    {
        var missingSettings = Path.Combine(Path.GetTempPath(), "dredit-vm-" + Guid.NewGuid().ToString("N"), "settings");
        IDREditSampleEvidenceService evidenceService = new DREditSampleEvidenceService();
        IDREditSavePreviewService savePreviewService = new DREditSavePreviewService(evidenceService);
        var viewModel = new DREditPageViewModel(
            new LegacySettingsStore(missingSettings),
            evidenceService,
            new DREditLegacyOpenSampleComparisonService(evidenceService),
            savePreviewService,
            new DREditRepresentativeSampleParityService(
                evidenceService,
                new DREditSlotMutationService(evidenceService),
                savePreviewService,
                new DREditMutationParityEvidenceService(evidenceService)));

        var result = viewModel.LoadSampleEvidence(1);

        Assert.False(result.Evidence.IsSuccess);
        Assert.Equal("dredit-sample-file-not-found", result.Evidence.StopReason);
        Assert.False(result.Comparison.IsSuccess);
        Assert.False(result.SavePreview.IsSuccess);
        Assert.Null(result.RepresentativeSampleReport);
        Assert.Empty(result.ProposedBytes);
        Assert.Equal(InfoBarSeverity.Informational, result.InfoBarSeverity);
        Assert.Equal("DREdit sample evidence unavailable", result.InfoBarTitle);
        Assert.Equal("No sample slot records are available yet.", result.SampleSlotsSummary);
        Assert.Contains("Stop reason: dredit-sample-file-not-found", result.SampleEvidenceSummary);
    }
}
