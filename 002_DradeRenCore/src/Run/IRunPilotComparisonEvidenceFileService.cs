/*
 * Declares saving pilot comparison evidence to a directory, loading it back, and finding a default
 * directory. Overwrite defaults to false.
 */
namespace DradeRen.Core.Run;

public interface IRunPilotComparisonEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    RunPilotComparisonEvidenceFileResult Save(RunPilotComparisonEvidence evidence, string directoryPath, bool overwrite = false);
    RunPilotComparisonEvidenceFileResult Load(string directoryPath);
}
