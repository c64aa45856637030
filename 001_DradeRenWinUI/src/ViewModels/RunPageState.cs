/*
 * Bundles one snapshot of the run page's display in a single value: the info bar's severity, title
 * and message, a set of readiness, evidence, cutover and dry-run summary strings, the dry-run
 * steps and log, the action log export text, and whether real execution may start.
 */
using DradeRen.Core;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// As a positional record, each parameter becomes an init-only property, two states are equal only
/// when every field matches, and changing one field means a with expression that copies the rest.
/// </summary>
internal sealed record RunPageState(
    InfoBarSeverity InfoBarSeverity,
    string InfoBarTitle,
    string InfoBarMessage,
    string OperatorPilotInputPathSummary,
    string Gate2StrictEvidenceLockSummary,
    string Gate8FormalCutoverStatusSummary,
    string MainlineReadinessStatusSummary,
    string RunReadinessSummary,
    string InputCutoverApprovalSummary,
    string PilotReadinessSummary,
    string PilotReadinessEvidenceBundleSummary,
    string PilotComparisonSummary,
    string PilotComparisonEvidenceBundleSummary,
    string ProductionCutoverReadinessSummary,
    string ProductionCutoverReadinessEvidenceBundleSummary,
    string GuardedWin32AdapterPreflightSummary,
    string GuardedWin32AdapterPilotContractSummary,
    string GuardedWin32AdapterPilotFinalSwitchSummary,
    string GuardedWin32AdapterPilotEnablementReviewSummary,
    string WindowBoundsEvidenceSummary,
    string WindowBoundsEvidenceBundleSummary,
    string RealExecutionSwitchSummary,
    string RealExecutionExecutorSummary,
    string DryRunActionMapSummary,
    string DryRunSummary,
    string CaptureGateSummary,
    string LineCaptureEvidenceBundleSummary,
    string EnvironmentMatrixSummary,
    string DryRunSteps,
    string DryRunLog,
    string ActionLogExportSummary,
    string ActionLogExportText,
    bool CanStartRealExecution);
