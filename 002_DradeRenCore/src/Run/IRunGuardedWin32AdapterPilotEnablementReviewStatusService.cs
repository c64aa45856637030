/*
 * Declares building an enablement review status from four earlier evidence and result objects.
 */
namespace DradeRen.Core.Run;

public interface IRunGuardedWin32AdapterPilotEnablementReviewStatusService
{
    /// <summary>
    /// The inputs are pilot contract evidence, final switch evidence, real execution switch
    /// evidence and the real execution result.
    /// </summary>
    RunGuardedWin32AdapterPilotEnablementReviewStatus BuildStatus(
        RunGuardedWin32AdapterPilotContractEvidence pilotContractEvidence,
        RunGuardedWin32AdapterPilotFinalSwitchEvidence pilotFinalSwitchEvidence,
        RunRealExecutionSwitchEvidence realExecutionSwitchEvidence,
        RunRealExecutionResult realExecutionResult);
}
