/*
 * Holds a read-only record of one production cutover gate check. It carries a readiness flag for
 * each review area, the guard flags, a count of open gaps, an evidence ID for each area, the
 * missing gate keys, checklist lines, and a message, evidence ID and stop reason. The constructor
 * sets every value once and all properties are get-only. It turns null strings into empty strings,
 * null lists into empty lists and a negative gap count into zero, so readers never need null
 * checks.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// v2214 WinUI production cutover master gate snapshot.
/// </summary>
public sealed class WinUiMigrationCutoverMasterGate
{
    /// <summary>
    /// Takes every value as given, apart from the null and range rules below. It does not check the
    /// flags against one another, so the caller decides whether they agree: for example, CanExecute
    /// and MustRemainDisabled may both arrive true.
    /// </summary>
    public WinUiMigrationCutoverMasterGate(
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
        string message,
        string evidenceId,
        string stopReason)
    {
        // The boolean flags are copied unchanged. Nothing here derives
        // CanRequestGuardedProductionCutoverImplementationReview from the readiness flags or from
        // OpenGapCount.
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
        // Clamps the count at zero: -3 is stored as 0, and 5 stays 5.
        OpenGapCount = Math.Max(0, openGapCount);
        ManifestEvidenceId = manifestEvidenceId ?? string.Empty;
        GapReportEvidenceId = gapReportEvidenceId ?? string.Empty;
        CutoverSafetyEvidenceId = cutoverSafetyEvidenceId ?? string.Empty;
        ManualApprovalEvidenceId = manualApprovalEvidenceId ?? string.Empty;
        SwitchPlanEvidenceId = switchPlanEvidenceId ?? string.Empty;
        FieldAcceptancePackageEvidenceId = fieldAcceptancePackageEvidenceId ?? string.Empty;
        FieldEvidenceImportAuditEvidenceId = fieldEvidenceImportAuditEvidenceId ?? string.Empty;
        // A null list becomes an empty collection. A non-null list is kept by reference, not
        // copied here.
        MissingMasterGateKeys = missingMasterGateKeys ?? [];
        ChecklistLines = checklistLines ?? [];
        // The order here is message, evidenceId, stopReason, while the evidence file result takes
        // evidenceId, message, stopReason. All three are strings, so a swapped positional argument
        // still compiles.
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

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
    public string Message { get; }
    public string EvidenceId { get; }
    public string StopReason { get; }
}
