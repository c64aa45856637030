/*
 * Declares a single evaluation that turns an input cutover approval request into approval
 * evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunInputCutoverApprovalService
{
    RunInputCutoverApprovalEvidence Evaluate(RunInputCutoverApprovalRequest request);
}
