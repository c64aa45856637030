namespace DradeRen.Core.DREdit;

public interface IDREditSavePreviewService
{
    DREditSavePreview BuildPreview(
        DREditSampleEvidence evidence,
        IReadOnlyList<byte>? proposedBytes = null,
        DateTimeOffset? timestamp = null,
        string destinationPath = "");
}
