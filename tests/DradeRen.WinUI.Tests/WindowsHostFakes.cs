/*
 * Test doubles for the Windows host services the WinUI pages use. One is a desktop with fixed
 * virtual-screen bounds, the other a window list that either always finds one LINE window or never
 * finds one.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Windows;

namespace DradeRen.WinUI.Tests;

/// <summary>Stands in for the Windows desktop (its virtual-screen bounds).</summary>
internal sealed class FakeDesktop(AutomationBounds bounds) : IDesktopBoundsProvider
{
    /// <summary>
    /// Defaults to a single 1920 by 1080 screen at the origin.
    /// </summary>
    public FakeDesktop()
        : this(new AutomationBounds(0, 0, 1920, 1080))
    {
    }

    public AutomationBounds GetVirtualDesktopBounds() => bounds;
}

/// <summary>Stands in for the Windows window list: one visible LINE window, or none.</summary>
internal sealed class FakeLineWindow(bool lineWindowFound) : IWindowTargetService
{
    private readonly WindowTarget line = new(42, "LINE", "LINE", "Qt5152QWindowIcon", new AutomationBounds(100, 100, 400, 600), true, false);

    public WindowTarget? FindByTitle(string title) => lineWindowFound ? line : null;

    /// <summary>
    /// The snapshot mirrors FindByTitle. When found, the one window is both the match and the only
    /// candidate; otherwise the list is empty and there is no match.
    /// </summary>
    public WindowTargetSnapshot SnapshotByTitle(string title) => lineWindowFound
        ? new WindowTargetSnapshot(true, title, line, new[] { line }, "Found 1 window titled " + title + ".", "window-1")
        : new WindowTargetSnapshot(false, title, null, Array.Empty<WindowTarget>(), "No window titled " + title + " was found.", "window-0");

    /// <summary>
    /// Throws, so any test that reaches a bring-to-front path fails at once.
    /// </summary>
    public WindowTargetResult BringToFront(WindowTarget target, bool dryRun) =>
        throw new InvalidOperationException("The pages under test never bring a window to the front.");
}
