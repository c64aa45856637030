/*
 * Declares a single evaluation that turns an enablement review request into review evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunGuardedWin32AdapterPilotEnablementReviewService
{
    RunGuardedWin32AdapterPilotEnablementReviewEvidence Evaluate(RunGuardedWin32AdapterPilotEnablementReviewRequest request);
}
