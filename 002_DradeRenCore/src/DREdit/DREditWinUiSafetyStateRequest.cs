/*
 * Input to the WinUI safety evaluation: four optional evidence objects plus three switch flags
 * reported by the caller. Any evidence may be null, in which case the service reports a specific
 * missing-evidence stop reason instead of throwing.
 */
namespace DradeRen.Core.DREdit;

public sealed class DREditWinUiSafetyStateRequest
{
    public DREditWinUiSafetyStateRequest(
        DREditProductionSaveEnablementEvidence? productionEnablementEvidence,
        DREditSaveCutoverApprovalUiState? saveCutoverApprovalUiState,
        DREditTestOnlyRehearsalEvidence? testOnlyRehearsalEvidence,
        DREditControlledSaveResult? dryRunSaveResult,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool winUiSaveCommandReportedEnabled)
    {
        ProductionEnablementEvidence = productionEnablementEvidence;
        SaveCutoverApprovalUiState = saveCutoverApprovalUiState;
        TestOnlyRehearsalEvidence = testOnlyRehearsalEvidence;
        DryRunSaveResult = dryRunSaveResult;
        ProductionWritesDisabled = productionWritesDisabled;
        RealInputDisabled = realInputDisabled;
        WinUiSaveCommandReportedEnabled = winUiSaveCommandReportedEnabled;
    }

    public DREditProductionSaveEnablementEvidence? ProductionEnablementEvidence { get; }

    public DREditSaveCutoverApprovalUiState? SaveCutoverApprovalUiState { get; }

    public DREditTestOnlyRehearsalEvidence? TestOnlyRehearsalEvidence { get; }

    /// <summary>
    /// Expected to be a dry-run stop, not a successful save; a successful result fails the dry-run
    /// gate.
    /// </summary>
    public DREditControlledSaveResult? DryRunSaveResult { get; }

    public bool ProductionWritesDisabled { get; }

    public bool RealInputDisabled { get; }

    /// <summary>
    /// When true, evaluation stops at once with the save-command-enabled reason, ahead of every
    /// other check.
    /// </summary>
    public bool WinUiSaveCommandReportedEnabled { get; }
}
