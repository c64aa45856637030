using System.Runtime.InteropServices;
using DradeRen.Core.Windows;

namespace DradeRen.Core.Automation;

/// <summary>
/// Probes the Windows desktop for a mouse move without moving the mouse: the point must lie on the
/// virtual desktop, and the top-level window under it is named in the result.
/// </summary>
public sealed class AutomationProbe : IAutomationProbe
{
    private const string MouseMoveActionName = "MouseMove";
    private const uint GaRoot = 2;

    private readonly IDesktopBoundsProvider desktopBoundsProvider = new Win32DesktopBoundsProvider();

    public AutomationProbeResult CheckMouseMove(AutomationPoint targetPoint, AutomationBounds? desktopBounds = null)
    {
        AutomationBounds bounds = desktopBounds ?? desktopBoundsProvider.GetVirtualDesktopBounds();
        if (!bounds.IsValid)
        {
            return new AutomationProbeResult(
                false,
                MouseMoveActionName,
                targetPoint,
                bounds,
                null,
                "Desktop bounds are unavailable, so a mouse move cannot be checked. No input was sent.");
        }

        if (!bounds.Contains(targetPoint))
        {
            return new AutomationProbeResult(
                false,
                MouseMoveActionName,
                targetPoint,
                bounds,
                null,
                $"Mouse move to {targetPoint} is outside the desktop bounds {bounds}. No input was sent.");
        }

        string windowTitle = GetTopLevelWindowTitle(targetPoint);
        string windowText = string.IsNullOrWhiteSpace(windowTitle) ? "no titled window" : "window \"" + windowTitle + "\"";
        return new AutomationProbeResult(
            true,
            MouseMoveActionName,
            targetPoint,
            bounds,
            windowTitle,
            $"Mouse move to {targetPoint} is inside the desktop bounds {bounds} over {windowText}. No input was sent.");
    }

    private static string GetTopLevelWindowTitle(AutomationPoint point)
    {
        nint window = WindowFromPoint(new NativePoint { X = point.X, Y = point.Y });
        if (window == nint.Zero)
        {
            return string.Empty;
        }

        nint root = GetAncestor(window, GaRoot);
        if (root != nint.Zero)
        {
            window = root;
        }

        return Win32WindowTargetService.GetWindowTitle(window);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct NativePoint
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll")]
    private static extern nint WindowFromPoint(NativePoint point);

    [DllImport("user32.dll")]
    private static extern nint GetAncestor(nint hWnd, uint gaFlags);
}
