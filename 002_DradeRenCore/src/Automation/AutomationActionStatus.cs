/*
 * Lists the four ways an automation action can end.
 */
namespace DradeRen.Core.Automation;

public enum AutomationActionStatus
{
    Succeeded,
    Skipped,
    Blocked,
    Failed
}
