namespace DradeRen.Core.DREdit;

public interface IDREditMutationParityEvidenceService
{
    DREditMutationParityEvidence Compare(
        DREditSampleEvidence originalEvidence,
        DREditSlotMutationResult mutation,
        DREditSavePreview savePreview,
        IReadOnlyList<byte>? proposedBytes = null);
}
