/*
 * Bundles the inputs for a run pilot readiness check: four upstream evidence and result objects,
 * plus six booleans for manual reviews and operator confirmation. Every value is set once in the
 * constructor and exposed read-only.
 */
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Line;

namespace DradeRen.Core.Run;

public sealed class RunPilotReadinessRequest
{
    /// <summary>
    /// Stores each argument as given, with no null checks or validation.
    /// </summary>
    public RunPilotReadinessRequest(
        RunInputCutoverApprovalEvidence inputCutoverApprovalEvidence,
        LineFriendCaptureParityGateEvidence lineCaptureGateEvidence,
        EnvironmentSmokeMatrixEvidence environmentEvidence,
        RunRealExecutionResult rehearsalExecution,
        bool winFormsBaselineReviewed,
        bool winUiDryRunReviewed,
        bool actionLogReviewed,
        bool rollbackPlanReviewed,
        bool evidenceDifferencesResolved,
        bool operatorConfirmed)
    {
        InputCutoverApprovalEvidence = inputCutoverApprovalEvidence;
        LineCaptureGateEvidence = lineCaptureGateEvidence;
        EnvironmentEvidence = environmentEvidence;
        RehearsalExecution = rehearsalExecution;
        WinFormsBaselineReviewed = winFormsBaselineReviewed;
        WinUiDryRunReviewed = winUiDryRunReviewed;
        ActionLogReviewed = actionLogReviewed;
        RollbackPlanReviewed = rollbackPlanReviewed;
        EvidenceDifferencesResolved = evidenceDifferencesResolved;
        OperatorConfirmed = operatorConfirmed;
    }

    public RunInputCutoverApprovalEvidence InputCutoverApprovalEvidence { get; }
    public LineFriendCaptureParityGateEvidence LineCaptureGateEvidence { get; }
    public EnvironmentSmokeMatrixEvidence EnvironmentEvidence { get; }
    public RunRealExecutionResult RehearsalExecution { get; }
    /// <summary>
    /// These six flags have the same names as the reviewed and confirmed flags written to the
    /// readiness summary file.
    /// </summary>
    public bool WinFormsBaselineReviewed { get; }
    public bool WinUiDryRunReviewed { get; }
    public bool ActionLogReviewed { get; }
    public bool RollbackPlanReviewed { get; }
    public bool EvidenceDifferencesResolved { get; }
    public bool OperatorConfirmed { get; }
}
