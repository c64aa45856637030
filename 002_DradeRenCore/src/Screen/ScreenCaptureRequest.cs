/*
 * Immutable description of which screen area to capture and why, with every input normalized so no
 * property is null. FromWindowSnapshot fills it from a window snapshot's primary target and links
 * the snapshot's evidence ID.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Windows;

namespace DradeRen.Core.Screen;

public sealed class ScreenCaptureRequest
{
    public ScreenCaptureRequest(
        AutomationBounds bounds,
        string purpose,
        string targetTitle = "",
        string targetProcessName = "",
        string relatedEvidenceId = "")
    {
        Bounds = bounds ?? AutomationBounds.Empty;
        // A blank or whitespace purpose falls back to "ScreenCapture", which also covers purposes
        // passed in through FromWindowSnapshot.
        Purpose = string.IsNullOrWhiteSpace(purpose) ? "ScreenCapture" : purpose;
        TargetTitle = targetTitle ?? string.Empty;
        TargetProcessName = targetProcessName ?? string.Empty;
        RelatedEvidenceId = relatedEvidenceId ?? string.Empty;
    }

    public AutomationBounds Bounds { get; }

    public string Purpose { get; }

    public string TargetTitle { get; }

    public string TargetProcessName { get; }

    public string RelatedEvidenceId { get; }

    /// <summary>
    /// Formats "title (process)" with placeholders for blank values; for example, an empty title
    /// and process "notepad" give "(unknown title) (notepad)".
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

    public static ScreenCaptureRequest FromWindowSnapshot(WindowTargetSnapshot snapshot, string purpose)
    {
        if (snapshot is null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        // A snapshot without a primary target still yields a request, with empty bounds and blank
        // title and process, but it keeps the snapshot's evidence ID.
        var target = snapshot.PrimaryTarget;
        return new ScreenCaptureRequest(
            target?.Bounds ?? AutomationBounds.Empty,
            purpose,
            target?.Title ?? string.Empty,
            target?.ProcessName ?? string.Empty,
            snapshot.EvidenceId);
    }
}
