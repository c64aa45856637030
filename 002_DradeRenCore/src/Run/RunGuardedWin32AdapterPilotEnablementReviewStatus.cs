/*
 * Holds a fixed snapshot of whether the guarded Win32 adapter pilot enablement review may be
 * requested. It combines pilot contract and final-switch readiness with the archive flags and the
 * three safety locks: real input, guarded adapter and production cutover. The constructor turns
 * null strings into empty strings and a null checklist into an empty array. The status service
 * builds one instance per call, and readiness is read through the computed property, which repeats
 * the service's gate instead of relying on Message.
 */
namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotEnablementReviewStatus
{
    public RunGuardedWin32AdapterPilotEnablementReviewStatus(
        string statusSource,
        bool pilotContractReady,
        string pilotContractEvidenceId,
        string pilotContractStopReason,
        bool pilotFinalSwitchReady,
        string pilotFinalSwitchEvidenceId,
        string pilotFinalSwitchStopReason,
        bool finalEnablementSwitchImplemented,
        bool finalEnablementSwitchApproved,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        bool realInputDisabled,
        bool guardedWin32AdapterDisabled,
        bool productionCutoverDisabled,
        string stopReason,
        string message,
        IEnumerable<string>? checklistLines = null)
    {
        StatusSource = statusSource ?? string.Empty;
        PilotContractReady = pilotContractReady;
        PilotContractEvidenceId = pilotContractEvidenceId ?? string.Empty;
        PilotContractStopReason = pilotContractStopReason ?? string.Empty;
        PilotFinalSwitchReady = pilotFinalSwitchReady;
        PilotFinalSwitchEvidenceId = pilotFinalSwitchEvidenceId ?? string.Empty;
        PilotFinalSwitchStopReason = pilotFinalSwitchStopReason ?? string.Empty;
        FinalEnablementSwitchImplemented = finalEnablementSwitchImplemented;
        FinalEnablementSwitchApproved = finalEnablementSwitchApproved;
        RollbackPlanArchived = rollbackPlanArchived;
        OperatorConfirmationArchived = operatorConfirmationArchived;
        RealInputDisabled = realInputDisabled;
        GuardedWin32AdapterDisabled = guardedWin32AdapterDisabled;
        ProductionCutoverDisabled = productionCutoverDisabled;
        StopReason = stopReason ?? string.Empty;
        Message = message ?? string.Empty;
        // ToArray takes a copy of the sequence passed in, so a lazy query is evaluated once here
        // and later changes to the caller's collection do not reach this status.
        ChecklistLines = (checklistLines ?? Array.Empty<string>()).ToArray();
    }

    public string StatusSource { get; }

    public bool PilotContractReady { get; }

    public string PilotContractEvidenceId { get; }

    public string PilotContractStopReason { get; }

    public bool PilotFinalSwitchReady { get; }

    public string PilotFinalSwitchEvidenceId { get; }

    public string PilotFinalSwitchStopReason { get; }

    public bool FinalEnablementSwitchImplemented { get; }

    public bool FinalEnablementSwitchApproved { get; }

    public bool RollbackPlanArchived { get; }

    public bool OperatorConfirmationArchived { get; }

    public bool RealInputDisabled { get; }

    public bool GuardedWin32AdapterDisabled { get; }

    public bool ProductionCutoverDisabled { get; }

    /// <summary>
    /// Empty when the caller passed null or empty text; any non-blank text blocks the review
    /// through the property below.
    /// </summary>
    public string StopReason { get; }

    public string Message { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    /// <summary>
    /// True only when every flag holds and StopReason is blank. For instances built by the status
    /// service this matches the service's own ready decision, because an empty stop reason there
    /// can only come after all these flags passed. A caller that constructs a status directly with
    /// a false flag gets false here even if StopReason is blank.
    /// </summary>
    public bool CanRequestPilotEnablementReviewInputs =>
        PilotContractReady &&
        PilotFinalSwitchReady &&
        FinalEnablementSwitchImplemented &&
        FinalEnablementSwitchApproved &&
        RollbackPlanArchived &&
        OperatorConfirmationArchived &&
        RealInputDisabled &&
        GuardedWin32AdapterDisabled &&
        ProductionCutoverDisabled &&
        string.IsNullOrWhiteSpace(StopReason);
}
