/*
 * Backs a diagnostics page: it checks a mouse move at a fixed point through an automation probe,
 * turns the outcome into a one-entry action log, and renders that log with the export service as a
 * preview. It can then save the rendered export to disk. Two pieces of state link the calls:
 * `currentLogEntries`, which each probe replaces, and `CurrentExportResult`, which each preview
 * refresh replaces. SaveExport writes whatever the last refresh produced, so a format change must
 * be followed by RefreshExportPreview before saving. Each probe also builds a Gate 2 text block
 * from the operator-machine evidence status.
 */
using System;
using System.Collections.Generic;
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Migration;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

internal sealed class DiagnosticsPageViewModel
{
    private readonly IAutomationProbe automationProbe;
    private readonly ActionLogExportService actionLogExportService;
    private readonly IActionLogExportFileService exportFileService;
    private readonly IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService;
    /// <summary>
    /// Starts as an empty array rather than null, so a preview requested before any probe exports
    /// zero entries.
    /// </summary>
    private IReadOnlyList<ActionLogEntry> currentLogEntries = Array.Empty<ActionLogEntry>();

    public DiagnosticsPageViewModel()
        : this(
            new AutomationProbe(),
            new ActionLogExportService(),
            new ActionLogExportFileService(),
            new WinUiMigrationOperatorMachineEvidenceStatusService())
    {
    }

    /// <summary>
    /// Callers inside the assembly can supply their own implementations; the public constructor
    /// wires the default concrete services.
    /// </summary>
    internal DiagnosticsPageViewModel(
        IAutomationProbe automationProbe,
        ActionLogExportService actionLogExportService,
        IActionLogExportFileService exportFileService,
        IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService)
    {
        this.automationProbe = automationProbe;
        this.actionLogExportService = actionLogExportService;
        this.exportFileService = exportFileService;
        this.operatorMachineEvidenceStatusService = operatorMachineEvidenceStatusService;
        // Read once here; later changes to the default directory are not picked up by this
        // instance.
        DefaultExportDirectory = exportFileService.GetDefaultExportDirectory();
    }

    public string DefaultExportDirectory { get; }

    /// <summary>
    /// Null until RefreshExportPreview first runs, either directly or through RunProbe.
    /// </summary>
    public ActionLogExportResult CurrentExportResult { get; private set; }

    /// <summary>
    /// `?.IsSuccess == true` turns a null result into false; content made only of whitespace also
    /// counts as empty.
    /// </summary>
    public bool HasExportContent => CurrentExportResult?.IsSuccess == true && !string.IsNullOrWhiteSpace(CurrentExportResult.Content);

    public DiagnosticsPageState RunProbe(ActionLogExportFormat exportFormat)
    {
        // Every run checks the same point, (640, 360).
        var targetPoint = new AutomationPoint(x: 640, y: 360);
        var result = automationProbe.CheckMouseMove(targetPoint);
        var operatorMachineEvidenceStatus = operatorMachineEvidenceStatusService.BuildStatus();
        // Replaces the previous entries, so the exported log only ever holds the latest probe.
        currentLogEntries = BuildProbeLogEntries(result);

        return new DiagnosticsPageState(
            ProbeSummary: result.IsAllowed ? "Core call succeeded" : "Core call blocked",
            ProbeInfoBarSeverity: result.IsAllowed ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            ProbeInfoBarTitle: result.ActionName,
            ProbeInfoBarMessage: result.DiagnosticMessage,
            TargetPoint: result.TargetPoint.ToString(),
            DesktopBounds: result.DesktopBounds.ToString(),
            Gate2DiagnosticsSummary: FormatGate2StrictEvidenceDiagnostics(operatorMachineEvidenceStatus),
            ExportState: RefreshExportPreview(exportFormat));
    }

    public DiagnosticsExportState RefreshExportPreview(ActionLogExportFormat exportFormat)
    {
        // Re-exports from `currentLogEntries` on every call, so a format switch needs no new
        // probe.
        CurrentExportResult = actionLogExportService.Export(
            currentLogEntries,
            exportFormat,
            title: "Diagnostics");

        // Copy and Save follow IsSuccess alone, while SaveExport also needs non-blank content, so
        // a successful but blank export enables Save yet is still blocked there.
        return new DiagnosticsExportState(
            PreviewText: CurrentExportResult.Content,
            ExportSummary: FormatExportSummary(CurrentExportResult),
            CanCopy: CurrentExportResult.IsSuccess,
            CanSave: CurrentExportResult.IsSuccess,
            ExportInfoBarSeverity: CurrentExportResult.IsSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            ExportInfoBarTitle: CurrentExportResult.IsSuccess ? "Export ready" : "Export unavailable",
            ExportInfoBarMessage: CurrentExportResult.Message);
    }

    public DiagnosticsExportCommandResult SaveExport(string directoryPath)
    {
        // Blocked when no preview has run or the content is blank; with no result at all, the
        // summary falls back to a fixed sentence.
        if (!HasExportContent || CurrentExportResult is null)
        {
            return new DiagnosticsExportCommandResult(
                Title: "Save blocked",
                Message: "No export content is available.",
                Severity: InfoBarSeverity.Warning,
                ExportSummary: CurrentExportResult is null ? "No export content is available." : FormatExportSummary(CurrentExportResult),
                IsSuccess: false);
        }

        // `overwriteExisting: true` replaces an existing file with the same name in that
        // directory.
        var saveResult = exportFileService.Save(
            CurrentExportResult,
            directoryPath,
            overwriteExisting: true);

        return new DiagnosticsExportCommandResult(
            Title: saveResult.IsSuccess ? "Saved" : "Save blocked",
            Message: saveResult.IsSuccess
                ? $"{saveResult.FileName} ({saveResult.BytesWritten} byte(s))"
                : $"{saveResult.Message} [{saveResult.StopReason}]",
            Severity: saveResult.IsSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            ExportSummary: FormatExportSummary(CurrentExportResult, saveResult),
            IsSuccess: saveResult.IsSuccess);
    }

    private static IReadOnlyList<ActionLogEntry> BuildProbeLogEntries(AutomationProbeResult result)
    {
        // One timestamp feeds both the entry and its evidence id, so they always match. The id has
        // second resolution in local time, so two probes within the same second get the same id.
        var timestamp = DateTimeOffset.Now;
        return new[]
        {
            new ActionLogEntry(
                timestamp: timestamp,
                level: result.IsAllowed ? ActionLogLevel.Information : ActionLogLevel.Warning,
                source: "Diagnostics",
                actionName: result.ActionName,
                message: result.DiagnosticMessage,
                evidenceId: $"diagnostics-probe-{timestamp:yyyyMMddHHmmss}",
                targetSummary: result.TargetPoint.ToString(),
                bounds: result.DesktopBounds,
                stopReason: result.IsAllowed ? string.Empty : "diagnostics-probe-blocked")
        };
    }

    private static string FormatExportSummary(
        ActionLogExportResult exportResult,
        ActionLogExportFileResult saveResult = null)
    {
        // The saved path is appended only after a successful save; preview-only summaries show
        // just the message and the suggested name.
        var summary = exportResult.Message + Environment.NewLine + "Suggested file: " + exportResult.FileName;
        if (saveResult is not null && saveResult.IsSuccess)
        {
            summary += Environment.NewLine + "Saved file: " + saveResult.FilePath;
        }

        return summary;
    }

    private static string FormatGate2StrictEvidenceDiagnostics(
        WinUiMigrationOperatorMachineEvidenceStatus status)
    {
        // Lines appear in a fixed order, with the status service's own message last; the three
        // switches read "Disabled" when their flag is true.
        return
            "Gate 2 diagnostics evidence lock" + Environment.NewLine +
            "Strict validator: .\\Test-WinUIOperatorEvidence.ps1" + Environment.NewLine +
            "Required result: Ready=True without -AllowBlocked" + Environment.NewLine +
            "Environment evidence: " + FormatEvidenceItem(status.EnvironmentSmokeMatrix) + Environment.NewLine +
            "LINE capture evidence: " + FormatEvidenceItem(status.LineCaptureBundle) + Environment.NewLine +
            "Diagnostics export: Review-only" + Environment.NewLine +
            "Production writes: " + (status.ProductionWritesRemainDisabled ? "Disabled" : "Enabled") + Environment.NewLine +
            "Real input: " + (status.WinUiRealInputRemainsDisabled ? "Disabled" : "Enabled") + Environment.NewLine +
            "Production cutover: " + (status.ProductionCutoverCommandDisabled ? "Disabled" : "Enabled") + Environment.NewLine +
            "Field acceptance: Blocked until real operator-machine evidence is Ready=True." + Environment.NewLine +
            "Preparation packages and status bundles are review aids only, not Ready=True evidence." + Environment.NewLine +
            status.Message;
    }

    private static string FormatEvidenceItem(
        WinUiMigrationOperatorMachineEvidenceStatusItem item)
    {
        // For example, Ready=false, Loaded=true, a null folder, evidence "e1" and a blank stop
        // reason give "Blocked; loaded=True; folder=n/a; evidence=e1; stop=n/a".
        return
            $"{(item.Ready ? "Ready" : "Blocked")}; loaded={FormatBoolean(item.Loaded)}; " +
            $"folder={FormatUnknown(item.DirectoryPath)}; evidence={FormatUnknown(item.EvidenceId)}; " +
            $"stop={FormatUnknown(item.StopReason)}";
    }

    private static string FormatBoolean(bool value)
    {
        // Fixed "True"/"False" text, so the output never depends on culture settings.
        return value ? "True" : "False";
    }

    private static string FormatUnknown(string value)
    {
        // Null, empty and whitespace-only values all become "n/a".
        return string.IsNullOrWhiteSpace(value) ? "n/a" : value;
    }
}
