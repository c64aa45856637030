/*
 * Declares a single evaluation that turns a final switch request into final switch evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunGuardedWin32AdapterPilotFinalSwitchService
{
    RunGuardedWin32AdapterPilotFinalSwitchEvidence Evaluate(RunGuardedWin32AdapterPilotFinalSwitchRequest request);
}
