/*
 * Decides whether the guarded Win32 adapter pilot may run with real input by cross-checking five
 * upstream evidence objects carried in a request. Evaluate reads each object null-tolerantly,
 * derives readiness flags and passes them to ResolveStopReason, which returns the first failing
 * condition in a fixed order. An empty stop reason turns the start command, real input and adapter
 * flags on together. The same flags build the checklist, and the checklist is part of the seed
 * hashed into the evidence id, so the checklist must be built before the id. The result is an
 * immutable evidence record with normalized strings and counts.
 */
using System.Globalization;
using System.Runtime.CompilerServices;

namespace DradeRen.Core.Run;

/// <summary>
/// Carries the five upstream evidence objects unchanged. The constructor accepts nulls, and
/// Evaluate turns each missing object into its own stop reason.
/// </summary>
public sealed class RunGuardedWin32AdapterPilotRuntimeSwitchRequest
{
    public RunGuardedWin32AdapterPilotRuntimeSwitchRequest(
        RunRealExecutionSwitchEvidence realExecutionSwitchEvidence,
        RunProductionCutoverReadinessEvidence productionCutoverReadinessEvidence,
        RunGuardedWin32AdapterPreflightEvidence preflightEvidence,
        RunRealExecutionResult rehearsalExecution,
        RunDryRunActionRehearsalEvidence dryRunActionRehearsalEvidence)
    {
        RealExecutionSwitchEvidence = realExecutionSwitchEvidence;
        ProductionCutoverReadinessEvidence = productionCutoverReadinessEvidence;
        PreflightEvidence = preflightEvidence;
        RehearsalExecution = rehearsalExecution;
        DryRunActionRehearsalEvidence = dryRunActionRehearsalEvidence;
    }

    public RunRealExecutionSwitchEvidence RealExecutionSwitchEvidence { get; }

    public RunProductionCutoverReadinessEvidence ProductionCutoverReadinessEvidence { get; }

    public RunGuardedWin32AdapterPreflightEvidence PreflightEvidence { get; }

    public RunRealExecutionResult RehearsalExecution { get; }

    public RunDryRunActionRehearsalEvidence DryRunActionRehearsalEvidence { get; }
}

/// <summary>
/// Immutable result of one Evaluate call. The constructor replaces null strings with empty, a null
/// checklist with an empty array and negative counts with zero, so readers need no null checks on
/// these members.
/// </summary>
public sealed class RunGuardedWin32AdapterPilotRuntimeSwitchEvidence
{
    public RunGuardedWin32AdapterPilotRuntimeSwitchEvidence(
        bool pilotRuntimeReady,
        bool winUiStartCommandCanExecute,
        bool realInputAllowed,
        bool guardedWin32AdapterAllowed,
        bool productionCutoverDisabled,
        bool realExecutionSwitchReady,
        bool productionCutoverReviewReady,
        bool preflightReady,
        bool rehearsalReady,
        bool rehearsalOnly,
        bool realInputSent,
        bool dryRunActionMapReady,
        bool dryRunActionRehearsalReady,
        bool dryRunActionRehearsalBoundsReady,
        bool windowBoundsEvidenceReady,
        bool mouseTargetsReady,
        bool keyboardInputAbsent,
        string realExecutionSwitchEvidenceId,
        string productionCutoverReadinessEvidenceId,
        string preflightEvidenceId,
        string rehearsalEvidenceId,
        string dryRunActionRehearsalEvidenceId,
        int plannedStepCount,
        int executableStepCount,
        int mouseStepCount,
        int mouseTargetPointCount,
        int keyboardStepCount,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        PilotRuntimeReady = pilotRuntimeReady;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        RealInputAllowed = realInputAllowed;
        GuardedWin32AdapterAllowed = guardedWin32AdapterAllowed;
        ProductionCutoverDisabled = productionCutoverDisabled;
        RealExecutionSwitchReady = realExecutionSwitchReady;
        ProductionCutoverReviewReady = productionCutoverReviewReady;
        PreflightReady = preflightReady;
        RehearsalReady = rehearsalReady;
        RehearsalOnly = rehearsalOnly;
        RealInputSent = realInputSent;
        DryRunActionMapReady = dryRunActionMapReady;
        DryRunActionRehearsalReady = dryRunActionRehearsalReady;
        DryRunActionRehearsalBoundsReady = dryRunActionRehearsalBoundsReady;
        WindowBoundsEvidenceReady = windowBoundsEvidenceReady;
        MouseTargetsReady = mouseTargetsReady;
        KeyboardInputAbsent = keyboardInputAbsent;
        RealExecutionSwitchEvidenceId = realExecutionSwitchEvidenceId ?? string.Empty;
        ProductionCutoverReadinessEvidenceId = productionCutoverReadinessEvidenceId ?? string.Empty;
        PreflightEvidenceId = preflightEvidenceId ?? string.Empty;
        RehearsalEvidenceId = rehearsalEvidenceId ?? string.Empty;
        DryRunActionRehearsalEvidenceId = dryRunActionRehearsalEvidenceId ?? string.Empty;
        // Clamping example: -2 is stored as 0, while 5 stays 5.
        PlannedStepCount = plannedStepCount < 0 ? 0 : plannedStepCount;
        ExecutableStepCount = executableStepCount < 0 ? 0 : executableStepCount;
        MouseStepCount = mouseStepCount < 0 ? 0 : mouseStepCount;
        MouseTargetPointCount = mouseTargetPointCount < 0 ? 0 : mouseTargetPointCount;
        KeyboardStepCount = keyboardStepCount < 0 ? 0 : keyboardStepCount;
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool PilotRuntimeReady { get; }

    public bool WinUiStartCommandCanExecute { get; }

    public bool RealInputAllowed { get; }

    public bool GuardedWin32AdapterAllowed { get; }

    public bool ProductionCutoverDisabled { get; }

    public bool RealExecutionSwitchReady { get; }

    public bool ProductionCutoverReviewReady { get; }

    public bool PreflightReady { get; }

    public bool RehearsalReady { get; }

    public bool RehearsalOnly { get; }

    public bool RealInputSent { get; }

    public bool DryRunActionMapReady { get; }

    public bool DryRunActionRehearsalReady { get; }

    public bool DryRunActionRehearsalBoundsReady { get; }

    public bool WindowBoundsEvidenceReady { get; }

    public bool MouseTargetsReady { get; }

    public bool KeyboardInputAbsent { get; }

    public string RealExecutionSwitchEvidenceId { get; }

    public string ProductionCutoverReadinessEvidenceId { get; }

    public string PreflightEvidenceId { get; }

    public string RehearsalEvidenceId { get; }

    public string DryRunActionRehearsalEvidenceId { get; }

    public int PlannedStepCount { get; }

    public int ExecutableStepCount { get; }

    public int MouseStepCount { get; }

    public int MouseTargetPointCount { get; }

    public int KeyboardStepCount { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

public sealed class RunGuardedWin32AdapterPilotRuntimeSwitchService : IRunGuardedWin32AdapterPilotRuntimeSwitchService
{
    /// <summary>
    /// Passed to RunEvidenceIdHash.Create together with the seed built in CreateEvidenceId.
    /// </summary>
    private const string EvidenceIdPrefix = "run-guarded-win32-adapter-pilot-runtime-";

    public RunGuardedWin32AdapterPilotRuntimeSwitchEvidence Evaluate(RunGuardedWin32AdapterPilotRuntimeSwitchRequest request)
    {
        // Only the request itself must be non-null; each evidence object inside it may be null and
        // is handled by the checks below.
        ArgumentNullException.ThrowIfNull(request);

        RunRealExecutionSwitchEvidence realExecutionSwitch = request.RealExecutionSwitchEvidence;
        RunProductionCutoverReadinessEvidence production = request.ProductionCutoverReadinessEvidence;
        RunGuardedWin32AdapterPreflightEvidence preflight = request.PreflightEvidence;
        RunRealExecutionResult rehearsal = request.RehearsalExecution;
        RunDryRunActionRehearsalEvidence actionRehearsal = request.DryRunActionRehearsalEvidence;
        // The property pattern fails on null before the && terms run, so EvidenceId is never read
        // from a null object.
        bool realExecutionSwitchReady = realExecutionSwitch is { CanEnableRealExecution: true }
            && HasText(realExecutionSwitch.EvidenceId)
            && string.IsNullOrWhiteSpace(realExecutionSwitch.StopReason);
        // Production review is accepted only while it still reports the WinUI start command off
        // and real input held disabled. This service is the step that later turns them on.
        bool productionCutoverReviewReady = production is { CanRequestProductionCutoverReview: true }
            && !production.WinUiStartCommandCanExecute
            && production.WinUiRealInputMustRemainDisabled
            && HasText(production.EvidenceId)
            && string.IsNullOrWhiteSpace(production.StopReason);
        // Kept apart from review readiness so the checklist can show whether production cutover is
        // held disabled even when the review itself is blocked.
        bool productionCutoverDisabled = production is { WinUiStartCommandCanExecute: false, WinUiRealInputMustRemainDisabled: true };
        // The preflight must request the pilot while still holding start, real input and the
        // adapter disabled, and it must carry an id and no stop reason.
        bool preflightReady = preflight is
        {
            CanRequestGuardedAdapterPilot: true,
            WinUiStartCommandCanExecute: false,
            WinUiRealInputMustRemainDisabled: true,
            GuardedWin32AdapterMustRemainDisabled: true,
        } && HasText(preflight.EvidenceId) && string.IsNullOrWhiteSpace(preflight.StopReason);
        // The rehearsal must be able to invoke core execution with switch evidence and dry run
        // ready, and it must carry an id. A null result fails this pattern.
        bool rehearsalReady = rehearsal is
        {
            CanInvokeCoreExecution: true,
            SwitchEvidenceReady: true,
            DryRunReady: true,
        } && HasText(rehearsal.EvidenceId);
        // A result counts as rehearsal-only when it is marked as a rehearsal and did not request
        // real input; a null result fails this check as well.
        bool rehearsalOnly = rehearsal is { IsRehearsal: true, RealInputRequested: false };
        bool realInputSent = rehearsal?.RealInputSent == true;
        // The action map must be ready on both the rehearsal side and the preflight side; a null
        // on either side makes the flag false.
        bool dryRunActionMapReady = rehearsal?.DryRunActionMapReady == true && preflight?.DryRunActionMapComplete == true;
        // The && chain reads actionRehearsal.ActionMapReady only after the null-conditional check
        // has returned true, so a null action rehearsal cannot throw here.
        bool dryRunActionRehearsalReady = rehearsal?.DryRunActionRehearsalReady == true
            && actionRehearsal?.CanExecuteRehearsal == true
            && actionRehearsal.ActionMapReady
            && string.IsNullOrWhiteSpace(actionRehearsal.StopReason);
        // Bounds must be ready on both the rehearsal result and the preflight.
        bool dryRunActionRehearsalBoundsReady = rehearsal?.DryRunActionRehearsalBoundsReady == true
            && preflight?.DryRunActionRehearsalBoundsReady == true;
        bool windowBoundsEvidenceReady = preflight?.WindowBoundsEvidenceReady == true;
        // Every mouse step needs a target point, and at least one mouse step must exist. For
        // example, 3 steps with 3 points passes, 3 with 2 fails, and 0 with 0 fails.
        bool mouseTargetsReady = actionRehearsal is
        {
            MouseStepCount: > 0,
        } && actionRehearsal.MouseTargetPointCount == actionRehearsal.MouseStepCount;
        // Comparing the nullable count with 0 gives false for a null action rehearsal, so missing
        // evidence reads as keyboard input present. ResolveStopReason reports the null action
        // rehearsal earlier.
        bool keyboardInputAbsent = actionRehearsal?.KeyboardStepCount == 0;
        string stopReason = ResolveStopReason(
            realExecutionSwitch,
            realExecutionSwitchReady,
            production,
            productionCutoverReviewReady,
            productionCutoverDisabled,
            preflight,
            preflightReady,
            rehearsal,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            dryRunActionMapReady,
            actionRehearsal,
            dryRunActionRehearsalReady,
            dryRunActionRehearsalBoundsReady,
            keyboardInputAbsent,
            mouseTargetsReady,
            windowBoundsEvidenceReady);
        // All three runtime permissions follow the stop reason alone, so they are either all
        // enabled or all disabled.
        bool pilotRuntimeReady = string.IsNullOrWhiteSpace(stopReason);
        bool winUiStartCommandCanExecute = pilotRuntimeReady;
        bool realInputAllowed = pilotRuntimeReady;
        bool guardedWin32AdapterAllowed = pilotRuntimeReady;
        IReadOnlyList<string> checklistLines = BuildChecklistLines(
            pilotRuntimeReady,
            winUiStartCommandCanExecute,
            realInputAllowed,
            guardedWin32AdapterAllowed,
            productionCutoverDisabled,
            realExecutionSwitchReady,
            productionCutoverReviewReady,
            preflightReady,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            dryRunActionMapReady,
            dryRunActionRehearsalReady,
            dryRunActionRehearsalBoundsReady,
            windowBoundsEvidenceReady,
            mouseTargetsReady,
            keyboardInputAbsent,
            actionRehearsal,
            stopReason);
        // Ids are passed as they are; CreateEvidenceId maps nulls to empty before joining.
        string evidenceId = CreateEvidenceId(
            realExecutionSwitch?.EvidenceId,
            production?.EvidenceId,
            preflight?.EvidenceId,
            rehearsal?.EvidenceId,
            actionRehearsal?.EvidenceId,
            pilotRuntimeReady,
            stopReason,
            checklistLines);
        string message = pilotRuntimeReady
            ? "Guarded Win32 adapter pilot runtime switch is ready. Start can send the guarded pilot mouse actions only; production cutover remains disabled."
            : $"Guarded Win32 adapter pilot runtime switch is blocked: {stopReason}.";

        // Counts come from the action rehearsal, or 0 when it is null; the constructor then clamps
        // any negative value to 0.
        return new RunGuardedWin32AdapterPilotRuntimeSwitchEvidence(
            pilotRuntimeReady,
            winUiStartCommandCanExecute,
            realInputAllowed,
            guardedWin32AdapterAllowed,
            productionCutoverDisabled,
            realExecutionSwitchReady,
            productionCutoverReviewReady,
            preflightReady,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            dryRunActionMapReady,
            dryRunActionRehearsalReady,
            dryRunActionRehearsalBoundsReady,
            windowBoundsEvidenceReady,
            mouseTargetsReady,
            keyboardInputAbsent,
            realExecutionSwitch?.EvidenceId ?? string.Empty,
            production?.EvidenceId ?? string.Empty,
            preflight?.EvidenceId ?? string.Empty,
            rehearsal?.EvidenceId ?? string.Empty,
            actionRehearsal?.EvidenceId ?? string.Empty,
            actionRehearsal?.PlannedStepCount ?? 0,
            actionRehearsal?.ExecutableStepCount ?? 0,
            actionRehearsal?.MouseStepCount ?? 0,
            actionRehearsal?.MouseTargetPointCount ?? 0,
            actionRehearsal?.KeyboardStepCount ?? 0,
            checklistLines,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Order matters. Each evidence object is checked first for null and then for readiness, along
    /// the chain: switch, production, preflight, rehearsal, action map, action rehearsal, bounds,
    /// keyboard, mouse targets and window bounds. For example, a ready preflight with a rehearsal
    /// that sent real input stops at rehearsal-real-input-open, and later checks are not reported.
    /// </summary>
    private static string ResolveStopReason(RunRealExecutionSwitchEvidence realExecutionSwitch, bool realExecutionSwitchReady, RunProductionCutoverReadinessEvidence production, bool productionCutoverReviewReady, bool productionCutoverDisabled, RunGuardedWin32AdapterPreflightEvidence preflight, bool preflightReady, RunRealExecutionResult rehearsal, bool rehearsalReady, bool rehearsalOnly, bool realInputSent, bool dryRunActionMapReady, RunDryRunActionRehearsalEvidence actionRehearsal, bool dryRunActionRehearsalReady, bool dryRunActionRehearsalBoundsReady, bool keyboardInputAbsent, bool mouseTargetsReady, bool windowBoundsEvidenceReady)
    {
        if (realExecutionSwitch is null)
        {
            return "run-guarded-win32-adapter-pilot-runtime-switch-missing";
        }

        if (!realExecutionSwitchReady)
        {
            return "run-guarded-win32-adapter-pilot-runtime-switch-blocked";
        }

        if (production is null)
        {
            return "run-guarded-win32-adapter-pilot-runtime-production-cutover-missing";
        }

        // A blocked review and a production side that no longer holds start and real input
        // disabled are both reported with the same open reason.
        if (!productionCutoverReviewReady || !productionCutoverDisabled)
        {
            return "run-guarded-win32-adapter-pilot-runtime-production-cutover-open";
        }

        if (preflight is null)
        {
            return "run-guarded-win32-adapter-pilot-runtime-preflight-missing";
        }

        if (!preflightReady)
        {
            return "run-guarded-win32-adapter-pilot-runtime-preflight-blocked";
        }

        if (rehearsal is null)
        {
            return "run-guarded-win32-adapter-pilot-runtime-rehearsal-missing";
        }

        if (!rehearsalReady)
        {
            return "run-guarded-win32-adapter-pilot-runtime-rehearsal-blocked";
        }

        // Rejects a rehearsal that requested real input, was not marked as a rehearsal, or
        // actually sent real input.
        if (!rehearsalOnly || realInputSent)
        {
            return "run-guarded-win32-adapter-pilot-runtime-rehearsal-real-input-open";
        }

        if (!dryRunActionMapReady)
        {
            return "run-guarded-win32-adapter-pilot-runtime-action-map-blocked";
        }

        // A null action rehearsal reports the same reason as a blocked one below.
        if (actionRehearsal is null)
        {
            return "run-guarded-win32-adapter-pilot-runtime-action-rehearsal-blocked";
        }

        if (!dryRunActionRehearsalReady)
        {
            return "run-guarded-win32-adapter-pilot-runtime-action-rehearsal-blocked";
        }

        if (!dryRunActionRehearsalBoundsReady)
        {
            return "run-guarded-win32-adapter-pilot-runtime-action-rehearsal-bounds-missing";
        }

        if (!keyboardInputAbsent)
        {
            return "run-guarded-win32-adapter-pilot-runtime-keyboard-unsupported";
        }

        if (!mouseTargetsReady)
        {
            return "run-guarded-win32-adapter-pilot-runtime-mouse-target-missing";
        }

        if (!windowBoundsEvidenceReady)
        {
            return "run-guarded-win32-adapter-pilot-runtime-window-bounds-missing";
        }

        return string.Empty;
    }

    /// <summary>
    /// The lines come in a fixed order. Count lines use the invariant culture and read
    /// executable/planned and target points/mouse steps, for example "Pilot steps: 4/5". A null
    /// action rehearsal prints 0/0, and an empty stop reason prints (none).
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(bool pilotRuntimeReady, bool winUiStartCommandCanExecute, bool realInputAllowed, bool guardedWin32AdapterAllowed, bool productionCutoverDisabled, bool realExecutionSwitchReady, bool productionCutoverReviewReady, bool preflightReady, bool rehearsalReady, bool rehearsalOnly, bool realInputSent, bool dryRunActionMapReady, bool dryRunActionRehearsalReady, bool dryRunActionRehearsalBoundsReady, bool windowBoundsEvidenceReady, bool mouseTargetsReady, bool keyboardInputAbsent, RunDryRunActionRehearsalEvidence actionRehearsal, string stopReason)
    {
        return new[]
        {
            $"Guarded adapter pilot runtime: {(pilotRuntimeReady ? "Ready" : "Blocked")}",
            $"Start command: {(winUiStartCommandCanExecute ? "Enabled" : "Disabled")}",
            $"Real input: {(realInputAllowed ? "Enabled" : "Disabled")}",
            $"Guarded Win32 adapter: {(guardedWin32AdapterAllowed ? "Enabled" : "Disabled")}",
            $"Production cutover: {(productionCutoverDisabled ? "Disabled" : "Open")}",
            $"Real execution switch: {(realExecutionSwitchReady ? "Ready" : "Blocked")}",
            $"Production cutover review: {(productionCutoverReviewReady ? "Ready" : "Blocked")}",
            $"Preflight: {(preflightReady ? "Ready" : "Blocked")}",
            $"Rehearsal executor: {(rehearsalReady ? "Ready" : "Blocked")}",
            $"Rehearsal only: {FormatYesNo(rehearsalOnly)}",
            $"Real input sent: {FormatYesNo(realInputSent)}",
            $"Dry-run action map: {(dryRunActionMapReady ? "Ready" : "Blocked")}",
            $"Dry-run action rehearsal: {(dryRunActionRehearsalReady ? "Ready" : "Blocked")}",
            $"Dry-run action rehearsal bounds: {(dryRunActionRehearsalBoundsReady ? "Ready" : "Missing")}",
            $"Operator-machine window bounds evidence: {(windowBoundsEvidenceReady ? "Ready" : "Missing")}",
            $"Mouse targets: {(mouseTargetsReady ? "Ready" : "Missing")}",
            $"Keyboard input: {(keyboardInputAbsent ? "Absent" : "Present")}",
            $"Pilot steps: {(actionRehearsal?.ExecutableStepCount ?? 0).ToString(CultureInfo.InvariantCulture)}/{(actionRehearsal?.PlannedStepCount ?? 0).ToString(CultureInfo.InvariantCulture)}",
            $"Mouse target points: {(actionRehearsal?.MouseTargetPointCount ?? 0).ToString(CultureInfo.InvariantCulture)}/{(actionRehearsal?.MouseStepCount ?? 0).ToString(CultureInfo.InvariantCulture)}",
            $"Stop reason: {(string.IsNullOrWhiteSpace(stopReason) ? "(none)" : stopReason)}",
        };
    }

    /// <summary>
    /// Seed fields are joined with "|" and checklist lines with ";", and the boolean renders as
    /// True or False. Every upstream id, the readiness flag, the stop reason and each checklist
    /// line thus enter the seed that RunEvidenceIdHash.Create turns into the id.
    /// </summary>
    private static string CreateEvidenceId(
        string realExecutionSwitchEvidenceId,
        string productionCutoverReadinessEvidenceId,
        string preflightEvidenceId,
        string rehearsalEvidenceId,
        string actionRehearsalEvidenceId,
        bool pilotRuntimeReady,
        string stopReason,
        IReadOnlyList<string> checklistLines)
    {
        string seed = string.Join(
            "|",
            realExecutionSwitchEvidenceId ?? string.Empty,
            productionCutoverReadinessEvidenceId ?? string.Empty,
            preflightEvidenceId ?? string.Empty,
            rehearsalEvidenceId ?? string.Empty,
            actionRehearsalEvidenceId ?? string.Empty,
            pilotRuntimeReady.ToString(CultureInfo.InvariantCulture),
            stopReason ?? string.Empty,
            string.Join(";", checklistLines));
        return RunEvidenceIdHash.Create(EvidenceIdPrefix, seed, 12);
    }

    private static string FormatYesNo(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Whitespace-only ids count as missing.
    /// </summary>
    private static bool HasText(string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }
}
