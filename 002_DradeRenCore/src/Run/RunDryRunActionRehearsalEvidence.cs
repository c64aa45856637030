/*
 * Defines the input and output of a dry-run action rehearsal step. The request pairs action-map
 * evidence with optional window-bounds evidence. The result evidence stores rehearsal flags, step
 * counts, steps, summary lines and ids in normalized form.
 */
namespace DradeRen.Core.Run;

public sealed class RunDryRunActionRehearsalRequest
{
    /// <summary>
    /// The action-map evidence is stored as given, without a null check. Window-bounds evidence may
    /// be left null.
    /// </summary>
    public RunDryRunActionRehearsalRequest(
        RunDryRunActionMapEvidence actionMapEvidence,
        RunWindowBoundsEvidence? windowBoundsEvidence = null)
    {
        ActionMapEvidence = actionMapEvidence;
        WindowBoundsEvidence = windowBoundsEvidence;
    }

    public RunDryRunActionMapEvidence ActionMapEvidence { get; }

    public RunWindowBoundsEvidence? WindowBoundsEvidence { get; }
}

/// <summary>
/// Immutable result of a rehearsal. Its constructor makes sure that no string or list property is
/// null and that no count is negative.
/// </summary>
public sealed class RunDryRunActionRehearsalEvidence
{
    public RunDryRunActionRehearsalEvidence(
        bool canExecuteRehearsal,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool guardedWin32AdapterMustRemainDisabled,
        bool actionMapReady,
        string actionMapEvidenceId,
        string windowBoundsEvidenceId,
        int plannedStepCount,
        int executableStepCount,
        int mouseStepCount,
        int mouseTargetPointCount,
        int keyboardStepCount,
        IReadOnlyList<RunDryRunActionRehearsalStep> steps,
        IReadOnlyList<string> summaryLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        CanExecuteRehearsal = canExecuteRehearsal;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        GuardedWin32AdapterMustRemainDisabled = guardedWin32AdapterMustRemainDisabled;
        ActionMapReady = actionMapReady;
        // Null ids become empty strings, so callers can test for blank ids without null checks.
        ActionMapEvidenceId = actionMapEvidenceId ?? string.Empty;
        WindowBoundsEvidenceId = windowBoundsEvidenceId ?? string.Empty;
        // Counts are clamped at zero; for example, a plannedStepCount of -3 is stored as 0. Larger
        // values are kept unchanged.
        PlannedStepCount = Math.Max(0, plannedStepCount);
        ExecutableStepCount = Math.Max(0, executableStepCount);
        MouseStepCount = Math.Max(0, mouseStepCount);
        MouseTargetPointCount = Math.Max(0, mouseTargetPointCount);
        KeyboardStepCount = Math.Max(0, keyboardStepCount);
        // A null list becomes an empty array, so enumerating Steps or SummaryLines never needs a
        // null guard.
        Steps = steps ?? Array.Empty<RunDryRunActionRehearsalStep>();
        SummaryLines = summaryLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanExecuteRehearsal { get; }

    public bool WinUiStartCommandCanExecute { get; }

    public bool WinUiRealInputMustRemainDisabled { get; }

    public bool GuardedWin32AdapterMustRemainDisabled { get; }

    public bool ActionMapReady { get; }

    public string ActionMapEvidenceId { get; }

    public string WindowBoundsEvidenceId { get; }

    public int PlannedStepCount { get; }

    public int ExecutableStepCount { get; }

    public int MouseStepCount { get; }

    /// <summary>
    /// Kept separate from MouseStepCount, so the number of mouse steps and the number of mouse
    /// target points can differ.
    /// </summary>
    public int MouseTargetPointCount { get; }

    public int KeyboardStepCount { get; }

    public IReadOnlyList<RunDryRunActionRehearsalStep> Steps { get; }

    public IReadOnlyList<string> SummaryLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}
