/*
 * Reports the outcome of writing an import audit for a field evidence collection plan: the file
 * paths and byte total, whether the import itself succeeded, the acceptance gate, several item
 * counts, three separate evidence IDs, and optional per-item results. The constructor normalizes
 * every input, so null strings and a null item list become empty and negative numbers are clamped
 * to zero. No value is checked against another, so the counts need not add up and the evidence IDs
 * need not agree.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult
{
    public WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult(
        bool isSuccess,
        bool createdDirectory,
        string? directoryPath,
        string? summaryPath,
        string? reviewPath,
        long bytesWritten,
        bool importSucceeded,
        bool canEnterFieldAcceptance,
        int planItemCount,
        int appliedItemCount,
        int skippedPlanItemCount,
        int loadableAttemptedItemCount,
        int loadableImportedItemCount,
        int loadableFailedItemCount,
        string? planEvidenceId,
        string? manifestEvidenceId,
        string? evidenceId,
        string? message,
        string? stopReason,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult>? itemResults = null)
    {
        // IsSuccess and ImportSucceeded are stored independently, so one may be true while the
        // other is false.
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        // Math.Max clamps negative inputs, so a byte count or item count of -3 is stored as 0;
        // values that are already zero or positive pass through unchanged.
        BytesWritten = Math.Max(0, bytesWritten);
        ImportSucceeded = importSucceeded;
        CanEnterFieldAcceptance = canEnterFieldAcceptance;
        PlanItemCount = Math.Max(0, planItemCount);
        AppliedItemCount = Math.Max(0, appliedItemCount);
        SkippedPlanItemCount = Math.Max(0, skippedPlanItemCount);
        LoadableAttemptedItemCount = Math.Max(0, loadableAttemptedItemCount);
        LoadableImportedItemCount = Math.Max(0, loadableImportedItemCount);
        LoadableFailedItemCount = Math.Max(0, loadableFailedItemCount);
        // The plan, manifest and audit evidence IDs are kept as three separate values, and none of
        // them is compared with another here.
        PlanEvidenceId = planEvidenceId ?? string.Empty;
        ManifestEvidenceId = manifestEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        // itemResults is an optional trailing parameter; when it is omitted or null, ItemResults
        // becomes an empty array.
        ItemResults = itemResults ?? Array.Empty<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult>();
    }

    public bool IsSuccess { get; }

    public bool CreatedDirectory { get; }

    public string DirectoryPath { get; }

    public string SummaryPath { get; }

    public string ReviewPath { get; }

    public long BytesWritten { get; }

    public bool ImportSucceeded { get; }

    public bool CanEnterFieldAcceptance { get; }

    public int PlanItemCount { get; }

    public int AppliedItemCount { get; }

    public int SkippedPlanItemCount { get; }

    public int LoadableAttemptedItemCount { get; }

    public int LoadableImportedItemCount { get; }

    public int LoadableFailedItemCount { get; }

    public string PlanEvidenceId { get; }

    public string ManifestEvidenceId { get; }

    public string EvidenceId { get; }

    public string Message { get; }

    public string StopReason { get; }

    public IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult> ItemResults { get; }
}
