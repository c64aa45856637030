/*
 * Declares a single evaluation that turns a real execution request into an execution result.
 */
namespace DradeRen.Core.Run;

public interface IRunRealExecutionService
{
    RunRealExecutionResult Evaluate(RunRealExecutionRequest request);
}
