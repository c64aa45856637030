/*
 * Carries the inputs for a pilot comparison: five pieces of earlier evidence, each of which may be
 * null, and seven comparison and confirmation flags. The constructor stores all of them as given
 * in read-only properties.
 */
namespace DradeRen.Core.Run
{
public sealed class RunPilotComparisonRequest
{
    /// <summary>
    /// Nothing is validated here; null evidence and all-false flags are both accepted, so checking
    /// them is left to the code that consumes the request.
    /// </summary>
    public RunPilotComparisonRequest(
        RunPilotReadinessEvidence? pilotReadinessEvidence,
        RunReadinessEvidence? winUiReadinessEvidence,
        DradeRen.Core.Line.LineFriendCaptureParityGateEvidence? lineCaptureGateEvidence,
        DradeRen.Core.EnvironmentChecks.EnvironmentSmokeMatrixEvidence? environmentEvidence,
        RunRealExecutionResult? rehearsalExecution,
        bool friendListCompared,
        bool dryRunPlanCompared,
        bool environmentCompared,
        bool actionLogCompared,
        bool noBlockingDifferences,
        bool rollbackReviewed,
        bool operatorConfirmed)
    {
        PilotReadinessEvidence = pilotReadinessEvidence;
        WinUiReadinessEvidence = winUiReadinessEvidence;
        LineCaptureGateEvidence = lineCaptureGateEvidence;
        EnvironmentEvidence = environmentEvidence;
        RehearsalExecution = rehearsalExecution;
        FriendListCompared = friendListCompared;
        DryRunPlanCompared = dryRunPlanCompared;
        EnvironmentCompared = environmentCompared;
        ActionLogCompared = actionLogCompared;
        NoBlockingDifferences = noBlockingDifferences;
        RollbackReviewed = rollbackReviewed;
        OperatorConfirmed = operatorConfirmed;
    }

    /// <summary>
    /// Each property returns exactly what was passed to the constructor, including null.
    /// </summary>
    public RunPilotReadinessEvidence? PilotReadinessEvidence { get; }
    public RunReadinessEvidence? WinUiReadinessEvidence { get; }
    public DradeRen.Core.Line.LineFriendCaptureParityGateEvidence? LineCaptureGateEvidence { get; }
    public DradeRen.Core.EnvironmentChecks.EnvironmentSmokeMatrixEvidence? EnvironmentEvidence { get; }
    public RunRealExecutionResult? RehearsalExecution { get; }
    /// <summary>
    /// The seven flags are plain stored booleans with no derived logic.
    /// </summary>
    public bool FriendListCompared { get; }
    public bool DryRunPlanCompared { get; }
    public bool EnvironmentCompared { get; }
    public bool ActionLogCompared { get; }
    public bool NoBlockingDifferences { get; }
    public bool RollbackReviewed { get; }
    public bool OperatorConfirmed { get; }
}
}
