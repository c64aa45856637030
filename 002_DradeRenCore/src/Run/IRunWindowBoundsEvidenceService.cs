/*
 * Declares a single evaluation that turns a window bounds request into bounds evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunWindowBoundsEvidenceService
{
    RunWindowBoundsEvidence Evaluate(RunWindowBoundsEvidenceRequest request);
}
