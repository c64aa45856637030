/*
 * Holds the inputs for requesting a pilot final-switch review, together with the Gate8 formal
 * cutover evidence they rest on. That evidence covers the summary path, whether it loaded, its
 * readiness, approval, signoff and cutover flags, and its stop reason; the four final-switch
 * review and archive flags sit beside it. Strings are normalized to empty, the checklist is copied
 * into a new array, and readiness is read through the computed property.
 */
namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotFinalSwitchStatus
{
    public RunGuardedWin32AdapterPilotFinalSwitchStatus(
        string statusSource,
        string gate8SummaryPath,
        bool gate8EvidenceLoaded,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool gate8FormalCutoverAllowed,
        bool gate8CanRequestFormalCutover,
        bool finalSwitchImplementationReviewed,
        bool finalSwitchApprovalRecorded,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        string gate8StopReason,
        string stopReason,
        string message,
        IEnumerable<string>? checklistLines = null)
    {
        StatusSource = statusSource ?? string.Empty;
        Gate8SummaryPath = gate8SummaryPath ?? string.Empty;
        Gate8EvidenceLoaded = gate8EvidenceLoaded;
        Gate8FormalCutoverReady = gate8FormalCutoverReady;
        Gate8ApprovalReady = gate8ApprovalReady;
        Gate8FinalReviewerSignoffArchived = gate8FinalReviewerSignoffArchived;
        Gate8FormalCutoverAllowed = gate8FormalCutoverAllowed;
        Gate8CanRequestFormalCutover = gate8CanRequestFormalCutover;
        FinalSwitchImplementationReviewed = finalSwitchImplementationReviewed;
        FinalSwitchApprovalRecorded = finalSwitchApprovalRecorded;
        RollbackPlanArchived = rollbackPlanArchived;
        OperatorConfirmationArchived = operatorConfirmationArchived;
        Gate8StopReason = gate8StopReason ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        Message = message ?? string.Empty;
        // ToArray copies the sequence, so a lazy query is evaluated once here and later changes to
        // the caller's collection do not reach this status.
        ChecklistLines = (checklistLines ?? Array.Empty<string>()).ToArray();
    }

    public string StatusSource { get; }

    public string Gate8SummaryPath { get; }

    public bool Gate8EvidenceLoaded { get; }

    public bool Gate8FormalCutoverReady { get; }

    public bool Gate8ApprovalReady { get; }

    public bool Gate8FinalReviewerSignoffArchived { get; }

    public bool Gate8FormalCutoverAllowed { get; }

    public bool Gate8CanRequestFormalCutover { get; }

    public bool FinalSwitchImplementationReviewed { get; }

    public bool FinalSwitchApprovalRecorded { get; }

    public bool RollbackPlanArchived { get; }

    public bool OperatorConfirmationArchived { get; }

    public string Gate8StopReason { get; }

    public string StopReason { get; }

    public string Message { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    /// <summary>
    /// Of the Gate8 values only Gate8CanRequestFormalCutover is read. Gate8EvidenceLoaded, the
    /// other Gate8 flags and Gate8StopReason are carried but do not affect this result. A non-blank
    /// StopReason blocks even when every flag is true.
    /// </summary>
    public bool CanRequestPilotFinalSwitchReviewInputs =>
        Gate8CanRequestFormalCutover &&
        FinalSwitchImplementationReviewed &&
        FinalSwitchApprovalRecorded &&
        RollbackPlanArchived &&
        OperatorConfirmationArchived &&
        string.IsNullOrWhiteSpace(StopReason);
}
