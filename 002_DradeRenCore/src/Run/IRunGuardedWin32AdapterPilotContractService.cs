/*
 * Declares a single evaluation that turns a pilot contract request into contract evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunGuardedWin32AdapterPilotContractService
{
    RunGuardedWin32AdapterPilotContractEvidence Evaluate(RunGuardedWin32AdapterPilotContractRequest request);
}
