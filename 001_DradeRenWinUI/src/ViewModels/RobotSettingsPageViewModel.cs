/*
 * Turns the legacy robot settings profile into the text and state a settings page shows, plus a
 * preview of a proposed save cutover. Load reads the "legacy" profile and calls Save with the
 * unchanged values. It passes both results to the readiness evidence service and builds a two-key
 * preview proposal. It then runs an approval evaluation with every review flag off.
 * EvaluateSaveCutoverApproval can be called again later with operator inputs. The Format methods
 * turn the evidence records into multi-line text, and GetValue replaces missing or blank settings
 * with fixed fallbacks.
 */
using Microsoft.UI.Xaml.Controls;
using System.Globalization;
using System.Text;
using DradeRen.Core.Settings;

namespace DradeRen.WinUI.ViewModels;

internal sealed class RobotSettingsPageViewModel
{
    /// <summary>
    /// Shown to the operator in the proposal text; EvaluateSaveCutoverApproval passes whatever
    /// confirmation it gets to the approval service unchanged.
    /// </summary>
    public const string SaveCutoverManualConfirmationPhrase = "APPROVE ROBOT SETTINGS SAVE CUTOVER";
    private readonly ISettingsStore settingsStore;
    private readonly IRobotSettingsReadinessEvidenceService readinessEvidenceService;
    private readonly IRobotSettingsSaveCutoverApprovalService saveCutoverApprovalService;

    /// <summary>
    /// Wires in the default store and services.
    /// </summary>
    public RobotSettingsPageViewModel()
        : this(
            new LegacySettingsStore(),
            new RobotSettingsReadinessEvidenceService(),
            new RobotSettingsSaveCutoverApprovalService())
    {
    }

    /// <summary>
    /// Lets a caller substitute the store while keeping the default readiness and approval
    /// services.
    /// </summary>
    internal RobotSettingsPageViewModel(ISettingsStore settingsStore)
        : this(
            settingsStore,
            new RobotSettingsReadinessEvidenceService(),
            new RobotSettingsSaveCutoverApprovalService())
    {
    }

    internal RobotSettingsPageViewModel(
        ISettingsStore settingsStore,
        IRobotSettingsReadinessEvidenceService readinessEvidenceService,
        IRobotSettingsSaveCutoverApprovalService saveCutoverApprovalService)
    {
        // Each dependency is checked here, so a null fails at construction rather than on the
        // first Load or evaluation.
        this.settingsStore = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));
        this.readinessEvidenceService = readinessEvidenceService
            ?? throw new ArgumentNullException(nameof(readinessEvidenceService));
        this.saveCutoverApprovalService = saveCutoverApprovalService
            ?? throw new ArgumentNullException(nameof(saveCutoverApprovalService));
    }

    public RobotSettingsPageState Load()
    {
        var loadResult = settingsStore.Load("legacy");
        var loadedValues = loadResult.Values;
        // Save receives the values just loaded, so it must run after Load. Its result and the load
        // result are the two inputs the readiness service uses to build evidence.
        var saveResult = settingsStore.Save("legacy", loadedValues);
        var readinessEvidence = readinessEvidenceService.Build(loadResult, saveResult);
        var proposedValues = BuildPreviewProposal(loadedValues);
        // The first evaluation passes an empty confirmation and all visibility and confirmation
        // flags as false, so the page opens with none of the review steps recorded. The verdict
        // itself comes from the approval service.
        var cutoverApprovalEvidence = EvaluateSaveCutoverApproval(
            loadResult,
            readinessEvidence,
            proposedValues,
            string.Empty,
            diffVisible: false,
            evidenceIdsVisible: false,
            backupPreviewVisible: false,
            rollbackPreviewVisible: false,
            operatorConfirmed: false);

        // Severity and title follow loadResult.IsSuccess. Each summary line falls back through
        // GetValue; for example, a missing Automation.SearchDelaySeconds renders "Search delay:
        // 3s", and missing MousePoint renders "X=0, Y=0".
        return new RobotSettingsPageState(
            loadResult.IsSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            loadResult.IsSuccess ? "Legacy settings loaded" : "Legacy settings unavailable",
            loadResult.Message,
            "Profile: " + loadResult.ProfileName,
            GetValue(loadedValues, "Settings.FilePath", "No settings file selected."),
            $"Status: {GetValue(loadedValues, "Settings.Status", "Unknown")}, version: {GetValue(loadedValues, "Settings.FileVersion", "Unknown")}, exists: {GetValue(loadedValues, "Settings.FileExists", "False")}",
            "Mode: "
                + GetValue(loadedValues, "Automation.WorkMode", "Unknown")
                + ", screens: "
                + GetValue(loadedValues, "Automation.SelectedScreenList", "1"),
            $"Search delay: {GetValue(loadedValues, "Automation.SearchDelaySeconds", "3")}s{Environment.NewLine}After action wait: {GetValue(loadedValues, "Automation.AfterActionWaitSeconds", "60")}s{Environment.NewLine}Run target count: {GetValue(loadedValues, "Automation.RunTargetCount", "0")}{Environment.NewLine}Target rotation: {GetValue(loadedValues, "Automation.TargetWindowRotate", "Disabled")}{Environment.NewLine}Batch rest: {GetValue(loadedValues, "Automation.BatchRest", "Disabled")}",
            "Action: " + GetValue(loadedValues, "Input.MouseAction", "Unknown") + ", point: " + GetValue(loadedValues, "Input.MousePoint", "X=0, Y=0"),
            "Wheel: " + GetValue(loadedValues, "Input.MouseWheel", "Disabled"),
            $"Categories: {GetValue(loadedValues, "Line.CategoryList", string.Empty)}{Environment.NewLine}Auto launch: {GetValue(loadedValues, "Line.AutoLaunch", "Disabled")}{Environment.NewLine}App path: {GetValue(loadedValues, "Line.AppPath", string.Empty)}",
            GetValue(loadedValues, "Line.Timing", "launch wait 30s, text settle 900ms, next target 700ms"),
            GetValue(loadedValues, "Screen.ProfileSummary", "No legacy screen profiles loaded."),
            loadResult,
            readinessEvidence,
            proposedValues,
            FormatReadinessEvidence(readinessEvidence),
            FormatSaveCutoverProposal(loadResult, proposedValues),
            FormatSaveCutoverApprovalEvidence(cutoverApprovalEvidence));
    }

    /// <summary>
    /// Packs the arguments into a request for the approval service, stamped with
    /// DateTimeOffset.Now. Repeated calls with the same inputs therefore carry different
    /// timestamps. Note that the request takes readiness evidence before the load result, the
    /// reverse of this method's parameters.
    /// </summary>
    public RobotSettingsSaveCutoverApprovalEvidence EvaluateSaveCutoverApproval(
        SettingsLoadResult loadResult,
        RobotSettingsReadinessEvidence readinessEvidence,
        IReadOnlyDictionary<string, string> proposedValues,
        string? manualConfirmation,
        bool diffVisible,
        bool evidenceIdsVisible,
        bool backupPreviewVisible,
        bool rollbackPreviewVisible,
        bool operatorConfirmed)
    {
        return saveCutoverApprovalService.Evaluate(new RobotSettingsSaveCutoverApprovalRequest(
            readinessEvidence,
            loadResult,
            proposedValues,
            DateTimeOffset.Now,
            manualConfirmation,
            diffVisible,
            evidenceIdsVisible,
            backupPreviewVisible,
            rollbackPreviewVisible,
            operatorConfirmed));
    }

    /// <summary>
    /// Produces one labelled line per evidence field, then an optional diff section; the result
    /// always ends with a line break.
    /// </summary>
    public string FormatSaveCutoverApprovalEvidence(RobotSettingsSaveCutoverApprovalEvidence evidence)
    {
        var builder = new StringBuilder();

        builder.Append("Status: ");
        builder.AppendLine(evidence.CanApproveCutover
            ? "approval evidence complete; production write switch still disabled"
            : "blocked before cutover approval");
        builder.Append("WinUI Save command: ");
        builder.AppendLine(evidence.WinUiSaveCommandCanExecute ? "can execute" : "disabled");
        builder.Append("Future production-write switch required: ");
        builder.AppendLine(FormatYesNo(evidence.RequiresFutureProductionWriteSwitch));
        builder.Append("Readiness: ");
        builder.AppendLine(evidence.ReadinessPassed ? "passed" : "missing or blocked");
        builder.Append("Load: ");
        builder.AppendLine(evidence.LoadPassed ? "passed" : "missing or failed");
        builder.Append("Settings file exists: ");
        builder.AppendLine(FormatYesNo(evidence.SettingsFileExists));
        builder.Append("Changes: ");
        // Invariant culture keeps the counts free of culture-specific digit formatting.
        builder.AppendLine(string.Format(
            CultureInfo.InvariantCulture,
            "{0} total, {1} allowed, {2} unsupported",
            evidence.ChangeCount,
            evidence.AllowedChangeCount,
            evidence.UnsupportedChangeCount));
        builder.Append("Diff reviewed: ");
        builder.AppendLine(FormatYesNo(evidence.DiffVisible));
        builder.Append("Evidence IDs reviewed: ");
        builder.AppendLine(FormatYesNo(evidence.EvidenceIdsVisible));
        builder.Append("Backup preview reviewed: ");
        // The "reviewed" labels for backup and rollback show BackupPlanReady and RollbackPlanReady
        // from the evidence, not the visibility flags passed into the evaluation.
        builder.AppendLine(FormatYesNo(evidence.BackupPlanReady));
        builder.Append("Rollback preview reviewed: ");
        builder.AppendLine(FormatYesNo(evidence.RollbackPlanReady));
        builder.Append("Manual confirmation matched: ");
        builder.AppendLine(FormatYesNo(evidence.ManualConfirmationMatches));
        builder.Append("Operator confirmed: ");
        builder.AppendLine(FormatYesNo(evidence.OperatorConfirmed));
        builder.Append("Settings file: ");
        builder.AppendLine(FormatUnknown(evidence.SettingsFilePath));
        builder.Append("Backup path: ");
        builder.AppendLine(FormatUnknown(evidence.BackupPath));
        builder.Append("Rollback preview path: ");
        builder.AppendLine(FormatUnknown(evidence.RollbackPreviewPath));
        builder.Append("Readiness evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.ReadinessEvidenceId));
        builder.Append("Cutover evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(evidence.StopReason));
        builder.Append("Message: ");
        // Message is appended as is, without FormatUnknown, so an empty message leaves the label
        // with nothing after it.
        builder.AppendLine(evidence.Message);

        // The diff section appears only when the evidence lists at least one change. Each entry is
        // tagged allowed or unsupported and shows current and proposed values, with blanks
        // rendered as "(empty)".
        if (evidence.Changes.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Diff preview:");

            foreach (var change in evidence.Changes)
            {
                builder.Append(change.IsAllowed ? "  allowed: " : "  unsupported: ");
                builder.Append(change.Key);
                builder.Append(" = ");
                builder.Append(FormatUnknown(change.CurrentValue));
                builder.Append(" -> ");
                builder.AppendLine(FormatUnknown(change.ProposedValue));
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// The proposal always holds exactly these two keys, compared case-insensitively. Each value is
    /// derived from the current setting or its fallback, so the preview always differs from what
    /// was loaded.
    /// </summary>
    private static IReadOnlyDictionary<string, string> BuildPreviewProposal(
        IReadOnlyDictionary<string, string> values)
    {
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Automation.SearchDelaySeconds"] = BuildPreviewSearchDelay(
                GetValue(values, "Automation.SearchDelaySeconds", "3")),
            ["Line.CategoryList"] = BuildPreviewCategoryList(
                GetValue(values, "Line.CategoryList", string.Empty))
        };
    }

    private static string BuildPreviewSearchDelay(string currentValue)
    {
        // NumberStyles.Integer accepts surrounding whitespace and a leading sign. Anything that
        // fails to parse, including overflow, is treated as the default of 3 seconds.
        if (!int.TryParse(
            currentValue,
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out var currentSeconds))
        {
            currentSeconds = 3;
        }

        // Values below 3600 go up by one and values from 3600 up go down by one. For example, "5"
        // gives "6", "abc" gives "4", "-5" gives "-4" and "3600" gives "3599".
        var candidate = currentSeconds >= 3600
            ? Math.Max(1, currentSeconds - 1)
            : currentSeconds + 1;

        return candidate.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Appends a marker to the semicolon-separated list. An empty value becomes
    /// "WinUI-Cutover-Preview", and "A;B" becomes "A;B;WinUI-Cutover-Preview".
    /// </summary>
    private static string BuildPreviewCategoryList(string currentValue)
    {
        const string marker = "WinUI-Cutover-Preview";

        if (string.IsNullOrWhiteSpace(currentValue))
        {
            return marker;
        }

        // If the marker is already present, in any case, a "-2" variant is appended instead.
        // Because that variant also contains the marker, the same "-2" suffix is added again on
        // every later preview.
        if (currentValue.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return currentValue + ";" + marker + "-2";
        }

        return currentValue + ";" + marker;
    }

    /// <summary>
    /// Unlike the approval formatter, the final Message is appended without a line break, so this
    /// text has no trailing newline. LoadMessage and SaveBlockMessage are printed raw rather than
    /// through FormatUnknown.
    /// </summary>
    private static string FormatReadinessEvidence(RobotSettingsReadinessEvidence evidence)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(evidence.IsReady ? "ready" : "blocked");
        builder.Append("Summary fields complete: ");
        builder.AppendLine(FormatYesNo(evidence.HasRequiredSummaryFields));
        builder.Append("Read-only Save blocked: ");
        builder.AppendLine(FormatYesNo(evidence.IsReadOnlySaveBlocked));
        builder.Append("Profile: ");
        builder.AppendLine(FormatUnknown(evidence.ProfileName));
        builder.Append("Settings status: ");
        builder.AppendLine(FormatUnknown(evidence.SettingsStatus));
        builder.Append("Settings file: ");
        builder.AppendLine(FormatUnknown(evidence.SettingsFilePath));
        builder.Append("Work mode: ");
        builder.AppendLine(FormatUnknown(evidence.WorkMode));
        builder.Append("Screens: ");
        builder.AppendLine(FormatUnknown(evidence.SelectedScreenList));
        builder.Append("Mouse action: ");
        builder.AppendLine(FormatUnknown(evidence.MouseAction));
        builder.Append("LINE categories: ");
        builder.AppendLine(FormatUnknown(evidence.LineCategoryList));
        builder.Append("Evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(evidence.StopReason));
        builder.Append("Load message: ");
        builder.AppendLine(evidence.LoadMessage);
        builder.Append("Save block message: ");
        builder.AppendLine(evidence.SaveBlockMessage);
        builder.Append("Message: ");
        builder.Append(evidence.Message);

        return builder.ToString();
    }

    /// <summary>
    /// Keys are sorted case-insensitively so the diff order is stable regardless of dictionary
    /// order. The current side is read from loadResult.Values, so a key absent there shows
    /// "(empty)".
    /// </summary>
    private static string FormatSaveCutoverProposal(
        SettingsLoadResult loadResult,
        IReadOnlyDictionary<string, string> proposedValues)
    {
        var builder = new StringBuilder();
        // These header lines appear before the diff entries.
        builder.AppendLine("Preview proposal only; WinUI does not write these values.");
        builder.Append("Manual confirmation phrase: ");
        builder.AppendLine(SaveCutoverManualConfirmationPhrase);
        builder.AppendLine("Proposed diff:");

        foreach (var proposal in proposedValues.OrderBy(value => value.Key, StringComparer.OrdinalIgnoreCase))
        {
            builder.Append("  ");
            builder.Append(proposal.Key);
            builder.Append(" = ");
            builder.Append(FormatUnknown(GetValue(loadResult.Values, proposal.Key, string.Empty)));
            builder.Append(" -> ");
            builder.AppendLine(FormatUnknown(proposal.Value));
        }

        return builder.ToString();
    }

    /// <summary>
    /// A value that is present but blank or whitespace-only counts as missing. For example, "  "
    /// returns the fallback. Key case sensitivity depends on the dictionary passed in.
    /// </summary>
    private static string GetValue(
        IReadOnlyDictionary<string, string> values,
        string key,
        string fallback)
    {
        return values.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value)
            ? value
            : fallback;
    }

    private static string FormatYesNo(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Null, empty and whitespace-only values all render as "(empty)", so a blank field is still
    /// visible in the evidence text.
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(empty)" : value;
    }
}
