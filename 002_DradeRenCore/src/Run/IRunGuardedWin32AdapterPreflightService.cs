/*
 * Declares a single evaluation that turns an adapter preflight request into preflight evidence.
 */
namespace DradeRen.Core.Run;

public interface IRunGuardedWin32AdapterPreflightService
{
    RunGuardedWin32AdapterPreflightEvidence Evaluate(RunGuardedWin32AdapterPreflightRequest request);
}
