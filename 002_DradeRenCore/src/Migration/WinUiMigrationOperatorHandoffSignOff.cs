/*
 * Defines two immutable carriers for a WinUI migration operator handoff sign-off: a request
 * holding the upstream handoff package result, a set of review and safety flags, and the
 * reviewer's name and note; and a result holding the outcome, written file paths, byte count,
 * echoed flags, evidence ids and review rows. Both constructors copy their arguments into get-only
 * properties, so values are fixed once built. Null strings become empty strings so readers never
 * need null checks on text.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Input to a sign-off step; each flag is stored exactly as passed and none is validated here.
/// </summary>
public sealed class WinUiMigrationOperatorHandoffSignOffRequest
{
    public WinUiMigrationOperatorHandoffSignOffRequest(
        WinUiMigrationOperatorHandoffPackageResult? handoffPackageResult,
        bool handoffPackageArchived,
        bool cutoverMasterGateReviewed,
        bool manualReviewerSignOffRecorded,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        bool productionCutoverCommandRemainsDisabled,
        bool futureGuardedProductionCutoverImplementationRequired,
        string? reviewerName,
        string? reviewNote)
    {
        // Kept nullable, unlike the strings below, so a missing package result stays
        // distinguishable from a present one.
        HandoffPackageResult = handoffPackageResult;
        HandoffPackageArchived = handoffPackageArchived;
        CutoverMasterGateReviewed = cutoverMasterGateReviewed;
        ManualReviewerSignOffRecorded = manualReviewerSignOffRecorded;
        ProductionWritesRemainDisabled = productionWritesRemainDisabled;
        RealInputRemainsDisabled = realInputRemainsDisabled;
        ProductionCutoverCommandRemainsDisabled = productionCutoverCommandRemainsDisabled;
        FutureGuardedProductionCutoverImplementationRequired = futureGuardedProductionCutoverImplementationRequired;
        // A null reviewer name or note becomes an empty string, so callers only need to check for
        // empty text.
        ReviewerName = reviewerName ?? string.Empty;
        ReviewNote = reviewNote ?? string.Empty;
    }

    public WinUiMigrationOperatorHandoffPackageResult? HandoffPackageResult { get; }
    public bool HandoffPackageArchived { get; }
    public bool CutoverMasterGateReviewed { get; }
    public bool ManualReviewerSignOffRecorded { get; }
    public bool ProductionWritesRemainDisabled { get; }
    public bool RealInputRemainsDisabled { get; }
    public bool ProductionCutoverCommandRemainsDisabled { get; }
    public bool FutureGuardedProductionCutoverImplementationRequired { get; }
    public string ReviewerName { get; }
    public string ReviewNote { get; }
}

/// <summary>
/// Outcome of a sign-off attempt, with no checks tying the success flag to the ready flags, paths
/// or stop reason.
/// </summary>
public sealed class WinUiMigrationOperatorHandoffSignOffResult
{
    /// <summary>
    /// reviewRows is optional, so callers building early failure results can leave it out.
    /// </summary>
    public WinUiMigrationOperatorHandoffSignOffResult(
        bool isSuccess,
        bool createdDirectory,
        string? directoryPath,
        string? summaryPath,
        string? reviewPath,
        long bytesWritten,
        bool signOffReady,
        bool handoffPackageReady,
        bool handoffPackageArchived,
        bool cutoverMasterGateReviewed,
        bool manualReviewerSignOffRecorded,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool winUiProductionCutoverCommandCanExecute,
        bool winUiProductionCutoverCommandMustRemainDisabled,
        bool futureGuardedProductionCutoverImplementationRequired,
        string? handoffPackageEvidenceId,
        string? evidenceId,
        string? reviewerName,
        string? reviewNote,
        string message,
        string stopReason,
        IReadOnlyList<string>? reviewRows = null)
    {
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        // A negative count is clamped to zero, for example -5 becomes 0, while 0 and positive
        // values pass through unchanged.
        BytesWritten = Math.Max(0L, bytesWritten);
        SignOffReady = signOffReady;
        HandoffPackageReady = handoffPackageReady;
        HandoffPackageArchived = handoffPackageArchived;
        CutoverMasterGateReviewed = cutoverMasterGateReviewed;
        ManualReviewerSignOffRecorded = manualReviewerSignOffRecorded;
        ProductionWritesDisabled = productionWritesDisabled;
        RealInputDisabled = realInputDisabled;
        ProductionCutoverCommandDisabled = productionCutoverCommandDisabled;
        // Stored independently of WinUiProductionCutoverCommandMustRemainDisabled, so the
        // constructor accepts any combination of the two.
        WinUiProductionCutoverCommandCanExecute = winUiProductionCutoverCommandCanExecute;
        WinUiProductionCutoverCommandMustRemainDisabled = winUiProductionCutoverCommandMustRemainDisabled;
        FutureGuardedProductionCutoverImplementationRequired = futureGuardedProductionCutoverImplementationRequired;
        HandoffPackageEvidenceId = handoffPackageEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        ReviewerName = reviewerName ?? string.Empty;
        ReviewNote = reviewNote ?? string.Empty;
        // Message and stopReason are declared non-nullable but still coalesced, so a null passed
        // despite the annotation ends up as an empty string.
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        // An omitted or null list becomes a shared empty array, so ReviewRows can be enumerated
        // without a null check.
        ReviewRows = reviewRows ?? Array.Empty<string>();
    }

    public bool IsSuccess { get; }
    public bool CreatedDirectory { get; }
    public string DirectoryPath { get; }
    public string SummaryPath { get; }
    public string ReviewPath { get; }
    public long BytesWritten { get; }
    public bool SignOffReady { get; }
    public bool HandoffPackageReady { get; }
    public bool HandoffPackageArchived { get; }
    public bool CutoverMasterGateReviewed { get; }
    public bool ManualReviewerSignOffRecorded { get; }
    public bool ProductionWritesDisabled { get; }
    public bool RealInputDisabled { get; }
    public bool ProductionCutoverCommandDisabled { get; }
    public bool WinUiProductionCutoverCommandCanExecute { get; }
    public bool WinUiProductionCutoverCommandMustRemainDisabled { get; }
    public bool FutureGuardedProductionCutoverImplementationRequired { get; }
    public string HandoffPackageEvidenceId { get; }
    public string EvidenceId { get; }
    public string ReviewerName { get; }
    public string ReviewNote { get; }
    public string Message { get; }
    public string StopReason { get; }
    /// <summary>
    /// Exposed read-only; the instance stored is the one passed in, or the empty array.
    /// </summary>
    public IReadOnlyList<string> ReviewRows { get; }
}
