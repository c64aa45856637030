/*
 * Holds one immutable result of checking Gate 8 formal cutover evidence: the summary path it came
 * from, four gate results, three production-boundary flags, a stop reason, a message and checklist
 * lines. A formal cutover may be requested only when evidence was loaded and all seven flags are
 * true. RequiresGate8Evidence is simply the inverse of that check.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationGate8FormalCutoverStatus
{
    public WinUiMigrationGate8FormalCutoverStatus(
        string summaryPath,
        bool evidenceLoaded,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool formalCutoverAllowed,
        bool productionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool productionCutoverCommandDisabled,
        string stopReason,
        string message,
        IEnumerable<string>? checklistLines = null)
    {
        // Null path, stop reason and message are stored as empty strings, so readers of these
        // properties never need null checks.
        SummaryPath = summaryPath ?? string.Empty;
        EvidenceLoaded = evidenceLoaded;
        Gate8FormalCutoverReady = gate8FormalCutoverReady;
        Gate8ApprovalReady = gate8ApprovalReady;
        Gate8FinalReviewerSignoffArchived = gate8FinalReviewerSignoffArchived;
        FormalCutoverAllowed = formalCutoverAllowed;
        ProductionWritesRemainDisabled = productionWritesRemainDisabled;
        WinUiRealInputRemainsDisabled = winUiRealInputRemainsDisabled;
        ProductionCutoverCommandDisabled = productionCutoverCommandDisabled;
        StopReason = stopReason ?? string.Empty;
        Message = message ?? string.Empty;
        // The checklist is copied into a new array, so later changes to the caller's sequence do
        // not show here; a null sequence gives an empty list.
        ChecklistLines = checklistLines?.ToArray() ?? [];
    }

    public string SummaryPath { get; }

    public bool EvidenceLoaded { get; }

    public bool Gate8FormalCutoverReady { get; }

    public bool Gate8ApprovalReady { get; }

    public bool Gate8FinalReviewerSignoffArchived { get; }

    public bool FormalCutoverAllowed { get; }

    public bool ProductionWritesRemainDisabled { get; }

    public bool WinUiRealInputRemainsDisabled { get; }

    public bool ProductionCutoverCommandDisabled { get; }

    public string StopReason { get; }

    public string Message { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    /// <summary>
    /// A single false value blocks the request. The three boundary flags must be true here because
    /// they mean production controls stay off, not that they are on.
    /// </summary>
    public bool CanRequestFormalCutover
        => EvidenceLoaded
           && Gate8FormalCutoverReady
           && Gate8ApprovalReady
           && Gate8FinalReviewerSignoffArchived
           && FormalCutoverAllowed
           && ProductionWritesRemainDisabled
           && WinUiRealInputRemainsDisabled
           && ProductionCutoverCommandDisabled;

    /// <summary>
    /// Always the exact opposite of CanRequestFormalCutover.
    /// </summary>
    public bool RequiresGate8Evidence => !CanRequestFormalCutover;
}
