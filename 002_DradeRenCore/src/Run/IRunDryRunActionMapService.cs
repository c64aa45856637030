/*
 * Declares a single evaluation that turns a dry-run action map request into evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunDryRunActionMapService
{
    RunDryRunActionMapEvidence Evaluate(RunDryRunActionMapRequest request);
}
