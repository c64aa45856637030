/*
 * Declares a single evaluation that turns a real execution switch request into switch evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunRealExecutionSwitchService
{
    RunRealExecutionSwitchEvidence Evaluate(RunRealExecutionSwitchRequest request);
}
