/*
 * Declares saving window bounds evidence to a directory and loading it back. Overwrite defaults to
 * true, and the default directory takes a base directory.
 */
namespace DradeRen.Core.Run;

public interface IRunWindowBoundsEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? baseDirectory = null);
    RunWindowBoundsEvidenceFileResult Save(RunWindowBoundsEvidence evidence, string directoryPath, bool overwrite = true);
    RunWindowBoundsEvidenceFileResult Load(string directoryPath);
}
