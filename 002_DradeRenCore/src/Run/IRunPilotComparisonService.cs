/*
 * Declares a single evaluation that turns a pilot comparison request into comparison evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunPilotComparisonService
{
    RunPilotComparisonEvidence Evaluate(RunPilotComparisonRequest request);
}
