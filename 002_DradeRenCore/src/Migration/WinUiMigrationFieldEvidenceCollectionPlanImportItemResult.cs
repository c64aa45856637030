/*
 * Holds the outcome for a single plan item, with null strings stored as empty so the audit writer
 * and hash builder can use them without null checks.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Outcome of importing one WinUI 3 field evidence plan item.
/// </summary>
public sealed class WinUiMigrationFieldEvidenceCollectionPlanImportItemResult
{
    /// <summary>
    /// The audit loader rebuilds items through this constructor from the ten review columns.
    /// Booleans are stored as given and are not checked against each other.
    /// </summary>
    public WinUiMigrationFieldEvidenceCollectionPlanImportItemResult(
        string key,
        bool required,
        bool completed,
        bool evidencePathComplete,
        bool evidenceIdComplete,
        bool applied,
        string evidencePath,
        string evidenceId,
        string message,
        string stopReason)
    {
        Key = key ?? string.Empty;
        Required = required;
        Completed = completed;
        EvidencePathComplete = evidencePathComplete;
        EvidenceIdComplete = evidenceIdComplete;
        Applied = applied;
        EvidencePath = evidencePath ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public string Key { get; }

    public bool Required { get; }

    public bool Completed { get; }

    public bool EvidencePathComplete { get; }

    public bool EvidenceIdComplete { get; }

    public bool Applied { get; }

    public string EvidencePath { get; }

    public string EvidenceId { get; }

    public string Message { get; }

    public string StopReason { get; }
}
