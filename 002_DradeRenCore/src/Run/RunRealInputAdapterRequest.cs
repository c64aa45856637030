/*
 * Holds the carriers that pass between the execution service, its input adapter and its callers.
 * The adapter request requires switch evidence and a dry-run plan, while the action-map and
 * rehearsal evidence stay optional. The execution result is the immutable record that Evaluate
 * returns. Its constructor turns null strings into empty ones, a null log list into an empty array
 * and negative counts into zero, so its string and list members are never null.
 */
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Line;

namespace DradeRen.Core.Run;

public sealed class RunRealInputAdapterRequest
{
    /// <summary>
    /// A null switch evidence or plan throws ArgumentNullException; Evaluate builds this request
    /// only after both have passed its readiness gates. A null operator name becomes empty.
    /// </summary>
    public RunRealInputAdapterRequest(
        RunRealExecutionSwitchEvidence switchEvidence,
        LineDryRunResult dryRunPlan,
        string operatorName = "",
        RunDryRunActionMapEvidence? dryRunActionMapEvidence = null,
        RunDryRunActionRehearsalEvidence? dryRunActionRehearsalEvidence = null)
    {
        SwitchEvidence = switchEvidence ?? throw new ArgumentNullException(nameof(switchEvidence));
        DryRunPlan = dryRunPlan ?? throw new ArgumentNullException(nameof(dryRunPlan));
        OperatorName = operatorName ?? string.Empty;
        DryRunActionMapEvidence = dryRunActionMapEvidence;
        DryRunActionRehearsalEvidence = dryRunActionRehearsalEvidence;
    }

    public RunRealExecutionSwitchEvidence SwitchEvidence { get; }

    public LineDryRunResult DryRunPlan { get; }

    public string OperatorName { get; }

    public RunDryRunActionMapEvidence? DryRunActionMapEvidence { get; }

    public RunDryRunActionRehearsalEvidence? DryRunActionRehearsalEvidence { get; }
}

public sealed class RunRealExecutionResult
{
    /// <summary>
    /// Parameters after stopReason are optional and default to empty, zero or false, so a caller
    /// that never touched the adapter or the action evidence gets neutral values. Evaluate passes
    /// request.AllowRealInput as realInputRequested.
    /// </summary>
    public RunRealExecutionResult(
        bool canInvokeCoreExecution,
        bool canSendRealInput,
        bool switchEvidenceReady,
        bool dryRunReady,
        bool realInputRequested,
        bool realInputSent,
        bool isRehearsal,
        string message,
        string switchEvidenceId,
        string dryRunMessage,
        int dryRunStepCount,
        int dryRunLogEntryCount,
        IReadOnlyList<ActionLogEntry> logEntries,
        string evidenceId,
        string stopReason,
        string inputAdapterName = "",
        string inputAdapterMessage = "",
        string inputAdapterStopReason = "",
        int inputAdapterPlannedStepCount = 0,
        int inputAdapterExecutedStepCount = 0,
        string inputAdapterEvidenceId = "",
        bool dryRunActionMapReady = false,
        string dryRunActionMapEvidenceId = "",
        int dryRunActionMapItemCount = 0,
        string dryRunActionMapStopReason = "",
        bool dryRunActionRehearsalReady = false,
        string dryRunActionRehearsalEvidenceId = "",
        int dryRunActionRehearsalExecutableStepCount = 0,
        int dryRunActionRehearsalPlannedStepCount = 0,
        int dryRunActionRehearsalMouseTargetPointCount = 0,
        int dryRunActionRehearsalMouseStepCount = 0,
        bool dryRunActionRehearsalBoundsReady = false,
        string dryRunActionRehearsalStopReason = "")
    {
        CanInvokeCoreExecution = canInvokeCoreExecution;
        CanSendRealInput = canSendRealInput;
        SwitchEvidenceReady = switchEvidenceReady;
        DryRunReady = dryRunReady;
        RealInputRequested = realInputRequested;
        RealInputSent = realInputSent;
        IsRehearsal = isRehearsal;
        Message = message ?? string.Empty;
        SwitchEvidenceId = switchEvidenceId ?? string.Empty;
        DryRunMessage = dryRunMessage ?? string.Empty;
        DryRunStepCount = dryRunStepCount;
        DryRunLogEntryCount = dryRunLogEntryCount;
        LogEntries = logEntries ?? Array.Empty<ActionLogEntry>();
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        InputAdapterName = inputAdapterName ?? string.Empty;
        InputAdapterMessage = inputAdapterMessage ?? string.Empty;
        InputAdapterStopReason = inputAdapterStopReason ?? string.Empty;
        // Counts below zero are clamped, so -1 becomes 0 and 5 stays 5. DryRunStepCount and
        // DryRunLogEntryCount are stored unclamped.
        InputAdapterPlannedStepCount = inputAdapterPlannedStepCount < 0 ? 0 : inputAdapterPlannedStepCount;
        InputAdapterExecutedStepCount = inputAdapterExecutedStepCount < 0 ? 0 : inputAdapterExecutedStepCount;
        InputAdapterEvidenceId = inputAdapterEvidenceId ?? string.Empty;
        DryRunActionMapReady = dryRunActionMapReady;
        DryRunActionMapEvidenceId = dryRunActionMapEvidenceId ?? string.Empty;
        DryRunActionMapItemCount = dryRunActionMapItemCount < 0 ? 0 : dryRunActionMapItemCount;
        DryRunActionMapStopReason = dryRunActionMapStopReason ?? string.Empty;
        DryRunActionRehearsalReady = dryRunActionRehearsalReady;
        DryRunActionRehearsalEvidenceId = dryRunActionRehearsalEvidenceId ?? string.Empty;
        DryRunActionRehearsalExecutableStepCount = dryRunActionRehearsalExecutableStepCount < 0 ? 0 : dryRunActionRehearsalExecutableStepCount;
        DryRunActionRehearsalPlannedStepCount = dryRunActionRehearsalPlannedStepCount < 0 ? 0 : dryRunActionRehearsalPlannedStepCount;
        DryRunActionRehearsalMouseTargetPointCount = dryRunActionRehearsalMouseTargetPointCount < 0 ? 0 : dryRunActionRehearsalMouseTargetPointCount;
        DryRunActionRehearsalMouseStepCount = dryRunActionRehearsalMouseStepCount < 0 ? 0 : dryRunActionRehearsalMouseStepCount;
        // Stored as given. Evaluate computes this flag from the rehearsal mouse counts instead of
        // reading it from the evidence.
        DryRunActionRehearsalBoundsReady = dryRunActionRehearsalBoundsReady;
        DryRunActionRehearsalStopReason = dryRunActionRehearsalStopReason ?? string.Empty;
    }

    public bool CanInvokeCoreExecution { get; }

    /// <summary>
    /// As filled by Evaluate, this is true only when the adapter ran and reported that it could
    /// send input; it stays false for rehearsals and blocked requests.
    /// </summary>
    public bool CanSendRealInput { get; }

    public bool SwitchEvidenceReady { get; }

    public bool DryRunReady { get; }

    public bool RealInputRequested { get; }

    /// <summary>
    /// Evaluate sets this only from the adapter's result, so it is false whenever the adapter was
    /// not called.
    /// </summary>
    public bool RealInputSent { get; }

    public bool IsRehearsal { get; }

    public string Message { get; }

    public string SwitchEvidenceId { get; }

    public string DryRunMessage { get; }

    public int DryRunStepCount { get; }

    public int DryRunLogEntryCount { get; }

    public IReadOnlyList<ActionLogEntry> LogEntries { get; }

    public string EvidenceId { get; }

    /// <summary>
    /// As filled by Evaluate, this is empty only when the adapter gave no reason and both could
    /// send and did send input. Otherwise it holds the first blocking gate, the rehearsal or
    /// missing-adapter reason, or the adapter's own reason.
    /// </summary>
    public string StopReason { get; }

    public string InputAdapterName { get; }

    public string InputAdapterMessage { get; }

    public string InputAdapterStopReason { get; }

    public int InputAdapterPlannedStepCount { get; }

    public int InputAdapterExecutedStepCount { get; }

    public string InputAdapterEvidenceId { get; }

    public bool DryRunActionMapReady { get; }

    public string DryRunActionMapEvidenceId { get; }

    public int DryRunActionMapItemCount { get; }

    public string DryRunActionMapStopReason { get; }

    public bool DryRunActionRehearsalReady { get; }

    public string DryRunActionRehearsalEvidenceId { get; }

    public int DryRunActionRehearsalExecutableStepCount { get; }

    public int DryRunActionRehearsalPlannedStepCount { get; }

    public int DryRunActionRehearsalMouseTargetPointCount { get; }

    public int DryRunActionRehearsalMouseStepCount { get; }

    public bool DryRunActionRehearsalBoundsReady { get; }

    public string DryRunActionRehearsalStopReason { get; }
}
