using System.Runtime.InteropServices;

namespace DradeRen.Core.Automation;

/// <summary>
/// Reads the virtual desktop (all monitors) from user32 system metrics.
/// </summary>
public sealed class Win32DesktopBoundsProvider : IDesktopBoundsProvider
{
    private const int SmXVirtualScreen = 76;
    private const int SmYVirtualScreen = 77;
    private const int SmCxVirtualScreen = 78;
    private const int SmCyVirtualScreen = 79;

    public AutomationBounds GetVirtualDesktopBounds()
    {
        var width = GetSystemMetrics(SmCxVirtualScreen);
        var height = GetSystemMetrics(SmCyVirtualScreen);
        // GetSystemMetrics returns 0 on failure, so a zero size means the desktop is unknown.
        if (width <= 0 || height <= 0)
        {
            return AutomationBounds.Empty;
        }

        return new AutomationBounds(
            GetSystemMetrics(SmXVirtualScreen),
            GetSystemMetrics(SmYVirtualScreen),
            width,
            height);
    }

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int nIndex);
}
