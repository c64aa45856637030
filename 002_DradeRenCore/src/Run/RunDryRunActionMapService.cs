/*
 * Turns a line dry-run result into a review-only action map. Each step, taken in Order, is matched
 * to a descriptor by a substring of its action name, and to the first log entry with the same name
 * for bounds, target summary and evidence id. Evaluate then derives readiness flags and takes the
 * first failing gate from ResolveStopReason as the stop reason. It builds readable summary lines
 * and hashes all of this into an evidence id. Whatever the outcome, every item and the returned
 * evidence keep real input, the start command and the guarded adapter disabled.
 */
using System.Globalization;
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Line;

namespace DradeRen.Core.Run;

public sealed class RunDryRunActionMapService : IRunDryRunActionMapService
{
    /// <summary>
    /// Passed to RunEvidenceIdHash.Create as the id prefix; the stop reasons below begin with the
    /// same text.
    /// </summary>
    private const string EvidenceIdPrefix = "run-dry-run-action-map-";

    /// <summary>
    /// A null request throws, but a null DryRunPlan does not: it yields an empty item list and the
    /// "dry-run-missing" stop reason.
    /// </summary>
    public RunDryRunActionMapEvidence Evaluate(RunDryRunActionMapRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        var dryRun = request.DryRunPlan;
        // Readiness needs a successful plan with at least one step, so a successful plan with zero
        // steps is still not ready.
        var dryRunReady = dryRun != null && dryRun.IsSuccess && dryRun.Steps.Count > 0;
        var items = dryRun == null ? Array.Empty<RunDryRunActionMapItem>() : BuildItems(dryRun);
        // Only Blocked and Failed steps count as blocking, the rule LineDryRunService itself uses;
        // Skipped "would do" steps are what the map exists to map.
        var hasBlockingStep = dryRun?.Steps.Any(IsBlockingStep) == true;
        // This needs an exact, case-insensitive name match and a Succeeded status, so a Skipped
        // stop step does not count. ResolveDescriptor matches by substring, so a name that only
        // contains this phrase still maps to SafetyStop without satisfying this check.
        var hasStopBeforeInput = dryRun?.Steps.Any(step =>
            string.Equals(step.ActionName, "Stop before input", StringComparison.OrdinalIgnoreCase)
            && step.Status == AutomationActionStatus.Succeeded) == true;
        // The null-forgiving dereference relies on dryRunReady being false whenever dryRun is
        // null, because && stops before it is reached.
        var allItemsMapped = dryRunReady
            && items.Count == dryRun!.Steps.Count
            && items.All(item => item.IsReviewOnlyMapped);
        var boundedActionCount = items.Count(item => item.HasTargetBounds);
        // A bounded item counts here if it targets LineWindow or needs the mouse. For example,
        // "Select category" qualifies as soon as any log entry has valid bounds, because it
        // receives the fallback bounds.
        var hasWindowTargetBounds = items.Any(item => item.HasTargetBounds
            && (string.Equals(item.TargetKind, "LineWindow", StringComparison.Ordinal) || item.RequiresMouse));
        var stopReason = ResolveStopReason(dryRun, dryRunReady, items, allItemsMapped, hasBlockingStep, hasStopBeforeInput);
        var canReviewActionMap = string.IsNullOrWhiteSpace(stopReason);
        var summaryLines = BuildSummaryLines(canReviewActionMap, dryRunReady, dryRun?.Steps.Count ?? 0, items, boundedActionCount, hasWindowTargetBounds, stopReason);
        // The id folds in the message, flags, items and summary lines, so any change in them,
        // including summary text, feeds a different input to the hash.
        var evidenceId = CreateEvidenceId(dryRun?.Message ?? string.Empty, dryRunReady, canReviewActionMap, stopReason, items, summaryLines);
        var message = canReviewActionMap
            ? "Dry-run actions are mapped for review only. Start, real input, and the guarded Win32 adapter remain disabled."
            : $"Dry-run action map is blocked: {stopReason}.";

        return new RunDryRunActionMapEvidence(
            canReviewActionMap: canReviewActionMap,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            guardedWin32AdapterMustRemainDisabled: true,
            dryRunReady: dryRunReady,
            dryRunStepCount: dryRun?.Steps.Count ?? 0,
            mappedActionCount: items.Count,
            mouseActionCount: items.Count(item => item.RequiresMouse),
            keyboardActionCount: items.Count(item => item.RequiresKeyboard),
            boundedActionCount: boundedActionCount,
            hasWindowTargetBounds: hasWindowTargetBounds,
            hasBlockingStep: hasBlockingStep,
            hasStopBeforeInput: hasStopBeforeInput,
            items: items,
            summaryLines: summaryLines,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason);
    }

    /// <summary>
    /// Builds exactly one item per step, which is what makes the count comparisons in Evaluate and
    /// ResolveStopReason line up.
    /// </summary>
    private static IReadOnlyList<RunDryRunActionMapItem> BuildItems(LineDryRunResult dryRun)
    {
        // These fallback bounds are the first valid bounds found in any log entry. They are used
        // only for mouse steps whose own log entry has none.
        var fallbackBounds = ResolveFallbackBounds(dryRun.LogEntries);
        var items = new List<RunDryRunActionMapItem>(dryRun.Steps.Count);

        // OrderBy is stable, so steps that share an Order keep their plan order.
        foreach (var step in dryRun.Steps.OrderBy(step => step.Order))
        {
            // The first entry with the same name wins, so steps with duplicate names share one log
            // entry's bounds, summary and evidence id.
            var logEntry = dryRun.LogEntries.FirstOrDefault(entry =>
                string.Equals(entry.ActionName, step.ActionName, StringComparison.OrdinalIgnoreCase));
            var descriptor = ResolveDescriptor(step.ActionName);
            // Precedence runs from the step's own valid log bounds, to the fallback for mouse
            // steps, to Empty. A keyboard-only or non-input step without its own bounds therefore
            // stays unbounded.
            var bounds = logEntry?.Bounds.IsValid == true
                ? logEntry.Bounds
                : descriptor.RequiresMouse && fallbackBounds.IsValid
                    ? fallbackBounds
                    : AutomationBounds.Empty;
            // A blank summary in the log entry falls back to the descriptor's fixed text.
            var targetSummary = !string.IsNullOrWhiteSpace(logEntry?.TargetSummary)
                ? logEntry!.TargetSummary
                : descriptor.TargetSummary;
            var evidenceId = logEntry?.EvidenceId ?? string.Empty;
            // Only Blocked and Failed steps carry a reason, the lowercased status, for example
            // Failed becomes "dry-run-step-failed"; Succeeded and Skipped steps carry none.
            var stopReason = IsBlockingStep(step)
                ? $"dry-run-step-{step.Status.ToString().ToLower(CultureInfo.InvariantCulture)}"
                : string.Empty;

            items.Add(new RunDryRunActionMapItem(
                order: step.Order,
                dryRunActionName: step.ActionName,
                actionKind: descriptor.ActionKind,
                targetKind: descriptor.TargetKind,
                targetSummary: targetSummary,
                targetBounds: bounds,
                requiresMouse: descriptor.RequiresMouse,
                requiresKeyboard: descriptor.RequiresKeyboard,
                realInputEnabled: false,
                safetyMode: "ReviewOnly",
                evidenceId: evidenceId,
                stopReason: stopReason));
        }

        return items;
    }

    /// <summary>
    /// Shared by Evaluate for hasBlockingStep and by BuildItems for each item's stop reason, so the
    /// two always agree on what blocks.
    /// </summary>
    private static bool IsBlockingStep(LineDryRunStep step) =>
        step.Status == AutomationActionStatus.Blocked || step.Status == AutomationActionStatus.Failed;

    /// <summary>
    /// Gates are checked in a fixed order and the first failure is returned; an empty string means
    /// the map can be reviewed. For example, a successful plan with a Failed step and no stop step
    /// returns "blocking-step", not "stop-before-input-missing".
    /// </summary>
    private static string ResolveStopReason(
        LineDryRunResult? dryRun,
        bool dryRunReady,
        IReadOnlyList<RunDryRunActionMapItem> items,
        bool allItemsMapped,
        bool hasBlockingStep,
        bool hasStopBeforeInput)
    {
        if (dryRun == null)
        {
            return "run-dry-run-action-map-dry-run-missing";
        }

        if (!dryRunReady)
        {
            return "run-dry-run-action-map-dry-run-blocked";
        }

        if (items.Count == 0)
        {
            return "run-dry-run-action-map-step-missing";
        }

        if (hasBlockingStep)
        {
            return "run-dry-run-action-map-blocking-step";
        }

        if (!hasStopBeforeInput)
        {
            return "run-dry-run-action-map-stop-before-input-missing";
        }

        if (items.Count != dryRun.Steps.Count || !allItemsMapped)
        {
            return "run-dry-run-action-map-step-count-mismatch";
        }

        // This is the final gate: every item must report real input off and pass its own
        // review-only mapping check.
        if (items.Any(item => item.RealInputEnabled || !item.IsReviewOnlyMapped))
        {
            return "run-dry-run-action-map-unsafe-input-enabled";
        }

        return string.Empty;
    }

    /// <summary>
    /// Produces eleven fixed header lines, then at most eight item lines, then one overflow line.
    /// For example, 11 items give 8 item lines plus "Additional mapped actions: 3".
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(
        bool canReviewActionMap,
        bool dryRunReady,
        int dryRunStepCount,
        IReadOnlyList<RunDryRunActionMapItem> items,
        int boundedActionCount,
        bool hasWindowTargetBounds,
        string stopReason)
    {
        var lines = new List<string>
        {
            $"Dry-run action map: {(canReviewActionMap ? "Complete" : "Missing")}",
            $"Dry-run ready: {FormatYesNo(dryRunReady)}",
            $"Mapped actions: {items.Count}/{dryRunStepCount.ToString(CultureInfo.InvariantCulture)}",
            $"Mouse actions: {items.Count(item => item.RequiresMouse).ToString(CultureInfo.InvariantCulture)}",
            $"Keyboard actions: {items.Count(item => item.RequiresKeyboard).ToString(CultureInfo.InvariantCulture)}",
            $"Bounded actions: {boundedActionCount.ToString(CultureInfo.InvariantCulture)}",
            $"Window target bounds: {(hasWindowTargetBounds ? "Ready" : "Missing")}",
            "Start command: Disabled",
            "Real input: Disabled",
            "Guarded Win32 adapter: Disabled",
            $"Stop reason: {(string.IsNullOrWhiteSpace(stopReason) ? "(none)" : stopReason)}"
        };

        foreach (var item in items.Take(8))
        {
            var bounds = item.HasTargetBounds
                ? item.TargetBounds.ToString()
                : "(desktop bounds unavailable)";
            // For example: "4. Find LINE desktop window -> LocateWindow / LineWindow / " followed
            // by the bounds text or the unavailable marker.
            lines.Add($"{item.Order.ToString(CultureInfo.InvariantCulture)}. {item.DryRunActionName} -> {item.ActionKind} / {item.TargetKind} / {bounds}");
        }

        if (items.Count > 8)
        {
            lines.Add($"Additional mapped actions: {(items.Count - 8).ToString(CultureInfo.InvariantCulture)}");
        }

        return lines;
    }

    /// <summary>
    /// Matching uses case-insensitive substrings, and the first hit wins, so the order of the
    /// checks decides ambiguous names. Unmatched names fall through to a generic ReviewDryRunStep
    /// descriptor. None of the mappings sets RequiresKeyboard, so the keyboard count is zero for
    /// every step.
    /// </summary>
    private static ActionMapDescriptor ResolveDescriptor(string actionName)
    {
        if (Contains(actionName, "Load legacy settings"))
        {
            return new ActionMapDescriptor("ReadConfiguration", "LegacySettings", "Legacy settings store");
        }

        if (Contains(actionName, "Resolve selected categories"))
        {
            return new ActionMapDescriptor("ReviewSelection", "LineCategorySelection", "Selected LINE categories");
        }

        if (Contains(actionName, "Check LINE launch settings"))
        {
            return new ActionMapDescriptor("ReviewLaunchSettings", "LineLauncher", "LINE launch settings");
        }

        if (Contains(actionName, "Find LINE desktop window"))
        {
            return new ActionMapDescriptor("LocateWindow", "LineWindow", "LINE desktop window");
        }

        if (Contains(actionName, "Prepare LINE screenshot evidence"))
        {
            return new ActionMapDescriptor("CaptureEvidenceReview", "LineWindow", "LINE screenshot evidence");
        }

        if (Contains(actionName, "Load saved LINE friend list"))
        {
            return new ActionMapDescriptor("LoadEvidence", "LineFriendListEvidence", "Saved LINE friend list");
        }

        if (Contains(actionName, "Load LINE scan status evidence"))
        {
            return new ActionMapDescriptor("LoadEvidence", "LineScanStatusEvidence", "LINE scan status evidence");
        }

        if (Contains(actionName, "Select category"))
        {
            return new ActionMapDescriptor("FutureMouseClick", "LineCategoryTab", "LINE category tab", RequiresMouse: true);
        }

        // Both scan phrasings map to the same mouse-and-read target.
        if (Contains(actionName, "Scan category") || Contains(actionName, "Scan current LINE list"))
        {
            return new ActionMapDescriptor("FutureMouseAndRead", "LineFriendList", "LINE friend list", RequiresMouse: true);
        }

        if (Contains(actionName, "Prepare review list"))
        {
            return new ActionMapDescriptor("ReviewTargetList", "LineReviewQueue", "LINE review queue");
        }

        if (Contains(actionName, "Stop before input"))
        {
            return new ActionMapDescriptor("SafetyStop", "WinUISafetyGate", "WinUI real-input gate");
        }

        return new ActionMapDescriptor("ReviewDryRunStep", "DryRunPlan", "Dry-run plan");
    }

    /// <summary>
    /// Returns Empty when no entry has valid bounds, so callers test IsValid rather than null.
    /// </summary>
    private static AutomationBounds ResolveFallbackBounds(IReadOnlyList<ActionLogEntry> logEntries)
    {
        return logEntries.FirstOrDefault(entry => entry.Bounds.IsValid)?.Bounds ?? AutomationBounds.Empty;
    }

    /// <summary>
    /// Top-level fields are joined with "|", items with ";", and item fields with ",". Each item
    /// contributes its bounds text and stop reason, so a bounds change alone alters the id.
    /// </summary>
    private static string CreateEvidenceId(
        string dryRunMessage,
        bool dryRunReady,
        bool canReviewActionMap,
        string stopReason,
        IReadOnlyList<RunDryRunActionMapItem> items,
        IReadOnlyList<string> summaryLines)
    {
        var rawValue = string.Join("|",
            dryRunMessage,
            FormatBool(dryRunReady),
            FormatBool(canReviewActionMap),
            stopReason,
            string.Join(";", items.Select(item => string.Join(",",
                item.Order.ToString(CultureInfo.InvariantCulture),
                item.DryRunActionName,
                item.ActionKind,
                item.TargetKind,
                item.TargetBounds.ToString(),
                FormatBool(item.RealInputEnabled),
                item.StopReason))),
            string.Join(";", summaryLines));
        return RunEvidenceIdHash.Create(EvidenceIdPrefix, rawValue, 12);
    }

    /// <summary>
    /// Culture-independent, case-insensitive substring test used by every descriptor rule.
    /// </summary>
    private static bool Contains(string value, string expected)
    {
        return value.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static string FormatBool(bool value) => value ? "true" : "false";

    private static string FormatYesNo(bool value) => value ? "Yes" : "No";

    /// <summary>
    /// The input flags default to false, so only descriptors that name RequiresMouse or
    /// RequiresKeyboard count toward the mouse or keyboard totals.
    /// </summary>
    private readonly record struct ActionMapDescriptor(
        string ActionKind,
        string TargetKind,
        string TargetSummary,
        bool RequiresMouse = false,
        bool RequiresKeyboard = false);
}
