/*
 * Declares finding a window by title, which may return null, snapshotting it by title, and
 * bringing a target to the front, optionally as a dry run.
 */
using DradeRen.Core.Windows;

namespace DradeRen.Core.Windows;

public interface IWindowTargetService
{
    WindowTarget? FindByTitle(string title);

    WindowTargetSnapshot SnapshotByTitle(string title);

    WindowTargetResult BringToFront(WindowTarget target, bool dryRun);
}
