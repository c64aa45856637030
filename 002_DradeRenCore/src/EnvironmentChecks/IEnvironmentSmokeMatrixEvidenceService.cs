namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// Evaluates environment smoke matrix cases against the required DPI, monitor, permission and
/// route cases.
/// </summary>
public interface IEnvironmentSmokeMatrixEvidenceService
{
    /// <summary>
    /// The required case keys in their fixed order.
    /// </summary>
    IReadOnlyList<string> RequiredCaseKeys { get; }

    EnvironmentSmokeMatrixEvidence Evaluate(
        IEnumerable<EnvironmentSmokeMatrixCase> cases,
        bool captureGateRequested = false,
        bool inputGateRequested = false);
}
