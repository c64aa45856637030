/*
 * Declares two immutable carriers for post-cutover rollback readiness. The request bundles a
 * release readiness review result with a path, an evidence id and a reviewed or archived flag for
 * each evidence area, along with the disable flags, an owner, fallback retention details, a
 * reviewer name and a note. The result reports the write outcome (directory, summary and review
 * paths, bytes, whether a directory was created), a ready flag for each area, the echoed paths and
 * ids, and a message, stop reason and review rows. Both use primary constructors whose get-only
 * properties are set once from the parameters. Neither class checks that the flags agree with each
 * other or that paths exist.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Plain input holder: every string property turns a null argument into an empty string, and every
/// bool is stored as passed.
/// </summary>
public sealed class WinUiMigrationPostCutoverRollbackReadinessRequest(
    WinUiMigrationReleaseReadinessReviewResult releaseReadinessReviewResult,
    string guardedImplementationReviewPath,
    string guardedImplementationReviewEvidenceId,
    bool guardedImplementationReviewArchived,
    string postCutoverSmokePath,
    string postCutoverSmokeEvidenceId,
    bool postCutoverSmokeReviewed,
    string rollbackCommandReviewPath,
    string rollbackCommandReviewEvidenceId,
    bool rollbackCommandReviewReviewed,
    string rollbackRunbookExecutionPath,
    string rollbackRunbookExecutionEvidenceId,
    bool rollbackRunbookExecutionReviewed,
    string archivedWinFormsPackagePath,
    string archivedWinFormsPackageEvidenceId,
    bool archivedWinFormsPackageReviewed,
    string restoredAgtValidationPath,
    string restoredAgtValidationEvidenceId,
    bool restoredAgtValidationReviewed,
    string operatorAcceptanceRecordPath,
    string operatorAcceptanceRecordEvidenceId,
    bool operatorAcceptanceRecordReviewed,
    string productionExecutableIdentificationPath,
    string productionExecutableIdentificationEvidenceId,
    bool productionExecutableIdentificationReviewed,
    string incidentRollbackOwner,
    bool reviewerSignOffRecorded,
    bool productionWritesRemainDisabled,
    bool realInputRemainsDisabled,
    bool productionCutoverCommandRemainsDisabled,
    bool winFormsFallbackArtifactsRetained,
    string fallbackRetentionPlanPath,
    string fallbackRetentionPlanEvidenceId,
    bool fallbackRetentionPlanReviewed,
    string reviewerName,
    string reviewNote)
{
    // This is the only reference-typed property without a fallback, so a null argument stays null
    // here.
    public WinUiMigrationReleaseReadinessReviewResult ReleaseReadinessReviewResult { get; } = releaseReadinessReviewResult;

    // Each evidence area uses the same triple of path, evidence id and flag. Paths and ids become
    // empty strings when null, so later checks can test for emptiness without null handling.
    public string GuardedImplementationReviewPath { get; } = guardedImplementationReviewPath ?? string.Empty;

    public string GuardedImplementationReviewEvidenceId { get; } = guardedImplementationReviewEvidenceId ?? string.Empty;

    // This area's flag is named "Archived"; every other area uses "Reviewed".
    public bool GuardedImplementationReviewArchived { get; } = guardedImplementationReviewArchived;

    public string PostCutoverSmokePath { get; } = postCutoverSmokePath ?? string.Empty;

    public string PostCutoverSmokeEvidenceId { get; } = postCutoverSmokeEvidenceId ?? string.Empty;

    public bool PostCutoverSmokeReviewed { get; } = postCutoverSmokeReviewed;

    public string RollbackCommandReviewPath { get; } = rollbackCommandReviewPath ?? string.Empty;

    public string RollbackCommandReviewEvidenceId { get; } = rollbackCommandReviewEvidenceId ?? string.Empty;

    // The name RollbackCommandReviewReviewed follows the "<area>Reviewed" pattern, so the word
    // repeats.
    public bool RollbackCommandReviewReviewed { get; } = rollbackCommandReviewReviewed;

    public string RollbackRunbookExecutionPath { get; } = rollbackRunbookExecutionPath ?? string.Empty;

    public string RollbackRunbookExecutionEvidenceId { get; } = rollbackRunbookExecutionEvidenceId ?? string.Empty;

    public bool RollbackRunbookExecutionReviewed { get; } = rollbackRunbookExecutionReviewed;

    public string ArchivedWinFormsPackagePath { get; } = archivedWinFormsPackagePath ?? string.Empty;

    public string ArchivedWinFormsPackageEvidenceId { get; } = archivedWinFormsPackageEvidenceId ?? string.Empty;

    public bool ArchivedWinFormsPackageReviewed { get; } = archivedWinFormsPackageReviewed;

    public string RestoredAgtValidationPath { get; } = restoredAgtValidationPath ?? string.Empty;

    public string RestoredAgtValidationEvidenceId { get; } = restoredAgtValidationEvidenceId ?? string.Empty;

    public bool RestoredAgtValidationReviewed { get; } = restoredAgtValidationReviewed;

    public string OperatorAcceptanceRecordPath { get; } = operatorAcceptanceRecordPath ?? string.Empty;

    public string OperatorAcceptanceRecordEvidenceId { get; } = operatorAcceptanceRecordEvidenceId ?? string.Empty;

    public bool OperatorAcceptanceRecordReviewed { get; } = operatorAcceptanceRecordReviewed;

    public string ProductionExecutableIdentificationPath { get; } = productionExecutableIdentificationPath ?? string.Empty;

    public string ProductionExecutableIdentificationEvidenceId { get; } = productionExecutableIdentificationEvidenceId ?? string.Empty;

    public bool ProductionExecutableIdentificationReviewed { get; } = productionExecutableIdentificationReviewed;

    // Free text with no format check; an omitted owner is an empty string, not null.
    public string IncidentRollbackOwner { get; } = incidentRollbackOwner ?? string.Empty;

    // Stored separately from ReviewerName, so a name can be present while this flag is false, or
    // the reverse.
    public bool ReviewerSignOffRecorded { get; } = reviewerSignOffRecorded;

    // The three "Remain(s)Disabled" flags record what the caller asserts; this class does not
    // enforce or check them.
    public bool ProductionWritesRemainDisabled { get; } = productionWritesRemainDisabled;

    public bool RealInputRemainsDisabled { get; } = realInputRemainsDisabled;

    public bool ProductionCutoverCommandRemainsDisabled { get; } = productionCutoverCommandRemainsDisabled;

    // This flag is independent of the fallback retention plan triple that follows; each can be
    // true or false on its own.
    public bool WinFormsFallbackArtifactsRetained { get; } = winFormsFallbackArtifactsRetained;

    public string FallbackRetentionPlanPath { get; } = fallbackRetentionPlanPath ?? string.Empty;

    public string FallbackRetentionPlanEvidenceId { get; } = fallbackRetentionPlanEvidenceId ?? string.Empty;

    public bool FallbackRetentionPlanReviewed { get; } = fallbackRetentionPlanReviewed;

    // ReviewerName and ReviewNote default to empty strings so they can be written out directly
    // without null checks.
    public string ReviewerName { get; } = reviewerName ?? string.Empty;

    public string ReviewNote { get; } = reviewNote ?? string.Empty;
}

/// <summary>
/// Outcome holder: string inputs become empty when null, BytesWritten is kept at zero or above, and
/// ReviewRows is never null. The aggregate and per-area ready flags are stored as supplied rather
/// than computed here.
/// </summary>
public sealed class WinUiMigrationPostCutoverRollbackReadinessResult(
    bool isSuccess,
    bool createdDirectory,
    string directoryPath,
    string summaryPath,
    string reviewPath,
    long bytesWritten,
    bool postCutoverRollbackReadinessReady,
    bool releaseReadinessReviewReady,
    bool guardedImplementationReviewArchived,
    bool postCutoverSmokeReady,
    bool rollbackCommandReviewReady,
    bool rollbackRunbookExecutionReady,
    bool archivedWinFormsPackageReady,
    bool restoredAgtValidationReady,
    bool operatorAcceptanceRecordReady,
    bool productionExecutableIdentificationReady,
    bool incidentRollbackOwnerRecorded,
    bool reviewerSignOffRecorded,
    bool productionWritesDisabled,
    bool realInputDisabled,
    bool productionCutoverCommandDisabled,
    bool winUiProductionCutoverCommandCanExecute,
    bool winUiProductionCutoverCommandMustRemainDisabled,
    bool winFormsFallbackArtifactsRetained,
    bool fallbackRetentionPlanReady,
    string releaseReadinessReviewEvidenceId,
    string guardedImplementationReviewPath,
    string guardedImplementationReviewEvidenceId,
    string postCutoverSmokePath,
    string postCutoverSmokeEvidenceId,
    string rollbackCommandReviewPath,
    string rollbackCommandReviewEvidenceId,
    string rollbackRunbookExecutionPath,
    string rollbackRunbookExecutionEvidenceId,
    string archivedWinFormsPackagePath,
    string archivedWinFormsPackageEvidenceId,
    string restoredAgtValidationPath,
    string restoredAgtValidationEvidenceId,
    string operatorAcceptanceRecordPath,
    string operatorAcceptanceRecordEvidenceId,
    string productionExecutableIdentificationPath,
    string productionExecutableIdentificationEvidenceId,
    string incidentRollbackOwner,
    string fallbackRetentionPlanPath,
    string fallbackRetentionPlanEvidenceId,
    string evidenceId,
    string reviewerName,
    string reviewNote,
    string message,
    string stopReason,
    IReadOnlyList<string>? reviewRows = null)
{
    // IsSuccess and PostCutoverRollbackReadinessReady are separate inputs, so a successful result
    // can still report not ready.
    public bool IsSuccess { get; } = isSuccess;

    // Records whether the output directory was newly created, as opposed to already present.
    public bool CreatedDirectory { get; } = createdDirectory;

    // DirectoryPath, SummaryPath and ReviewPath are empty strings when the caller passes null, for
    // example on a result that did not write anything.
    public string DirectoryPath { get; } = directoryPath ?? string.Empty;

    public string SummaryPath { get; } = summaryPath ?? string.Empty;

    public string ReviewPath { get; } = reviewPath ?? string.Empty;

    // Clamps negative counts to zero. For example, -5 becomes 0, while 1024 stays 1024;
    // long.MinValue also becomes 0.
    public long BytesWritten { get; } = Math.Max(0L, bytesWritten);

    // Stored as given. Nothing here derives it from the per-area flags below, so a caller can set
    // it true while some area flag is false.
    public bool PostCutoverRollbackReadinessReady { get; } = postCutoverRollbackReadinessReady;

    public bool ReleaseReadinessReviewReady { get; } = releaseReadinessReviewReady;

    // This flag keeps the "Archived" name from the request, while the other areas report "Ready".
    public bool GuardedImplementationReviewArchived { get; } = guardedImplementationReviewArchived;

    public bool PostCutoverSmokeReady { get; } = postCutoverSmokeReady;

    public bool RollbackCommandReviewReady { get; } = rollbackCommandReviewReady;

    public bool RollbackRunbookExecutionReady { get; } = rollbackRunbookExecutionReady;

    public bool ArchivedWinFormsPackageReady { get; } = archivedWinFormsPackageReady;

    public bool RestoredAgtValidationReady { get; } = restoredAgtValidationReady;

    public bool OperatorAcceptanceRecordReady { get; } = operatorAcceptanceRecordReady;

    public bool ProductionExecutableIdentificationReady { get; } = productionExecutableIdentificationReady;

    // A boolean form of the owner check; the owner text itself is kept separately further down.
    public bool IncidentRollbackOwnerRecorded { get; } = incidentRollbackOwnerRecorded;

    public bool ReviewerSignOffRecorded { get; } = reviewerSignOffRecorded;

    // These mirror the request's three disable flags under shorter names ending in "Disabled".
    public bool ProductionWritesDisabled { get; } = productionWritesDisabled;

    public bool RealInputDisabled { get; } = realInputDisabled;

    public bool ProductionCutoverCommandDisabled { get; } = productionCutoverCommandDisabled;

    // CanExecute and MustRemainDisabled are independent inputs, so this class does not stop both
    // from being true at once.
    public bool WinUiProductionCutoverCommandCanExecute { get; } = winUiProductionCutoverCommandCanExecute;

    public bool WinUiProductionCutoverCommandMustRemainDisabled { get; } =
        winUiProductionCutoverCommandMustRemainDisabled;

    public bool WinFormsFallbackArtifactsRetained { get; } = winFormsFallbackArtifactsRetained;

    public bool FallbackRetentionPlanReady { get; } = fallbackRetentionPlanReady;

    // Only the release readiness review's evidence id is echoed here; unlike the other areas, it
    // has no path property in this result.
    public string ReleaseReadinessReviewEvidenceId { get; } = releaseReadinessReviewEvidenceId ?? string.Empty;

    // The path and id pairs mirror the request's fields so the result can be shown without the
    // request; each becomes empty when null.
    public string GuardedImplementationReviewPath { get; } = guardedImplementationReviewPath ?? string.Empty;

    public string GuardedImplementationReviewEvidenceId { get; } = guardedImplementationReviewEvidenceId ?? string.Empty;

    public string PostCutoverSmokePath { get; } = postCutoverSmokePath ?? string.Empty;

    public string PostCutoverSmokeEvidenceId { get; } = postCutoverSmokeEvidenceId ?? string.Empty;

    public string RollbackCommandReviewPath { get; } = rollbackCommandReviewPath ?? string.Empty;

    public string RollbackCommandReviewEvidenceId { get; } = rollbackCommandReviewEvidenceId ?? string.Empty;

    public string RollbackRunbookExecutionPath { get; } = rollbackRunbookExecutionPath ?? string.Empty;

    public string RollbackRunbookExecutionEvidenceId { get; } = rollbackRunbookExecutionEvidenceId ?? string.Empty;

    public string ArchivedWinFormsPackagePath { get; } = archivedWinFormsPackagePath ?? string.Empty;

    public string ArchivedWinFormsPackageEvidenceId { get; } = archivedWinFormsPackageEvidenceId ?? string.Empty;

    public string RestoredAgtValidationPath { get; } = restoredAgtValidationPath ?? string.Empty;

    public string RestoredAgtValidationEvidenceId { get; } = restoredAgtValidationEvidenceId ?? string.Empty;

    public string OperatorAcceptanceRecordPath { get; } = operatorAcceptanceRecordPath ?? string.Empty;

    public string OperatorAcceptanceRecordEvidenceId { get; } = operatorAcceptanceRecordEvidenceId ?? string.Empty;

    public string ProductionExecutableIdentificationPath { get; } = productionExecutableIdentificationPath ?? string.Empty;

    public string ProductionExecutableIdentificationEvidenceId { get; } =
        productionExecutableIdentificationEvidenceId ?? string.Empty;

    // Echoes the owner text; IncidentRollbackOwnerRecorded above holds only the yes/no form.
    public string IncidentRollbackOwner { get; } = incidentRollbackOwner ?? string.Empty;

    public string FallbackRetentionPlanPath { get; } = fallbackRetentionPlanPath ?? string.Empty;

    public string FallbackRetentionPlanEvidenceId { get; } = fallbackRetentionPlanEvidenceId ?? string.Empty;

    // The result's own evidence id, separate from every per-area id above.
    public string EvidenceId { get; } = evidenceId ?? string.Empty;

    public string ReviewerName { get; } = reviewerName ?? string.Empty;

    public string ReviewNote { get; } = reviewNote ?? string.Empty;

    // Message and StopReason become empty when null, so a caller can test StopReason for emptiness
    // without a null check.
    public string Message { get; } = message ?? string.Empty;

    public string StopReason { get; } = stopReason ?? string.Empty;

    // An omitted or null list becomes an empty array, so callers can enumerate ReviewRows without
    // a null check.
    public IReadOnlyList<string> ReviewRows { get; } = reviewRows ?? System.Array.Empty<string>();
}
