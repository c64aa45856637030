/*
 * Immutable records hold the strings, InfoBar severities and flags for a diagnostics page; the
 * page state nests an export state, and a separate record reports the outcome of an export
 * command.
 */
namespace DradeRen.WinUI.ViewModels;

using Microsoft.UI.Xaml.Controls;

/// <summary>
/// As a record, it compares equal by value across all fields, including the nested export state.
/// </summary>
internal sealed record DiagnosticsPageState(
    string ProbeSummary,
    InfoBarSeverity ProbeInfoBarSeverity,
    string ProbeInfoBarTitle,
    string ProbeInfoBarMessage,
    string TargetPoint,
    string DesktopBounds,
    string Gate2DiagnosticsSummary,
    DiagnosticsExportState ExportState);

internal sealed record DiagnosticsExportState(
    string PreviewText,
    string ExportSummary,
    bool CanCopy,
    bool CanSave,
    InfoBarSeverity ExportInfoBarSeverity,
    string ExportInfoBarTitle,
    string ExportInfoBarMessage);

/// <summary>
/// IsSuccess is stored apart from Severity, so nothing here keeps the two consistent.
/// </summary>
internal sealed record DiagnosticsExportCommandResult(
    string Title,
    string Message,
    InfoBarSeverity Severity,
    string ExportSummary,
    bool IsSuccess);
