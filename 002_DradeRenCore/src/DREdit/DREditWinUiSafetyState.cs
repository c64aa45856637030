/*
 * Immutable outcome of the WinUI safety evaluation: whether the save path is ready for review,
 * which gates passed, the ids of the evidence each gate looked at, and a hash of the whole result.
 * The constructor replaces null strings with empty ones, so readers never see null text. As built
 * by DREditWinUiSafetyStateService, the save command is always non-executable, and the disabled
 * and future-switch flags are always true, whether or not the state is ready.
 */
namespace DradeRen.Core.DREdit;

public sealed class DREditWinUiSafetyState
{
    public DREditWinUiSafetyState(
        bool isReadyForReview,
        bool winUiSaveCommandCanExecute,
        bool winUiSaveCommandMustRemainDisabled,
        bool requiresFutureProductionWriteSwitch,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionEnablementPassed,
        bool cutoverApprovalReviewed,
        bool testOnlyRehearsalPassed,
        bool dryRunNoWritePassed,
        string productionEnablementEvidenceId,
        string cutoverApprovalEvidenceId,
        string testOnlyRehearsalEvidenceId,
        string dryRunEvidenceId,
        string evidenceId,
        string stopReason,
        string message)
    {
        IsReadyForReview = isReadyForReview;
        WinUiSaveCommandCanExecute = winUiSaveCommandCanExecute;
        WinUiSaveCommandMustRemainDisabled = winUiSaveCommandMustRemainDisabled;
        RequiresFutureProductionWriteSwitch = requiresFutureProductionWriteSwitch;
        ProductionWritesDisabled = productionWritesDisabled;
        RealInputDisabled = realInputDisabled;
        ProductionEnablementPassed = productionEnablementPassed;
        CutoverApprovalReviewed = cutoverApprovalReviewed;
        TestOnlyRehearsalPassed = testOnlyRehearsalPassed;
        DryRunNoWritePassed = dryRunNoWritePassed;
        ProductionEnablementEvidenceId = productionEnablementEvidenceId ?? string.Empty;
        CutoverApprovalEvidenceId = cutoverApprovalEvidenceId ?? string.Empty;
        TestOnlyRehearsalEvidenceId = testOnlyRehearsalEvidenceId ?? string.Empty;
        DryRunEvidenceId = dryRunEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        Message = message ?? string.Empty;
    }

    /// <summary>
    /// True only when the service found no stop reason. Even then the save command stays
    /// non-executable.
    /// </summary>
    public bool IsReadyForReview { get; }

    public bool WinUiSaveCommandCanExecute { get; }

    public bool WinUiSaveCommandMustRemainDisabled { get; }

    public bool RequiresFutureProductionWriteSwitch { get; }

    public bool ProductionWritesDisabled { get; }

    public bool RealInputDisabled { get; }

    public bool ProductionEnablementPassed { get; }

    public bool CutoverApprovalReviewed { get; }

    public bool TestOnlyRehearsalPassed { get; }

    public bool DryRunNoWritePassed { get; }

    public string ProductionEnablementEvidenceId { get; }

    public string CutoverApprovalEvidenceId { get; }

    public string TestOnlyRehearsalEvidenceId { get; }

    public string DryRunEvidenceId { get; }

    /// <summary>
    /// Hash-based id prefixed "dredit-winui-safety-state-", derived from the readiness, the stop
    /// reason, every gate flag and the evidence ids.
    /// </summary>
    public string EvidenceId { get; }

    /// <summary>
    /// Empty when ready; otherwise the first failing gate in the service's fixed check order.
    /// </summary>
    public string StopReason { get; }

    public string Message { get; }
}
