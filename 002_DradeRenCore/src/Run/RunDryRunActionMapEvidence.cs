/*
 * Holds the immutable evidence from mapping a dry-run plan onto concrete actions, plus the request
 * that carries the plan in. The evidence constructor clamps negative counts to zero and replaces
 * null collections and strings with empty values, so readers never see null or negative values.
 * Each map item gives blank names fallback defaults and raises its order to at least 1, and it
 * also works out whether it has valid bounds and whether it is mapped in review-only form. The
 * guarded adapter reads CanReviewActionMap, StopReason and EvidenceId from this evidence.
 */
using DradeRen.Core.Automation;

namespace DradeRen.Core.Run;

public sealed class RunDryRunActionMapEvidence
{
    public RunDryRunActionMapEvidence(
        bool canReviewActionMap,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool guardedWin32AdapterMustRemainDisabled,
        bool dryRunReady,
        int dryRunStepCount,
        int mappedActionCount,
        int mouseActionCount,
        int keyboardActionCount,
        int boundedActionCount,
        bool hasWindowTargetBounds,
        bool hasBlockingStep,
        bool hasStopBeforeInput,
        IReadOnlyList<RunDryRunActionMapItem> items,
        IReadOnlyList<string> summaryLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        CanReviewActionMap = canReviewActionMap;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        GuardedWin32AdapterMustRemainDisabled = guardedWin32AdapterMustRemainDisabled;
        DryRunReady = dryRunReady;
        // Clamps to zero, so a count of -2 is stored as 0; the four counts below follow the same
        // rule.
        DryRunStepCount = Math.Max(0, dryRunStepCount);
        MappedActionCount = Math.Max(0, mappedActionCount);
        MouseActionCount = Math.Max(0, mouseActionCount);
        KeyboardActionCount = Math.Max(0, keyboardActionCount);
        BoundedActionCount = Math.Max(0, boundedActionCount);
        HasWindowTargetBounds = hasWindowTargetBounds;
        HasBlockingStep = hasBlockingStep;
        HasStopBeforeInput = hasStopBeforeInput;
        // Null lists become empty arrays, so callers can enumerate them without null checks.
        Items = items ?? Array.Empty<RunDryRunActionMapItem>();
        SummaryLines = summaryLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        // A null stop reason becomes empty, which the adapter reads as not blocked.
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanReviewActionMap { get; }

    public bool WinUiStartCommandCanExecute { get; }

    public bool WinUiRealInputMustRemainDisabled { get; }

    public bool GuardedWin32AdapterMustRemainDisabled { get; }

    public bool DryRunReady { get; }

    public int DryRunStepCount { get; }

    public int MappedActionCount { get; }

    public int MouseActionCount { get; }

    public int KeyboardActionCount { get; }

    public int BoundedActionCount { get; }

    public bool HasWindowTargetBounds { get; }

    public bool HasBlockingStep { get; }

    public bool HasStopBeforeInput { get; }

    public IReadOnlyList<RunDryRunActionMapItem> Items { get; }

    public IReadOnlyList<string> SummaryLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

/// <summary>
/// Describes one mapped action; its defaults describe a review-only dry-run step with no mouse,
/// keyboard or real input.
/// </summary>
public sealed class RunDryRunActionMapItem
{
    public RunDryRunActionMapItem(
        int order,
        string dryRunActionName,
        string actionKind,
        string targetKind,
        string targetSummary,
        AutomationBounds? targetBounds = null,
        bool requiresMouse = false,
        bool requiresKeyboard = false,
        bool realInputEnabled = false,
        string safetyMode = "ReviewOnly",
        string evidenceId = "",
        string stopReason = "")
    {
        // Orders of zero or below are raised to 1, so an order of -5 or 0 is stored as 1.
        Order = Math.Max(1, order);
        // Blank or whitespace names fall back to fixed defaults, so ActionKind and TargetKind are
        // never empty after construction.
        DryRunActionName = string.IsNullOrWhiteSpace(dryRunActionName) ? "LINE dry-run step" : dryRunActionName;
        ActionKind = string.IsNullOrWhiteSpace(actionKind) ? "ReviewDryRunStep" : actionKind;
        TargetKind = string.IsNullOrWhiteSpace(targetKind) ? "DryRunPlan" : targetKind;
        TargetSummary = targetSummary ?? string.Empty;
        // Null bounds become AutomationBounds.Empty, so TargetBounds is never null and
        // HasTargetBounds depends only on IsValid.
        TargetBounds = targetBounds ?? AutomationBounds.Empty;
        RequiresMouse = requiresMouse;
        RequiresKeyboard = requiresKeyboard;
        RealInputEnabled = realInputEnabled;
        // A whitespace-only safety mode is replaced by "ReviewOnly", while any other non-blank
        // value is kept exactly as given.
        SafetyMode = string.IsNullOrWhiteSpace(safetyMode) ? "ReviewOnly" : safetyMode;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public int Order { get; }

    public string DryRunActionName { get; }

    public string ActionKind { get; }

    public string TargetKind { get; }

    public string TargetSummary { get; }

    public AutomationBounds TargetBounds { get; }

    public bool RequiresMouse { get; }

    public bool RequiresKeyboard { get; }

    public bool RealInputEnabled { get; }

    public string SafetyMode { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public bool HasTargetBounds => TargetBounds.IsValid;

    /// <summary>
    /// The comparison is ordinal, so a safety mode of "reviewonly" makes this false; the emptiness
    /// checks always pass here because the constructor fills in defaults.
    /// </summary>
    public bool IsReviewOnlyMapped =>
        !string.IsNullOrWhiteSpace(ActionKind) &&
        !string.IsNullOrWhiteSpace(TargetKind) &&
        !RealInputEnabled &&
        string.Equals(SafetyMode, "ReviewOnly", StringComparison.Ordinal);
}

public sealed class RunDryRunActionMapRequest
{
    /// <summary>
    /// The plan is stored as given, with no null check.
    /// </summary>
    public RunDryRunActionMapRequest(Line.LineDryRunResult dryRunPlan)
    {
        DryRunPlan = dryRunPlan;
    }

    public Line.LineDryRunResult DryRunPlan { get; }
}
