/*
 * Runs a LINE friend-list dry run and turns its results into display text and command results for
 * a WinUI page. RunDryRun loads settings, snapshots the LINE window, prepares screen evidence, and
 * loads friend-list and scan-status evidence from the settings root path. It then evaluates a
 * parity gate over that evidence, builds the dry-run plan and exports the plan's log as CSV. The
 * screen, friend-list, scan-status and gate evidence are kept in the Current* properties. The two
 * save commands read only that stored state, so they stay blocked until a run or a bundle load has
 * filled it. All formatting helpers are static and only build multi-line text from the values they
 * are given.
 */
using System;
using System.Linq;
using System.Text;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Automation;
using DradeRen.Core.Line;
using DradeRen.Core.Screen;
using DradeRen.Core.Settings;
using DradeRen.Core.Windows;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// Holds the most recent evidence between calls, so the results of the save, load and format
/// methods depend on which of RunDryRun or LoadCaptureEvidenceBundle ran last.
/// </summary>
internal sealed class LineFriendsPageViewModel
{
    /// <summary>
    /// Collaborators are fixed at construction and never replaced, so every command in the view
    /// model uses the same service instances.
    /// </summary>
    private readonly ISettingsStore settingsStore;
    private readonly ILineDryRunService dryRunService;
    private readonly ILineFriendListEvidenceService friendListEvidenceService;
    private readonly ILineFriendScanStatusEvidenceService scanStatusEvidenceService;
    private readonly ILineFriendCaptureParityGateEvidenceService captureParityGateEvidenceService;
    private readonly ILineFriendCaptureEvidenceFileService captureEvidenceFileService;
    private readonly IWindowTargetService windowTargetService;
    private readonly IScreenCaptureEvidenceService screenEvidenceService;
    private readonly IScreenCaptureEvidenceFileService screenEvidenceFileService;
    private readonly ActionLogExportService actionLogExportService;

    /// <summary>
    /// Wires the concrete default implementations, including a screen evidence service built with
    /// two null arguments, and forwards them to the full constructor.
    /// </summary>
    public LineFriendsPageViewModel()
        : this(
            new LegacySettingsStore(),
            new LineDryRunService(),
            new LineFriendListEvidenceService(),
            new LineFriendScanStatusEvidenceService(),
            new LineFriendCaptureParityGateEvidenceService(),
            new LineFriendCaptureEvidenceFileService(),
            new Win32WindowTargetService(),
            new SafeScreenCaptureEvidenceService(null, null),
            new ScreenCaptureEvidenceFileService(),
            new ActionLogExportService())
    {
    }

    /// <summary>
    /// Lets code in the same assembly supply its own implementations of every collaborator instead
    /// of the defaults.
    /// </summary>
    internal LineFriendsPageViewModel(
        ISettingsStore settingsStore,
        ILineDryRunService dryRunService,
        ILineFriendListEvidenceService friendListEvidenceService,
        ILineFriendScanStatusEvidenceService scanStatusEvidenceService,
        ILineFriendCaptureParityGateEvidenceService captureParityGateEvidenceService,
        ILineFriendCaptureEvidenceFileService captureEvidenceFileService,
        IWindowTargetService windowTargetService,
        IScreenCaptureEvidenceService screenEvidenceService,
        IScreenCaptureEvidenceFileService screenEvidenceFileService,
        ActionLogExportService actionLogExportService)
    {
        this.settingsStore = settingsStore;
        this.dryRunService = dryRunService;
        this.friendListEvidenceService = friendListEvidenceService;
        this.scanStatusEvidenceService = scanStatusEvidenceService;
        this.captureParityGateEvidenceService = captureParityGateEvidenceService;
        this.captureEvidenceFileService = captureEvidenceFileService;
        this.windowTargetService = windowTargetService;
        this.screenEvidenceService = screenEvidenceService;
        this.screenEvidenceFileService = screenEvidenceFileService;
        this.actionLogExportService = actionLogExportService;
        // Both default directories are read once here, so a later change in what the file services
        // would return does not reach these properties.
        DefaultCaptureEvidenceDirectory = captureEvidenceFileService.GetDefaultEvidenceDirectory();
        DefaultScreenEvidenceDirectory = screenEvidenceFileService.GetDefaultEvidenceDirectory();
    }

    public string DefaultCaptureEvidenceDirectory { get; }

    public string DefaultScreenEvidenceDirectory { get; }

    /// <summary>
    /// Set only by RunDryRun; a bundle load never touches it, so screen evidence always comes from
    /// the last dry run.
    /// </summary>
    public ScreenCaptureResult? CurrentLineEvidence { get; private set; }

    /// <summary>
    /// These three are replaced together by RunDryRun, but LoadCaptureEvidenceBundle replaces each
    /// one on its own, so after a partial load they can come from different sources.
    /// </summary>
    public LineFriendListEvidence? CurrentFriendListEvidence { get; private set; }

    public LineFriendScanStatusEvidence? CurrentScanStatusEvidence { get; private set; }

    public LineFriendCaptureParityGateEvidence? CurrentCaptureParityGateEvidence { get; private set; }

    /// <summary>
    /// True only when the last capture both succeeded and carried image bytes; a successful capture
    /// without an image still blocks saving.
    /// </summary>
    public bool HasScreenEvidenceImage =>
        CurrentLineEvidence?.IsSuccess == true && CurrentLineEvidence.HasImage;

    /// <summary>
    /// All three parts must exist, both evidence loads must have succeeded, and the gate must
    /// report ready; a null part makes the whole check false.
    /// </summary>
    public bool HasCaptureEvidenceBundle =>
        CurrentFriendListEvidence?.IsSuccess == true
        && CurrentScanStatusEvidence?.IsSuccess == true
        && CurrentCaptureParityGateEvidence?.IsReady == true;

    public LineFriendsPageState RunDryRun()
    {
        // Settings are loaded under the "legacy" key on every run, so a run always reflects what
        // is currently stored.
        SettingsLoadResult settings = settingsStore.Load("legacy");
        // Windows are matched by the title "LINE"; the snapshot feeds the capture request, the
        // dry-run request, the info bar choice and the candidate list.
        WindowTargetSnapshot windowSnapshot = windowTargetService.SnapshotByTitle("LINE");
        ScreenCaptureResult lineEvidence = screenEvidenceService.PrepareEvidence(
            ScreenCaptureRequest.FromWindowSnapshot(windowSnapshot, "LINE friend list dry-run evidence"));
        // Screen evidence is stored before any of the evidence files are read, so it is already
        // replaced by the time those loads run.
        CurrentLineEvidence = lineEvidence;
        // When the settings have no "Settings.RootPath" entry, an empty string is passed to the
        // evidence loaders.
        string rootPath = GetSettingsValue(settings, "Settings.RootPath");
        LineFriendListEvidence friendListEvidence = friendListEvidenceService.LoadDefaultEvidence(rootPath);
        // Scan-status evidence is loaded with the friend-list evidence, and its display shows the
        // related friend-list evidence ID.
        LineFriendScanStatusEvidence scanStatusEvidence = scanStatusEvidenceService.LoadDefaultEvidence(rootPath, friendListEvidence);
        // The gate is evaluated from exactly the two evidence objects loaded above, so its IDs and
        // counts match this run.
        LineFriendCaptureParityGateEvidence captureParityGateEvidence =
            captureParityGateEvidenceService.Evaluate(friendListEvidence, scanStatusEvidence);
        // These assignments overwrite any previously loaded bundle, even when the new evidence is
        // unsuccessful.
        CurrentFriendListEvidence = friendListEvidence;
        CurrentScanStatusEvidence = scanStatusEvidence;
        CurrentCaptureParityGateEvidence = captureParityGateEvidence;
        // The plan request is built from settings plus window, screen, friend-list and scan-status
        // evidence; the parity gate result is not part of the request.
        LineDryRunResult result = dryRunService.BuildPlan(
            LineDryRunRequest.FromSettings(settings)
                .WithLineWindowSnapshot(windowSnapshot)
                .WithLineEvidence(lineEvidence)
                .WithFriendListEvidence(friendListEvidence)
                .WithScanStatusEvidence(scanStatusEvidence));
        // The plan's log entries are exported as CSV under the label "LINE Friends"; the export
        // message, suggested file name and content are passed back in the page state.
        ActionLogExportResult logExport = actionLogExportService.Export(
            result.LogEntries,
            ActionLogExportFormat.Csv,
            "LINE Friends");

        // The message joins the dry-run and window messages with one space, and an empty category
        // selection is replaced by a note that the current LINE list would be used.
        return new LineFriendsPageState(
            ResolveInfoBarSeverity(result, windowSnapshot),
            ResolveInfoBarTitle(result, windowSnapshot),
            result.Message + " " + windowSnapshot.Message,
            result.SelectedCategories.Count > 0
                ? string.Join(", ", result.SelectedCategories)
                : "No saved category selection. The current LINE list would be used.",
            FormatDryRunSummary(settings, result, windowSnapshot, lineEvidence, friendListEvidence, scanStatusEvidence, captureParityGateEvidence),
            FormatWindowSnapshot(windowSnapshot),
            FormatWindowCandidates(windowSnapshot.Candidates),
            FormatScreenEvidence(lineEvidence),
            FormatFriendListEvidence(friendListEvidence),
            FormatScanStatusEvidence(scanStatusEvidence),
            FormatCaptureParityGateEvidence(captureParityGateEvidence),
            FormatSteps(result.Steps),
            FormatLogEntries(result.LogEntries),
            logExport.Message + Environment.NewLine + "Suggested file: " + logExport.FileName,
            logExport.Content,
            HasScreenEvidenceImage,
            HasCaptureEvidenceBundle);
    }

    /// <summary>
    /// Saves the screen capture from the last dry run to the given directory; it is refused without
    /// a stored capture that has image bytes.
    /// </summary>
    public LineFriendsScreenEvidenceCommandResult SaveScreenEvidence(string? directoryPath)
    {
        // The explicit null test sits beside the HasScreenEvidenceImage check so that
        // CurrentLineEvidence can be used as non-null below.
        if (!HasScreenEvidenceImage || CurrentLineEvidence is null)
        {
            // When evidence exists but has no image, the details still show its formatted state so
            // the user can see why saving was refused.
            return new LineFriendsScreenEvidenceCommandResult(
                "Save blocked",
                "No screen evidence image is available.",
                InfoBarSeverity.Warning,
                CurrentLineEvidence is null
                    ? "No screen evidence is available."
                    : FormatScreenEvidence(CurrentLineEvidence),
                false);
        }

        ScreenCaptureEvidenceFileResult saveResult = screenEvidenceFileService.Save(CurrentLineEvidence, directoryPath, true);
        // Success reports file name and byte count; failure reports the service message with its
        // stop reason in brackets, for example "msg [reason]".
        return new LineFriendsScreenEvidenceCommandResult(
            saveResult.IsSuccess ? "Saved" : "Save blocked",
            saveResult.IsSuccess
                ? $"{saveResult.FileName} ({saveResult.BytesWritten} byte(s))"
                : saveResult.Message + " [" + saveResult.StopReason + "]",
            saveResult.IsSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            FormatScreenEvidence(CurrentLineEvidence, saveResult),
            saveResult.IsSuccess);
    }

    /// <summary>
    /// Saves the stored friend-list, scan-status and gate evidence as one bundle; it is refused
    /// unless HasCaptureEvidenceBundle holds.
    /// </summary>
    public LineFriendsCaptureEvidenceCommandResult SaveCaptureEvidenceBundle(string? directoryPath)
    {
        // The separate null tests let the three properties be passed as non-null to the file
        // service below.
        if (!HasCaptureEvidenceBundle
            || CurrentFriendListEvidence is null
            || CurrentScanStatusEvidence is null
            || CurrentCaptureParityGateEvidence is null)
        {
            // The details fall back to a fixed note only when no gate evidence exists; otherwise
            // the gate's own blocked state is shown.
            return new LineFriendsCaptureEvidenceCommandResult(
                "Save blocked",
                "LINE capture evidence bundle is not ready.",
                InfoBarSeverity.Warning,
                CurrentCaptureParityGateEvidence is null
                    ? "No capture parity gate evidence is available."
                    : FormatCaptureParityGateEvidence(CurrentCaptureParityGateEvidence),
                false);
        }

        LineFriendCaptureEvidenceFileResult result = captureEvidenceFileService.Save(
            CurrentFriendListEvidence,
            CurrentScanStatusEvidence,
            CurrentCaptureParityGateEvidence,
            directoryPath,
            true);

        // The details come from the stored gate evidence plus the file result, formatted as a
        // "save" operation.
        return new LineFriendsCaptureEvidenceCommandResult(
            result.IsSuccess ? "Saved" : "Save blocked",
            result.IsSuccess
                ? $"LINE capture evidence bundle ({result.BytesWritten} byte(s))"
                : result.Message + " [" + result.StopReason + "]",
            result.IsSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            FormatCaptureEvidenceFileResult(CurrentCaptureParityGateEvidence, result, "save"),
            result.IsSuccess);
    }

    /// <summary>
    /// Loads a bundle from the given directory with no precondition on current state, so it works
    /// before any dry run.
    /// </summary>
    public LineFriendsCaptureEvidenceCommandResult LoadCaptureEvidenceBundle(string? directoryPath)
    {
        LineFriendCaptureEvidenceFileResult result = captureEvidenceFileService.Load(directoryPath);
        // Each part replaces the stored one only when the load returned it; a missing part keeps
        // the older value, which can leave stored parts from different sources.
        if (result.FriendListEvidence is not null)
        {
            CurrentFriendListEvidence = result.FriendListEvidence;
        }

        if (result.ScanStatusEvidence is not null)
        {
            CurrentScanStatusEvidence = result.ScanStatusEvidence;
        }

        if (result.CaptureParityGateEvidence is not null)
        {
            CurrentCaptureParityGateEvidence = result.CaptureParityGateEvidence;
        }

        // The details use the gate evidence returned by this load, not the stored one, so a load
        // without a gate shows the file result's IDs instead.
        return new LineFriendsCaptureEvidenceCommandResult(
            result.IsSuccess ? "Loaded" : "Load blocked",
            result.IsSuccess
                ? $"LINE capture evidence bundle ({result.BytesWritten} byte(s))"
                : result.Message + " [" + result.StopReason + "]",
            result.IsSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            FormatCaptureEvidenceFileResult(result.CaptureParityGateEvidence, result, "load"),
            result.IsSuccess);
    }

    /// <summary>
    /// Returns a fixed note instead of failing when no friend-list evidence is stored.
    /// </summary>
    public string FormatCurrentFriendListEvidence() =>
        CurrentFriendListEvidence is null
            ? "No friend-list evidence is available."
            : FormatFriendListEvidence(CurrentFriendListEvidence);

    /// <summary>
    /// Returns a fixed note instead of failing when no scan-status evidence is stored.
    /// </summary>
    public string FormatCurrentScanStatusEvidence() =>
        CurrentScanStatusEvidence is null
            ? "No scan-status evidence is available."
            : FormatScanStatusEvidence(CurrentScanStatusEvidence);

    /// <summary>
    /// A failed dry run always gives Warning; a successful run gives Success with a detected window
    /// and Informational without one.
    /// </summary>
    private static InfoBarSeverity ResolveInfoBarSeverity(LineDryRunResult result, WindowTargetSnapshot windowSnapshot)
    {
        if (!result.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        return windowSnapshot.IsSuccess
            ? InfoBarSeverity.Success
            : InfoBarSeverity.Informational;
    }

    /// <summary>
    /// Follows the same three cases as the severity, so title and severity always agree.
    /// </summary>
    private static string ResolveInfoBarTitle(LineDryRunResult result, WindowTargetSnapshot windowSnapshot)
    {
        if (!result.IsSuccess)
        {
            return "LINE dry-run blocked";
        }

        return windowSnapshot.IsSuccess
            ? "LINE window detected"
            : "LINE window not detected";
    }

    /// <summary>
    /// Lists every evidence ID from one run so the user can match the displayed sections to each
    /// other.
    /// </summary>
    private static string FormatDryRunSummary(
        SettingsLoadResult settings,
        LineDryRunResult result,
        WindowTargetSnapshot windowSnapshot,
        ScreenCaptureResult lineEvidence,
        LineFriendListEvidence friendListEvidence,
        LineFriendScanStatusEvidence scanStatusEvidence,
        LineFriendCaptureParityGateEvidence captureParityGateEvidence) =>
        $"{settings.Message}{Environment.NewLine}Steps: {result.Steps.Count}, log entries: {result.LogEntries.Count}{Environment.NewLine}Window evidence: {windowSnapshot.EvidenceId}{Environment.NewLine}Screenshot evidence: {lineEvidence.EvidenceId}{Environment.NewLine}Friend list evidence: {friendListEvidence.EvidenceId}{Environment.NewLine}Scan status evidence: {scanStatusEvidence.EvidenceId}{Environment.NewLine}Capture parity gate: {captureParityGateEvidence.EvidenceId}";

    /// <summary>
    /// Steps are separated by a blank line, each as "order. [status] action" with its message on
    /// the next line.
    /// </summary>
    private static string FormatSteps(System.Collections.Generic.IReadOnlyList<LineDryRunStep> steps)
    {
        if (steps.Count == 0)
        {
            return "No dry-run steps were produced.";
        }

        return string.Join(
            Environment.NewLine + Environment.NewLine,
            steps.Select(step => $"{step.Order}. [{step.Status}] {step.ActionName}{Environment.NewLine}{step.Message}"));
    }

    /// <summary>
    /// One line per entry, timestamp as hours:minutes:seconds, with any metadata appended at the
    /// end of the line.
    /// </summary>
    private static string FormatLogEntries(System.Collections.Generic.IReadOnlyList<ActionLogEntry> logEntries)
    {
        if (logEntries.Count == 0)
        {
            return "No action log entries were produced.";
        }

        return string.Join(
            Environment.NewLine,
            logEntries.Select(entry =>
                $"{entry.Timestamp:HH:mm:ss} [{entry.Level}] {entry.Source}/{entry.ActionName}: {entry.Message}{FormatLogMetadata(entry)}"));
    }

    /// <summary>
    /// Collects only the fields that are set; for example, evidence "E1" and stop reason "S" give "
    /// | evidence=E1; stop=S", and no fields give an empty string.
    /// </summary>
    private static string FormatLogMetadata(ActionLogEntry entry)
    {
        var values = new System.Collections.Generic.List<string>();
        if (!string.IsNullOrWhiteSpace(entry.EvidenceId))
        {
            values.Add("evidence=" + entry.EvidenceId);
        }

        if (!string.IsNullOrWhiteSpace(entry.TargetSummary))
        {
            values.Add("target=" + entry.TargetSummary);
        }

        // Bounds are included only when they report themselves valid, so empty or unset bounds add
        // nothing.
        if (entry.Bounds.IsValid)
        {
            values.Add($"bounds={entry.Bounds}");
        }

        if (!string.IsNullOrWhiteSpace(entry.StopReason))
        {
            values.Add("stop=" + entry.StopReason);
        }

        return values.Count == 0
            ? string.Empty
            : " | " + string.Join("; ", values);
    }

    /// <summary>
    /// Without a primary target, only the snapshot message and a note that real execution stays
    /// disabled are shown.
    /// </summary>
    private static string FormatWindowSnapshot(WindowTargetSnapshot snapshot)
    {
        if (snapshot.PrimaryTarget is null)
        {
            return snapshot.Message + Environment.NewLine + "The next migration step can still review settings, but real execution remains disabled.";
        }

        WindowTarget target = snapshot.PrimaryTarget;
        return $"{snapshot.Message}{Environment.NewLine}Title: {FormatUnknown(target.Title)}{Environment.NewLine}Process: {FormatUnknown(target.ProcessName)}{Environment.NewLine}Class: {FormatUnknown(target.ClassName)}{Environment.NewLine}Bounds: {target.Bounds}{Environment.NewLine}Visible: {target.IsVisible}, minimized: {target.IsMinimized}";
    }

    /// <summary>
    /// Shows at most the first five candidates, numbered from 1, with title, process and bounds.
    /// </summary>
    private static string FormatWindowCandidates(System.Collections.Generic.IReadOnlyList<WindowTarget> candidates)
    {
        if (candidates.Count == 0)
        {
            return "No matching candidates were found.";
        }

        return string.Join(
            Environment.NewLine,
            candidates
                .Take(5)
                .Select((target, index) => $"{index + 1}. {FormatUnknown(target.Title)} | {FormatUnknown(target.ProcessName)} | {target.Bounds}"));
    }

    /// <summary>
    /// The optional save result only adds a "Saved file" line, and only when the save succeeded.
    /// </summary>
    private static string FormatScreenEvidence(
        ScreenCaptureResult evidence,
        ScreenCaptureEvidenceFileResult? saveResult = null)
    {
        string status = evidence.IsSuccess ? "Ready" : "Skipped";
        // The content type appears in parentheses after the byte count only when it is set.
        string contentType = string.IsNullOrWhiteSpace(evidence.ImageContentType)
            ? string.Empty
            : " (" + evidence.ImageContentType + ")";
        string imageSummary = evidence.HasImage
            ? $"{evidence.ImageBytes.Length} byte(s){contentType}"
            : "No image bytes";
        var builder = new StringBuilder();
        builder.AppendLine($"Status: {status}");
        builder.AppendLine($"Evidence ID: {FormatUnknown(evidence.EvidenceId)}");
        builder.AppendLine($"Window evidence: {FormatUnknown(evidence.RelatedEvidenceId)}");
        builder.AppendLine($"Target: {evidence.TargetSummary}");
        builder.AppendLine($"Capture bounds: {evidence.Bounds}");
        builder.AppendLine($"Desktop bounds: {evidence.DesktopBounds}");
        builder.AppendLine($"Image: {imageSummary}");
        builder.AppendLine($"Stop reason: {FormatUnknown(evidence.StopReason)}");
        // Append is used for the message so no trailing newline follows unless a saved file line
        // is added.
        builder.Append(evidence.Message);

        if (saveResult?.IsSuccess == true)
        {
            builder.AppendLine();
            builder.Append("Saved file: " + saveResult.FilePath);
        }

        return builder.ToString();
    }

    /// <summary>
    /// At most eight categories are listed, while the category count shows the full total.
    /// </summary>
    private static string FormatFriendListEvidence(LineFriendListEvidence evidence)
    {
        string status = evidence.IsSuccess ? "Ready" : "Skipped";
        string source = string.IsNullOrWhiteSpace(evidence.SourcePath) ? "(unknown)" : evidence.SourcePath;
        string categories = evidence.Categories.Count > 0
            ? string.Join(", ", evidence.Categories.Take(8))
            : "(none)";

        return
            $"Status: {status}{Environment.NewLine}" +
            $"Evidence ID: {FormatUnknown(evidence.EvidenceId)}{Environment.NewLine}" +
            $"Source: {source}{Environment.NewLine}" +
            $"Format: {(evidence.IsV2 ? "AGT_LINE_FRIENDS_V2" : "legacy text")}{Environment.NewLine}" +
            $"Friends: {evidence.TotalCount}, categories: {evidence.CategoryCount}{Environment.NewLine}" +
            $"Accepted: {evidence.AcceptedLineCount}, duplicate: {evidence.DuplicateLineCount}, invalid: {evidence.InvalidLineCount}{Environment.NewLine}" +
            $"Categories: {categories}{Environment.NewLine}" +
            $"Stop reason: {FormatUnknown(evidence.StopReason)}{Environment.NewLine}" +
            evidence.Message;
    }

    /// <summary>
    /// Uses Verified or Blocked rather than Ready or Skipped, so scan-status text reads differently
    /// from the other sections.
    /// </summary>
    private static string FormatScanStatusEvidence(LineFriendScanStatusEvidence evidence)
    {
        string status = evidence.IsSuccess ? "Verified" : "Blocked";
        string source = string.IsNullOrWhiteSpace(evidence.SourcePath) ? "(unknown)" : evidence.SourcePath;
        string relatedFriendList = string.IsNullOrWhiteSpace(evidence.FriendListEvidenceId)
            ? "(none)"
            : evidence.FriendListEvidenceId;

        return
            $"Status: {status}{Environment.NewLine}" +
            $"Evidence ID: {FormatUnknown(evidence.EvidenceId)}{Environment.NewLine}" +
            $"Source: {source}{Environment.NewLine}" +
            $"Format: {(evidence.IsStatusFormat ? "AGT_LINE_FRIENDS_CAPTURE_STATUS_V1" : "(unknown)")}{Environment.NewLine}" +
            $"Friend list evidence: {relatedFriendList}{Environment.NewLine}" +
            $"Adopted: {evidence.Adopted}, categories: {evidence.CompletedCategories}/{evidence.ScannedCategories}{Environment.NewLine}" +
            $"Friends: {evidence.TotalFriends}, duplicate: {evidence.DuplicateFriends}{Environment.NewLine}" +
            $"Switch failed: {evidence.SwitchFailed}, stopped before end: {evidence.StoppedBeforeEnd}, fallback: {evidence.CurrentListFallback}{Environment.NewLine}" +
            $"Stop reason: {FormatUnknown(evidence.StopReason)}{Environment.NewLine}" +
            evidence.Message;
    }

    /// <summary>
    /// The real input line shows Disabled whenever the gate says it must remain disabled, and
    /// Enabled otherwise.
    /// </summary>
    private static string FormatCaptureParityGateEvidence(LineFriendCaptureParityGateEvidence evidence)
    {
        string status = evidence.IsReady ? "Ready" : "Blocked";

        return
            $"Status: {status}{Environment.NewLine}" +
            $"Evidence ID: {FormatUnknown(evidence.EvidenceId)}{Environment.NewLine}" +
            $"Friend list evidence: {FormatUnknown(evidence.FriendListEvidenceId)}{Environment.NewLine}" +
            $"Scan status evidence: {FormatUnknown(evidence.ScanStatusEvidenceId)}{Environment.NewLine}" +
            $"WinForms capture oracle: {FormatBoolean(evidence.CanUseAsWinFormsCaptureOracle)}{Environment.NewLine}" +
            $"WinUI real input: {(evidence.WinUiRealInputMustRemainDisabled ? "Disabled" : "Enabled")}{Environment.NewLine}" +
            $"Friend list ready: {FormatBoolean(evidence.FriendListReady)}, scan status ready: {FormatBoolean(evidence.ScanStatusReady)}{Environment.NewLine}" +
            $"Adopted: {FormatBoolean(evidence.StatusAdopted)}, categories: {evidence.CompletedCategories}/{evidence.ScannedCategories}{Environment.NewLine}" +
            $"Friend count: {evidence.ScanStatusFriendCount}/{evidence.FriendListCount}, duplicate: {evidence.ScanStatusDuplicateCount}/{evidence.FriendListDuplicateCount}{Environment.NewLine}" +
            $"No switch failures: {FormatBoolean(evidence.NoSwitchFailures)}, no early stop: {FormatBoolean(evidence.NoEarlyStop)}, no current-list fallback: {FormatBoolean(evidence.NoCurrentListFallback)}{Environment.NewLine}" +
            $"Completion note: {FormatBoolean(evidence.CompletionNotePresent)}, full capture: {FormatBoolean(evidence.VerifiedFullCapture)}{Environment.NewLine}" +
            $"Stop reason: {FormatUnknown(evidence.StopReason)}{Environment.NewLine}" +
            evidence.Message;
    }

    /// <summary>
    /// Adds the bundle file outcome under the gate summary; a failure shows only the stop reason
    /// and message, while a success lists the folder, each file path and the byte count.
    /// </summary>
    private static string FormatCaptureEvidenceFileResult(
        LineFriendCaptureParityGateEvidence? evidence,
        LineFriendCaptureEvidenceFileResult fileResult,
        string operation)
    {
        string gateSummary = evidence is null
            ? FormatMissingCaptureEvidence(fileResult)
            : FormatCaptureParityGateEvidence(evidence);
        // Any operation other than "load", compared case-insensitively, is treated as a save; for
        // example "LOAD" becomes "load" and gives the label "Loaded".
        string operationState = string.Equals(operation, "load", StringComparison.OrdinalIgnoreCase)
            ? "load"
            : "save";
        string operationLabel = string.Equals(operationState, "load", StringComparison.Ordinal)
            ? "Loaded"
            : "Saved";

        if (!fileResult.IsSuccess)
        {
            return gateSummary + Environment.NewLine +
                   "Bundle " + operationState + ": Blocked" + Environment.NewLine +
                   "Stop reason: " + FormatUnknown(fileResult.StopReason) + Environment.NewLine +
                   fileResult.Message;
        }

        return gateSummary + Environment.NewLine +
               $"Bundle {operationState}: {operationLabel}" + Environment.NewLine +
               "Folder: " + fileResult.DirectoryPath + Environment.NewLine +
               "Friend list: " + fileResult.FriendListPath + Environment.NewLine +
               "Scan status: " + fileResult.ScanStatusPath + Environment.NewLine +
               "Parity gate: " + fileResult.ParityGatePath + Environment.NewLine +
               $"Bytes: {fileResult.BytesWritten}";
    }

    /// <summary>
    /// Builds a blocked summary from the IDs in the file result when no gate evidence is at hand,
    /// and always reports real input as disabled.
    /// </summary>
    private static string FormatMissingCaptureEvidence(LineFriendCaptureEvidenceFileResult fileResult) =>
        $"Status: Blocked{Environment.NewLine}" +
        $"Evidence ID: {FormatUnknown(fileResult.EvidenceId)}{Environment.NewLine}" +
        $"Friend list evidence: {FormatUnknown(fileResult.FriendListEvidenceId)}{Environment.NewLine}" +
        $"Scan status evidence: {FormatUnknown(fileResult.ScanStatusEvidenceId)}{Environment.NewLine}" +
        $"WinUI real input: Disabled{Environment.NewLine}" +
        $"Stop reason: {FormatUnknown(fileResult.StopReason)}{Environment.NewLine}" +
        fileResult.Message;

    /// <summary>
    /// A missing key gives an empty string rather than an error.
    /// </summary>
    private static string GetSettingsValue(SettingsLoadResult settings, string key) =>
        settings.Values.TryGetValue(key, out string? value) ? value : string.Empty;

    private static string FormatBoolean(bool value) =>
        value ? "Yes" : "No";

    /// <summary>
    /// Null, empty and whitespace-only values all display as "(unknown)".
    /// </summary>
    private static string FormatUnknown(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
}
