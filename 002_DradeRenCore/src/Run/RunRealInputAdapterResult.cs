/*
 * Holds the immutable outcome of a real-input adapter run: whether input could be sent and was
 * sent, planned and executed step counts, log entries, and the evidence id and stop reason. The
 * constructor normalizes its inputs, so no property is ever null.
 */
using System;
using System.Collections.Generic;
using DradeRen.Core.Diagnostics;

namespace DradeRen.Core.Run;

public sealed class RunRealInputAdapterResult
{
    public RunRealInputAdapterResult(
        bool canSendRealInput,
        bool realInputSent,
        int plannedStepCount,
        int executedStepCount,
        string adapterName,
        string message,
        IReadOnlyList<ActionLogEntry> logEntries,
        string evidenceId,
        string stopReason)
    {
        CanSendRealInput = canSendRealInput;
        RealInputSent = realInputSent;
        // Negative step counts are clamped to zero; for example, -3 planned steps is stored as 0.
        PlannedStepCount = plannedStepCount < 0 ? 0 : plannedStepCount;
        ExecutedStepCount = executedStepCount < 0 ? 0 : executedStepCount;
        // A null, empty or whitespace-only adapter name is replaced by the fixed default name.
        AdapterName = string.IsNullOrWhiteSpace(adapterName) ? "RunRealInputAdapter" : adapterName;
        Message = message ?? string.Empty;
        LogEntries = logEntries ?? Array.Empty<ActionLogEntry>();
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanSendRealInput { get; }

    public bool RealInputSent { get; }

    public int PlannedStepCount { get; }

    public int ExecutedStepCount { get; }

    public string AdapterName { get; }

    public string Message { get; }

    public IReadOnlyList<ActionLogEntry> LogEntries { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}
