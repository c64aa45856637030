namespace DradeRen.Core.Line;

/// <summary>
/// Builds the read-only LINE friends scan plan.
/// </summary>
public interface ILineDryRunService
{
    LineDryRunResult BuildPlan(LineDryRunRequest request);
}
