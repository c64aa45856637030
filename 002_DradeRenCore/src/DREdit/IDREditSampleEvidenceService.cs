namespace DradeRen.Core.DREdit;

public interface IDREditSampleEvidenceService
{
    DREditSampleEvidence LoadDefaultEvidence(
        string settingsRootPath = "",
        string workModeCode = "",
        int sampleIndex = 1);

    DREditSampleEvidence LoadEvidence(string filePath);

    DREditSampleEvidence BuildEvidenceFromBytes(
        byte[] bytes,
        string sourcePath = "",
        bool usedLastGood = false);

    IReadOnlyList<string> GetDefaultFilePathCandidates(
        string settingsRootPath = "",
        string workModeCode = "",
        int sampleIndex = 1);
}
