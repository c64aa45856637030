/*
 * Declares saving and loading pilot readiness evidence. Unlike the migration file services,
 * overwrite here defaults to true, and the default directory takes a base directory.
 */
namespace DradeRen.Core.Run;

public interface IRunPilotReadinessEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? baseDirectory = null);
    RunPilotReadinessEvidenceFileResult Save(RunPilotReadinessEvidence evidence, string directoryPath, bool overwrite = true);
    RunPilotReadinessEvidenceFileResult Load(string directoryPath);
}
