/*
 * Holds the outcome of importing evidence into a migration manifest: one result per item plus
 * overall totals, a message and a stop reason. The constructors replace null strings and lists
 * with empty ones and clamp negative counts to zero. The manifest is the one value the overall
 * result requires.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Records the outcome for one manifest key, including whether an import was tried and which path
/// and id ended up stored.
/// </summary>
public sealed class WinUiMigrationEvidenceImportItemResult
{
    public WinUiMigrationEvidenceImportItemResult(
        string key,
        bool attempted,
        bool satisfied,
        string evidencePath,
        string evidenceId,
        string message,
        string stopReason)
    {
        Key = key ?? string.Empty;
        Attempted = attempted;
        Satisfied = satisfied;
        EvidencePath = evidencePath ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public string Key { get; }

    public bool Attempted { get; }

    public bool Satisfied { get; }

    public string EvidencePath { get; }

    public string EvidenceId { get; }

    public string Message { get; }

    public string StopReason { get; }
}

public sealed class WinUiMigrationEvidenceImportResult
{
    public WinUiMigrationEvidenceImportResult(
        bool isSuccess,
        WinUiMigrationEvidenceManifest manifest,
        int attemptedItemCount,
        int importedItemCount,
        int failedItemCount,
        int skippedItemCount,
        IReadOnlyList<WinUiMigrationEvidenceImportItemResult> itemResults,
        string message,
        string stopReason)
    {
        IsSuccess = isSuccess;
        // A null manifest throws ArgumentNullException, so Manifest is never null on a constructed
        // result.
        Manifest = manifest ?? throw new ArgumentNullException(nameof(manifest));
        // Each count is clamped on its own, so -3 becomes 0. The counts are not checked against
        // ItemResults or against each other.
        AttemptedItemCount = Math.Max(0, attemptedItemCount);
        ImportedItemCount = Math.Max(0, importedItemCount);
        FailedItemCount = Math.Max(0, failedItemCount);
        SkippedItemCount = Math.Max(0, skippedItemCount);
        ItemResults = itemResults ?? [];
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public WinUiMigrationEvidenceManifest Manifest { get; }

    public int AttemptedItemCount { get; }

    public int ImportedItemCount { get; }

    public int FailedItemCount { get; }

    public int SkippedItemCount { get; }

    public IReadOnlyList<WinUiMigrationEvidenceImportItemResult> ItemResults { get; }

    public string Message { get; }

    public string StopReason { get; }
}
