namespace DradeRen.Core.DREdit;

public interface IDREditRepresentativeSampleParityService
{
    DREditRepresentativeSampleParityReport Evaluate(
        IEnumerable<string> samplePaths,
        int requiredPassingSampleCount,
        int maxSampleCount);
}
