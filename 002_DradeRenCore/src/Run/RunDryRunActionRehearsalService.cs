/*
 * Rehearses a dry-run action map without sending any input: each map item becomes a rehearsal step
 * with resolved target bounds, a center click point for mouse steps and a per-step stop reason.
 * Evaluate builds the steps first, then derives one overall stop reason, counts, summary lines and
 * a hashed evidence id from them, and returns evidence whose Start, real-input and Win32-adapter
 * flags are fixed to disabled. Readiness means only that the overall stop reason is blank. The
 * evidence id is a SHA-256 prefix of everything that was evaluated, so identical inputs produce
 * identical ids.
 */
using System.Globalization;
using System.Security.Cryptography;
using DradeRen.Core.Automation;

namespace DradeRen.Core.Run;

public sealed class RunDryRunActionRehearsalService : IRunDryRunActionRehearsalService
{
    /// <summary>
    /// Prefix for the hashed evidence id; the stop-reason codes below are returned verbatim and
    /// shown in the message and summary.
    /// </summary>
    private const string EvidenceIdPrefix = "run-dry-run-action-rehearsal-";
    private const string MissingActionMapStopReason = "run-dry-run-action-rehearsal-action-map-missing";
    private const string BlockedActionMapStopReason = "run-dry-run-action-rehearsal-action-map-blocked";
    private const string MissingStepStopReason = "run-dry-run-action-rehearsal-step-missing";
    private const string BlockedStepStopReason = "run-dry-run-action-rehearsal-step-blocked";
    private const string UnsafeInputStopReason = "run-dry-run-action-rehearsal-unsafe-input-enabled";
    private const string MissingTargetBoundsStopReason = "run-dry-run-action-rehearsal-target-bounds-missing";

    public RunDryRunActionRehearsalEvidence Evaluate(RunDryRunActionRehearsalRequest request)
    {
        // A null request is rejected outright, but a null action map or window-bounds evidence
        // inside it is handled as missing evidence.
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var actionMap = request.ActionMapEvidence;
        var windowBoundsEvidence = request.WindowBoundsEvidence;
        // Steps are built first because readiness, the unsafe-input check and every count below
        // are derived from them.
        var steps = BuildSteps(actionMap, windowBoundsEvidence);
        var actionMapReady = actionMap?.CanReviewActionMap ?? false;
        // With a null map, all three map checks are false, because a lifted comparison against
        // null is never equal to true or false, so only the steps can raise the flag; with no map
        // there are no steps either.
        var unsafeInputEnabled = actionMap?.WinUiStartCommandCanExecute == true
            || actionMap?.WinUiRealInputMustRemainDisabled == false
            || actionMap?.GuardedWin32AdapterMustRemainDisabled == false
            || steps.Any(step => step.RealInputEnabled);
        var stopReason = ResolveStopReason(actionMap, actionMapReady, steps, unsafeInputEnabled);
        // Readiness has no separate rules of its own: any non-blank stop reason blocks the
        // rehearsal.
        var readyForDryRunActionRehearsal = string.IsNullOrWhiteSpace(stopReason);
        var mouseStepCount = steps.Count(step => step.RequiresMouse);
        // For example, three mouse steps where one has no resolvable bounds give 2 points out of 3
        // mouse steps, which the summary shows as "2/3".
        var mouseTargetPointCount = steps.Count(step => step.RequiresMouse && step.HasTargetPoint);
        var executableStepCount = steps.Count(step => step.CanExecuteInRehearsal);
        var summaryLines = BuildSummaryLines(
            readyForDryRunActionRehearsal,
            actionMap,
            windowBoundsEvidence,
            steps,
            executableStepCount,
            mouseStepCount,
            mouseTargetPointCount,
            stopReason);
        // Computed after the summary lines because those lines are part of the hashed seed.
        var evidenceId = CreateEvidenceId(actionMap, windowBoundsEvidence, readyForDryRunActionRehearsal, stopReason, steps, summaryLines);
        var message = readyForDryRunActionRehearsal
            ? "Dry-run action mapping is executable in rehearsal mode. No Start command, real input, or guarded Win32 adapter was enabled."
            : $"Dry-run action rehearsal is blocked: {stopReason}.";

        // Start, real-input and adapter flags are constants here; the input map's values influence
        // only the stop reason, never these outputs.
        return new RunDryRunActionRehearsalEvidence(
            canExecuteRehearsal: readyForDryRunActionRehearsal,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            guardedWin32AdapterMustRemainDisabled: true,
            actionMapReady: actionMapReady,
            actionMapEvidenceId: actionMap?.EvidenceId ?? string.Empty,
            windowBoundsEvidenceId: windowBoundsEvidence?.EvidenceId ?? string.Empty,
            plannedStepCount: steps.Count,
            executableStepCount: executableStepCount,
            mouseStepCount: mouseStepCount,
            mouseTargetPointCount: mouseTargetPointCount,
            keyboardStepCount: steps.Count(step => step.RequiresKeyboard),
            steps: steps,
            summaryLines: summaryLines,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason);
    }

    private static IReadOnlyList<RunDryRunActionRehearsalStep> BuildSteps(
        RunDryRunActionMapEvidence? actionMap,
        RunWindowBoundsEvidence? windowBoundsEvidence)
    {
        // A null map produces an empty list, which ResolveStopReason later reports as a missing
        // map rather than as missing steps.
        var steps = new List<RunDryRunActionRehearsalStep>(actionMap?.Items.Count ?? 0);
        // Items are processed in ascending Order; OrderBy is stable, so items with equal Order
        // keep their map order.
        foreach (var item in actionMap?.Items.OrderBy(item => item.Order) ?? Enumerable.Empty<RunDryRunActionMapItem>())
        {
            var targetBounds = ResolveTargetBounds(item, windowBoundsEvidence, out var coordinateSource);
            // Only mouse steps with valid bounds get a point; keyboard-only steps keep a null
            // point even if the map gave them bounds.
            AutomationPoint? targetPoint = item.RequiresMouse && targetBounds.IsValid ? CreateCenterPoint(targetBounds) : null;
            var stopReason = ResolveStepStopReason(item, targetBounds, targetPoint);
            // The final clause repeats the mouse check in ResolveStepStopReason, so a blank stop
            // reason already implies it.
            var canExecuteInRehearsal = item.IsReviewOnlyMapped
                && !item.RealInputEnabled
                && string.IsNullOrWhiteSpace(stopReason)
                && (!item.RequiresMouse || (targetBounds.IsValid && targetPoint.HasValue));
            steps.Add(new RunDryRunActionRehearsalStep(
                order: item.Order,
                dryRunActionName: item.DryRunActionName,
                operationKind: ResolveOperationKind(item.ActionKind),
                targetKind: item.TargetKind,
                targetSummary: item.TargetSummary,
                targetBounds: targetBounds,
                targetPoint: targetPoint,
                coordinateSource: coordinateSource,
                requiresMouse: item.RequiresMouse,
                requiresKeyboard: item.RequiresKeyboard,
                realInputEnabled: item.RealInputEnabled,
                canExecuteInRehearsal: canExecuteInRehearsal,
                stopReason: stopReason));
        }

        return steps;
    }

    /// <summary>
    /// Chooses coordinates by precedence: the item's own valid bounds, then the operator window
    /// bounds (mouse steps only), then Empty; the out label records which case applied.
    /// </summary>
    private static AutomationBounds ResolveTargetBounds(
        RunDryRunActionMapItem item,
        RunWindowBoundsEvidence? windowBoundsEvidence,
        out string coordinateSource)
    {
        if (item.TargetBounds.IsValid)
        {
            coordinateSource = "ActionMapTargetBounds";
            return item.TargetBounds;
        }

        // Falling back to window bounds means the click point becomes the center of the whole
        // window.
        if (item.RequiresMouse &&
            windowBoundsEvidence?.CanReviewWindowBounds == true &&
            windowBoundsEvidence.WindowBounds.IsValid)
        {
            coordinateSource = "OperatorWindowBoundsEvidence";
            return windowBoundsEvidence.WindowBounds;
        }

        // Non-mouse steps without bounds are labelled NotRequired and are not blocked for the
        // missing bounds.
        coordinateSource = item.RequiresMouse ? "MissingTargetBounds" : "NotRequired";
        return AutomationBounds.Empty;
    }

    private static string ResolveStepStopReason(
        RunDryRunActionMapItem item,
        AutomationBounds targetBounds,
        AutomationPoint? targetPoint)
    {
        // A stop reason already set on the map item takes priority and is copied verbatim, even if
        // the item is otherwise valid.
        if (!string.IsNullOrWhiteSpace(item.StopReason))
        {
            return item.StopReason;
        }

        // An item not mapped as review-only is reported under the same unsafe-input code as one
        // with real input enabled.
        if (item.RealInputEnabled || !item.IsReviewOnlyMapped)
        {
            return UnsafeInputStopReason;
        }

        if (item.RequiresMouse && (!targetBounds.IsValid || !targetPoint.HasValue))
        {
            return MissingTargetBoundsStopReason;
        }

        return string.Empty;
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins; for example, a map that is not
    /// reviewable and has no items reports blocked-map, never missing-steps.
    /// </summary>
    private static string ResolveStopReason(
        RunDryRunActionMapEvidence? actionMap,
        bool actionMapReady,
        IReadOnlyList<RunDryRunActionRehearsalStep> steps,
        bool unsafeInputEnabled)
    {
        if (actionMap is null)
        {
            return MissingActionMapStopReason;
        }

        // A map that claims to be reviewable but carries its own stop reason still counts as
        // blocked.
        if (!actionMapReady || !string.IsNullOrWhiteSpace(actionMap.StopReason))
        {
            return BlockedActionMapStopReason;
        }

        if (steps.Count == 0)
        {
            return MissingStepStopReason;
        }

        // Checked before the per-step test, so an unsafe step reports unsafe-input rather than
        // blocked-step.
        if (unsafeInputEnabled)
        {
            return UnsafeInputStopReason;
        }

        if (steps.Any(step => !step.CanExecuteInRehearsal))
        {
            return BlockedStepStopReason;
        }

        return string.Empty;
    }

    private static IReadOnlyList<string> BuildSummaryLines(
        bool canExecuteRehearsal,
        RunDryRunActionMapEvidence? actionMap,
        RunWindowBoundsEvidence? windowBoundsEvidence,
        IReadOnlyList<RunDryRunActionRehearsalStep> steps,
        int executableStepCount,
        int mouseStepCount,
        int mouseTargetPointCount,
        string stopReason)
    {
        // Uses the same test as the window-bounds fallback in ResolveTargetBounds, so "Ready"
        // means mouse steps could have used the window bounds.
        var windowBoundsReady = windowBoundsEvidence?.CanReviewWindowBounds == true && windowBoundsEvidence.WindowBounds.IsValid;
        // Nine fixed header lines come first; the three Disabled lines are constants and mirror
        // the flags returned by Evaluate.
        var lines = new List<string>
        {
            $"Dry-run action rehearsal: {(canExecuteRehearsal ? "Ready" : "Blocked")}",
            $"Action map evidence: {FormatUnknown(actionMap?.EvidenceId)}",
            $"Executable steps: {executableStepCount.ToString(CultureInfo.InvariantCulture)}/{steps.Count.ToString(CultureInfo.InvariantCulture)}",
            $"Mouse target points: {mouseTargetPointCount.ToString(CultureInfo.InvariantCulture)}/{mouseStepCount.ToString(CultureInfo.InvariantCulture)}",
            $"Window bounds evidence: {(windowBoundsReady ? "Ready" : "Missing")}",
            "Start command: Disabled",
            "Real input: Disabled",
            "Guarded Win32 adapter: Disabled",
            $"Stop reason: {FormatUnknown(stopReason)}"
        };

        // At most eight step lines are listed; for example, 11 steps give eight step lines plus
        // "Additional rehearsal steps: 3".
        foreach (var step in steps.Take(8))
        {
            var targetPoint = step.TargetPoint?.ToString() ?? "(none)";
            lines.Add($"{step.Order.ToString(CultureInfo.InvariantCulture)}. {step.DryRunActionName} -> {step.OperationKind} / {step.TargetKind} / {targetPoint} / {step.CoordinateSource}");
        }

        if (steps.Count > 8)
        {
            lines.Add($"Additional rehearsal steps: {(steps.Count - 8).ToString(CultureInfo.InvariantCulture)}");
        }

        return lines;
    }

    /// <summary>
    /// For example, Left 100, Top 50, Width 40, Height 20 gives the point (120, 60).
    /// </summary>
    private static AutomationPoint CreateCenterPoint(AutomationBounds bounds)
    {
        return new AutomationPoint(
            bounds.Left + (bounds.Width / 2),
            bounds.Top + (bounds.Height / 2));
    }

    private static string ResolveOperationKind(string actionKind)
    {
        // Known action kinds are renamed, kinds already starting with "Review" pass through
        // unchanged, and any other kind becomes ReviewDryRunStep.
        return actionKind switch
        {
            "FutureMouseClick" => "PreviewMouseClick",
            "FutureMouseAndRead" => "PreviewMouseAndRead",
            "SafetyStop" => "ReviewSafetyStop",
            "LocateWindow" => "ReviewWindowTarget",
            "LoadEvidence" => "ReviewEvidenceLoad",
            "ReadConfiguration" => "ReviewConfiguration",
            _ when actionKind.StartsWith("Review", StringComparison.Ordinal) => actionKind,
            _ => "ReviewDryRunStep"
        };
    }

    private static string CreateEvidenceId(
        RunDryRunActionMapEvidence? actionMap,
        RunWindowBoundsEvidence? windowBoundsEvidence,
        bool canExecuteRehearsal,
        string stopReason,
        IReadOnlyList<RunDryRunActionRehearsalStep> steps,
        IReadOnlyList<string> summaryLines)
    {
        // The seed joins fields with "|", steps with ";" and step fields with ","; changing any
        // field, the order or the separators changes every generated id.
        var seed = string.Join("|", [
            actionMap?.EvidenceId ?? string.Empty,
            windowBoundsEvidence?.EvidenceId ?? string.Empty,
            FormatBool(canExecuteRehearsal),
            stopReason,
            string.Join(";", steps.Select(step => string.Join(",",
            [
                    step.Order.ToString(CultureInfo.InvariantCulture),
                    step.DryRunActionName,
                    step.OperationKind,
                    step.TargetKind,
                    step.TargetBounds.ToString(),
                    step.TargetPoint?.ToString() ?? string.Empty,
                    step.CoordinateSource,
                    FormatBool(step.RealInputEnabled),
                    FormatBool(step.CanExecuteInRehearsal),
                    step.StopReason
                ]))),
            string.Join(";", summaryLines)
        ]);
        return RunEvidenceIdHash.Create(EvidenceIdPrefix, seed);
    }

    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }

    private static string FormatUnknown(string? value)
    {
        // Blank or null values render as "(none)", so an empty stop reason prints as "Stop reason:
        // (none)".
        return string.IsNullOrWhiteSpace(value) ? "(none)" : value;
    }
}

/// <summary>
/// An immutable rehearsal step; the constructor replaces missing values with defaults so later
/// formatting and hashing never see null strings.
/// </summary>
public sealed class RunDryRunActionRehearsalStep
{
    public RunDryRunActionRehearsalStep(
        int order,
        string dryRunActionName,
        string operationKind,
        string targetKind,
        string targetSummary,
        AutomationBounds targetBounds,
        AutomationPoint? targetPoint,
        string coordinateSource,
        bool requiresMouse,
        bool requiresKeyboard,
        bool realInputEnabled,
        bool canExecuteInRehearsal,
        string stopReason)
    {
        // Orders below 1 are raised to 1, so several such items can end up sharing Order 1 in the
        // output.
        Order = order < 1 ? 1 : order;
        DryRunActionName = string.IsNullOrWhiteSpace(dryRunActionName) ? "LINE dry-run step" : dryRunActionName;
        OperationKind = string.IsNullOrWhiteSpace(operationKind) ? "ReviewDryRunStep" : operationKind;
        TargetKind = string.IsNullOrWhiteSpace(targetKind) ? "DryRunPlan" : targetKind;
        TargetSummary = targetSummary ?? string.Empty;
        // Null bounds become Empty, so HasTargetBounds can read IsValid without a null check.
        TargetBounds = targetBounds ?? AutomationBounds.Empty;
        TargetPoint = targetPoint;
        CoordinateSource = string.IsNullOrWhiteSpace(coordinateSource) ? "NotRequired" : coordinateSource;
        RequiresMouse = requiresMouse;
        RequiresKeyboard = requiresKeyboard;
        RealInputEnabled = realInputEnabled;
        CanExecuteInRehearsal = canExecuteInRehearsal;
        StopReason = stopReason ?? string.Empty;
    }

    public int Order { get; }
    public string DryRunActionName { get; }
    public string OperationKind { get; }
    public string TargetKind { get; }
    public string TargetSummary { get; }
    public AutomationBounds TargetBounds { get; }
    public AutomationPoint? TargetPoint { get; }
    public string CoordinateSource { get; }
    public bool RequiresMouse { get; }
    public bool RequiresKeyboard { get; }
    public bool RealInputEnabled { get; }
    public bool CanExecuteInRehearsal { get; }
    public string StopReason { get; }
    public bool HasTargetBounds => TargetBounds.IsValid;
    public bool HasTargetPoint => TargetPoint.HasValue;
}
