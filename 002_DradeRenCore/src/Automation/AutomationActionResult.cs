/*
 * Records how one automation action ended: the two static factories fix the status to Succeeded or
 * Blocked and pass everything else to the private constructor, so callers cannot build a result
 * any other way.
 */
namespace DradeRen.Core.Automation;

/// <summary>
/// Outcome of one automation action. Null text becomes empty and null bounds become
/// AutomationBounds.Empty.
/// </summary>
public sealed class AutomationActionResult
{
    /// <summary>
    /// Private so every instance comes from a factory; unlike the bounds, TargetPoint is kept
    /// exactly as given, so a null point stays null.
    /// </summary>
    private AutomationActionResult(
        AutomationActionStatus status,
        string actionName,
        string message,
        AutomationPoint? targetPoint,
        AutomationBounds? targetBounds)
    {
        Status = status;
        ActionName = actionName ?? string.Empty;
        Message = message ?? string.Empty;
        TargetPoint = targetPoint;
        TargetBounds = targetBounds ?? AutomationBounds.Empty;
    }

    public AutomationActionStatus Status { get; }

    /// <summary>
    /// Only Succeeded counts here; Blocked, Skipped and Failed all give false.
    /// </summary>
    public bool IsSuccess => Status == AutomationActionStatus.Succeeded;

    public string ActionName { get; }

    public string Message { get; }

    public AutomationPoint? TargetPoint { get; }

    public AutomationBounds TargetBounds { get; }

    public static AutomationActionResult Succeeded(string actionName, string message, AutomationPoint? targetPoint, AutomationBounds? targetBounds)
    {
        return new AutomationActionResult(AutomationActionStatus.Succeeded, actionName, message, targetPoint, targetBounds);
    }

    /// <summary>
    /// Same as Succeeded except for the status, so IsSuccess is false.
    /// </summary>
    public static AutomationActionResult Blocked(string actionName, string message, AutomationPoint? targetPoint, AutomationBounds? targetBounds)
    {
        return new AutomationActionResult(AutomationActionStatus.Blocked, actionName, message, targetPoint, targetBounds);
    }
}
