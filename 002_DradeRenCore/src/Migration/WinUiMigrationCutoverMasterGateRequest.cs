/*
 * Groups seven upstream migration evidence results and one reported command flag into a single
 * read-only object. The constructor stores each argument exactly as given, with no null checks or
 * validation, so callers are responsible for supplying complete inputs.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationCutoverMasterGateRequest
{
    public WinUiMigrationCutoverMasterGateRequest(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationEvidenceGapReport gapReport,
        WinUiMigrationCutoverSafetyReview cutoverSafetyReview,
        WinUiMigrationManualApprovalReview manualApprovalReview,
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        WinUiMigrationFieldAcceptancePackageResult fieldAcceptancePackage,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult fieldEvidenceCollectionPlanImportAudit,
        bool winUiProductionCutoverCommandReportedEnabled)
    {
        Manifest = manifest;
        GapReport = gapReport;
        CutoverSafetyReview = cutoverSafetyReview;
        ManualApprovalReview = manualApprovalReview;
        SwitchPlan = switchPlan;
        FieldAcceptancePackage = fieldAcceptancePackage;
        FieldEvidenceCollectionPlanImportAudit = fieldEvidenceCollectionPlanImportAudit;
        WinUiProductionCutoverCommandReportedEnabled = winUiProductionCutoverCommandReportedEnabled;
    }

    public WinUiMigrationEvidenceManifest Manifest { get; }
    public WinUiMigrationEvidenceGapReport GapReport { get; }
    public WinUiMigrationCutoverSafetyReview CutoverSafetyReview { get; }
    public WinUiMigrationManualApprovalReview ManualApprovalReview { get; }
    public WinUiMigrationProductionCutoverSwitchPlan SwitchPlan { get; }
    public WinUiMigrationFieldAcceptancePackageResult FieldAcceptancePackage { get; }
    public WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult FieldEvidenceCollectionPlanImportAudit { get; }
    /// <summary>
    /// Unlike the other members, this is a plain boolean that a caller reports, not an evidence
    /// result object, so nothing here ties it to any of the evidence above.
    /// </summary>
    public bool WinUiProductionCutoverCommandReportedEnabled { get; }
}
