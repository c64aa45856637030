/*
 * Runs a dry-run rehearsal through a mouse input service and returns a result with a summary log
 * entry, per-step log entries and a hashed evidence id. Execute first runs an ordered set of
 * preflight checks over the adapter switch, the dry-run plan, the action map and the rehearsal,
 * and the first failing check ends the call before any step runs. If every check passes, rehearsal
 * steps run in ascending Order, and the first step that does not succeed stops the run. Every
 * outcome goes through CreateResult, which builds the evidence id from the request, the counts,
 * the stop reason and the step logs.
 */
using System.Globalization;
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Input;

namespace DradeRen.Core.Run;

/// <summary>
/// Manual-review only adapter. It validates the Win32 mouse action contract without sending real input.
/// </summary>
public sealed class GuardedWin32RunRealInputAdapter : IRunRealInputAdapter
{
    private const string EvidenceIdPrefix = "run-guarded-win32-input-adapter-";
    private const string SourceName = "RunRealInputAdapter";

    /// <summary>
    /// Called only for steps that need the mouse, and always with allowRealInput set to false.
    /// </summary>
    private readonly IMouseInputService mouseInputService;
    /// <summary>
    /// Defaults to false, and while it is false every Execute call stops at the not-enabled check
    /// without touching any rehearsal step.
    /// </summary>
    private readonly bool realInputEnabled;

    public GuardedWin32RunRealInputAdapter(IMouseInputService mouseInputService, bool realInputEnabled = false)
    {
        this.mouseInputService = mouseInputService ?? throw new ArgumentNullException(nameof(mouseInputService));
        this.realInputEnabled = realInputEnabled;
    }

    /// <summary>
    /// Also feeds the evidence payload and the result, so renaming the class changes every evidence
    /// id this adapter produces.
    /// </summary>
    public string AdapterName => nameof(GuardedWin32RunRealInputAdapter);

    public RunRealInputAdapterResult Execute(RunRealInputAdapterRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        RunDryRunActionMapEvidence? actionMap = request.DryRunActionMapEvidence;
        RunDryRunActionRehearsalEvidence? rehearsal = request.DryRunActionRehearsalEvidence;
        // Prefers the rehearsal's own count and falls back to the plan; for example, with no
        // rehearsal and a plan of 3 steps, the result reports 3 planned and 0 executed.
        int plannedStepCount = rehearsal?.PlannedStepCount ?? request.DryRunPlan.Steps.Count;

        // An empty or whitespace-only reason means every preflight check passed.
        string preflightStopReason = ResolvePreflightStopReason(request, actionMap, rehearsal);
        if (!string.IsNullOrWhiteSpace(preflightStopReason))
        {
            return CreateResult(
                request,
                actionMap,
                rehearsal,
                plannedStepCount,
                0,
                false,
                preflightStopReason,
                ResolveBlockMessage(preflightStopReason),
                []);
        }

        List<ActionLogEntry> stepLogs = [];
        int executed = 0;
        bool anyMouseInput = false;
        // The null-forgiving operator is sound here, because preflight returns a rehearsal-missing
        // reason whenever the rehearsal is null; steps run by their Order value rather than by
        // their list position.
        foreach (RunDryRunActionRehearsalStep step in rehearsal!.Steps.OrderBy(step => step.Order))
        {
            AutomationActionResult stepResult = ExecuteStep(step);
            // The run stops at the first failure, so later steps never run, and executed counts
            // only the steps that succeeded before it.
            if (!stepResult.IsSuccess)
            {
                string stopReason = ResolveStepStopReason(step, stepResult);
                stepLogs.Add(CreateStepLog(step, stepResult, ActionLogLevel.Warning, stopReason));
                return CreateResult(
                    request,
                    actionMap,
                    rehearsal,
                    plannedStepCount,
                    executed,
                    anyMouseInput,
                    stopReason,
                    $"Guarded Win32 input adapter stopped at step {step.Order.ToString(CultureInfo.InvariantCulture)}: {stepResult.Message}",
                    stepLogs);
            }

            executed++;
            // Becomes the realInputSent argument, which is true once any successful step required
            // the mouse, even though input goes out with allowRealInput false.
            anyMouseInput = anyMouseInput || step.RequiresMouse;
            stepLogs.Add(CreateStepLog(step, stepResult, ActionLogLevel.Information, string.Empty));
        }

        return CreateResult(
            request,
            actionMap,
            rehearsal,
            plannedStepCount,
            executed,
            anyMouseInput,
            string.Empty,
            $"Guarded Win32 input adapter executed {executed.ToString(CultureInfo.InvariantCulture)} of {plannedStepCount.ToString(CultureInfo.InvariantCulture)} rehearsal steps.",
            stepLogs);
    }

    /// <summary>
    /// The checks run in a fixed order and the first failure wins; for example, a disabled adapter
    /// with a missing rehearsal still reports not-enabled.
    /// </summary>
    private string ResolvePreflightStopReason(
        RunRealInputAdapterRequest request,
        RunDryRunActionMapEvidence? actionMap,
        RunDryRunActionRehearsalEvidence? rehearsal)
    {
        if (!realInputEnabled)
        {
            return "run-guarded-win32-input-adapter-not-enabled";
        }

        if (!request.SwitchEvidence.CanEnableRealExecution)
        {
            return "run-guarded-win32-input-adapter-switch-blocked";
        }

        if (!request.DryRunPlan.IsSuccess || request.DryRunPlan.Steps.Count == 0)
        {
            return "run-guarded-win32-input-adapter-dry-run-blocked";
        }

        if (actionMap is null)
        {
            return "run-guarded-win32-input-adapter-action-map-missing";
        }

        if (!actionMap.CanReviewActionMap || !string.IsNullOrWhiteSpace(actionMap.StopReason))
        {
            return "run-guarded-win32-input-adapter-action-map-blocked";
        }

        if (rehearsal is null)
        {
            return "run-guarded-win32-input-adapter-rehearsal-missing";
        }

        if (!rehearsal.CanExecuteRehearsal || !string.IsNullOrWhiteSpace(rehearsal.StopReason))
        {
            return "run-guarded-win32-input-adapter-rehearsal-blocked";
        }

        if (rehearsal.Steps.Count == 0)
        {
            return "run-guarded-win32-input-adapter-step-missing";
        }

        // A single keyboard step rejects the whole rehearsal before the per-step blocked and
        // target-point checks run.
        if (rehearsal.Steps.Any(step => step.RequiresKeyboard))
        {
            return "run-guarded-win32-input-adapter-keyboard-unsupported";
        }

        // Rejects any step that already claims real input is enabled, as well as any step its
        // rehearsal marked as not executable.
        if (rehearsal.Steps.Any(step => step.RealInputEnabled || !step.CanExecuteInRehearsal))
        {
            return "run-guarded-win32-input-adapter-step-blocked";
        }

        if (rehearsal.Steps.Any(step => step.RequiresMouse && !step.HasTargetPoint))
        {
            return "run-guarded-win32-input-adapter-target-point-missing";
        }

        return string.Empty;
    }

    private AutomationActionResult ExecuteStep(RunDryRunActionRehearsalStep step)
    {
        // Steps that need no mouse succeed without calling the input service, carrying no point
        // and only the step's bounds.
        if (!step.RequiresMouse)
        {
            return AutomationActionResult.Succeeded(step.OperationKind, step.OperationKind + " validated without real input.", null, step.TargetBounds);
        }

        // TargetPoint is nullable and must hold a value before .Value is read below.
        if (!step.TargetPoint.HasValue)
        {
            return AutomationActionResult.Blocked(step.OperationKind, "Mouse target point is missing.", null, step.TargetBounds);
        }

        // Only these two operation names reach the mouse service; any other mouse operation comes
        // back as Blocked and stops the run.
        return step.OperationKind switch
        {
            "PreviewMouseClick" => mouseInputService.Click(step.TargetPoint.Value, allowRealInput: false),
            "PreviewMouseAndRead" => mouseInputService.MoveTo(step.TargetPoint.Value, allowRealInput: false),
            _ => AutomationActionResult.Blocked(step.OperationKind, $"Mouse operation {step.OperationKind} is not supported by the guarded adapter.", step.TargetPoint, step.TargetBounds),
        };
    }

    private static string ResolveStepStopReason(RunDryRunActionRehearsalStep step, AutomationActionResult stepResult)
    {
        // A stop reason already set on the step takes priority over the one derived from the
        // result status.
        if (!string.IsNullOrWhiteSpace(step.StopReason))
        {
            return step.StopReason;
        }

        return stepResult.Status switch
        {
            AutomationActionStatus.Blocked => "run-guarded-win32-input-adapter-step-blocked",
            AutomationActionStatus.Failed => "run-guarded-win32-input-adapter-step-failed",
            _ => "run-guarded-win32-input-adapter-step-stopped",
        };
    }

    private static string ResolveBlockMessage(string stopReason)
    {
        // Only four reasons get their own text; any other reason, such as switch-blocked, falls to
        // the generic template that embeds the raw reason string.
        return stopReason switch
        {
            "run-guarded-win32-input-adapter-not-enabled" => "Guarded Win32 input adapter is installed but not enabled. No mouse or keyboard input was sent.",
            "run-guarded-win32-input-adapter-action-map-missing" => "Guarded Win32 input adapter is blocked because dry-run action map evidence is missing.",
            "run-guarded-win32-input-adapter-rehearsal-missing" => "Guarded Win32 input adapter is blocked because dry-run action rehearsal evidence is missing.",
            "run-guarded-win32-input-adapter-keyboard-unsupported" => "Guarded Win32 input adapter is blocked because keyboard steps are not supported yet.",
            _ => $"Guarded Win32 input adapter is blocked: {stopReason}.",
        };
    }

    private RunRealInputAdapterResult CreateResult(
        RunRealInputAdapterRequest request,
        RunDryRunActionMapEvidence? actionMap,
        RunDryRunActionRehearsalEvidence? rehearsal,
        int plannedStepCount,
        int executedStepCount,
        bool realInputSent,
        string stopReason,
        string message,
        IReadOnlyList<ActionLogEntry> stepLogs)
    {
        // The id is computed from the step logs before the summary entry is created, so the
        // summary entry itself is not part of the hash.
        string evidenceId = CreateEvidenceId(request, actionMap, rehearsal, plannedStepCount, executedStepCount, realInputSent, stopReason, stepLogs);
        ActionLogLevel level = string.IsNullOrWhiteSpace(stopReason) ? ActionLogLevel.Information : ActionLogLevel.Warning;
        // The summary entry comes first and is followed by the step logs in the order they ran.
        List<ActionLogEntry> actionLogs =
        [
            new ActionLogEntry(
                DateTimeOffset.UtcNow,
                level,
                SourceName,
                string.IsNullOrWhiteSpace(stopReason) ? "Execute guarded Win32 input adapter" : "Block guarded Win32 input adapter",
                message,
                evidenceId,
                stopReason: stopReason),
        ];
        actionLogs.AddRange(stepLogs);

        // Both leading flags are true only when there is no stop reason and at least one mouse
        // step succeeded; a run with only non-mouse steps leaves both false.
        return new RunRealInputAdapterResult(
            string.IsNullOrWhiteSpace(stopReason) && realInputSent,
            string.IsNullOrWhiteSpace(stopReason) && realInputSent,
            plannedStepCount,
            executedStepCount,
            AdapterName,
            message,
            actionLogs,
            evidenceId,
            stopReason);
    }

    private string CreateEvidenceId(
        RunRealInputAdapterRequest request,
        RunDryRunActionMapEvidence? actionMap,
        RunDryRunActionRehearsalEvidence? rehearsal,
        int plannedStepCount,
        int executedStepCount,
        bool realInputSent,
        string stopReason,
        IReadOnlyList<ActionLogEntry> stepLogs)
    {
        // Timestamps are left out of the payload, so identical inputs and step outcomes always
        // produce the same id, and each step log contributes its action, message, target summary
        // and stop reason.
        string payload = string.Join(
            "|",
            AdapterName,
            realInputEnabled ? "enabled" : "disabled",
            request.SwitchEvidence.EvidenceId,
            request.DryRunPlan.Message,
            request.OperatorName,
            actionMap?.EvidenceId ?? string.Empty,
            rehearsal?.EvidenceId ?? string.Empty,
            plannedStepCount.ToString(CultureInfo.InvariantCulture),
            executedStepCount.ToString(CultureInfo.InvariantCulture),
            realInputSent ? "true" : "false",
            stopReason,
            string.Join(";", stepLogs.Select(entry => string.Join(",", entry.ActionName, entry.Message, entry.TargetSummary, entry.StopReason))));

        // The prefix keeps ids from this adapter recognisable next to ids from other run
        // components.
        return RunEvidenceIdHash.Create(EvidenceIdPrefix, payload, 12);
    }

    private static ActionLogEntry CreateStepLog(
        RunDryRunActionRehearsalStep step,
        AutomationActionResult stepResult,
        ActionLogLevel level,
        string stopReason)
    {
        // Uses the step's operation kind as the action name, which also feeds the evidence
        // payload.
        return new ActionLogEntry(
            DateTimeOffset.UtcNow,
            level,
            SourceName,
            step.OperationKind,
            stepResult.Message,
            targetSummary: step.TargetSummary,
            bounds: step.TargetBounds,
            stopReason: stopReason);
    }
}
