/*
 * Immutable outcome of a screen capture that pairs the captured image with the bounds, target
 * details and evidence IDs it relates to. The constructor turns every null argument into an empty
 * value, so callers can read any property without null checks. IsSuccess is stored as given and is
 * not derived from whether image bytes are present.
 */
using DradeRen.Core.Automation;

namespace DradeRen.Core.Screen;

public sealed class ScreenCaptureResult
{
    public ScreenCaptureResult(
        bool isSuccess,
        AutomationBounds bounds,
        string message,
        byte[]? imageBytes = null,
        string imageContentType = "",
        string imageFileExtension = "",
        string evidenceId = "",
        AutomationBounds? desktopBounds = null,
        string targetTitle = "",
        string targetProcessName = "",
        string relatedEvidenceId = "",
        string stopReason = "")
    {
        IsSuccess = isSuccess;
        Bounds = bounds ?? AutomationBounds.Empty;
        Message = message ?? string.Empty;
        // The byte array is never null, so HasImage can test its length directly.
        ImageBytes = imageBytes ?? Array.Empty<byte>();
        ImageContentType = imageContentType ?? string.Empty;
        ImageFileExtension = imageFileExtension ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        // The desktop bounds are optional; when they are omitted, DesktopBounds is
        // AutomationBounds.Empty rather than null.
        DesktopBounds = desktopBounds ?? AutomationBounds.Empty;
        TargetTitle = targetTitle ?? string.Empty;
        TargetProcessName = targetProcessName ?? string.Empty;
        RelatedEvidenceId = relatedEvidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public AutomationBounds Bounds { get; }

    public AutomationBounds DesktopBounds { get; }

    public string Message { get; }

    public byte[] ImageBytes { get; }

    public bool HasImage => ImageBytes.Length > 0;

    public string ImageContentType { get; }

    public string ImageFileExtension { get; }

    public string EvidenceId { get; }

    public string TargetTitle { get; }

    public string TargetProcessName { get; }

    public string RelatedEvidenceId { get; }

    public string StopReason { get; }

    /// <summary>
    /// Uses the same "title (process)" format as ScreenCaptureRequest.TargetSummary, with the same
    /// placeholders for blank values.
    /// </summary>
    public string TargetSummary
    {
        get
        {
            var title = string.IsNullOrWhiteSpace(TargetTitle) ? "(unknown title)" : TargetTitle;
            var process = string.IsNullOrWhiteSpace(TargetProcessName) ? "unknown process" : TargetProcessName;
            return title + " (" + process + ")";
        }
    }
}
