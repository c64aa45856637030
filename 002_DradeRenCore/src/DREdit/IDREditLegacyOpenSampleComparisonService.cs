namespace DradeRen.Core.DREdit;

public interface IDREditLegacyOpenSampleComparisonService
{
    DREditLegacyOpenSampleComparison Compare(
        DREditSampleEvidence? evidence,
        string settingsRootPath = "",
        string workModeCode = "",
        int sampleIndex = 1);
}
