/*
 * Holds, without computing anything, the result of a guarded Win32 adapter pilot-contract review:
 * whether review can be requested, the pilot and disable flags, each gate and review check, the
 * preflight id and stop reason, checklist lines, a message, an evidence id and a stop reason. The
 * constructor stores every flag exactly as passed and only replaces null text and a null checklist
 * with empty values, so readers can use the strings and the list without null checks. All
 * properties are get-only, so an instance cannot change after construction.
 */
namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotContractEvidence
{
    public RunGuardedWin32AdapterPilotContractEvidence(
        bool canRequestPilotContractReview,
        bool pilotContractReviewOnly,
        bool pilotEnabled,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool guardedWin32AdapterMustRemainDisabled,
        bool productionCutoverMustRemainDisabled,
        bool realInputDisabled,
        bool guardedWin32AdapterDisabled,
        bool productionCutoverDisabled,
        bool preflightReady,
        bool gate2OperatorEvidenceReady,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool pilotImplementationReviewed,
        bool rollbackPlanReviewed,
        bool operatorConfirmationRecorded,
        string preflightEvidenceId,
        string preflightStopReason,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        // No consistency rule is enforced between flags; for example, PilotEnabled and
        // PilotContractReviewOnly may both be true if the caller passes them that way.
        CanRequestPilotContractReview = canRequestPilotContractReview;
        PilotContractReviewOnly = pilotContractReviewOnly;
        PilotEnabled = pilotEnabled;
        // The "must remain disabled" requirements are stored separately from the "disabled" state
        // flags, so a caller that needs both must compare each pair itself.
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        GuardedWin32AdapterMustRemainDisabled = guardedWin32AdapterMustRemainDisabled;
        ProductionCutoverMustRemainDisabled = productionCutoverMustRemainDisabled;
        RealInputDisabled = realInputDisabled;
        GuardedWin32AdapterDisabled = guardedWin32AdapterDisabled;
        ProductionCutoverDisabled = productionCutoverDisabled;
        PreflightReady = preflightReady;
        Gate2OperatorEvidenceReady = gate2OperatorEvidenceReady;
        Gate8FormalCutoverReady = gate8FormalCutoverReady;
        Gate8ApprovalReady = gate8ApprovalReady;
        Gate8FinalReviewerSignoffArchived = gate8FinalReviewerSignoffArchived;
        PilotImplementationReviewed = pilotImplementationReviewed;
        RollbackPlanReviewed = rollbackPlanReviewed;
        OperatorConfirmationRecorded = operatorConfirmationRecorded;
        // Null strings become empty strings here rather than causing an exception, so a blank id
        // or stop reason cannot be told apart from a missing one.
        PreflightEvidenceId = preflightEvidenceId ?? string.Empty;
        PreflightStopReason = preflightStopReason ?? string.Empty;
        // The empty collection expression gives a null checklist an empty list, so callers can
        // enumerate ChecklistLines directly.
        ChecklistLines = checklistLines ?? [];
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanRequestPilotContractReview { get; }
    public bool PilotContractReviewOnly { get; }
    public bool PilotEnabled { get; }
    public bool WinUiStartCommandCanExecute { get; }
    public bool WinUiRealInputMustRemainDisabled { get; }
    public bool GuardedWin32AdapterMustRemainDisabled { get; }
    public bool ProductionCutoverMustRemainDisabled { get; }
    public bool RealInputDisabled { get; }
    public bool GuardedWin32AdapterDisabled { get; }
    public bool ProductionCutoverDisabled { get; }
    public bool PreflightReady { get; }
    public bool Gate2OperatorEvidenceReady { get; }
    public bool Gate8FormalCutoverReady { get; }
    public bool Gate8ApprovalReady { get; }
    public bool Gate8FinalReviewerSignoffArchived { get; }
    public bool PilotImplementationReviewed { get; }
    public bool RollbackPlanReviewed { get; }
    public bool OperatorConfirmationRecorded { get; }
    public string PreflightEvidenceId { get; }
    public string PreflightStopReason { get; }
    public IReadOnlyList<string> ChecklistLines { get; }
    public string Message { get; }
    public string EvidenceId { get; }
    public string StopReason { get; }
}
