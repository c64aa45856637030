/*
 * Holds the input and the outcome of a WinUI 3 release readiness review as two immutable classes.
 * The request carries the upstream operator handoff sign-off result and safety flags. It also
 * carries a path, an evidence ID and a reviewed flag for each of four documents: release notes,
 * rollback instructions, installer/package decision and final operator instructions. The result
 * carries the readiness flags the service derives, the file locations and byte count from a save
 * or load, the evidence ID, message, stop reason and review rows. Both constructors replace every
 * null string with an empty string, so consumers never need to null-check string properties.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Review input that the service evaluates without changing it. Each document counts as ready only
/// when its reviewed flag is true and both its path and evidence ID are non-blank. The four safety
/// flags must all be true for the review to pass, and so must the future-implementation flag.
/// </summary>
public sealed class WinUiMigrationReleaseReadinessReviewRequest
{
    public WinUiMigrationReleaseReadinessReviewRequest(
        WinUiMigrationOperatorHandoffSignOffResult operatorHandoffSignOffResult,
        string releaseNotesPath,
        string releaseNotesEvidenceId,
        bool releaseNotesReviewed,
        string rollbackInstructionsPath,
        string rollbackInstructionsEvidenceId,
        bool rollbackInstructionsReviewed,
        string installerPackageDecisionPath,
        string installerPackageDecisionEvidenceId,
        bool installerPackageDecisionReviewed,
        string finalOperatorInstructionsPath,
        string finalOperatorInstructionsEvidenceId,
        bool finalOperatorInstructionsReviewed,
        bool reviewerSignOffRecorded,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        bool productionCutoverCommandRemainsDisabled,
        bool futureGuardedProductionCutoverImplementationRequired,
        string reviewerName,
        string reviewNote)
    {
        // The sign-off result is stored as given and may be null. Unlike the strings, it is not
        // normalized, and the service reports a null value as the first stop reason.
        OperatorHandoffSignOffResult = operatorHandoffSignOffResult;
        // Normalizing here lets the service call string methods on every path and evidence ID
        // without guarding. A null path and an empty path are treated the same.
        ReleaseNotesPath = releaseNotesPath ?? string.Empty;
        ReleaseNotesEvidenceId = releaseNotesEvidenceId ?? string.Empty;
        ReleaseNotesReviewed = releaseNotesReviewed;
        RollbackInstructionsPath = rollbackInstructionsPath ?? string.Empty;
        RollbackInstructionsEvidenceId = rollbackInstructionsEvidenceId ?? string.Empty;
        RollbackInstructionsReviewed = rollbackInstructionsReviewed;
        InstallerPackageDecisionPath = installerPackageDecisionPath ?? string.Empty;
        InstallerPackageDecisionEvidenceId = installerPackageDecisionEvidenceId ?? string.Empty;
        InstallerPackageDecisionReviewed = installerPackageDecisionReviewed;
        FinalOperatorInstructionsPath = finalOperatorInstructionsPath ?? string.Empty;
        FinalOperatorInstructionsEvidenceId = finalOperatorInstructionsEvidenceId ?? string.Empty;
        FinalOperatorInstructionsReviewed = finalOperatorInstructionsReviewed;
        ReviewerSignOffRecorded = reviewerSignOffRecorded;
        ProductionWritesRemainDisabled = productionWritesRemainDisabled;
        RealInputRemainsDisabled = realInputRemainsDisabled;
        ProductionCutoverCommandRemainsDisabled = productionCutoverCommandRemainsDisabled;
        FutureGuardedProductionCutoverImplementationRequired = futureGuardedProductionCutoverImplementationRequired;
        // Reviewer name and note are free text. The service replaces CR, LF and tab with spaces
        // and trims them before hashing or writing, but the request keeps the raw text.
        ReviewerName = reviewerName ?? string.Empty;
        ReviewNote = reviewNote ?? string.Empty;
    }

    public WinUiMigrationOperatorHandoffSignOffResult OperatorHandoffSignOffResult { get; }

    public string ReleaseNotesPath { get; }

    public string ReleaseNotesEvidenceId { get; }

    public bool ReleaseNotesReviewed { get; }

    public string RollbackInstructionsPath { get; }

    public string RollbackInstructionsEvidenceId { get; }

    public bool RollbackInstructionsReviewed { get; }

    public string InstallerPackageDecisionPath { get; }

    public string InstallerPackageDecisionEvidenceId { get; }

    public bool InstallerPackageDecisionReviewed { get; }

    public string FinalOperatorInstructionsPath { get; }

    public string FinalOperatorInstructionsEvidenceId { get; }

    public bool FinalOperatorInstructionsReviewed { get; }

    /// <summary>
    /// This is a manual attestation flag. It is checked after all four documents are ready, so a
    /// missing sign-off is only reported once those documents pass.
    /// </summary>
    public bool ReviewerSignOffRecorded { get; }

    public bool ProductionWritesRemainDisabled { get; }

    public bool RealInputRemainsDisabled { get; }

    public bool ProductionCutoverCommandRemainsDisabled { get; }

    /// <summary>
    /// This flag must be true for the review to pass. A request that claims no further guarded
    /// implementation is needed is blocked.
    /// </summary>
    public bool FutureGuardedProductionCutoverImplementationRequired { get; }

    public string ReviewerName { get; }

    public string ReviewNote { get; }
}

/// <summary>
/// Outcome of Evaluate, Save or Load, and also the shape of every failure. Failures set all
/// readiness flags to false but keep the safety flags on their disabled side. So IsSuccess tells
/// whether the operation worked, and ReleaseReadinessReady tells whether the review passed.
/// </summary>
public sealed class WinUiMigrationReleaseReadinessReviewResult
{
    public WinUiMigrationReleaseReadinessReviewResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        bool releaseReadinessReady,
        bool operatorHandoffSignOffReady,
        bool releaseNotesReady,
        bool rollbackInstructionsReady,
        bool installerPackageDecisionReady,
        bool finalOperatorInstructionsReady,
        bool reviewerSignOffRecorded,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool winUiProductionCutoverCommandCanExecute,
        bool winUiProductionCutoverCommandMustRemainDisabled,
        bool futureGuardedProductionCutoverImplementationRequired,
        string operatorHandoffSignOffEvidenceId,
        string releaseNotesPath,
        string releaseNotesEvidenceId,
        string rollbackInstructionsPath,
        string rollbackInstructionsEvidenceId,
        string installerPackageDecisionPath,
        string installerPackageDecisionEvidenceId,
        string finalOperatorInstructionsPath,
        string finalOperatorInstructionsEvidenceId,
        string evidenceId,
        string reviewerName,
        string reviewNote,
        string message,
        string stopReason,
        IReadOnlyList<string>? reviewRows = null)
    {
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        // A negative byte count is clamped to zero. For example, -5 is stored as 0.
        BytesWritten = Math.Max(0, bytesWritten);
        ReleaseReadinessReady = releaseReadinessReady;
        OperatorHandoffSignOffReady = operatorHandoffSignOffReady;
        ReleaseNotesReady = releaseNotesReady;
        RollbackInstructionsReady = rollbackInstructionsReady;
        InstallerPackageDecisionReady = installerPackageDecisionReady;
        FinalOperatorInstructionsReady = finalOperatorInstructionsReady;
        ReviewerSignOffRecorded = reviewerSignOffRecorded;
        ProductionWritesDisabled = productionWritesDisabled;
        RealInputDisabled = realInputDisabled;
        ProductionCutoverCommandDisabled = productionCutoverCommandDisabled;
        WinUiProductionCutoverCommandCanExecute = winUiProductionCutoverCommandCanExecute;
        WinUiProductionCutoverCommandMustRemainDisabled = winUiProductionCutoverCommandMustRemainDisabled;
        FutureGuardedProductionCutoverImplementationRequired =
            futureGuardedProductionCutoverImplementationRequired;
        OperatorHandoffSignOffEvidenceId = operatorHandoffSignOffEvidenceId ?? string.Empty;
        ReleaseNotesPath = releaseNotesPath ?? string.Empty;
        ReleaseNotesEvidenceId = releaseNotesEvidenceId ?? string.Empty;
        RollbackInstructionsPath = rollbackInstructionsPath ?? string.Empty;
        RollbackInstructionsEvidenceId = rollbackInstructionsEvidenceId ?? string.Empty;
        InstallerPackageDecisionPath = installerPackageDecisionPath ?? string.Empty;
        InstallerPackageDecisionEvidenceId = installerPackageDecisionEvidenceId ?? string.Empty;
        FinalOperatorInstructionsPath = finalOperatorInstructionsPath ?? string.Empty;
        FinalOperatorInstructionsEvidenceId = finalOperatorInstructionsEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        ReviewerName = reviewerName ?? string.Empty;
        ReviewNote = reviewNote ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        // The service passes null on purpose when it will fill the rows later or has none, so this
        // fallback to an empty collection is what keeps ReviewRows non-null.
        ReviewRows = reviewRows ?? [];
    }

    public bool IsSuccess { get; }

    public bool CreatedDirectory { get; }

    public string DirectoryPath { get; }

    public string SummaryPath { get; }

    public string ReviewPath { get; }

    /// <summary>
    /// After Save, this is the combined size of the two files just written. After Load, it is their
    /// current size on disk. Evaluate and failures report 0.
    /// </summary>
    public long BytesWritten { get; }

    /// <summary>
    /// True only when no stop reason was found, so it implies every other readiness and safety flag
    /// passed.
    /// </summary>
    public bool ReleaseReadinessReady { get; }

    public bool OperatorHandoffSignOffReady { get; }

    public bool ReleaseNotesReady { get; }

    public bool RollbackInstructionsReady { get; }

    public bool InstallerPackageDecisionReady { get; }

    public bool FinalOperatorInstructionsReady { get; }

    public bool ReviewerSignOffRecorded { get; }

    public bool ProductionWritesDisabled { get; }

    public bool RealInputDisabled { get; }

    public bool ProductionCutoverCommandDisabled { get; }

    /// <summary>
    /// The service always builds results with this set to false, and Load rejects a summary that
    /// records it as true.
    /// </summary>
    public bool WinUiProductionCutoverCommandCanExecute { get; }

    /// <summary>
    /// The service always sets this to true, and Load rejects a summary that records it as false.
    /// </summary>
    public bool WinUiProductionCutoverCommandMustRemainDisabled { get; }

    public bool FutureGuardedProductionCutoverImplementationRequired { get; }

    public string OperatorHandoffSignOffEvidenceId { get; }

    public string ReleaseNotesPath { get; }

    public string ReleaseNotesEvidenceId { get; }

    public string RollbackInstructionsPath { get; }

    public string RollbackInstructionsEvidenceId { get; }

    public string InstallerPackageDecisionPath { get; }

    public string InstallerPackageDecisionEvidenceId { get; }

    public string FinalOperatorInstructionsPath { get; }

    public string FinalOperatorInstructionsEvidenceId { get; }

    /// <summary>
    /// Has the form of the fixed prefix followed by 16 lowercase hex characters hashed from the
    /// review's inputs. It is empty on failures.
    /// </summary>
    public string EvidenceId { get; }

    public string ReviewerName { get; }

    public string ReviewNote { get; }

    public string Message { get; }

    /// <summary>
    /// Empty when the review passed. Otherwise it names only the first failing check, in the
    /// service's fixed order.
    /// </summary>
    public string StopReason { get; }

    /// <summary>
    /// Each entry is one tab-joined, five-column row line in the same format as the rows written to
    /// the review file.
    /// </summary>
    public IReadOnlyList<string> ReviewRows { get; }
}
