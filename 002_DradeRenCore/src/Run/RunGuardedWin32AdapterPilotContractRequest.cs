/*
 * Carries the inputs for a pilot-contract review: optional preflight evidence, seven gate and
 * review booleans that every caller must supply, and three disable flags that default to true.
 */
namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotContractRequest
{
    /// <summary>
    /// Callers that omit the last three arguments get real input, the adapter and production
    /// cutover all marked disabled.
    /// </summary>
    public RunGuardedWin32AdapterPilotContractRequest(
        RunGuardedWin32AdapterPreflightEvidence? preflightEvidence,
        bool gate2OperatorEvidenceReady,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool pilotImplementationReviewed,
        bool rollbackPlanReviewed,
        bool operatorConfirmationRecorded,
        bool realInputDisabled = true,
        bool guardedWin32AdapterDisabled = true,
        bool productionCutoverDisabled = true)
    {
        // The preflight evidence may be null; the constructor stores every value unchanged and
        // does no validation.
        PreflightEvidence = preflightEvidence;
        Gate2OperatorEvidenceReady = gate2OperatorEvidenceReady;
        Gate8FormalCutoverReady = gate8FormalCutoverReady;
        Gate8ApprovalReady = gate8ApprovalReady;
        Gate8FinalReviewerSignoffArchived = gate8FinalReviewerSignoffArchived;
        PilotImplementationReviewed = pilotImplementationReviewed;
        RollbackPlanReviewed = rollbackPlanReviewed;
        OperatorConfirmationRecorded = operatorConfirmationRecorded;
        RealInputDisabled = realInputDisabled;
        GuardedWin32AdapterDisabled = guardedWin32AdapterDisabled;
        ProductionCutoverDisabled = productionCutoverDisabled;
    }

    public RunGuardedWin32AdapterPreflightEvidence? PreflightEvidence { get; }
    public bool Gate2OperatorEvidenceReady { get; }
    public bool Gate8FormalCutoverReady { get; }
    public bool Gate8ApprovalReady { get; }
    public bool Gate8FinalReviewerSignoffArchived { get; }
    public bool PilotImplementationReviewed { get; }
    public bool RollbackPlanReviewed { get; }
    public bool OperatorConfirmationRecorded { get; }
    public bool RealInputDisabled { get; }
    public bool GuardedWin32AdapterDisabled { get; }
    public bool ProductionCutoverDisabled { get; }
}
