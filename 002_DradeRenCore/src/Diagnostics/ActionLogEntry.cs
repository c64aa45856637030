/*
 * One immutable action log record. The constructor supplies defaults so readers never meet null: a
 * blank source becomes "AGT", a blank action name becomes "Action", null strings become empty, and
 * null bounds become AutomationBounds.Empty. The timestamp and level are stored exactly as given.
 */
using DradeRen.Core.Automation;

namespace DradeRen.Core.Diagnostics;

public sealed class ActionLogEntry
{
    public ActionLogEntry(
        DateTimeOffset timestamp,
        ActionLogLevel level,
        string source,
        string actionName,
        string message,
        string evidenceId = "",
        string targetSummary = "",
        AutomationBounds? bounds = null,
        string stopReason = "")
    {
        Timestamp = timestamp;
        Level = level;
        // Whitespace-only text counts as blank here, not just null or empty.
        Source = string.IsNullOrWhiteSpace(source) ? "AGT" : source;
        ActionName = string.IsNullOrWhiteSpace(actionName) ? "Action" : actionName;
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        TargetSummary = targetSummary ?? string.Empty;
        Bounds = bounds ?? AutomationBounds.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public DateTimeOffset Timestamp { get; }

    public ActionLogLevel Level { get; }

    public string Source { get; }

    public string ActionName { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string TargetSummary { get; }

    public AutomationBounds Bounds { get; }

    public string StopReason { get; }
}
