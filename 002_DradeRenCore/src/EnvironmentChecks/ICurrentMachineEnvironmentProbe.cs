namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// Reads the current machine's display scaling, monitor count and elevation.
/// </summary>
public interface ICurrentMachineEnvironmentProbe
{
    CurrentMachineEnvironmentObservation Observe();
}
