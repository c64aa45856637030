/*
 * Declares a single evaluation that turns a dry-run rehearsal request into evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunDryRunActionRehearsalService
{
    RunDryRunActionRehearsalEvidence Evaluate(RunDryRunActionRehearsalRequest request);
}
