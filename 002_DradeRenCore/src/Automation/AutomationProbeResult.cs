namespace DradeRen.Core.Automation;

/// <summary>
/// Outcome of a probe: whether the action at the target point is allowed on the checked desktop.
/// Null text becomes empty and null bounds become AutomationBounds.Empty.
/// </summary>
public sealed class AutomationProbeResult
{
    public AutomationProbeResult(
        bool isAllowed,
        string actionName,
        AutomationPoint targetPoint,
        AutomationBounds desktopBounds,
        string? targetWindowTitle,
        string diagnosticMessage)
    {
        IsAllowed = isAllowed;
        ActionName = actionName ?? string.Empty;
        TargetPoint = targetPoint;
        DesktopBounds = desktopBounds ?? AutomationBounds.Empty;
        TargetWindowTitle = targetWindowTitle ?? string.Empty;
        DiagnosticMessage = diagnosticMessage ?? string.Empty;
    }

    public bool IsAllowed { get; }

    public string ActionName { get; }

    public AutomationPoint TargetPoint { get; }

    public AutomationBounds DesktopBounds { get; }

    /// <summary>
    /// Title of the top-level window under the target point; empty when none was found.
    /// </summary>
    public string TargetWindowTitle { get; }

    public string DiagnosticMessage { get; }
}
