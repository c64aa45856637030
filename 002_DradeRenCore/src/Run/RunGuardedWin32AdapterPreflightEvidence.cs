/*
 * Holds the result of a guarded Win32 adapter preflight as an immutable record. It contains
 * readiness and review flags, upstream evidence ids and stop reasons, step and target counts,
 * checklist lines, a message, and its own id and stop reason. Values are set only in the
 * constructor, which normalizes them so readers never see null strings, a null checklist or a
 * negative count. The pilot runtime switch service reads it to require that the pilot be
 * requestable while start, real input and the adapter are still held disabled, and it also takes
 * the action map, rehearsal bounds and window bounds flags from it.
 */
using System.Runtime.CompilerServices;

namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPreflightEvidence
{
    /// <summary>
    /// Booleans are stored as given. The constructor does not relate them to each other or to the
    /// stop reason, so consumers combine the individual flags themselves.
    /// </summary>
    public RunGuardedWin32AdapterPreflightEvidence(
        bool canRequestGuardedAdapterPilot,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool guardedWin32AdapterMustRemainDisabled,
        bool productionCutoverReviewReady,
        bool rehearsalReady,
        bool rehearsalOnly,
        bool realInputSent,
        bool dryRunActionMapComplete,
        bool dryRunActionMapWindowBoundsReady,
        bool dryRunActionRehearsalReady,
        bool dryRunActionRehearsalBoundsReady,
        bool windowBoundsEvidenceReady,
        bool adapterImplementationReviewed,
        bool dryRunActionMappingReviewed,
        bool mouseSafetyReviewed,
        bool windowTargetBoundsReviewed,
        bool rollbackRehearsalReviewed,
        bool operatorConfirmed,
        string productionCutoverReadinessEvidenceId,
        string rehearsalEvidenceId,
        string dryRunActionMapEvidenceId,
        string dryRunActionRehearsalEvidenceId,
        string dryRunActionRehearsalStopReason,
        string windowBoundsEvidenceId,
        string windowBoundsEvidenceStopReason,
        int dryRunActionMapItemCount,
        int dryRunActionMapStepCount,
        int dryRunActionRehearsalExecutableStepCount,
        int dryRunActionRehearsalPlannedStepCount,
        int dryRunActionRehearsalMouseTargetPointCount,
        int dryRunActionRehearsalMouseStepCount,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        CanRequestGuardedAdapterPilot = canRequestGuardedAdapterPilot;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        GuardedWin32AdapterMustRemainDisabled = guardedWin32AdapterMustRemainDisabled;
        ProductionCutoverReviewReady = productionCutoverReviewReady;
        RehearsalReady = rehearsalReady;
        RehearsalOnly = rehearsalOnly;
        RealInputSent = realInputSent;
        DryRunActionMapComplete = dryRunActionMapComplete;
        DryRunActionMapWindowBoundsReady = dryRunActionMapWindowBoundsReady;
        DryRunActionRehearsalReady = dryRunActionRehearsalReady;
        DryRunActionRehearsalBoundsReady = dryRunActionRehearsalBoundsReady;
        WindowBoundsEvidenceReady = windowBoundsEvidenceReady;
        AdapterImplementationReviewed = adapterImplementationReviewed;
        DryRunActionMappingReviewed = dryRunActionMappingReviewed;
        MouseSafetyReviewed = mouseSafetyReviewed;
        WindowTargetBoundsReviewed = windowTargetBoundsReviewed;
        RollbackRehearsalReviewed = rollbackRehearsalReviewed;
        OperatorConfirmed = operatorConfirmed;
        // Null ids and stop reasons become empty strings. The runtime switch service treats an
        // empty or whitespace EvidenceId as missing and an empty StopReason as no blocker.
        ProductionCutoverReadinessEvidenceId = productionCutoverReadinessEvidenceId ?? string.Empty;
        RehearsalEvidenceId = rehearsalEvidenceId ?? string.Empty;
        DryRunActionMapEvidenceId = dryRunActionMapEvidenceId ?? string.Empty;
        DryRunActionRehearsalEvidenceId = dryRunActionRehearsalEvidenceId ?? string.Empty;
        DryRunActionRehearsalStopReason = dryRunActionRehearsalStopReason ?? string.Empty;
        WindowBoundsEvidenceId = windowBoundsEvidenceId ?? string.Empty;
        WindowBoundsEvidenceStopReason = windowBoundsEvidenceStopReason ?? string.Empty;
        // Negative counts are clamped to 0, so -1 becomes 0. There is no upper bound, and no check
        // relates executable steps to planned steps.
        DryRunActionMapItemCount = dryRunActionMapItemCount < 0 ? 0 : dryRunActionMapItemCount;
        DryRunActionMapStepCount = dryRunActionMapStepCount < 0 ? 0 : dryRunActionMapStepCount;
        DryRunActionRehearsalExecutableStepCount = dryRunActionRehearsalExecutableStepCount < 0 ? 0 : dryRunActionRehearsalExecutableStepCount;
        DryRunActionRehearsalPlannedStepCount = dryRunActionRehearsalPlannedStepCount < 0 ? 0 : dryRunActionRehearsalPlannedStepCount;
        DryRunActionRehearsalMouseTargetPointCount = dryRunActionRehearsalMouseTargetPointCount < 0 ? 0 : dryRunActionRehearsalMouseTargetPointCount;
        DryRunActionRehearsalMouseStepCount = dryRunActionRehearsalMouseStepCount < 0 ? 0 : dryRunActionRehearsalMouseStepCount;
        // A null checklist becomes Array.Empty, so ChecklistLines can be enumerated without a null
        // check.
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanRequestGuardedAdapterPilot { get; }

    public bool WinUiStartCommandCanExecute { get; }

    /// <summary>
    /// The runtime switch service rejects the preflight unless this is true and
    /// WinUiStartCommandCanExecute is false.
    /// </summary>
    public bool WinUiRealInputMustRemainDisabled { get; }

    /// <summary>
    /// Must also be true for the runtime switch to accept the preflight; the runtime switch is the
    /// step that then allows the adapter.
    /// </summary>
    public bool GuardedWin32AdapterMustRemainDisabled { get; }

    public bool ProductionCutoverReviewReady { get; }

    public bool RehearsalReady { get; }

    public bool RehearsalOnly { get; }

    public bool RealInputSent { get; }

    /// <summary>
    /// Read by the runtime switch service alongside the rehearsal result's own action map flag;
    /// both must be true.
    /// </summary>
    public bool DryRunActionMapComplete { get; }

    public bool DryRunActionMapWindowBoundsReady { get; }

    public bool DryRunActionRehearsalReady { get; }

    /// <summary>
    /// Must be true, together with the rehearsal result's own bounds flag, for the runtime switch
    /// to pass its bounds check.
    /// </summary>
    public bool DryRunActionRehearsalBoundsReady { get; }

    /// <summary>
    /// Required by the runtime switch in its last check before it reports ready.
    /// </summary>
    public bool WindowBoundsEvidenceReady { get; }

    public bool AdapterImplementationReviewed { get; }

    public bool DryRunActionMappingReviewed { get; }

    public bool MouseSafetyReviewed { get; }

    public bool WindowTargetBoundsReviewed { get; }

    public bool RollbackRehearsalReviewed { get; }

    public bool OperatorConfirmed { get; }

    public string ProductionCutoverReadinessEvidenceId { get; }

    public string RehearsalEvidenceId { get; }

    public string DryRunActionMapEvidenceId { get; }

    public string DryRunActionRehearsalEvidenceId { get; }

    public string DryRunActionRehearsalStopReason { get; }

    public string WindowBoundsEvidenceId { get; }

    public string WindowBoundsEvidenceStopReason { get; }

    public int DryRunActionMapItemCount { get; }

    public int DryRunActionMapStepCount { get; }

    public int DryRunActionRehearsalExecutableStepCount { get; }

    public int DryRunActionRehearsalPlannedStepCount { get; }

    public int DryRunActionRehearsalMouseTargetPointCount { get; }

    public int DryRunActionRehearsalMouseStepCount { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    /// <summary>
    /// Empty means no blocker. The runtime switch accepts the preflight only when this is empty or
    /// whitespace and EvidenceId has text.
    /// </summary>
    public string StopReason { get; }
}
