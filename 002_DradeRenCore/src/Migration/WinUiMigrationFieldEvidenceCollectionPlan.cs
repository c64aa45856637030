/*
 * Holds one in-memory field evidence collection plan: its item rows, checklist text, gate flags,
 * summary counts, message, evidence ID and stop reason. The constructor replaces a null list with
 * an empty array and a null string with an empty string, so readers never get null. The counts and
 * flags are stored as passed, and nothing here checks them against Items; the file service's Load
 * does that check when it reads a saved plan. ChecklistLines is not written by the file service's
 * Save, so it is lost across a save and load.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationFieldEvidenceCollectionPlan
{
    public WinUiMigrationFieldEvidenceCollectionPlan(
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem>? items,
        IReadOnlyList<string>? checklistLines,
        bool canCollectFieldEvidence,
        bool canEnterFieldAcceptance,
        int openItemCount,
        int blockedSafetyItemCount,
        int missingEvidencePathCount,
        int missingEvidenceIdCount,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        bool productionCutoverCommandEnabled,
        string? message,
        string? evidenceId,
        string? stopReason)
    {
        // A null item list becomes an empty array, so BuildReviewLines in the file service can
        // enumerate Items without a null check.
        Items = items ?? Array.Empty<WinUiMigrationFieldEvidenceCollectionPlanItem>();
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        CanCollectFieldEvidence = canCollectFieldEvidence;
        CanEnterFieldAcceptance = canEnterFieldAcceptance;
        // Counts are kept exactly as given, with no clamping; a negative value would be saved and
        // would then fail Load's count comparison.
        OpenItemCount = openItemCount;
        BlockedSafetyItemCount = blockedSafetyItemCount;
        MissingEvidencePathCount = missingEvidencePathCount;
        MissingEvidenceIdCount = missingEvidenceIdCount;
        ProductionWritesRemainDisabled = productionWritesRemainDisabled;
        RealInputRemainsDisabled = realInputRemainsDisabled;
        ProductionCutoverCommandEnabled = productionCutoverCommandEnabled;
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> Items { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    public bool CanCollectFieldEvidence { get; }

    public bool CanEnterFieldAcceptance { get; }

    public int OpenItemCount { get; }

    public int BlockedSafetyItemCount { get; }

    public int MissingEvidencePathCount { get; }

    public int MissingEvidenceIdCount { get; }

    public bool ProductionWritesRemainDisabled { get; }

    public bool RealInputRemainsDisabled { get; }

    public bool ProductionCutoverCommandEnabled { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}
