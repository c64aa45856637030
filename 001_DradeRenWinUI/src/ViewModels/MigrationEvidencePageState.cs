/*
 * Bundles migration evidence data with its display text in one value: optional manifest, review,
 * plan and gate objects, the outcome of each file, import, package, sign-off and audit step, the
 * severity, title and message for a WinUI InfoBar, and two summary strings.
 */
using DradeRen.Core.Migration;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// Result is the only evidence member that cannot be null, so code reading any other member must
/// check it first. As a positional record, instances compare by value, and a with-expression yields
/// a changed copy.
/// </summary>
internal sealed record MigrationEvidencePageState(
    WinUiMigrationEvidenceManifest? Manifest,
    WinUiMigrationCutoverSafetyReview? SafetyReview,
    WinUiMigrationManualApprovalReview? ManualApprovalReview,
    WinUiMigrationProductionCutoverSwitchPlan? SwitchPlan,
    WinUiMigrationEvidenceGapReport? GapReport,
    WinUiMigrationFieldEvidenceCollectionPlan? FieldEvidenceCollectionPlan,
    WinUiMigrationCutoverMasterGate? CutoverMasterGate,
    WinUiMigrationEvidenceManifestResult Result,
    WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult? SwitchPlanFileResult,
    WinUiMigrationFieldEvidenceCollectionPlanFileResult? FieldEvidenceCollectionPlanFileResult,
    WinUiMigrationFieldEvidenceCollectionPlanImportResult? FieldEvidenceCollectionPlanImportResult,
    WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? FieldEvidenceCollectionPlanImportAuditFileResult,
    WinUiMigrationFieldAcceptancePackageResult? FieldAcceptancePackageResult,
    WinUiMigrationCutoverMasterGateEvidenceFileResult? CutoverMasterGateEvidenceFileResult,
    WinUiMigrationOperatorHandoffPackageResult? OperatorHandoffPackageResult,
    WinUiMigrationOperatorHandoffSignOffResult? OperatorHandoffSignOffResult,
    WinUiMigrationReleaseReadinessReviewResult? ReleaseReadinessReviewResult,
    WinUiMigrationPostCutoverRollbackReadinessResult? PostCutoverRollbackReadinessResult,
    WinUiMigrationFinalAuditResult? FinalAuditResult,
    InfoBarSeverity InfoBarSeverity,
    string InfoBarTitle,
    string InfoBarMessage,
    string ManifestSummary,
    string OperationSummary);
