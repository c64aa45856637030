/*
 * Declares building a pilot contract status from the operator machine status, the Gate 8 cutover
 * status and three review flags.
 */
using DradeRen.Core.Migration;
using DradeRen.Core.Run;

namespace DradeRen.Core.Run;

public interface IRunGuardedWin32AdapterPilotContractStatusService
{
    /// <summary>
    /// The three booleans have no defaults, so every caller must supply each one explicitly.
    /// </summary>
    RunGuardedWin32AdapterPilotContractStatus BuildStatus(
        WinUiMigrationOperatorMachineEvidenceStatus operatorMachineStatus,
        WinUiMigrationGate8FormalCutoverStatus gate8FormalCutoverStatus,
        bool pilotImplementationReviewed,
        bool rollbackPlanReviewed,
        bool operatorConfirmationRecorded);
}
