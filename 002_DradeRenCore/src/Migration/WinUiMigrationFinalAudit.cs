/*
 * Holds the input and output of a final migration audit as two immutable classes. The request
 * gathers three upstream review results, pass/fail flags for builds and checks, and a path,
 * evidence ID and confirmation flag for each piece of supporting evidence. The result reports
 * readiness flags, the written directory and file paths, a byte count, review rows, and texts that
 * reject runtime-library files and other substitutes as evidence. Both constructors copy each
 * argument into a get-only property and turn null strings into empty ones. Apart from the result
 * clamping its byte count and filling default policy texts, neither class checks or combines
 * values.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Immutable input for the final audit; the fields are read, never changed, after construction.
/// </summary>
public sealed class WinUiMigrationFinalAuditRequest
{
    /// <summary>
    /// Takes every value positionally, so adding a parameter shifts all later arguments at each
    /// call site.
    /// </summary>
    public WinUiMigrationFinalAuditRequest(
        WinUiMigrationOperatorMachineEvidenceStatus operatorMachineEvidenceStatus,
        WinUiMigrationReleaseReadinessReviewResult releaseReadinessReviewResult,
        WinUiMigrationPostCutoverRollbackReadinessResult postCutoverRollbackReadinessResult,
        bool winFormsBaselineBuildPassed,
        bool winUiBuildPassed,
        bool coreParityHarnessPassed,
        bool reviewOnlyGuardrailsPassed,
        bool betaSmokePassed,
        string sideBySidePilotEvidencePath,
        string sideBySidePilotEvidenceId,
        bool sideBySidePilotEvidenceReviewed,
        string productionCutoverImplementationReviewPath,
        string productionCutoverImplementationReviewEvidenceId,
        bool productionCutoverImplementationReviewed,
        string rollbackArchivePath,
        string rollbackArchiveEvidenceId,
        bool rollbackArchiveVerified,
        string userAcceptancePath,
        string userAcceptanceEvidenceId,
        bool userAcceptedProductionCutover,
        bool reviewerSignOffRecorded,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        bool productionCutoverCommandRemainsDisabled,
        string reviewerName,
        string reviewNote)
    {
        // The three upstream result objects are stored as given with no null check, unlike the
        // string fields below, so a null passed here stays null.
        OperatorMachineEvidenceStatus = operatorMachineEvidenceStatus;
        ReleaseReadinessReviewResult = releaseReadinessReviewResult;
        PostCutoverRollbackReadinessResult = postCutoverRollbackReadinessResult;
        WinFormsBaselineBuildPassed = winFormsBaselineBuildPassed;
        WinUiBuildPassed = winUiBuildPassed;
        CoreParityHarnessPassed = coreParityHarnessPassed;
        ReviewOnlyGuardrailsPassed = reviewOnlyGuardrailsPassed;
        BetaSmokePassed = betaSmokePassed;
        // Each evidence item is a path, an ID and a confirmation flag; a null path or ID becomes
        // an empty string, while an empty or whitespace string from the caller is kept unchanged,
        // so the two cases look the same afterwards.
        SideBySidePilotEvidencePath = sideBySidePilotEvidencePath ?? string.Empty;
        SideBySidePilotEvidenceId = sideBySidePilotEvidenceId ?? string.Empty;
        SideBySidePilotEvidenceReviewed = sideBySidePilotEvidenceReviewed;
        ProductionCutoverImplementationReviewPath = productionCutoverImplementationReviewPath ?? string.Empty;
        ProductionCutoverImplementationReviewEvidenceId = productionCutoverImplementationReviewEvidenceId ?? string.Empty;
        ProductionCutoverImplementationReviewed = productionCutoverImplementationReviewed;
        RollbackArchivePath = rollbackArchivePath ?? string.Empty;
        RollbackArchiveEvidenceId = rollbackArchiveEvidenceId ?? string.Empty;
        RollbackArchiveVerified = rollbackArchiveVerified;
        UserAcceptancePath = userAcceptancePath ?? string.Empty;
        UserAcceptanceEvidenceId = userAcceptanceEvidenceId ?? string.Empty;
        UserAcceptedProductionCutover = userAcceptedProductionCutover;
        ReviewerSignOffRecorded = reviewerSignOffRecorded;
        // These three flags are copied verbatim; nothing here ties them to each other or to the
        // pass flags above.
        ProductionWritesRemainDisabled = productionWritesRemainDisabled;
        RealInputRemainsDisabled = realInputRemainsDisabled;
        ProductionCutoverCommandRemainsDisabled = productionCutoverCommandRemainsDisabled;
        // Reviewer name and note are normalized like the evidence strings, so a missing reviewer
        // reads as an empty string rather than null.
        ReviewerName = reviewerName ?? string.Empty;
        ReviewNote = reviewNote ?? string.Empty;
    }

    /// <summary>
    /// Can be null, because the constructor does not guard it.
    /// </summary>
    public WinUiMigrationOperatorMachineEvidenceStatus OperatorMachineEvidenceStatus { get; }

    public WinUiMigrationReleaseReadinessReviewResult ReleaseReadinessReviewResult { get; }

    public WinUiMigrationPostCutoverRollbackReadinessResult PostCutoverRollbackReadinessResult { get; }

    public bool WinFormsBaselineBuildPassed { get; }

    public bool WinUiBuildPassed { get; }

    public bool CoreParityHarnessPassed { get; }

    public bool ReviewOnlyGuardrailsPassed { get; }

    public bool BetaSmokePassed { get; }

    /// <summary>
    /// Never null after construction, though it may be empty.
    /// </summary>
    public string SideBySidePilotEvidencePath { get; }

    public string SideBySidePilotEvidenceId { get; }

    public bool SideBySidePilotEvidenceReviewed { get; }

    public string ProductionCutoverImplementationReviewPath { get; }

    public string ProductionCutoverImplementationReviewEvidenceId { get; }

    public bool ProductionCutoverImplementationReviewed { get; }

    public string RollbackArchivePath { get; }

    public string RollbackArchiveEvidenceId { get; }

    public bool RollbackArchiveVerified { get; }

    public string UserAcceptancePath { get; }

    public string UserAcceptanceEvidenceId { get; }

    public bool UserAcceptedProductionCutover { get; }

    public bool ReviewerSignOffRecorded { get; }

    public bool ProductionWritesRemainDisabled { get; }

    public bool RealInputRemainsDisabled { get; }

    public bool ProductionCutoverCommandRemainsDisabled { get; }

    public string ReviewerName { get; }

    public string ReviewNote { get; }
}

/// <summary>
/// Immutable outcome of the final audit, carrying both the readiness verdicts and the fixed policy
/// texts about what cannot count as evidence.
/// </summary>
public sealed class WinUiMigrationFinalAuditResult
{
    /// <summary>
    /// Public so callers can compare against it; the constructor falls back to this text when no
    /// rejection text is supplied.
    /// </summary>
    public const string FinalAuditRuntimeLibraryEvidenceRejectionText =
        "Runtime/library .dll files do not count as final audit evidence by themselves.";

    /// <summary>
    /// Fallback for FormalHandoffRejectedRuntimeLibraryEvidence when the caller passes null or
    /// whitespace.
    /// </summary>
    public const string FormalHandoffRejectedRuntimeLibraryEvidenceText =
        "Runtime/library .dll files do not create formal handoff readiness.";

    /// <summary>
    /// One comma-separated string with no space after each comma, so splitting on commas yields the
    /// entries directly; it is the fallback for FinalAuditRejectedSubstitutes.
    /// </summary>
    public const string FinalAuditRejectedSubstitutesText =
        "local diagnostics,README-only archive setup,review-only bundles,source snapshots,source-only archives,hash-only notes,file hashes,checksums,parser self-test output,diagnostic-only output,unapproved tags,tag-only records,runtime/library .dll files,synthetic placeholders,templates,drafts,-AllowBlocked diagnostic runs,allowblocked evidence ID variants";

    /// <summary>
    /// The last eight parameters are optional, so a caller naming only the required ones gets the
    /// default policy: runtime-library artifacts ignored and rejected, no formal handoff from them,
    /// and the default texts.
    /// </summary>
    public WinUiMigrationFinalAuditResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        bool finalAuditReady,
        bool operatorMachineEvidenceReady,
        bool releaseReadinessReviewReady,
        bool postCutoverRollbackReadinessReady,
        bool gate2OperatorEvidenceReady,
        bool winFormsLineRealComparisonReady,
        bool gate8FormalCutoverApprovalEvidenceReady,
        bool releaseReadinessHandoffReady,
        bool winFormsBaselineBuildPassed,
        bool winUiBuildPassed,
        bool coreParityHarnessPassed,
        bool reviewOnlyGuardrailsPassed,
        bool betaSmokePassed,
        bool sideBySidePilotEvidenceReady,
        bool productionCutoverImplementationReviewReady,
        bool rollbackArchiveReady,
        bool userProductionCutoverAcceptanceReady,
        bool reviewerSignOffRecorded,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool winUiProductionCutoverCommandCanExecute,
        bool winUiProductionCutoverCommandMustRemainDisabled,
        string operatorMachineEvidenceId,
        string releaseReadinessReviewEvidenceId,
        string postCutoverRollbackReadinessEvidenceId,
        string sideBySidePilotEvidencePath,
        string sideBySidePilotEvidenceId,
        string productionCutoverImplementationReviewPath,
        string productionCutoverImplementationReviewEvidenceId,
        string rollbackArchivePath,
        string rollbackArchiveEvidenceId,
        string userAcceptancePath,
        string userAcceptanceEvidenceId,
        string evidenceId,
        string reviewerName,
        string reviewNote,
        string message,
        string stopReason,
        IReadOnlyList<string>? reviewRows = null,
        bool finalAuditArchiveIgnoresRuntimeLibraryArtifacts = true,
        bool finalAuditRuntimeLibraryEvidenceRejectedByPolicy = true,
        string? finalAuditRuntimeLibraryEvidenceRejection = null,
        string? runtimeLibraryEvidenceBoundary = null,
        bool runtimeLibraryFilesCreateFormalHandoff = false,
        string? formalHandoffRejectedRuntimeLibraryEvidence = null,
        string? finalAuditRejectedSubstitutes = null)
    {
        // Each flag is copied as given; this class does not derive FinalAuditReady or IsSuccess
        // from the individual checks.
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        // Clamps a negative count to zero, so -1 becomes 0 while 512 stays 512.
        BytesWritten = Math.Max(0, bytesWritten);
        FinalAuditReady = finalAuditReady;
        OperatorMachineEvidenceReady = operatorMachineEvidenceReady;
        ReleaseReadinessReviewReady = releaseReadinessReviewReady;
        PostCutoverRollbackReadinessReady = postCutoverRollbackReadinessReady;
        Gate2OperatorEvidenceReady = gate2OperatorEvidenceReady;
        WinFormsLineRealComparisonReady = winFormsLineRealComparisonReady;
        Gate8FormalCutoverApprovalEvidenceReady = gate8FormalCutoverApprovalEvidenceReady;
        ReleaseReadinessHandoffReady = releaseReadinessHandoffReady;
        WinFormsBaselineBuildPassed = winFormsBaselineBuildPassed;
        WinUiBuildPassed = winUiBuildPassed;
        CoreParityHarnessPassed = coreParityHarnessPassed;
        ReviewOnlyGuardrailsPassed = reviewOnlyGuardrailsPassed;
        BetaSmokePassed = betaSmokePassed;
        SideBySidePilotEvidenceReady = sideBySidePilotEvidenceReady;
        ProductionCutoverImplementationReviewReady = productionCutoverImplementationReviewReady;
        RollbackArchiveReady = rollbackArchiveReady;
        UserProductionCutoverAcceptanceReady = userProductionCutoverAcceptanceReady;
        ReviewerSignOffRecorded = reviewerSignOffRecorded;
        ProductionWritesDisabled = productionWritesDisabled;
        RealInputDisabled = realInputDisabled;
        ProductionCutoverCommandDisabled = productionCutoverCommandDisabled;
        WinUiProductionCutoverCommandCanExecute = winUiProductionCutoverCommandCanExecute;
        WinUiProductionCutoverCommandMustRemainDisabled = winUiProductionCutoverCommandMustRemainDisabled;
        // Every upstream and evidence ID and path gets the same null-to-empty rule as in the
        // request, so consumers can test strings without null checks.
        OperatorMachineEvidenceId = operatorMachineEvidenceId ?? string.Empty;
        ReleaseReadinessReviewEvidenceId = releaseReadinessReviewEvidenceId ?? string.Empty;
        PostCutoverRollbackReadinessEvidenceId = postCutoverRollbackReadinessEvidenceId ?? string.Empty;
        SideBySidePilotEvidencePath = sideBySidePilotEvidencePath ?? string.Empty;
        SideBySidePilotEvidenceId = sideBySidePilotEvidenceId ?? string.Empty;
        ProductionCutoverImplementationReviewPath = productionCutoverImplementationReviewPath ?? string.Empty;
        ProductionCutoverImplementationReviewEvidenceId = productionCutoverImplementationReviewEvidenceId ?? string.Empty;
        RollbackArchivePath = rollbackArchivePath ?? string.Empty;
        RollbackArchiveEvidenceId = rollbackArchiveEvidenceId ?? string.Empty;
        UserAcceptancePath = userAcceptancePath ?? string.Empty;
        UserAcceptanceEvidenceId = userAcceptanceEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        ReviewerName = reviewerName ?? string.Empty;
        ReviewNote = reviewNote ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        // A null row list becomes an empty array, so ReviewRows can always be enumerated; a
        // non-null list is kept as the same reference.
        ReviewRows = reviewRows ?? Array.Empty<string>();
        FinalAuditArchiveIgnoresRuntimeLibraryArtifacts = finalAuditArchiveIgnoresRuntimeLibraryArtifacts;
        FinalAuditRuntimeLibraryEvidenceRejectedByPolicy = finalAuditRuntimeLibraryEvidenceRejectedByPolicy;
        // Uses IsNullOrWhiteSpace rather than ??, so an empty or blank argument also falls back to
        // the constant, unlike the other string fields, which keep empty values.
        FinalAuditRuntimeLibraryEvidenceRejection = string.IsNullOrWhiteSpace(finalAuditRuntimeLibraryEvidenceRejection)
            ? FinalAuditRuntimeLibraryEvidenceRejectionText
            : finalAuditRuntimeLibraryEvidenceRejection;
        // This default text is an inline literal, not a public constant, so callers cannot compare
        // against it by name.
        RuntimeLibraryEvidenceBoundary = string.IsNullOrWhiteSpace(runtimeLibraryEvidenceBoundary)
            ? "Runtime/library .dll files are dependency artifacts and cannot satisfy Gate 2 operator evidence, WinForms LINE real comparison evidence, Gate 7 rollback readiness evidence, Gate 8 approval evidence, final audit evidence, release tagging, or formal handoff by themselves."
            : runtimeLibraryEvidenceBoundary;
        // Copied as given; the default of false means a caller must pass true explicitly to set
        // it.
        RuntimeLibraryFilesCreateFormalHandoff = runtimeLibraryFilesCreateFormalHandoff;
        // Same fallback rule: a null, empty or whitespace argument yields the public constant
        // text.
        FormalHandoffRejectedRuntimeLibraryEvidence = string.IsNullOrWhiteSpace(formalHandoffRejectedRuntimeLibraryEvidence)
            ? FormalHandoffRejectedRuntimeLibraryEvidenceText
            : formalHandoffRejectedRuntimeLibraryEvidence;
        // A caller-supplied value replaces the whole default list rather than adding to it.
        FinalAuditRejectedSubstitutes = string.IsNullOrWhiteSpace(finalAuditRejectedSubstitutes)
            ? FinalAuditRejectedSubstitutesText
            : finalAuditRejectedSubstitutes;
    }

    /// <summary>
    /// Set by the caller independently of FinalAuditReady, so a run can succeed in writing files
    /// while the audit is not ready.
    /// </summary>
    public bool IsSuccess { get; }

    public bool CreatedDirectory { get; }

    public string DirectoryPath { get; }

    public string SummaryPath { get; }

    public string ReviewPath { get; }

    /// <summary>
    /// Never negative, because the constructor clamps it.
    /// </summary>
    public long BytesWritten { get; }

    public bool FinalAuditReady { get; }

    public bool OperatorMachineEvidenceReady { get; }

    public bool ReleaseReadinessReviewReady { get; }

    public bool PostCutoverRollbackReadinessReady { get; }

    public bool Gate2OperatorEvidenceReady { get; }

    public bool WinFormsLineRealComparisonReady { get; }

    public bool Gate8FormalCutoverApprovalEvidenceReady { get; }

    public bool ReleaseReadinessHandoffReady { get; }

    public bool WinFormsBaselineBuildPassed { get; }

    public bool WinUiBuildPassed { get; }

    public bool CoreParityHarnessPassed { get; }

    public bool ReviewOnlyGuardrailsPassed { get; }

    public bool BetaSmokePassed { get; }

    public bool SideBySidePilotEvidenceReady { get; }

    public bool ProductionCutoverImplementationReviewReady { get; }

    public bool RollbackArchiveReady { get; }

    public bool UserProductionCutoverAcceptanceReady { get; }

    public bool ReviewerSignOffRecorded { get; }

    public bool ProductionWritesDisabled { get; }

    public bool RealInputDisabled { get; }

    public bool ProductionCutoverCommandDisabled { get; }

    /// <summary>
    /// This and WinUiProductionCutoverCommandMustRemainDisabled are stored separately; the class
    /// does not force them to be opposites.
    /// </summary>
    public bool WinUiProductionCutoverCommandCanExecute { get; }

    public bool WinUiProductionCutoverCommandMustRemainDisabled { get; }

    public string OperatorMachineEvidenceId { get; }

    public string ReleaseReadinessReviewEvidenceId { get; }

    public string PostCutoverRollbackReadinessEvidenceId { get; }

    public string SideBySidePilotEvidencePath { get; }

    public string SideBySidePilotEvidenceId { get; }

    public string ProductionCutoverImplementationReviewPath { get; }

    public string ProductionCutoverImplementationReviewEvidenceId { get; }

    public string RollbackArchivePath { get; }

    public string RollbackArchiveEvidenceId { get; }

    public string UserAcceptancePath { get; }

    public string UserAcceptanceEvidenceId { get; }

    /// <summary>
    /// Evidence ID of this audit itself, distinct from the upstream and per-item IDs above.
    /// </summary>
    public string EvidenceId { get; }

    public string ReviewerName { get; }

    public string ReviewNote { get; }

    public string Message { get; }

    /// <summary>
    /// Empty when the caller passed null, so an empty value does not by itself show that no stop
    /// occurred.
    /// </summary>
    public string StopReason { get; }

    /// <summary>
    /// Never null; empty when no rows were supplied.
    /// </summary>
    public IReadOnlyList<string> ReviewRows { get; }

    /// <summary>
    /// Defaults to true when the caller omits it.
    /// </summary>
    public bool FinalAuditArchiveIgnoresRuntimeLibraryArtifacts { get; }

    public bool FinalAuditRuntimeLibraryEvidenceRejectedByPolicy { get; }

    /// <summary>
    /// Never empty or whitespace, because the constructor substitutes the default text.
    /// </summary>
    public string FinalAuditRuntimeLibraryEvidenceRejection { get; }

    /// <summary>
    /// Never empty or whitespace; falls back to the inline default listing the gates the files
    /// cannot satisfy.
    /// </summary>
    public string RuntimeLibraryEvidenceBoundary { get; }

    public bool RuntimeLibraryFilesCreateFormalHandoff { get; }

    /// <summary>
    /// Never empty or whitespace; falls back to FormalHandoffRejectedRuntimeLibraryEvidenceText.
    /// </summary>
    public string FormalHandoffRejectedRuntimeLibraryEvidence { get; }

    /// <summary>
    /// Never empty or whitespace; holds either the caller's list or
    /// FinalAuditRejectedSubstitutesText, as one comma-separated string.
    /// </summary>
    public string FinalAuditRejectedSubstitutes { get; }
}
