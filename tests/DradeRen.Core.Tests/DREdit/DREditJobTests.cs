using DradeRen.Core.DREdit;
using Xunit;

namespace DradeRen.Core.Tests.DREdit;

/// <summary>
/// The DR edit job as the page joins the Core services: load, compare, mutate one slot, preview,
/// the dry-run controlled save, the test-only rehearsal and the safety gates.
/// </summary>
public sealed class DREditJobTests
{
    [Fact]
    public void LoadMutatePreviewAndDryRun_KeepsTheSampleUnwrittenAndSaveLocked()
    {
        var root = DREditSampleFiles.CreateRoot();
        var original = DREditSampleFiles.Build();
        var samplePath = DREditSampleFiles.WriteSample(root, original);
        IDREditSampleEvidenceService evidenceService = new DREditSampleEvidenceService();
        IDREditSavePreviewService savePreviewService = new DREditSavePreviewService(evidenceService);

        var evidence = evidenceService.LoadDefaultEvidence(root, "", 1);
        var comparison = new DREditLegacyOpenSampleComparisonService(evidenceService).Compare(evidence, root, "", 1);
        var loadPreview = savePreviewService.BuildPreview(evidence);

        Assert.True(evidence.IsSuccess, evidence.Message);
        Assert.Equal(samplePath, evidence.SourcePath);
        Assert.Equal((3, 2, 1), (evidence.SlotCount, evidence.ImageCount, evidence.EmptySlotCount));
        Assert.True(comparison.IsSuccess, comparison.Message);
        Assert.Equal(samplePath, comparison.MatchedCandidatePath);
        Assert.Equal(comparison.ExpectedLegacySlotCount - 3, comparison.MissingLegacySlotCount);
        Assert.Equal("dredit-save-preview-no-changes", loadPreview.StopReason);

        var mutation = new DREditSlotMutationService(evidenceService).Mutate(
            new DREditSlotMutationRequest(evidence, 101, 11, DREditSlotMutationOperation.InvertRgb));
        var proposed = mutation.ProposedBytes.ToArray();
        var preview = savePreviewService.BuildPreview(evidence, proposed);
        var parity = new DREditMutationParityEvidenceService(evidenceService).Compare(evidence, mutation, preview, proposed);

        Assert.True(mutation.IsSuccess, mutation.Message);
        Assert.Equal(12, mutation.ChangedByteCount);
        Assert.Equal(12, preview.ChangedByteCount);
        Assert.False(preview.SaveCommandEnabled);
        Assert.Equal("dredit-save-preview-manual-confirm-required", preview.StopReason);
        Assert.True(parity.IsSuccess, parity.Message);
        Assert.Equal(1, parity.ActualChangedSlotCount);

        var dryRun = new DREditControlledSaveService(evidenceService, savePreviewService).Save(
            new DREditControlledSaveRequest(evidence, proposed, "SAVE DREDIT SAMPLE", executeWrite: false));
        var rehearsal = new DREditTestOnlyRehearsalService(evidenceService).Run(
            new DREditTestOnlyRehearsalRequest(evidence, proposed, Path.Combine(root, "rehearsal")));

        Assert.Equal("dredit-controlled-save-dry-run", dryRun.StopReason);
        Assert.False(dryRun.BackupCreated || dryRun.DestinationWritten || dryRun.LastGoodUpdated);
        Assert.True(rehearsal.IsSuccess, rehearsal.Message);
        Assert.True(rehearsal.RealSourceUnchanged);
        Assert.False(rehearsal.WritesRealSample);
        Assert.StartsWith(Path.Combine(root, "rehearsal"), rehearsal.TestOnlyDestinationPath);
        Assert.Equal(original, File.ReadAllBytes(samplePath));
        Assert.Single(Directory.GetFiles(Path.Combine(root, "Sys")));

        var report = new DREditRepresentativeSampleParityService().Evaluate(new[] { samplePath }, 1, 1);
        var enablement = new DREditProductionSaveEnablementService().Evaluate(
            report,
            parity,
            dryRun,
            rehearsal.ControlledSaveResult,
            rehearsal.RollbackRehearsal);
        var approvalState = new DREditSaveCutoverApprovalUiStateService().Evaluate(new DREditSaveCutoverApprovalUiRequest(
            enablement,
            evidence.SourcePath,
            preview.BackupPath,
            preview.DestinationPath,
            true,
            true,
            true,
            true,
            true));
        var safety = new DREditWinUiSafetyStateService().Evaluate(new DREditWinUiSafetyStateRequest(
            enablement,
            approvalState,
            rehearsal,
            dryRun,
            productionWritesDisabled: true,
            realInputDisabled: true,
            winUiSaveCommandReportedEnabled: false));

        Assert.True(enablement.CanEnableProductionSave, enablement.StopReason);
        Assert.True(enablement.WinUiSaveCommandMustRemainDisabledUntilCutover);
        Assert.True(safety.IsReadyForReview, safety.StopReason);
        Assert.False(approvalState.WinUiSaveCommandCanExecute);
        Assert.False(safety.WinUiSaveCommandCanExecute);
        Assert.True(safety.WinUiSaveCommandMustRemainDisabled);
        Assert.True(safety.ProductionWritesDisabled);
        Assert.Equal(original, File.ReadAllBytes(samplePath));
    }
}
