using DradeRen.Core.Automation;

namespace DradeRen.Core.Input;

/// <summary>
/// Mouse actions at desktop points. When allowRealInput is false, the call validates the action
/// and reports it without sending input.
/// </summary>
public interface IMouseInputService
{
    AutomationActionResult MoveTo(AutomationPoint point, bool allowRealInput);

    AutomationActionResult Click(AutomationPoint point, bool allowRealInput);
}
