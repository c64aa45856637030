/*
 * Checks a requested capture rectangle against the virtual desktop and, only when it passes, asks
 * an image provider for the bytes, wrapping either outcome in a ScreenCaptureResult. The checks
 * run in a fixed order: the desktop bounds must be valid, then the request bounds, then the
 * request must lie within the desktop, and only then is a capture made. The first check that fails
 * returns a result with a stop-reason code and no image. One evidence id is created per call and
 * carried by every result, whether it succeeds or fails.
 */
using DradeRen.Core.Automation;

namespace DradeRen.Core.Screen;

/// <summary>
/// Screen evidence service.
/// Captures image bytes for validated target bounds; it does not store them.
/// </summary>
public sealed class SafeScreenCaptureEvidenceService : IScreenCaptureEvidenceService
{
    private readonly IDesktopBoundsProvider desktopBoundsProvider;
    private readonly IScreenImageCaptureProvider imageCaptureProvider;

    /// <summary>
    /// Each null argument falls back to its Win32 implementation, so a parameterless instance works
    /// against the real screen while tests can inject fakes.
    /// </summary>
    public SafeScreenCaptureEvidenceService(
        IDesktopBoundsProvider? desktopBoundsProvider = null,
        IScreenImageCaptureProvider? imageCaptureProvider = null)
    {
        this.desktopBoundsProvider = desktopBoundsProvider ?? new Win32DesktopBoundsProvider();
        this.imageCaptureProvider = imageCaptureProvider ?? new Win32ScreenImageCaptureProvider();
    }

    public ScreenCaptureResult PrepareEvidence(ScreenCaptureRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // The id is created before any check so that failure results carry one too.
        string evidenceId = CreateEvidenceId();
        // Desktop bounds are fetched on every call rather than kept in a field, so a later call
        // sees the current desktop.
        AutomationBounds desktopBounds = desktopBoundsProvider.GetVirtualDesktopBounds();

        if (!desktopBounds.IsValid)
        {
            return CreateFailure(
                request,
                evidenceId,
                desktopBounds,
                "desktop-bounds-unavailable",
                "Desktop bounds are unavailable, so screenshot evidence cannot be prepared safely.");
        }

        if (!request.Bounds.IsValid)
        {
            return CreateFailure(
                request,
                evidenceId,
                desktopBounds,
                "capture-bounds-unavailable",
                "No valid target bounds were available for screenshot evidence.");
        }

        // The capture provider is called only after Contains reports the target inside the desktop
        // bounds.
        if (!desktopBounds.Contains(request.Bounds))
        {
            return CreateFailure(
                request,
                evidenceId,
                desktopBounds,
                "capture-bounds-outside-desktop",
                $"Target bounds {request.Bounds} are outside the desktop bounds {desktopBounds}.");
        }

        ScreenImageCaptureResult imageResult = imageCaptureProvider.Capture(request.Bounds);
        if (!imageResult.IsSuccess)
        {
            // The provider's own stop reason is kept when it has text; a null, empty or whitespace
            // reason falls back to the generic capture-failed code.
            string stopReason = string.IsNullOrWhiteSpace(imageResult.StopReason)
                ? "screen-capture-failed"
                : imageResult.StopReason;

            return CreateFailure(
                request,
                evidenceId,
                desktopBounds,
                stopReason,
                $"Evidence {evidenceId} could not capture image bytes for {request.TargetSummary}. {imageResult.Message}");
        }

        // A success result carries an empty stop reason and the provider's bytes, content type and
        // extension as returned.
        return new ScreenCaptureResult(
            isSuccess: true,
            bounds: request.Bounds,
            message:
                $"Evidence {evidenceId} captured {imageResult.ImageBytes.Length} byte(s) for {request.TargetSummary}; bounds {request.Bounds} are inside desktop {desktopBounds}.",
            imageBytes: imageResult.ImageBytes,
            imageContentType: imageResult.ContentType,
            imageFileExtension: imageResult.FileExtension,
            evidenceId: evidenceId,
            desktopBounds: desktopBounds,
            targetTitle: request.TargetTitle,
            targetProcessName: request.TargetProcessName,
            relatedEvidenceId: request.RelatedEvidenceId,
            stopReason: string.Empty);
    }

    /// <summary>
    /// Every failure result has null image bytes and empty content type and extension, but keeps
    /// the request's bounds and target details and the desktop bounds that were checked.
    /// </summary>
    private static ScreenCaptureResult CreateFailure(
        ScreenCaptureRequest request,
        string evidenceId,
        AutomationBounds desktopBounds,
        string stopReason,
        string message)
    {
        return new ScreenCaptureResult(
            isSuccess: false,
            bounds: request.Bounds,
            message: message,
            imageBytes: null,
            imageContentType: string.Empty,
            imageFileExtension: string.Empty,
            evidenceId: evidenceId,
            desktopBounds: desktopBounds,
            targetTitle: request.TargetTitle,
            targetProcessName: request.TargetProcessName,
            relatedEvidenceId: request.RelatedEvidenceId,
            stopReason: stopReason);
    }

    private static string CreateEvidenceId()
    {
        // The id is a fixed prefix followed by local time down to milliseconds, with no
        // separators.
        return $"screen-evidence-{DateTimeOffset.Now:yyyyMMddHHmmssfff}";
    }
}
