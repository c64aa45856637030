/*
 * Carries the result of one final-switch evaluation: the review outcome, the pilot contract
 * readiness it was based on, the request's review and archive flags, the safety-lock values, the
 * checklist and a derived evidence ID. The final switch service fills it in. The enablement review
 * status service accepts it as final-switch evidence only with CanRequestPilotFinalSwitchReview,
 * the review-only, implemented and approved flags, a blank StopReason and a non-blank EvidenceId.
 * All values are fixed at construction.
 */
namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotFinalSwitchEvidence
{
    public RunGuardedWin32AdapterPilotFinalSwitchEvidence(
        bool canRequestPilotFinalSwitchReview,
        bool finalSwitchReviewOnly,
        bool finalSwitchImplemented,
        bool finalSwitchApproved,
        bool pilotEnabled,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool guardedWin32AdapterMustRemainDisabled,
        bool productionCutoverMustRemainDisabled,
        bool realInputDisabled,
        bool guardedWin32AdapterDisabled,
        bool productionCutoverDisabled,
        bool pilotContractReady,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        string pilotContractEvidenceId,
        string pilotContractStopReason,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        // Booleans are stored as given, with no cross-checks, so agreement between
        // CanRequestPilotFinalSwitchReview and StopReason depends on the producer. Evaluate sets
        // the flag true exactly when StopReason is blank.
        CanRequestPilotFinalSwitchReview = canRequestPilotFinalSwitchReview;
        FinalSwitchReviewOnly = finalSwitchReviewOnly;
        FinalSwitchImplemented = finalSwitchImplemented;
        FinalSwitchApproved = finalSwitchApproved;
        PilotEnabled = pilotEnabled;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        GuardedWin32AdapterMustRemainDisabled = guardedWin32AdapterMustRemainDisabled;
        ProductionCutoverMustRemainDisabled = productionCutoverMustRemainDisabled;
        RealInputDisabled = realInputDisabled;
        GuardedWin32AdapterDisabled = guardedWin32AdapterDisabled;
        ProductionCutoverDisabled = productionCutoverDisabled;
        PilotContractReady = pilotContractReady;
        RollbackPlanArchived = rollbackPlanArchived;
        OperatorConfirmationArchived = operatorConfirmationArchived;
        PilotContractEvidenceId = pilotContractEvidenceId ?? string.Empty;
        PilotContractStopReason = pilotContractStopReason ?? string.Empty;
        // The list is kept as given rather than copied; null becomes an empty array.
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanRequestPilotFinalSwitchReview { get; }

    public bool FinalSwitchReviewOnly { get; }

    public bool FinalSwitchImplemented { get; }

    public bool FinalSwitchApproved { get; }

    /// <summary>
    /// Evaluate always writes false here and into WinUiStartCommandCanExecute, and true into the
    /// three lock-requirement flags. The enablement status service rejects evidence where any of
    /// these differ.
    /// </summary>
    public bool PilotEnabled { get; }

    public bool WinUiStartCommandCanExecute { get; }

    public bool WinUiRealInputMustRemainDisabled { get; }

    public bool GuardedWin32AdapterMustRemainDisabled { get; }

    public bool ProductionCutoverMustRemainDisabled { get; }

    public bool RealInputDisabled { get; }

    public bool GuardedWin32AdapterDisabled { get; }

    public bool ProductionCutoverDisabled { get; }

    public bool PilotContractReady { get; }

    public bool RollbackPlanArchived { get; }

    public bool OperatorConfirmationArchived { get; }

    public string PilotContractEvidenceId { get; }

    public string PilotContractStopReason { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    /// <summary>
    /// Empty when the review can be requested; otherwise it holds the reason code of the first
    /// failing check in the final switch service.
    /// </summary>
    public string StopReason { get; }
}
