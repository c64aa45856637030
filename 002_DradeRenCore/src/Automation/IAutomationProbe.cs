namespace DradeRen.Core.Automation;

/// <summary>
/// Checks desktop actions without performing them.
/// </summary>
public interface IAutomationProbe
{
    /// <summary>
    /// Checks whether a mouse move to the point would stay on the desktop. Null bounds mean the
    /// current virtual desktop is read. No input is sent.
    /// </summary>
    AutomationProbeResult CheckMouseMove(AutomationPoint targetPoint, AutomationBounds? desktopBounds = null);
}
