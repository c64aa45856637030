/*
 * Carries the planner's outcome: a success flag and message, the parsed categories, the ordered
 * steps with their matching log entries, and the evidence objects passed through from the request.
 * Null lists become empty arrays and a null message becomes empty, so consumers can enumerate and
 * print without null checks.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Screen;

namespace DradeRen.Core.Line;

/// <summary>
/// Output from the LINE dry-run planner. No desktop input is performed.
/// </summary>
public sealed class LineDryRunResult
{
    public LineDryRunResult(
        bool isSuccess,
        string message,
        IReadOnlyList<string> selectedCategories,
        IReadOnlyList<LineDryRunStep> steps,
        IReadOnlyList<ActionLogEntry> logEntries,
        ScreenCaptureResult? lineEvidence = null,
        LineFriendListEvidence? friendListEvidence = null,
        LineFriendScanStatusEvidence? scanStatusEvidence = null)
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        // Array.Empty returns a shared empty instance, so a null argument costs no allocation.
        SelectedCategories = selectedCategories ?? Array.Empty<string>();
        Steps = steps ?? Array.Empty<LineDryRunStep>();
        LogEntries = logEntries ?? Array.Empty<ActionLogEntry>();
        LineEvidence = lineEvidence;
        FriendListEvidence = friendListEvidence;
        ScanStatusEvidence = scanStatusEvidence;
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public IReadOnlyList<string> SelectedCategories { get; }

    public IReadOnlyList<LineDryRunStep> Steps { get; }

    public IReadOnlyList<ActionLogEntry> LogEntries { get; }

    public ScreenCaptureResult? LineEvidence { get; }

    public LineFriendListEvidence? FriendListEvidence { get; }

    public LineFriendScanStatusEvidence? ScanStatusEvidence { get; }
}
