/*
 * Immutable snapshot of the inputs gathered for the pilot contract. It holds Gate 2 and Gate 8
 * readiness flags, the three operator review flags, source and summary text, the stop reason, a
 * message and checklist lines. The status service fills it, and CanRequestPilotContractInputs
 * re-derives readiness from the stored flags and stop reason.
 */
namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotContractStatus
{
    /// <summary>
    /// Null strings are stored as empty strings and a null checklist as an empty array, so every
    /// property is non-null after construction.
    /// </summary>
    public RunGuardedWin32AdapterPilotContractStatus(
        string? statusSource,
        string? gate8SummaryPath,
        bool gate2OperatorEvidenceReady,
        bool gate8EvidenceLoaded,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool gate8FormalCutoverAllowed,
        bool gate8CanRequestFormalCutover,
        bool pilotImplementationReviewed,
        bool rollbackPlanReviewed,
        bool operatorConfirmationRecorded,
        string? gate2Message,
        string? gate8StopReason,
        string? stopReason,
        string? message,
        IEnumerable<string>? checklistLines = null)
    {
        StatusSource = statusSource ?? string.Empty;
        Gate8SummaryPath = gate8SummaryPath ?? string.Empty;
        Gate2OperatorEvidenceReady = gate2OperatorEvidenceReady;
        Gate8EvidenceLoaded = gate8EvidenceLoaded;
        Gate8FormalCutoverReady = gate8FormalCutoverReady;
        Gate8ApprovalReady = gate8ApprovalReady;
        Gate8FinalReviewerSignoffArchived = gate8FinalReviewerSignoffArchived;
        Gate8FormalCutoverAllowed = gate8FormalCutoverAllowed;
        Gate8CanRequestFormalCutover = gate8CanRequestFormalCutover;
        PilotImplementationReviewed = pilotImplementationReviewed;
        RollbackPlanReviewed = rollbackPlanReviewed;
        OperatorConfirmationRecorded = operatorConfirmationRecorded;
        Gate2Message = gate2Message ?? string.Empty;
        Gate8StopReason = gate8StopReason ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        Message = message ?? string.Empty;
        // ToArray takes a copy, so later changes to the caller's sequence do not reach
        // ChecklistLines; a lazy sequence is enumerated once, here.
        ChecklistLines = (checklistLines ?? []).ToArray();
    }

    public string StatusSource { get; }

    public string Gate8SummaryPath { get; }

    public bool Gate2OperatorEvidenceReady { get; }

    public bool Gate8EvidenceLoaded { get; }

    public bool Gate8FormalCutoverReady { get; }

    public bool Gate8ApprovalReady { get; }

    public bool Gate8FinalReviewerSignoffArchived { get; }

    public bool Gate8FormalCutoverAllowed { get; }

    public bool Gate8CanRequestFormalCutover { get; }

    public bool PilotImplementationReviewed { get; }

    public bool RollbackPlanReviewed { get; }

    public bool OperatorConfirmationRecorded { get; }

    public string Gate2Message { get; }

    public string Gate8StopReason { get; }

    public string StopReason { get; }

    public string Message { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    /// <summary>
    /// True only when Gate 2 is ready, Gate 8 permits a formal cutover request, all three operator
    /// reviews are set and StopReason is blank. It reads Gate8CanRequestFormalCutover rather than
    /// the separate Gate 8 readiness, approval, sign-off, allowed and evidence-loaded flags.
    /// </summary>
    public bool CanRequestPilotContractInputs =>
        Gate2OperatorEvidenceReady &&
        Gate8CanRequestFormalCutover &&
        PilotImplementationReviewed &&
        RollbackPlanReviewed &&
        OperatorConfirmationRecorded &&
        string.IsNullOrWhiteSpace(StopReason);
}
