using DradeRen.Core.Automation;

namespace DradeRen.Core.Line;

/// <summary>
/// One read-only LINE plan step. Dry-run steps are never desktop actions.
/// </summary>
public sealed class LineDryRunStep
{
    /// <summary>
    /// Order is clamped to at least 1, and a blank action name gets a generic label.
    /// </summary>
    public LineDryRunStep(int order, string actionName, AutomationActionStatus status, string message)
    {
        Order = order < 1 ? 1 : order;
        ActionName = string.IsNullOrWhiteSpace(actionName) ? "LINE dry-run step" : actionName;
        Status = status;
        Message = message ?? string.Empty;
    }

    public int Order { get; }

    public string ActionName { get; }

    public AutomationActionStatus Status { get; }

    public string Message { get; }
}
