/*
 * Declares building a pilot final switch status solely from a Gate 8 formal cutover status.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Run;

public interface IRunGuardedWin32AdapterPilotFinalSwitchStatusService
{
    RunGuardedWin32AdapterPilotFinalSwitchStatus BuildStatus(
        WinUiMigrationGate8FormalCutoverStatus gate8FormalCutoverStatus);
}
