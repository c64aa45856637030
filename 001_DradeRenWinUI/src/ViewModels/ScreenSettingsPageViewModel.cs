/*
 * Builds the Screen Settings page state. It reads the virtual desktop bounds, asks the automation
 * probe whether a mouse move to the desktop's top-left point is allowed, and evaluates a list of
 * environment smoke matrix cases. It then turns the results into status severities, headings and
 * multi-line text. Every public entry point first produces a case list (defaults, loaded, saved or
 * machine-prefilled) and then funnels into BuildState, which redoes the bounds, probe and
 * evaluations on every call. The only state kept between calls is the last matrix evaluation,
 * exposed through CurrentEnvironmentSmokeMatrixEvidence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DradeRen.Core.Automation;
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Screen;
using DradeRen.WinUI.Localization;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;
/// <summary>
/// Page view model whose methods each return a fresh ScreenSettingsPageState; apart from
/// CurrentEnvironmentSmokeMatrixEvidence, no result from an earlier call is reused.
/// </summary>
internal sealed class ScreenSettingsPageViewModel
{
    private readonly IDesktopBoundsProvider desktopBoundsProvider;
    private readonly IAutomationProbe automationProbe;
    private readonly IScreenSettingsReadinessEvidenceService readinessEvidenceService;
    private readonly IEnvironmentSmokeMatrixEvidenceService environmentSmokeMatrixEvidenceService;
    private readonly IEnvironmentSmokeMatrixEvidenceFileService environmentSmokeMatrixEvidenceFileService;
    private readonly ICurrentMachineEnvironmentProbe currentMachineEnvironmentProbe;
    private readonly EnvironmentSmokeMatrixCurrentMachinePrefillService currentMachinePrefillService;

    /// <summary>
    /// Default wiring with the concrete Win32 and core service implementations; the internal
    /// constructor below accepts the abstractions so other implementations can be passed in.
    /// </summary>
    public ScreenSettingsPageViewModel()
        : this(
            new Win32DesktopBoundsProvider(),
            new AutomationProbe(),
            new ScreenSettingsReadinessEvidenceService(),
            new EnvironmentSmokeMatrixEvidenceService(),
            new EnvironmentSmokeMatrixEvidenceFileService(),
            new Win32CurrentMachineEnvironmentProbe(),
            new EnvironmentSmokeMatrixCurrentMachinePrefillService())
    {
    }

    /// <summary>
    /// Every dependency is checked here and a null one throws ArgumentNullException, so the rest of
    /// the class uses the fields without null checks.
    /// </summary>
    internal ScreenSettingsPageViewModel(
        IDesktopBoundsProvider desktopBoundsProvider,
        IAutomationProbe automationProbe,
        IScreenSettingsReadinessEvidenceService readinessEvidenceService,
        IEnvironmentSmokeMatrixEvidenceService environmentSmokeMatrixEvidenceService,
        IEnvironmentSmokeMatrixEvidenceFileService environmentSmokeMatrixEvidenceFileService,
        ICurrentMachineEnvironmentProbe currentMachineEnvironmentProbe,
        EnvironmentSmokeMatrixCurrentMachinePrefillService currentMachinePrefillService)
    {
        this.desktopBoundsProvider = desktopBoundsProvider ?? throw new ArgumentNullException(nameof(desktopBoundsProvider));
        this.automationProbe = automationProbe ?? throw new ArgumentNullException(nameof(automationProbe));
        this.readinessEvidenceService = readinessEvidenceService ?? throw new ArgumentNullException(nameof(readinessEvidenceService));
        this.environmentSmokeMatrixEvidenceService = environmentSmokeMatrixEvidenceService ?? throw new ArgumentNullException(nameof(environmentSmokeMatrixEvidenceService));
        this.environmentSmokeMatrixEvidenceFileService = environmentSmokeMatrixEvidenceFileService ?? throw new ArgumentNullException(nameof(environmentSmokeMatrixEvidenceFileService));
        this.currentMachineEnvironmentProbe = currentMachineEnvironmentProbe ?? throw new ArgumentNullException(nameof(currentMachineEnvironmentProbe));
        this.currentMachinePrefillService = currentMachinePrefillService ?? throw new ArgumentNullException(nameof(currentMachinePrefillService));
    }

    /// <summary>
    /// Null until the first state is built; BuildState then overwrites it on every call with the
    /// evaluation of the cases just displayed, whether they are default, loaded, saved or
    /// prefilled.
    /// </summary>
    public EnvironmentSmokeMatrixEvidence CurrentEnvironmentSmokeMatrixEvidence { get; private set; }

    /// <summary>
    /// A null argument makes BuildState fall back to the eight default pending cases, so the page
    /// can render before any evidence exists.
    /// </summary>
    public ScreenSettingsPageState DetectBounds(IEnumerable<EnvironmentSmokeMatrixCase> environmentCases = null)
    {
        return BuildState(environmentCases);
    }

    /// <summary>
    /// The order matters: saved evidence is merged into the given cases first, and only then does
    /// the machine observation prefill them, so the observation is applied on top of what was
    /// already recorded rather than replaced by it.
    /// </summary>
    public ScreenSettingsPageState DetectCurrentMachineEnvironment(
        IEnumerable<EnvironmentSmokeMatrixCase> environmentCases = null,
        string existingEvidenceDirectoryPath = null)
    {
        IReadOnlyList<EnvironmentSmokeMatrixCase> casesWithExistingEvidence = MergeWithExistingEnvironmentSmokeMatrixEvidence(
            environmentCases,
            existingEvidenceDirectoryPath);
        // Observe and Prefill run only on this path; the other entry points never look at the
        // current machine.
        CurrentMachineEnvironmentObservation observation = currentMachineEnvironmentProbe.Observe();
        IReadOnlyList<EnvironmentSmokeMatrixCase> prefilledCases = currentMachinePrefillService.Prefill(casesWithExistingEvidence, observation, markRouteSmoke: true);
        // No file result is passed, so the file section of the page reads "Detect Machine result:
        // not saved" even when existing evidence was read from disk.
        return BuildState(prefilledCases, environmentEvidenceFileAction: "Detect Machine");
    }

    /// <summary>
    /// If the file service returns no Evidence, cases is null and BuildState shows the default
    /// pending cases; the file result is still passed on, so its stop reason and paths stay
    /// visible.
    /// </summary>
    public ScreenSettingsPageState LoadEnvironmentSmokeMatrixEvidence(string directoryPath)
    {
        EnvironmentSmokeMatrixEvidenceFileResult fileResult = environmentSmokeMatrixEvidenceFileService.Load(directoryPath);
        IReadOnlyList<EnvironmentSmokeMatrixCase> cases = fileResult.Evidence?.Cases;
        return BuildState(cases, fileResult, environmentEvidenceFileAction: "Load");
    }

    /// <summary>
    /// The cases are evaluated here for saving, and BuildState evaluates the same filtered list
    /// again for display; the second GetEnvironmentCases call only copies it, because the nulls are
    /// already gone.
    /// </summary>
    public ScreenSettingsPageState SaveEnvironmentSmokeMatrixEvidence(
        IEnumerable<EnvironmentSmokeMatrixCase> environmentCases,
        string directoryPath)
    {
        IReadOnlyList<EnvironmentSmokeMatrixCase> cases = GetEnvironmentCases(environmentCases);
        EnvironmentSmokeMatrixEvidence evidence = environmentSmokeMatrixEvidenceService.Evaluate(cases);
        // overwrite: true is passed on every save, so each save targets the same directory without
        // first checking for earlier files.
        EnvironmentSmokeMatrixEvidenceFileResult fileResult = environmentSmokeMatrixEvidenceFileService.Save(evidence, directoryPath, overwrite: true);
        return BuildState(cases, fileResult, environmentEvidenceFileAction: "Save");
    }

    /// <summary>
    /// The default action "Save" only applies to DetectBounds, which passes neither action nor file
    /// result; that path renders "Save result: not saved".
    /// </summary>
    private ScreenSettingsPageState BuildState(
        IEnumerable<EnvironmentSmokeMatrixCase> environmentCases,
        EnvironmentSmokeMatrixEvidenceFileResult environmentEvidenceFileResult = null,
        string environmentEvidenceFileAction = "Save")
    {
        IReadOnlyList<EnvironmentSmokeMatrixCase> cases = GetEnvironmentCases(environmentCases);
        // The probe point is the desktop's own top-left corner. For example, with a second monitor
        // placed left of the primary, the bounds may start at Left -1920, Top 0, and the probed
        // point is (-1920, 0).
        AutomationBounds bounds = desktopBoundsProvider.GetVirtualDesktopBounds();
        AutomationProbeResult probe = automationProbe.CheckMouseMove(new AutomationPoint(bounds.Left, bounds.Top), bounds);
        EnvironmentSmokeMatrixEvidence environmentEvidence = environmentSmokeMatrixEvidenceService.Evaluate(cases);
        // Stored before the readiness evaluation so that the property matches the matrix evidence
        // shown on the page.
        CurrentEnvironmentSmokeMatrixEvidence = environmentEvidence;
        // Only the DPI, monitor and permission completeness flags reach the screen readiness
        // evaluation; route smoke completeness affects only the matrix section.
        ScreenSettingsReadinessEvidence evidence = readinessEvidenceService.Evaluate(
            bounds,
            probe,
            environmentEvidence.DpiMatrixComplete,
            environmentEvidence.MonitorMatrixComplete,
            environmentEvidence.PermissionMatrixComplete);

        // The arguments are positional and must follow the ScreenSettingsPageState constructor's
        // parameter order. Both severities are Success only when the matching evidence reports
        // IsReady; otherwise they are Warning.
        return new ScreenSettingsPageState(
            evidence.IsReady ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            evidence.DesktopBoundsAvailable ? Localize("Core screen bounds detected") : Localize("Core screen bounds unavailable"),
            evidence.Message,
            environmentEvidence.IsReady ? InfoBarSeverity.Success : InfoBarSeverity.Warning,
            environmentEvidence.MatrixComplete ? Localize("Environment smoke matrix complete") : Localize("Environment smoke matrix incomplete"),
            environmentEvidence.Message,
            FormatDesktopBounds(bounds),
            probe.IsAllowed ? Localize("Top-left desktop point is allowed.") : probe.DiagnosticMessage,
            FormatScreenReadinessEvidence(evidence),
            FormatEnvironmentSmokeMatrixEvidence(environmentEvidence),
            FormatOperatorEvidenceStatus(environmentEvidence),
            FormatOperatorEvidenceMissing(environmentEvidence),
            FormatOperatorEvidenceRemainingChecklist(environmentEvidence),
            environmentSmokeMatrixEvidenceFileService.GetDefaultEvidenceDirectory(),
            FormatEnvironmentEvidenceFileResult(environmentEvidence, environmentEvidenceFileResult, environmentEvidenceFileAction));
    }

    /// <summary>
    /// Null entries are dropped and the sequence is copied with ToArray, so a lazy input is
    /// enumerated once and every later step sees the same list.
    /// </summary>
    private static IReadOnlyList<EnvironmentSmokeMatrixCase> GetEnvironmentCases(IEnumerable<EnvironmentSmokeMatrixCase> environmentCases)
    {
        IEnumerable<EnvironmentSmokeMatrixCase> cases = environmentCases ?? CreatePendingEnvironmentSmokeMatrixCases();
        return cases.Where(item => item is not null).ToArray();
    }

    /// <summary>
    /// Returns the current cases unchanged when no directory is given or when the load yields no
    /// evidence or an empty case list; in those cases the file result is not shown to the user.
    /// </summary>
    private IReadOnlyList<EnvironmentSmokeMatrixCase> MergeWithExistingEnvironmentSmokeMatrixEvidence(
        IEnumerable<EnvironmentSmokeMatrixCase> environmentCases,
        string existingEvidenceDirectoryPath)
    {
        IReadOnlyList<EnvironmentSmokeMatrixCase> currentCases = GetEnvironmentCases(environmentCases);
        if (string.IsNullOrWhiteSpace(existingEvidenceDirectoryPath))
        {
            return currentCases;
        }

        EnvironmentSmokeMatrixEvidenceFileResult fileResult = environmentSmokeMatrixEvidenceFileService.Load(existingEvidenceDirectoryPath);
        IReadOnlyList<EnvironmentSmokeMatrixCase> savedCases = fileResult.Evidence?.Cases;
        if (savedCases is null || savedCases.Count == 0)
        {
            return currentCases;
        }

        return MergeEnvironmentCases(savedCases, currentCases);
    }

    /// <summary>
    /// Saved cases are processed before current ones, so for each field the current case wins when
    /// it has a non-blank value. Keys are trimmed and compared ignoring case, and cases with blank
    /// keys are dropped. Duplicate keys within one list are merged the same way.
    /// </summary>
    private static IReadOnlyList<EnvironmentSmokeMatrixCase> MergeEnvironmentCases(
        IReadOnlyList<EnvironmentSmokeMatrixCase> savedCases,
        IReadOnlyList<EnvironmentSmokeMatrixCase> currentCases)
    {
        Dictionary<string, EnvironmentSmokeMatrixCase> mergedByKey = new(StringComparer.OrdinalIgnoreCase);
        foreach (EnvironmentSmokeMatrixCase environmentCase in savedCases.Concat(currentCases))
        {
            // A case with a blank key cannot be matched against another case, so it is left out of
            // the result entirely.
            if (string.IsNullOrWhiteSpace(environmentCase.Key))
            {
                continue;
            }

            string key = environmentCase.Key.Trim();
            if (!mergedByKey.TryGetValue(key, out EnvironmentSmokeMatrixCase existing))
            {
                // A key seen only once is stored as the original case, so its Key keeps any
                // surrounding whitespace; only merged cases get the trimmed key.
                mergedByKey[key] = environmentCase;
                continue;
            }

            // Passed and IsRequired are ORed, so a pass recorded on either side is kept. For
            // example, saved "DPI-100" passed plus current "dpi-100" skipped gives passed true and
            // skipped false, with the key "dpi-100" taken from the later case.
            bool passed = existing.Passed || environmentCase.Passed;
            mergedByKey[key] = new EnvironmentSmokeMatrixCase(
                key,
                string.IsNullOrWhiteSpace(environmentCase.DisplayName) ? existing.DisplayName : environmentCase.DisplayName,
                string.IsNullOrWhiteSpace(environmentCase.Category) ? existing.Category : environmentCase.Category,
                existing.IsRequired || environmentCase.IsRequired,
                passed,
                skipped: !passed && (existing.Skipped || environmentCase.Skipped),
                MergeNotes(existing.Note, environmentCase.Note));
        }

        return mergedByKey.Values.ToArray();
    }

    /// <summary>
    /// Trims both notes and avoids repeating text. For example, "monitor ok" with "Monitor OK"
    /// gives "monitor ok", "ok" with "all ok" gives "all ok", and "a" with "b" gives "a b". Null or
    /// blank inputs act as empty strings.
    /// </summary>
    private static string MergeNotes(string first, string second)
    {
        string firstNote = first?.Trim() ?? string.Empty;
        string secondNote = second?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(firstNote))
        {
            return secondNote;
        }

        if (string.IsNullOrWhiteSpace(secondNote) || firstNote.IndexOf(secondNote, StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return firstNote;
        }

        if (secondNote.IndexOf(firstNote, StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return secondNote;
        }

        return firstNote + " " + secondNote;
    }

    /// <summary>
    /// Default matrix of eight required cases, none passed or skipped, with empty notes. Their keys
    /// must match the manual order list and the label and action switches below, or those features
    /// fall back to showing raw keys.
    /// </summary>
    private static IReadOnlyList<EnvironmentSmokeMatrixCase> CreatePendingEnvironmentSmokeMatrixCases()
    {
        return new[]
        {
            CreatePendingEnvironmentSmokeMatrixCase("dpi-100", Localize("DPI 100%"), Localize("DPI")),
            CreatePendingEnvironmentSmokeMatrixCase("dpi-125", Localize("DPI 125%"), Localize("DPI")),
            CreatePendingEnvironmentSmokeMatrixCase("dpi-150", Localize("DPI 150%"), Localize("DPI")),
            CreatePendingEnvironmentSmokeMatrixCase("single-monitor", Localize("Single monitor"), Localize("Monitor")),
            CreatePendingEnvironmentSmokeMatrixCase("multi-monitor", Localize("Multi monitor"), Localize("Monitor")),
            CreatePendingEnvironmentSmokeMatrixCase("standard-user", Localize("Standard user"), Localize("Permission")),
            CreatePendingEnvironmentSmokeMatrixCase("administrator", Localize("Administrator"), Localize("Permission")),
            CreatePendingEnvironmentSmokeMatrixCase("winui-route-smoke", Localize("WinUI route smoke"), Localize("WinUI")),
        };
    }

    private static EnvironmentSmokeMatrixCase CreatePendingEnvironmentSmokeMatrixCase(
        string key,
        string displayName,
        string category)
    {
        return new EnvironmentSmokeMatrixCase(key, displayName, category, isRequired: true, passed: false, skipped: false, string.Empty);
    }

    /// <summary>
    /// Invalid bounds are shown only as their ToString text; valid bounds also show the derived
    /// right and bottom edges.
    /// </summary>
    private static string FormatDesktopBounds(AutomationBounds bounds)
    {
        if (!bounds.IsValid)
        {
            return bounds.ToString();
        }

        return $"{bounds} (right {bounds.Right}, bottom {bounds.Bottom})";
    }

    /// <summary>
    /// The gate lines show "closed" when the evidence says a gate must remain closed, and "eligible
    /// for review" otherwise.
    /// </summary>
    private static string FormatScreenReadinessEvidence(ScreenSettingsReadinessEvidence evidence)
    {
        System.Text.StringBuilder builder = new();
        builder.AppendLine($"{Localize("Evidence")}: {evidence.EvidenceId}");
        builder.AppendLine($"{Localize("Desktop bounds")}: {FormatStatus(evidence.DesktopBoundsAvailable)}");
        builder.AppendLine($"{Localize("Mouse safety")}: {FormatStatus(evidence.MouseSafetyAllowed)}");
        builder.AppendLine($"{Localize("DPI matrix")}: {FormatStatus(evidence.DpiMatrixComplete)}");
        builder.AppendLine($"{Localize("Multi-monitor matrix")}: {FormatStatus(evidence.MultiMonitorMatrixComplete)}");
        builder.AppendLine($"{Localize("Administrator matrix")}: {FormatStatus(evidence.AdministratorMatrixComplete)}");
        builder.AppendLine($"{Localize("Capture gate")}: {FormatGateStatus(evidence.CaptureGateMustRemainClosed)}");
        builder.AppendLine($"{Localize("Input gate")}: {FormatGateStatus(evidence.InputGateMustRemainClosed)}");
        builder.Append($"{Localize("Stop reason")}: {FormatEmpty(evidence.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// The counts line is a localized format string with five numbered placeholders, so a
    /// translation may reorder them but must keep all five indexes.
    /// </summary>
    private static string FormatEnvironmentSmokeMatrixEvidence(EnvironmentSmokeMatrixEvidence evidence)
    {
        System.Text.StringBuilder builder = new();
        builder.AppendLine($"{Localize("Evidence")}: {evidence.EvidenceId}");
        builder.AppendLine(string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Localize("Required cases: {0}/{1} passed, {2} failed, {3} skipped, {4} missing"),
            evidence.PassedRequiredCaseCount,
            evidence.RequiredCaseCount,
            evidence.FailedRequiredCaseCount,
            evidence.SkippedRequiredCaseCount,
            evidence.MissingRequiredCaseCount));
        builder.AppendLine($"{Localize("DPI")}: {FormatStatus(evidence.DpiMatrixComplete)}");
        builder.AppendLine($"{Localize("Monitor")}: {FormatStatus(evidence.MonitorMatrixComplete)}");
        builder.AppendLine($"{Localize("Permission")}: {FormatStatus(evidence.PermissionMatrixComplete)}");
        builder.AppendLine($"{Localize("WinUI route smoke")}: {FormatStatus(evidence.RouteSmokeComplete)}");
        builder.AppendLine($"{Localize("Capture/input gates")}: {FormatGateStatus(evidence.CaptureInputGateMustRemainClosed)}");
        builder.AppendLine($"{Localize("Missing required cases")}: {FormatList(evidence.MissingRequiredCaseKeys)}");
        builder.AppendLine($"{Localize("Failed required cases")}: {FormatList(evidence.FailedRequiredCaseKeys)}");
        builder.AppendLine($"{Localize("Skipped required cases")}: {FormatList(evidence.SkippedRequiredCaseKeys)}");
        builder.Append($"{Localize("Stop reason")}: {FormatEmpty(evidence.StopReason)}");
        return builder.ToString();
    }

    /// <summary>
    /// Always starts with the current evidence id and the ready or blocked gate status. The file
    /// details follow only when a file result exists; without one, a single "not saved" line ends
    /// the text.
    /// </summary>
    private static string FormatEnvironmentEvidenceFileResult(
        EnvironmentSmokeMatrixEvidence evidence,
        EnvironmentSmokeMatrixEvidenceFileResult fileResult,
        string action)
    {
        System.Text.StringBuilder builder = new();
        builder.AppendLine($"{Localize("Current evidence")}: {evidence.EvidenceId}");
        builder.AppendLine($"{Localize("Matrix gate")}: {(evidence.IsReady ? Localize("ready") : Localize("blocked"))}");
        // The trimmed action is both the display text passed to Localize and the value compared
        // with "Load", so a blank action behaves exactly like "Save".
        string normalizedAction = string.IsNullOrWhiteSpace(action) ? "Save" : action.Trim();
        string localizedAction = Localize(normalizedAction);

        if (fileResult is null)
        {
            builder.Append($"{localizedAction} {Localize("result")}: {Localize("not saved")}");
            return builder.ToString();
        }

        // A successful "Load" reads "loaded" and any other successful action reads "saved"; a
        // failure reads "blocked" for every action.
        string savedResultKey = string.Equals(normalizedAction, "Load", StringComparison.OrdinalIgnoreCase)
            ? "loaded"
            : "saved";
        builder.AppendLine($"{localizedAction} {Localize("result")}: {(fileResult.IsSuccess ? Localize(savedResultKey) : Localize("blocked"))}");
        builder.AppendLine($"{Localize("Folder")}: {FormatEmpty(fileResult.DirectoryPath)}");
        builder.AppendLine($"{Localize("Matrix file")}: {FormatEmpty(fileResult.MatrixPath)}");
        builder.AppendLine($"{Localize("Summary file")}: {FormatEmpty(fileResult.SummaryPath)}");
        builder.AppendLine($"{Localize("Bytes")}: {fileResult.BytesWritten}");
        builder.Append($"{Localize("Stop reason")}: {FormatEmpty(fileResult.StopReason)}");
        return builder.ToString();
    }

    private static string FormatOperatorEvidenceStatus(EnvironmentSmokeMatrixEvidence evidence)
    {
        return evidence.IsReady
            ? Localize("Evidence is ready for field acceptance.")
            : Localize("Evidence still needs operator-machine checks.");
    }

    /// <summary>
    /// Lists the missing, failed and skipped groups, each as one line of labels, followed by the
    /// operator action block. When nothing applies, a single line says that no evidence is missing.
    /// </summary>
    private static string FormatOperatorEvidenceMissing(EnvironmentSmokeMatrixEvidence evidence)
    {
        List<string> parts = new();
        AppendCaseGroup(parts, Localize("Missing"), evidence.MissingRequiredCaseKeys);
        AppendCaseGroup(parts, Localize("Failed"), evidence.FailedRequiredCaseKeys);
        AppendCaseGroup(parts, Localize("Skipped"), evidence.SkippedRequiredCaseKeys);
        AppendOperatorEvidenceActions(parts, evidence);

        return parts.Count == 0
            ? Localize("No required evidence is missing.")
            : string.Join(Environment.NewLine, parts);
    }

    /// <summary>
    /// Numbers the pending cases from 1 in the order given by GetPendingOperatorActionCaseKeys.
    /// Each line pairs a case's label with its action text, and the whole list ends with a fixed
    /// footer line.
    /// </summary>
    private static string FormatOperatorEvidenceRemainingChecklist(EnvironmentSmokeMatrixEvidence evidence)
    {
        List<string> actionKeys = GetPendingOperatorActionCaseKeys(evidence);
        if (actionKeys.Count == 0)
        {
            return Localize("All required operator-machine evidence cases are complete.");
        }

        System.Text.StringBuilder builder = new();
        builder.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, Localize("Remaining required captures: {0}"), actionKeys.Count));
        for (int index = 0; index < actionKeys.Count; index++)
        {
            string key = actionKeys[index];
            builder.AppendLine($"{index + 1}. {FormatEnvironmentCaseLabel(key)} - {FormatEnvironmentCaseAction(key)}");
        }

        builder.Append(Localize("This list is generated from the same required Gate 2 cases used by the strict checker."));
        return builder.ToString();
    }

    private static void AppendOperatorEvidenceActions(List<string> parts, EnvironmentSmokeMatrixEvidence evidence)
    {
        List<string> actionKeys = GetPendingOperatorActionCaseKeys(evidence);
        if (actionKeys.Count == 0)
        {
            return;
        }

        // The blank separator is added only when a case group line came before it, so the action
        // block never starts with an empty line.
        if (parts.Count > 0)
        {
            parts.Add(string.Empty);
        }

        parts.Add(Localize("Next operator actions") + ":");
        for (int index = 0; index < actionKeys.Count; index++)
        {
            parts.Add($"{index + 1}. {FormatEnvironmentCaseAction(actionKeys[index])}");
        }

        parts.Add(Localize("Safety") + ": " + Localize("Do not manually mark unobserved conditions as passed."));
    }

    /// <summary>
    /// Joins the missing, failed and skipped keys without duplicates, then sorts them into the
    /// fixed manual order. Unknown keys follow in the order they were first seen. For example,
    /// missing ["custom", "dpi-125"] plus failed ["multi-monitor"] gives ["dpi-125",
    /// "multi-monitor", "custom"].
    /// </summary>
    private static List<string> GetPendingOperatorActionCaseKeys(EnvironmentSmokeMatrixEvidence evidence)
    {
        List<string> combined = new();
        AppendUniqueCaseKeys(combined, evidence.MissingRequiredCaseKeys);
        AppendUniqueCaseKeys(combined, evidence.FailedRequiredCaseKeys);
        AppendUniqueCaseKeys(combined, evidence.SkippedRequiredCaseKeys);

        string[] manualOrder =
        {
            "dpi-100",
            "dpi-125",
            "dpi-150",
            "single-monitor",
            "multi-monitor",
            "standard-user",
            "administrator",
            "winui-route-smoke",
        };

        List<string> ordered = new();
        foreach (string key in manualOrder)
        {
            // Contains here uses ordinal, case-sensitive comparison, unlike the case-insensitive
            // key matching in MergeEnvironmentCases, so "DPI-100" is placed among the unknown keys
            // at the end.
            if (combined.Contains(key))
            {
                ordered.Add(key);
            }
        }

        foreach (string key in combined)
        {
            if (!ordered.Contains(key))
            {
                ordered.Add(key);
            }
        }

        return ordered;
    }

    /// <summary>
    /// Skips blank keys and keys already present (compared ordinally), so a key that is both
    /// missing and skipped is listed once, in its first group.
    /// </summary>
    private static void AppendUniqueCaseKeys(List<string> target, IReadOnlyList<string> source)
    {
        foreach (string key in source)
        {
            if (!string.IsNullOrWhiteSpace(key) && !target.Contains(key))
            {
                target.Add(key);
            }
        }
    }

    /// <summary>
    /// An empty group adds no line, so the joined text never contains empty "Label: " entries.
    /// </summary>
    private static void AppendCaseGroup(List<string> parts, string label, IReadOnlyList<string> caseKeys)
    {
        if (caseKeys.Count == 0)
        {
            return;
        }

        parts.Add(label + ": " + string.Join(", ",
            caseKeys.Select(FormatEnvironmentCaseLabel)));
    }

    /// <summary>
    /// Unknown keys fall back to FormatEnvironmentCaseLabel, which itself falls back to the raw
    /// key, so custom cases still get a non-empty action line.
    /// </summary>
    private static string FormatEnvironmentCaseAction(string key)
    {
        return key switch
        {
            "dpi-100" => Localize("Set Windows display scaling to 100%, then use Detect Machine and Save Environment Evidence."),
            "dpi-125" => Localize("Set Windows display scaling to 125%, then use Detect Machine and Save Environment Evidence."),
            "dpi-150" => Localize("Set Windows display scaling to 150%, then use Detect Machine and Save Environment Evidence."),
            "single-monitor" => Localize("Use a single-monitor Windows layout, then use Detect Machine and Save Environment Evidence."),
            "multi-monitor" => Localize("Use a multi-monitor Windows layout, then use Detect Machine and Save Environment Evidence."),
            "standard-user" => Localize("Open AGT WinUI as a standard user, then use Detect Machine and Save Environment Evidence."),
            "administrator" => Localize("Open AGT WinUI as Administrator, then use Detect Machine and Save Environment Evidence."),
            "winui-route-smoke" => Localize("Open AGT WinUI and visit Screen Settings, then use Detect Machine and Save Environment Evidence."),
            _ => FormatEnvironmentCaseLabel(key),
        };
    }

    private static string FormatEnvironmentCaseLabel(string key)
    {
        return key switch
        {
            "dpi-100" => Localize("DPI 100%"),
            "dpi-125" => Localize("DPI 125%"),
            "dpi-150" => Localize("DPI 150%"),
            "single-monitor" => Localize("Single monitor"),
            "multi-monitor" => Localize("Multi monitor"),
            "standard-user" => Localize("Standard user"),
            "administrator" => Localize("Administrator"),
            "winui-route-smoke" => Localize("WinUI route smoke"),
            _ => key,
        };
    }

    /// <summary>
    /// The English text is both the lookup key and the value returned when localization is off, so
    /// changing any literal passed here also changes which translation is found.
    /// </summary>
    private static string Localize(string fallback)
    {
        return LanguageSelector.IsLocalizationEnabled ? LocalizedStrings.GetText(fallback) : fallback;
    }

    private static string FormatStatus(bool isComplete)
    {
        return isComplete ? Localize("complete") : Localize("pending");
    }

    private static string FormatGateStatus(bool mustRemainClosed)
    {
        return mustRemainClosed ? Localize("closed") : Localize("eligible for review");
    }

    /// <summary>
    /// An empty list reads "none"; known keys are replaced by their localized labels and unknown
    /// keys are shown as they are.
    /// </summary>
    private static string FormatList(IReadOnlyList<string> values)
    {
        return values.Count == 0
            ? Localize("none")
            : string.Join(", ",
                values.Select(FormatEnvironmentCaseLabel));
    }

    /// <summary>
    /// Null, empty and whitespace-only values all read "none", so missing paths and stop reasons
    /// never leave a blank after the label.
    /// </summary>
    private static string FormatEmpty(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? Localize("none") : value;
    }
}
