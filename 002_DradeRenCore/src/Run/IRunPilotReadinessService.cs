/*
 * Declares a single evaluation that turns a pilot readiness request into readiness evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunPilotReadinessService
{
    RunPilotReadinessEvidence Evaluate(RunPilotReadinessRequest request);
}
