using System.Globalization;

namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// Marks the matrix cases that the current machine was actually observed in as passed. Cases that
/// were not observed are left as they are, so an earlier pass survives and nothing unobserved is
/// marked.
/// </summary>
public sealed class EnvironmentSmokeMatrixCurrentMachinePrefillService
{
    public IReadOnlyList<EnvironmentSmokeMatrixCase> Prefill(
        IEnumerable<EnvironmentSmokeMatrixCase> cases,
        CurrentMachineEnvironmentObservation observation,
        bool markRouteSmoke)
    {
        List<EnvironmentSmokeMatrixCase> result = (cases ?? Array.Empty<EnvironmentSmokeMatrixCase>())
            .Where(item => item is not null)
            .ToList();
        string observedBy = $" by {observation.Source} at {observation.ObservedAt.ToString("O", CultureInfo.InvariantCulture)}.";

        // Only the three matrix scalings count; any other reading, including 0 (unknown), marks
        // no DPI case.
        string? dpiKey = observation.DpiPercent switch
        {
            100 => "dpi-100",
            125 => "dpi-125",
            150 => "dpi-150",
            _ => null
        };
        if (dpiKey is not null)
        {
            MarkObserved(result, dpiKey, $"Observed {observation.DpiPercent}% display scaling ({observation.DpiX} DPI){observedBy}");
        }

        if (observation.MonitorCount == 1)
        {
            MarkObserved(result, "single-monitor", "Observed 1 monitor" + observedBy);
        }
        else if (observation.MonitorCount > 1)
        {
            MarkObserved(result, "multi-monitor", $"Observed {observation.MonitorCount} monitors{observedBy}");
        }

        // Without a readable elevation, isAdministrator is false for "could not tell" too, so
        // neither permission case is marked.
        if (observation.PermissionKnown)
        {
            MarkObserved(
                result,
                observation.IsAdministrator ? "administrator" : "standard-user",
                (observation.IsAdministrator ? "Observed an elevated process" : "Observed a non-elevated process") + observedBy);
        }

        if (markRouteSmoke)
        {
            MarkObserved(result, "winui-route-smoke", "WinUI route reached" + observedBy);
        }

        return result;
    }

    private static void MarkObserved(List<EnvironmentSmokeMatrixCase> cases, string key, string note)
    {
        bool found = false;
        for (int index = 0; index < cases.Count; index++)
        {
            EnvironmentSmokeMatrixCase item = cases[index];
            if (string.Equals(item.Key.Trim(), key, StringComparison.OrdinalIgnoreCase))
            {
                cases[index] = new EnvironmentSmokeMatrixCase(item.Key, item.DisplayName, item.Category, item.IsRequired, passed: true, skipped: false, note);
                found = true;
            }
        }

        if (!found)
        {
            (string displayName, string category) = GetDefaultLabel(key);
            cases.Add(new EnvironmentSmokeMatrixCase(key, displayName, category, isRequired: true, passed: true, skipped: false, note));
        }
    }

    private static (string DisplayName, string Category) GetDefaultLabel(string key)
    {
        return key switch
        {
            "dpi-100" => ("DPI 100%", "DPI"),
            "dpi-125" => ("DPI 125%", "DPI"),
            "dpi-150" => ("DPI 150%", "DPI"),
            "single-monitor" => ("Single monitor", "Monitor"),
            "multi-monitor" => ("Multi monitor", "Monitor"),
            "standard-user" => ("Standard user", "Permission"),
            "administrator" => ("Administrator", "Permission"),
            _ => ("WinUI route smoke", "WinUI")
        };
    }
}
