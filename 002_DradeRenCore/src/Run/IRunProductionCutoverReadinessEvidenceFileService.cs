/*
 * Declares saving production cutover readiness evidence into a directory, loading it back, and
 * finding a default directory under an optional local app data path. Overwrite defaults to false.
 */
namespace DradeRen.Core.Run;

public interface IRunProductionCutoverReadinessEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    RunProductionCutoverReadinessEvidenceFileResult Save(RunProductionCutoverReadinessEvidence evidence, string directoryPath, bool overwrite = false);
    RunProductionCutoverReadinessEvidenceFileResult Load(string directoryPath);
}
