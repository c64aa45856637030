using DradeRen.Core.Automation;

namespace DradeRen.Core.Windows;

/// <summary>
/// One top-level window as found by a read-only scan. Null text becomes empty and null bounds
/// become AutomationBounds.Empty.
/// </summary>
public sealed class WindowTarget
{
    public WindowTarget(
        nint handle,
        string title,
        string processName,
        string className,
        AutomationBounds bounds,
        bool isVisible,
        bool isMinimized)
    {
        Handle = handle;
        Title = title ?? string.Empty;
        ProcessName = processName ?? string.Empty;
        ClassName = className ?? string.Empty;
        Bounds = bounds ?? AutomationBounds.Empty;
        IsVisible = isVisible;
        IsMinimized = isMinimized;
    }

    public nint Handle { get; }

    public string Title { get; }

    public string ProcessName { get; }

    public string ClassName { get; }

    public AutomationBounds Bounds { get; }

    public bool IsVisible { get; }

    public bool IsMinimized { get; }
}
