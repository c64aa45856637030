namespace DradeRen.Core.Automation;

public interface IDesktopBoundsProvider
{
    /// <summary>
    /// The rectangle that spans every monitor; AutomationBounds.Empty when it cannot be read.
    /// </summary>
    AutomationBounds GetVirtualDesktopBounds();
}
