/*
 * Holds one row of a field evidence collection plan as an immutable value: key, category, flags
 * for required, completed and whether path and ID are complete, the path and ID themselves, the
 * next action and a stop reason. The constructor turns each null string into an empty string, so
 * callers can trim or compare every string property without null checks.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationFieldEvidenceCollectionPlanItem
{
    public WinUiMigrationFieldEvidenceCollectionPlanItem(
        string key,
        string category,
        bool required,
        bool completed,
        bool evidencePathComplete,
        bool evidenceIdComplete,
        string evidencePath,
        string evidenceId,
        string action,
        string stopReason)
    {
        Key = key ?? string.Empty;
        Category = category ?? string.Empty;
        Required = required;
        Completed = completed;
        EvidencePathComplete = evidencePathComplete;
        EvidenceIdComplete = evidenceIdComplete;
        EvidencePath = evidencePath ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        Action = action ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public string Key { get; }
    public string Category { get; }
    public bool Required { get; }
    public bool Completed { get; }
    public bool EvidencePathComplete { get; }
    public bool EvidenceIdComplete { get; }
    public string EvidencePath { get; }
    public string EvidenceId { get; }
    public string Action { get; }
    public string StopReason { get; }
}
