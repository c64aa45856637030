/*
 * Declares a single evaluation that turns a runtime switch request into runtime switch evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunGuardedWin32AdapterPilotRuntimeSwitchService
{
    RunGuardedWin32AdapterPilotRuntimeSwitchEvidence Evaluate(RunGuardedWin32AdapterPilotRuntimeSwitchRequest request);
}
