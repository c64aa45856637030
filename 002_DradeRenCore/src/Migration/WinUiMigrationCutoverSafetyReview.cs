/*
 * Holds the immutable result of a cutover safety review and the request that starts one. The
 * result constructor copies flags and counts as given and replaces null strings and lists with
 * empty ones, so readers never need null checks on them. The request carries a possibly null
 * evidence manifest and the caller's report of whether the production cutover command is enabled.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationCutoverSafetyReview
{
    /// <summary>
    /// Eight bool parameters in a row mean that swapped arguments still compile. Named arguments,
    /// as the evaluating service uses for the command flags, keep them aligned.
    /// </summary>
    public WinUiMigrationCutoverSafetyReview(
        bool canRequestProductionCutoverReview,
        bool manifestReady,
        bool evidencePathsComplete,
        bool evidenceIdsComplete,
        bool winUiProductionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool winUiProductionCutoverCommandCanExecute,
        bool winUiProductionCutoverCommandMustRemainDisabled,
        bool requiresFutureProductionCutoverSwitch,
        int requiredEvidenceCount,
        int satisfiedRequiredEvidenceCount,
        string manifestEvidenceId,
        string manifestStopReason,
        IReadOnlyList<string> missingEvidenceKeys,
        IReadOnlyList<string> missingEvidencePathKeys,
        IReadOnlyList<string> missingEvidenceIdKeys,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        CanRequestProductionCutoverReview = canRequestProductionCutoverReview;
        ManifestReady = manifestReady;
        EvidencePathsComplete = evidencePathsComplete;
        EvidenceIdsComplete = evidenceIdsComplete;
        WinUiProductionWritesRemainDisabled = winUiProductionWritesRemainDisabled;
        WinUiRealInputRemainsDisabled = winUiRealInputRemainsDisabled;
        WinUiProductionCutoverCommandCanExecute = winUiProductionCutoverCommandCanExecute;
        WinUiProductionCutoverCommandMustRemainDisabled =
            winUiProductionCutoverCommandMustRemainDisabled;
        RequiresFutureProductionCutoverSwitch =
            requiresFutureProductionCutoverSwitch;
        RequiredEvidenceCount = requiredEvidenceCount;
        SatisfiedRequiredEvidenceCount = satisfiedRequiredEvidenceCount;
        // Null-coalescing guarantees that the string and list properties are never null, even when
        // a caller passes null, so formatting and joining code can use them directly.
        ManifestEvidenceId = manifestEvidenceId ?? string.Empty;
        ManifestStopReason = manifestStopReason ?? string.Empty;
        MissingEvidenceKeys = missingEvidenceKeys ?? Array.Empty<string>();
        MissingEvidencePathKeys = missingEvidencePathKeys ?? Array.Empty<string>();
        MissingEvidenceIdKeys = missingEvidenceIdKeys ?? Array.Empty<string>();
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanRequestProductionCutoverReview { get; }

    public bool ManifestReady { get; }

    public bool EvidencePathsComplete { get; }

    public bool EvidenceIdsComplete { get; }

    public bool WinUiProductionWritesRemainDisabled { get; }

    public bool WinUiRealInputRemainsDisabled { get; }

    public bool WinUiProductionCutoverCommandCanExecute { get; }

    public bool WinUiProductionCutoverCommandMustRemainDisabled { get; }

    public bool RequiresFutureProductionCutoverSwitch { get; }

    /// <summary>
    /// RequiredEvidenceCount and SatisfiedRequiredEvidenceCount are stored as given. The
    /// constructor does not check that the satisfied count stays at or below the required count.
    /// </summary>
    public int RequiredEvidenceCount { get; }

    public int SatisfiedRequiredEvidenceCount { get; }

    public string ManifestEvidenceId { get; }

    public string ManifestStopReason { get; }

    public IReadOnlyList<string> MissingEvidenceKeys { get; }

    public IReadOnlyList<string> MissingEvidencePathKeys { get; }

    public IReadOnlyList<string> MissingEvidenceIdKeys { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

/// <summary>
/// The request does not validate its manifest. A null manifest is accepted here and turned into a
/// blocked review by WinUiMigrationCutoverSafetyReviewService.
/// </summary>
public sealed class WinUiMigrationCutoverSafetyReviewRequest
{
    public WinUiMigrationCutoverSafetyReviewRequest(
        WinUiMigrationEvidenceManifest manifest,
        bool winUiProductionCutoverCommandReportedEnabled)
    {
        Manifest = manifest;
        WinUiProductionCutoverCommandReportedEnabled =
            winUiProductionCutoverCommandReportedEnabled;
    }

    public WinUiMigrationEvidenceManifest Manifest { get; }

    public bool WinUiProductionCutoverCommandReportedEnabled { get; }
}
