/*
 * Gathers the inputs of one final-switch evaluation: the pilot contract evidence, two review
 * flags, two archive flags and the three safety locks. The locks default to true, so a caller that
 * omits them leaves them disabled. Evaluate copies these values into the evidence and blocks on
 * the first false one.
 */
namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotFinalSwitchRequest
{
    public RunGuardedWin32AdapterPilotFinalSwitchRequest(
        RunGuardedWin32AdapterPilotContractEvidence pilotContractEvidence,
        bool finalSwitchImplementationReviewed,
        bool finalSwitchApprovalRecorded,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        bool realInputDisabled = true,
        bool guardedWin32AdapterDisabled = true,
        bool productionCutoverDisabled = true)
    {
        // Stored without a null check; Evaluate reports a null contract as "contract-missing"
        // instead of throwing.
        PilotContractEvidence = pilotContractEvidence;
        FinalSwitchImplementationReviewed = finalSwitchImplementationReviewed;
        FinalSwitchApprovalRecorded = finalSwitchApprovalRecorded;
        RollbackPlanArchived = rollbackPlanArchived;
        OperatorConfirmationArchived = operatorConfirmationArchived;
        RealInputDisabled = realInputDisabled;
        GuardedWin32AdapterDisabled = guardedWin32AdapterDisabled;
        ProductionCutoverDisabled = productionCutoverDisabled;
    }

    public RunGuardedWin32AdapterPilotContractEvidence PilotContractEvidence { get; }

    public bool FinalSwitchImplementationReviewed { get; }

    public bool FinalSwitchApprovalRecorded { get; }

    public bool RollbackPlanArchived { get; }

    public bool OperatorConfirmationArchived { get; }

    public bool RealInputDisabled { get; }

    public bool GuardedWin32AdapterDisabled { get; }

    public bool ProductionCutoverDisabled { get; }
}
