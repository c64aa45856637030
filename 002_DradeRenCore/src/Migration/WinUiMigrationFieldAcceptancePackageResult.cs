/*
 * Holds the outcome of one field-acceptance package step as an immutable record. The single
 * constructor takes every value by position and stores it unchanged in a get-only property, so a
 * result cannot change once it is built. Nothing here checks the values or links them to each
 * other: each flag, count, path and evidence id is exactly what the caller passed.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationFieldAcceptancePackageResult
{
    /// <summary>
    /// Many neighbouring parameters share a type. Two bools or two evidence-id strings passed in
    /// the wrong order still compile and end up in the wrong property.
    /// </summary>
    public WinUiMigrationFieldAcceptancePackageResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        bool packageReady,
        bool canEnterFieldAcceptance,
        bool gapReportClear,
        bool cutoverSafetyReviewReady,
        bool manualApprovalReviewReady,
        bool switchDesignReviewReady,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandCanExecute,
        bool productionCutoverCommandMustRemainDisabled,
        bool futureGuardedProductionCutoverImplementationRequired,
        int openGapCount,
        string manifestEvidenceId,
        string gapReportEvidenceId,
        string cutoverSafetyEvidenceId,
        string manualApprovalEvidenceId,
        string switchPlanEvidenceId,
        string evidenceId,
        string message,
        string stopReason)
    {
        // Each assignment copies its argument as given, with no runtime null, empty or range check
        // on any value.
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath;
        SummaryPath = summaryPath;
        ReviewPath = reviewPath;
        // Kept as a long, so totals beyond the int range fit. Zero or negative values are stored
        // as they are.
        BytesWritten = bytesWritten;
        PackageReady = packageReady;
        CanEnterFieldAcceptance = canEnterFieldAcceptance;
        GapReportClear = gapReportClear;
        CutoverSafetyReviewReady = cutoverSafetyReviewReady;
        ManualApprovalReviewReady = manualApprovalReviewReady;
        SwitchDesignReviewReady = switchDesignReviewReady;
        ProductionWritesDisabled = productionWritesDisabled;
        RealInputDisabled = realInputDisabled;
        ProductionCutoverCommandCanExecute = productionCutoverCommandCanExecute;
        ProductionCutoverCommandMustRemainDisabled = productionCutoverCommandMustRemainDisabled;
        FutureGuardedProductionCutoverImplementationRequired = futureGuardedProductionCutoverImplementationRequired;
        OpenGapCount = openGapCount;
        ManifestEvidenceId = manifestEvidenceId;
        GapReportEvidenceId = gapReportEvidenceId;
        CutoverSafetyEvidenceId = cutoverSafetyEvidenceId;
        ManualApprovalEvidenceId = manualApprovalEvidenceId;
        SwitchPlanEvidenceId = switchPlanEvidenceId;
        EvidenceId = evidenceId;
        Message = message;
        StopReason = stopReason;
    }

    /// <summary>
    /// IsSuccess is not derived from PackageReady, CanEnterFieldAcceptance or the review flags. A
    /// caller can set it independently of all of them.
    /// </summary>
    public bool IsSuccess { get; }

    public bool CreatedDirectory { get; }

    public string DirectoryPath { get; }

    public string SummaryPath { get; }

    public string ReviewPath { get; }

    public long BytesWritten { get; }

    public bool PackageReady { get; }

    public bool CanEnterFieldAcceptance { get; }

    public bool GapReportClear { get; }

    public bool CutoverSafetyReviewReady { get; }

    public bool ManualApprovalReviewReady { get; }

    public bool SwitchDesignReviewReady { get; }

    public bool ProductionWritesDisabled { get; }

    public bool RealInputDisabled { get; }

    /// <summary>
    /// This flag and ProductionCutoverCommandMustRemainDisabled are stored separately, and nothing
    /// here stops both from being true at once.
    /// </summary>
    public bool ProductionCutoverCommandCanExecute { get; }

    public bool ProductionCutoverCommandMustRemainDisabled { get; }

    public bool FutureGuardedProductionCutoverImplementationRequired { get; }

    /// <summary>
    /// OpenGapCount is not checked against GapReportClear. A clear report with a nonzero count is
    /// accepted as passed.
    /// </summary>
    public int OpenGapCount { get; }

    public string ManifestEvidenceId { get; }

    public string GapReportEvidenceId { get; }

    public string CutoverSafetyEvidenceId { get; }

    public string ManualApprovalEvidenceId { get; }

    public string SwitchPlanEvidenceId { get; }

    /// <summary>
    /// EvidenceId is separate from the five per-review evidence ids above and is not computed from
    /// them.
    /// </summary>
    public string EvidenceId { get; }

    public string Message { get; }

    /// <summary>
    /// StopReason and Message are independent strings. A successful result may still carry a
    /// non-empty StopReason.
    /// </summary>
    public string StopReason { get; }
}
