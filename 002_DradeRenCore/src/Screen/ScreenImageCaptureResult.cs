/*
 * Raw result of an image capture provider: a success flag, image bytes with their content type and
 * file extension, a message and a stop reason. Null inputs become empty values, so HasImage is
 * true only when non-empty bytes were supplied.
 */
namespace DradeRen.Core.Screen;

public sealed class ScreenImageCaptureResult
{
    public ScreenImageCaptureResult(
        bool isSuccess,
        byte[]? imageBytes,
        string message,
        string contentType = "",
        string fileExtension = "",
        string stopReason = "")
    {
        IsSuccess = isSuccess;
        ImageBytes = imageBytes ?? Array.Empty<byte>();
        Message = message ?? string.Empty;
        ContentType = contentType ?? string.Empty;
        FileExtension = fileExtension ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public byte[] ImageBytes { get; }

    public bool HasImage => ImageBytes.Length > 0;

    public string Message { get; }

    public string ContentType { get; }

    public string FileExtension { get; }

    public string StopReason { get; }
}
