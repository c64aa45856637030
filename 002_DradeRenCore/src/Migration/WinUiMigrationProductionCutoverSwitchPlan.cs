/*
 * Holds a read-only snapshot of a production cutover switch plan: readiness flags for the
 * manifest, safety and approval reviews, checks on package and rollback paths, WinUI guard flags,
 * the evidence ids behind them, missing keys, checklist lines and an outcome message. All state is
 * set once in the constructor and exposed through get-only properties. The constructor turns null
 * strings into empty strings and null lists into empty arrays, so readers of those members need no
 * null checks. The boolean flags are stored exactly as passed and are not checked against each
 * other.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationProductionCutoverSwitchPlan
{
    public WinUiMigrationProductionCutoverSwitchPlan(
        bool canRequestProductionCutoverSwitchDesignReview,
        bool manifestReady,
        bool cutoverSafetyReviewReady,
        bool manualApprovalReviewReady,
        bool candidatePackagePathComplete,
        bool candidatePackageEvidenceIdComplete,
        bool rollbackBaselinePathComplete,
        bool rollbackRunbookPathComplete,
        bool rollbackCommandReviewed,
        bool operatorConfirmationAccepted,
        bool winUiProductionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool winUiProductionCutoverCommandCanExecute,
        bool winUiProductionCutoverCommandMustRemainDisabled,
        bool requiresFutureGuardedProductionCutoverImplementation,
        string manifestEvidenceId,
        string cutoverSafetyEvidenceId,
        string manualApprovalEvidenceId,
        string candidatePackageEvidenceId,
        IReadOnlyList<string> missingSwitchPlanKeys,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        // Flags are copied as given. For example, passing true for both
        // WinUiProductionCutoverCommandCanExecute and
        // WinUiProductionCutoverCommandMustRemainDisabled yields a plan that reports both, so
        // keeping these flags consistent is up to the caller.
        CanRequestProductionCutoverSwitchDesignReview = canRequestProductionCutoverSwitchDesignReview;
        ManifestReady = manifestReady;
        CutoverSafetyReviewReady = cutoverSafetyReviewReady;
        ManualApprovalReviewReady = manualApprovalReviewReady;
        CandidatePackagePathComplete = candidatePackagePathComplete;
        CandidatePackageEvidenceIdComplete = candidatePackageEvidenceIdComplete;
        RollbackBaselinePathComplete = rollbackBaselinePathComplete;
        RollbackRunbookPathComplete = rollbackRunbookPathComplete;
        RollbackCommandReviewed = rollbackCommandReviewed;
        OperatorConfirmationAccepted = operatorConfirmationAccepted;
        WinUiProductionWritesRemainDisabled = winUiProductionWritesRemainDisabled;
        WinUiRealInputRemainsDisabled = winUiRealInputRemainsDisabled;
        WinUiProductionCutoverCommandCanExecute = winUiProductionCutoverCommandCanExecute;
        WinUiProductionCutoverCommandMustRemainDisabled = winUiProductionCutoverCommandMustRemainDisabled;
        RequiresFutureGuardedProductionCutoverImplementation = requiresFutureGuardedProductionCutoverImplementation;
        // A null evidence id becomes string.Empty, so readers cannot tell an absent id from an
        // empty one. A test for a missing id should therefore check for an empty string.
        ManifestEvidenceId = manifestEvidenceId ?? string.Empty;
        CutoverSafetyEvidenceId = cutoverSafetyEvidenceId ?? string.Empty;
        ManualApprovalEvidenceId = manualApprovalEvidenceId ?? string.Empty;
        CandidatePackageEvidenceId = candidatePackageEvidenceId ?? string.Empty;
        // A null list becomes a shared empty array. A non-null list keeps the caller's reference
        // and is not copied, so later changes to a mutable list passed in show through these
        // properties.
        MissingSwitchPlanKeys = missingSwitchPlanKeys ?? Array.Empty<string>();
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    /// <summary>
    /// This value is supplied by the caller and is not computed from the readiness flags below.
    /// </summary>
    public bool CanRequestProductionCutoverSwitchDesignReview { get; }

    public bool ManifestReady { get; }

    public bool CutoverSafetyReviewReady { get; }

    public bool ManualApprovalReviewReady { get; }

    public bool CandidatePackagePathComplete { get; }

    public bool CandidatePackageEvidenceIdComplete { get; }

    public bool RollbackBaselinePathComplete { get; }

    public bool RollbackRunbookPathComplete { get; }

    public bool RollbackCommandReviewed { get; }

    public bool OperatorConfirmationAccepted { get; }

    public bool WinUiProductionWritesRemainDisabled { get; }

    public bool WinUiRealInputRemainsDisabled { get; }

    public bool WinUiProductionCutoverCommandCanExecute { get; }

    public bool WinUiProductionCutoverCommandMustRemainDisabled { get; }

    public bool RequiresFutureGuardedProductionCutoverImplementation { get; }

    public string ManifestEvidenceId { get; }

    public string CutoverSafetyEvidenceId { get; }

    public string ManualApprovalEvidenceId { get; }

    public string CandidatePackageEvidenceId { get; }

    public IReadOnlyList<string> MissingSwitchPlanKeys { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    public string Message { get; }

    /// <summary>
    /// This id is separate from the four per-source evidence ids above and is normalized the same
    /// way.
    /// </summary>
    public string EvidenceId { get; }

    public string StopReason { get; }
}
