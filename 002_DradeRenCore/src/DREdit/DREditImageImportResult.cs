/*
 * Immutable image-import outcome: null strings become empty, width, height and file length are
 * clamped at zero, and the RGB bytes are copied into a new array that is empty when none are
 * given.
 */
namespace DradeRen.Core.DREdit;

public sealed class DREditImageImportResult
{
    public DREditImageImportResult(
        bool isSuccess,
        string message,
        string sourcePath,
        int width,
        int height,
        long fileLength,
        string contentType,
        string evidenceId,
        string stopReason,
        IReadOnlyList<byte>? rgbBytes = null)
    {
        // The copy is made once and used for both RgbBytes and RgbByteCount, so the count always
        // equals the stored array's length.
        var normalizedRgbBytes = rgbBytes?.ToArray() ?? Array.Empty<byte>();
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        SourcePath = sourcePath ?? string.Empty;
        Width = Math.Max(0, width);
        Height = Math.Max(0, height);
        FileLength = Math.Max(0, fileLength);
        ContentType = contentType ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        RgbBytes = normalizedRgbBytes;
        RgbByteCount = normalizedRgbBytes.Length;
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public string SourcePath { get; }

    public int Width { get; }

    public int Height { get; }

    public long FileLength { get; }

    public string ContentType { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public int RgbByteCount { get; }

    public IReadOnlyList<byte> RgbBytes { get; }
}
