/*
 * Declares a named adapter that executes one real input request and returns its result.
 */
namespace DradeRen.Core.Run;

public interface IRunRealInputAdapter
{
    string AdapterName { get; }

    RunRealInputAdapterResult Execute(RunRealInputAdapterRequest request);
}
