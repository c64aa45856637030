/*
 * Reports the result of writing cutover master gate evidence to disk, together with the gate
 * values that were written. It adds a success flag, whether the directory was created, the
 * directory, summary and review paths, and the byte count to the same readiness flags, guard
 * flags, gap count, evidence IDs, key lists and text that the gate snapshot holds. The constructor
 * normalizes input the same way the snapshot does: null strings become empty, null lists become
 * empty, and negative counts become zero. All properties are get-only and set once.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// v2214 WinUI production cutover master gate evidence file result.
/// </summary>
public sealed class WinUiMigrationCutoverMasterGateEvidenceFileResult
{
    /// <summary>
    /// Stores its inputs without linking them to one another. IsSuccess is not computed from the
    /// paths or from BytesWritten, so a success result with zero bytes or empty paths is accepted
    /// as passed in.
    /// </summary>
    public WinUiMigrationCutoverMasterGateEvidenceFileResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        bool canRequestGuardedProductionCutoverImplementationReview,
        bool manifestReady,
        bool gapReportClear,
        bool cutoverSafetyReviewReady,
        bool manualApprovalReviewReady,
        bool switchDesignReviewReady,
        bool fieldAcceptancePackageReady,
        bool fieldEvidenceImportAuditReady,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool winUiProductionCutoverCommandCanExecute,
        bool winUiProductionCutoverCommandMustRemainDisabled,
        bool futureGuardedProductionCutoverImplementationRequired,
        int openGapCount,
        string manifestEvidenceId,
        string gapReportEvidenceId,
        string cutoverSafetyEvidenceId,
        string manualApprovalEvidenceId,
        string switchPlanEvidenceId,
        string fieldAcceptancePackageEvidenceId,
        string fieldEvidenceImportAuditEvidenceId,
        IReadOnlyList<string> missingMasterGateKeys,
        IReadOnlyList<string> checklistLines,
        string evidenceId,
        string message,
        string stopReason)
    {
        // Whether the write succeeded and whether a new directory was made are both taken from the
        // caller. This type performs no file I/O itself.
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        // Null paths become empty strings, so callers should test for empty rather than null to
        // tell whether a path was reported.
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        // Since bytesWritten is a long, the literal 0 is widened and the long overload of Math.Max
        // runs. For example, -1 becomes 0 and 4096 stays 4096.
        BytesWritten = Math.Max(0, bytesWritten);
        // These gate values mirror the snapshot fields one for one. Nothing here checks that they
        // match the snapshot that was actually written.
        CanRequestGuardedProductionCutoverImplementationReview = canRequestGuardedProductionCutoverImplementationReview;
        ManifestReady = manifestReady;
        GapReportClear = gapReportClear;
        CutoverSafetyReviewReady = cutoverSafetyReviewReady;
        ManualApprovalReviewReady = manualApprovalReviewReady;
        SwitchDesignReviewReady = switchDesignReviewReady;
        FieldAcceptancePackageReady = fieldAcceptancePackageReady;
        FieldEvidenceImportAuditReady = fieldEvidenceImportAuditReady;
        ProductionWritesDisabled = productionWritesDisabled;
        RealInputDisabled = realInputDisabled;
        WinUiProductionCutoverCommandCanExecute = winUiProductionCutoverCommandCanExecute;
        WinUiProductionCutoverCommandMustRemainDisabled = winUiProductionCutoverCommandMustRemainDisabled;
        FutureGuardedProductionCutoverImplementationRequired = futureGuardedProductionCutoverImplementationRequired;
        // Clamped at zero, as in the snapshot.
        OpenGapCount = Math.Max(0, openGapCount);
        ManifestEvidenceId = manifestEvidenceId ?? string.Empty;
        GapReportEvidenceId = gapReportEvidenceId ?? string.Empty;
        CutoverSafetyEvidenceId = cutoverSafetyEvidenceId ?? string.Empty;
        ManualApprovalEvidenceId = manualApprovalEvidenceId ?? string.Empty;
        SwitchPlanEvidenceId = switchPlanEvidenceId ?? string.Empty;
        FieldAcceptancePackageEvidenceId = fieldAcceptancePackageEvidenceId ?? string.Empty;
        FieldEvidenceImportAuditEvidenceId = fieldEvidenceImportAuditEvidenceId ?? string.Empty;
        // A null list becomes empty, and a non-null list is kept by reference.
        MissingMasterGateKeys = missingMasterGateKeys ?? [];
        ChecklistLines = checklistLines ?? [];
        // The string order here is evidenceId, message, stopReason, which differs from the
        // snapshot constructor's message, evidenceId, stopReason. Since all are strings,
        // positional callers must match this order.
        EvidenceId = evidenceId ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }
    public bool CreatedDirectory { get; }
    public string DirectoryPath { get; }
    public string SummaryPath { get; }
    public string ReviewPath { get; }
    public long BytesWritten { get; }
    public bool CanRequestGuardedProductionCutoverImplementationReview { get; }
    public bool ManifestReady { get; }
    public bool GapReportClear { get; }
    public bool CutoverSafetyReviewReady { get; }
    public bool ManualApprovalReviewReady { get; }
    public bool SwitchDesignReviewReady { get; }
    public bool FieldAcceptancePackageReady { get; }
    public bool FieldEvidenceImportAuditReady { get; }
    public bool ProductionWritesDisabled { get; }
    public bool RealInputDisabled { get; }
    public bool WinUiProductionCutoverCommandCanExecute { get; }
    public bool WinUiProductionCutoverCommandMustRemainDisabled { get; }
    public bool FutureGuardedProductionCutoverImplementationRequired { get; }
    public int OpenGapCount { get; }
    public string ManifestEvidenceId { get; }
    public string GapReportEvidenceId { get; }
    public string CutoverSafetyEvidenceId { get; }
    public string ManualApprovalEvidenceId { get; }
    public string SwitchPlanEvidenceId { get; }
    public string FieldAcceptancePackageEvidenceId { get; }
    public string FieldEvidenceImportAuditEvidenceId { get; }
    public IReadOnlyList<string> MissingMasterGateKeys { get; }
    public IReadOnlyList<string> ChecklistLines { get; }
    public string EvidenceId { get; }
    public string Message { get; }
    public string StopReason { get; }
}
