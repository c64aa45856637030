namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// One reading of the current machine. A DPI or monitor count of 0 means the value could not be
/// read; IsAdministrator means something only when PermissionKnown is true.
/// </summary>
public sealed class CurrentMachineEnvironmentObservation
{
    public CurrentMachineEnvironmentObservation(
        DateTimeOffset observedAt,
        int dpiPercent,
        int dpiX,
        int monitorCount,
        bool isAdministrator,
        string source,
        bool permissionKnown)
    {
        ObservedAt = observedAt;
        DpiPercent = dpiPercent;
        DpiX = dpiX;
        MonitorCount = monitorCount;
        IsAdministrator = isAdministrator;
        Source = source ?? string.Empty;
        PermissionKnown = permissionKnown;
    }

    public DateTimeOffset ObservedAt { get; }

    public int DpiPercent { get; }

    public int DpiX { get; }

    public int MonitorCount { get; }

    public bool IsAdministrator { get; }

    public string Source { get; }

    public bool PermissionKnown { get; }
}
