/*
 * Holds the shell's fixed set of navigation routes, each pairing a tag with a display name and
 * page type, and exposes them in declared order plus a case-sensitive lookup from tag to page
 * type.
 */
using DradeRen.WinUI.Pages;

namespace DradeRen.WinUI;

internal sealed record ShellPageRoute(string Tag, string DisplayName, Type PageType);

internal static class ShellPageRoutes
{
    private static readonly ShellPageRoute[] RouteList =
    {
        new("run", "Run", typeof(RunPage)),
        new("dashboard", "Status", typeof(DashboardPage)),
        new("lineFriends", "LINE Friends", typeof(LineFriendsPage)),
        new("drEdit", "DREdit", typeof(DREditPage)),
        new("robotSettings", "Robot", typeof(RobotSettingsPage)),
        new("screenSettings", "Screen", typeof(ScreenSettingsPage)),
        new("migrationEvidence", "Evidence", typeof(MigrationEvidencePage)),
        new("license", "License", typeof(LicensePage)),
        new("diagnostics", "Diagnostics", typeof(DiagnosticsPage)),
        new("help", "Help", typeof(HelpPage))
    };

    /// <summary>
    /// Built once from the list with ordinal comparison, so tags must match exactly, including
    /// case; a duplicate tag in the list would make ToDictionary throw during static
    /// initialization.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, ShellPageRoute> RoutesByTag =
        RouteList.ToDictionary(
            route => route.Tag,
            route => route,
            StringComparer.Ordinal);

    public static IReadOnlyList<ShellPageRoute> All => RouteList;

    public static bool TryGetPageType(string tag, out Type pageType)
    {
        if (RoutesByTag.TryGetValue(tag, out ShellPageRoute? route))
        {
            pageType = route.PageType;
            return true;
        }

        // On a miss the out value is typeof(object), not a page type, so callers must check the
        // return value.
        pageType = typeof(object);
        return false;
    }
}
