/*
 * Holds the full outcome of a plan import: success, the manifest, optional plan-file and
 * loadable-import results, item counts, field-acceptance readiness and per-item results.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Outcome of importing a WinUI 3 field evidence collection plan.
/// </summary>
public sealed class WinUiMigrationFieldEvidenceCollectionPlanImportResult
{
    /// <summary>
    /// A null manifest throws ArgumentNullException, so Manifest is never null afterward. The other
    /// reference arguments may be null.
    /// </summary>
    public WinUiMigrationFieldEvidenceCollectionPlanImportResult(
        bool isSuccess,
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationFieldEvidenceCollectionPlanFileResult? planFileResult,
        WinUiMigrationEvidenceImportResult? loadableImportResult,
        int planItemCount,
        int appliedItemCount,
        int skippedPlanItemCount,
        int loadableAttemptedItemCount,
        int loadableImportedItemCount,
        int loadableFailedItemCount,
        bool canEnterFieldAcceptance,
        string message,
        string stopReason,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult>? itemResults = null)
    {
        IsSuccess = isSuccess;
        Manifest = manifest ?? throw new ArgumentNullException(nameof(manifest));
        PlanFileResult = planFileResult;
        LoadableImportResult = loadableImportResult;
        // Negative counts are clamped to zero, so -2 is stored as 0. Counts are not checked
        // against ItemResults or against each other here.
        PlanItemCount = Math.Max(0, planItemCount);
        AppliedItemCount = Math.Max(0, appliedItemCount);
        SkippedPlanItemCount = Math.Max(0, skippedPlanItemCount);
        LoadableAttemptedItemCount = Math.Max(0, loadableAttemptedItemCount);
        LoadableImportedItemCount = Math.Max(0, loadableImportedItemCount);
        LoadableFailedItemCount = Math.Max(0, loadableFailedItemCount);
        CanEnterFieldAcceptance = canEnterFieldAcceptance;
        // Null strings become empty, and a null item list becomes an empty list, so consumers can
        // read these properties without null checks.
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        ItemResults = itemResults ?? [];
    }

    public bool IsSuccess { get; }

    public WinUiMigrationEvidenceManifest Manifest { get; }

    public WinUiMigrationFieldEvidenceCollectionPlanFileResult? PlanFileResult { get; }

    public WinUiMigrationEvidenceImportResult? LoadableImportResult { get; }

    public int PlanItemCount { get; }

    public int AppliedItemCount { get; }

    public int SkippedPlanItemCount { get; }

    public int LoadableAttemptedItemCount { get; }

    public int LoadableImportedItemCount { get; }

    public int LoadableFailedItemCount { get; }

    public bool CanEnterFieldAcceptance { get; }

    public string Message { get; }

    public string StopReason { get; }

    public IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult> ItemResults { get; }
}
