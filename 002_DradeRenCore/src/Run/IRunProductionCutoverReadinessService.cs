/*
 * Declares a single evaluation that turns a cutover readiness request into readiness evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunProductionCutoverReadinessService
{
    RunProductionCutoverReadinessEvidence Evaluate(RunProductionCutoverReadinessRequest request);
}
